/*
 * Opens a workbook in a hidden Excel instance, edits one worksheet and saves it, in two static
 * helpers. The first walks a list of image paths down a single column from a start cell. Empty
 * entries hide their row, while each other image is measured in points, capped at 300 pt tall when
 * its row must grow, and embedded as a picture; then either its source file is deleted or a
 * hyperlink to it is attached. The second inserts blank cells the size of a string array at the
 * start cell, shifting existing cells down, and writes the array into them. Both record the
 * running Excel processes first and pass that list to _CleanExcel after quitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing;

namespace AutomationUtil
{
    public partial class ExcelSystem
    {

        /// <summary>
        /// Each list entry fills one row below StartCell, so the working range is StartCell resized
        /// to list-count rows by one column; the workbook is saved even if an image throws.
        /// </summary>
        public static void InsertOneColumnImagesToExcel(string ExcelFile, int WorksheetID, string StartCell, List<string> ImagePathList)
        {
            using (TraceSystem TS = new TraceSystem("StartCell=" + StartCell + ", " + "ImageList count=" + ImagePathList.Count))
            {
                Microsoft.Office.Interop.Excel.Application excelApp = null;
                Microsoft.Office.Interop.Excel.Workbooks excelWorkbooks = null;
                Microsoft.Office.Interop.Excel.Workbook excelWorkbook = null;
                Microsoft.Office.Interop.Excel.Worksheet excelWorksheet = null;
                Microsoft.Office.Interop.Excel.Range excelCellrange = null;

                FileInfo oriFile, excelFile;
                Image img = null;
                float left = 0, Top = 0;
                float imgWidth = 0, imgHeight = 0, imgPixelWidth = 0, scaleRatio = 1;
                string relativeFile = null;
                int count = 0;

                int[] aStartCell = new int[2];
                Range cellRange = null;

                Process[] pExcels = null;
                try
                {
                    // This list of Excel processes is taken before the new instance starts, and it
                    // is what _CleanExcel receives at the end.
                    pExcels = Process.GetProcessesByName("Excel");

                    excelApp = new Microsoft.Office.Interop.Excel.Application();
                    excelApp.Visible = false;
                    excelWorkbooks = excelApp.Workbooks;
                    excelWorkbook = excelWorkbooks.Open(ExcelFile);
                    excelWorksheet = excelWorkbook.Worksheets[WorksheetID];
                    excelCellrange = excelWorksheet.Range[StartCell, StartCell];
                    excelCellrange = excelCellrange.Resize[ImagePathList.Count, 1];
                    // The two integers from _ConvertStartCellToIntArray are subtracted in the
                    // Cells indexes below, which are relative to excelCellrange.
                    aStartCell = _ConvertStartCellToIntArray(StartCell);

                    //add images
                    for (int i = 0; i < ImagePathList.Count; i++)
                    {
                        // An empty path keeps its slot: its row is hidden, so later images stay on
                        // the row matching their index.
                        if (ImagePathList[i].Length < 1)
                        {
                            cellRange = excelCellrange.Range[excelCellrange.Cells[i + 2 - aStartCell[1], 2 - aStartCell[0]], excelCellrange.Cells[i + 2 - aStartCell[1], 2 - aStartCell[0]]];
                            cellRange.Rows.Hidden = true;
                        }
                        else
                        {


                            // Pixels become points as 72 per inch over the image's dpi; 960 x 600
                            // px at 96 dpi gives 720 x 450 pt. Disposing right away releases the
                            // file so it can be deleted later.
                            using (img = Image.FromFile(ImagePathList[i]))
                            {
                                imgWidth = (float)(img.Width * 72d / img.HorizontalResolution);
                                imgPixelWidth = img.Width;
                                imgHeight = (float)(img.Height * 72d / img.VerticalResolution);
                            }

                            //get the cell range
                            cellRange = excelCellrange.Range[excelCellrange.Cells[i + 2 - aStartCell[1], 2 - aStartCell[0]], excelCellrange.Cells[i + 2 - aStartCell[1], 2 - aStartCell[0]]];
                            // The cell position comes back as a boxed number and is turned into
                            // points through a string.
                            left = Convert.ToSingle(Convert.ToString(cellRange.Left));
                            Top = Convert.ToSingle(Convert.ToString(cellRange.Top));

                            //limit the height of the image to 300pt

                            //adjust the row height
                            if ((float)Convert.ToInt32(cellRange.RowHeight) < imgHeight)
                            {
                                // Only reached when the rounded row height is below the image
                                // height; a row already tall enough leaves the image at full size.
                                // For 450 pt the ratio is 300/450 ≈ 0.667, the image is drawn 300
                                // pt high and the row becomes 301 pt.
                                if (imgHeight > 300)
                                {
                                    //if imgHeight > 300pt , resize the image to max 300 pt and row height = 300 + 1
                                    scaleRatio = 300 / imgHeight;
                                    imgHeight = 300;

                                }
                                else
                                {
                                    scaleRatio = 1;
                                }
                                cellRange.RowHeight = imgHeight + 1;
                            }
                            else { scaleRatio = 1; }
                            // The same ratio shrinks both widths: 960 px becomes 640 px and 720 pt
                            // becomes 480 pt.
                            imgPixelWidth = imgPixelWidth * scaleRatio;
                            imgWidth = imgWidth * scaleRatio;


                            // adjust the column width
                            if ((float)Convert.ToInt32(cellRange.ColumnWidth) < (imgPixelWidth - 4) / 8)
                            {
                                // Column width is in characters, estimated as (pixels − 4) / 8;
                                // 640 px gives 79.5. The column is only ever widened.
                                cellRange.ColumnWidth = (imgPixelWidth - 4) / 8;
                            }

                            //insert image to excel      
                            System.Console.WriteLine("i=" + i + ",tempRange.Left=" + left + ", tempRange.Top=" + Top);
                            // The picture is embedded rather than linked and placed 1 pt inside
                            // the cell's top-left corner; its z-order position is kept to find the
                            // shape again through Shapes.Item.
                            count = excelWorksheet.Shapes.AddPicture(ImagePathList[i], Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoCTrue,
                                left + 1, Top + 1, imgWidth, imgHeight).ZOrderPosition;

                            //get the image path relative to the excel file
                            oriFile = new FileInfo(ImagePathList[i]);
                            excelFile = new FileInfo(ExcelFile);
                            // Cutting as many characters as the workbook folder path has yields a
                            // path relative to that folder, so the image must lie beneath it; a
                            // leading backslash is then dropped.
                            relativeFile = oriFile.FullName.Substring(excelFile.DirectoryName.Length);
                            if (relativeFile.StartsWith(@"\")) { relativeFile = relativeFile.Substring(1); }

                            // A full-size image has its source file deleted, since the picture is
                            // embedded; a scaled-down one keeps its file, and the picture gets a
                            // hyperlink to it with the file name as screen tip.
                            if (scaleRatio == 1)
                            { oriFile.Delete(); }
                            else
                            { cellRange.Hyperlinks.Add(excelWorksheet.Shapes.Item(count), relativeFile, "", oriFile.Name.ToString(), "ImagePath"); }

                        }
                    }

                }
                catch (Exception ex) { throw ex; }
                finally
                {
                    // The nested try makes sure the workbooks are closed and Excel quits even if
                    // Save throws.
                    excelApp.UserControl = false;
                    try
                    {
                        if (excelWorkbook != null) excelWorkbook.Save();
                    }
                    finally
                    {
                        excelWorkbooks.Close();
                        excelApp.Quit();
                        excelWorkbooks = null;
                        excelApp = null;
                        _CleanExcel(pExcels);
                    }
                }
            }
        }


        /// <summary>
        /// The array's dimensions set the block size; a 3 x 2 array at B4 covers B4:C6.
        /// </summary>
        public static void InsertArrayDataToExcel(string ExcelFile, int WorksheetID, string StartCell, string[,] ArrayData)
        {
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            Microsoft.Office.Interop.Excel.Workbooks excelWorkbooks = null;
            Microsoft.Office.Interop.Excel.Workbook excelWorkbook = null;
            Microsoft.Office.Interop.Excel.Worksheet excelWorksheet = null;
            Microsoft.Office.Interop.Excel.Range excelCellrange = null;
            Process[] pExcels = null;
            try
            {
                pExcels = Process.GetProcessesByName("Excel");
                excelApp = new Microsoft.Office.Interop.Excel.Application();
                excelApp.Visible = false;
                excelWorkbooks = excelApp.Workbooks;
                excelWorkbook = excelWorkbooks.Open(ExcelFile);
                excelWorksheet = excelWorkbook.Worksheets[WorksheetID];
                excelCellrange = excelWorksheet.Range[StartCell, StartCell];
                excelCellrange = excelCellrange.Resize[ArrayData.GetLength(0), ArrayData.GetLength(1)];
                
                // Existing cells in that block move down, and the new cells take their formatting
                // from the cells below.
                excelCellrange.Insert(XlInsertShiftDirection.xlShiftDown, XlInsertFormatOrigin.xlFormatFromRightOrBelow);
                // The old range object moves down with the shifted cells, so the sheet and the
                // StartCell block are looked up again to reach the new blank cells.
                excelWorksheet = excelWorkbook.Worksheets[WorksheetID];
                excelCellrange = excelWorksheet.Range[StartCell, StartCell];
                excelCellrange = excelCellrange.Resize[ArrayData.GetLength(0), ArrayData.GetLength(1)];
                                
                // Value2 takes the whole 2D array in one call, first index as row, second as
                // column.
                excelCellrange.Value2 = ArrayData;

            }
            catch (Exception ex) { throw ex; }
            finally
            {
                // Same cleanup order as the image method: save, close, quit, then _CleanExcel with
                // the earlier process list.
                excelApp.UserControl = false;
                try
                {
                    if (excelWorkbook != null) excelWorkbook.Save();
                }
                finally
                {
                    excelWorkbooks.Close();
                    excelApp.Quit();
                    excelWorkbooks = null;
                    excelApp = null;
                    _CleanExcel(pExcels);
                }
            }

        }


    }

}
