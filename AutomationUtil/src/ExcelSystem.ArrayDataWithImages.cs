/*
 * Writes a two-dimensional string array into one worksheet of a workbook through Excel interop,
 * inside a hidden Excel instance that this call starts, saves and quits. When image columns are
 * given, the array's last columns are split off and passed to InsertContinueColumnsImagesToExcel,
 * and only the leading columns are written as cell values. Cells in the check columns whose text
 * is not the excluding key are then bolded and colored, and the hidden columns are hidden. The
 * workbook is saved and closed even when a step throws, and _CleanExcel then receives the Excel
 * processes that existed before the instance started.
 */
using System;
using System.Diagnostics;
using Excel = Microsoft.Office.Interop.Excel;
using System.Drawing;

namespace AutomationUtil
{
    public partial class ExcelSystem
    {
        /// <summary>
        /// StartCell is the top-left cell of the block, and WorksheetID is passed straight to the
        /// Worksheets indexer. CheckColIndex and HiddenColIndex are 1-based column numbers relative
        /// to the written block; a null array skips its step.
        /// </summary>
        public static void WriteArrayDataToExcel(string ExcelFile, int WorksheetID, string StartCell, string[,] ArrayData, int[] CheckColIndex, string ExcludingKey, Color ColorKey, int[] HiddenColIndex, int[] InsertImageColIndex)
        {
            // Length counts every element, so a 5x6 array logs 30; a null ArrayData throws here,
            // before Excel is started.
            using (TraceSystem trace = new TraceSystem("ExcelFile=" + ExcelFile + ", WorkSheetID=" + WorksheetID + ", StartCell=" + StartCell + ", ArrayData length=" + ArrayData.Length))
            {
                Excel.Application excelApp = null;
                Excel.Workbooks workBooks = null;
                Excel.Workbook workBook = null;
                Excel.Worksheet worksheet = null;
                Excel.Range range = null;
                Excel.Range entireRange = null;
                string[,] arrayDataExcludeImageCol;
                string[,] arrayDataImageCol;
                Process[] apps = null;

                try
                {
                    // The process snapshot is taken before the new instance is created, so it
                    // holds only the Excel processes that were already running.
                    apps = Process.GetProcessesByName("Excel");
                    Guid excelAppGuid = new Guid("00024500-0000-0000-C000-000000000046");
                    excelApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(excelAppGuid));
                    excelApp.Visible = false;
                    workBooks = excelApp.Workbooks;
                    workBook = workBooks.Open(ExcelFile, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                                                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                    worksheet = (Excel.Worksheet)workBook.Worksheets[WorksheetID];

                    if (InsertImageColIndex != null)
                    {
                        // The image columns are taken to be the last InsertImageColIndex.Length
                        // columns. For a 5x6 array with two image indexes, columns 0–3 become a
                        // 5x4 value array and columns 4–5 become a 5x2 image array.
                        arrayDataExcludeImageCol = new string[ArrayData.GetLength(0), ArrayData.GetLength(1) - InsertImageColIndex.Length];
                        arrayDataImageCol = new string[ArrayData.GetLength(0), InsertImageColIndex.Length];
                        for (int i = 0; i < ArrayData.GetLength(0); i++)
                        {
                            for (int j = 0; j < ArrayData.GetLength(1) - InsertImageColIndex.Length; j++)
                            {
                                arrayDataExcludeImageCol[i, j] = ArrayData[i, j];
                            }
                        }
                        for (int i = 0; i < ArrayData.GetLength(0); i++)
                        {
                            for (int j = ArrayData.GetLength(1) - InsertImageColIndex.Length; j < ArrayData.GetLength(1); j++)
                            {
                                // Subtracting the value width (4 in that example) moves source
                                // columns 4 and 5 to columns 0 and 1.
                                arrayDataImageCol[i, j - arrayDataExcludeImageCol.GetLength(1)] = ArrayData[i, j];
                            }
                        }

                        range = worksheet.Range[StartCell, StartCell];
                        // The image helper gets a range spanning the full array width, including
                        // the image columns.
                        range = range.Resize[ArrayData.GetLength(0), ArrayData.GetLength(1)];
                        InsertContinueColumnsImagesToExcel(ExcelFile, worksheet, StartCell, range, arrayDataImageCol, InsertImageColIndex);

                        range = worksheet.Range[StartCell, StartCell];
                        // The range is narrowed to the value columns before the values are
                        // written, so the image columns receive no text.
                        range = range.Resize[arrayDataExcludeImageCol.GetLength(0), arrayDataExcludeImageCol.GetLength(1)];
                        range.Value2 = arrayDataExcludeImageCol;
                    }
                    else
                    {
                        range = worksheet.Range[StartCell, StartCell];
                        range = range.Resize[ArrayData.GetLength(0), ArrayData.GetLength(1)];
                        range.Value2 = ArrayData;
                    }
                    // In the image case, only the value columns are autofitted, because range was
                    // narrowed above.
                    range.Cells.EntireColumn.AutoFit();


                    if (CheckColIndex != null)
                    {
                        foreach (int ColIndex in CheckColIndex)
                        {
                            for (int RowIndex = 0; RowIndex < ArrayData.GetLength(0); RowIndex++)
                            {
                                // Cells on a range is 1-based and relative to it, so array row
                                // RowIndex is block row RowIndex + 1.
                                entireRange = range.Range[range.Cells[RowIndex + 1, ColIndex], range.Cells[RowIndex + 1, ColIndex]];
                                // Empty cells and cells whose text equals ExcludingKey are
                                // skipped. With the key "OK", a cell holding "NG" is highlighted
                                // and a cell holding "OK" is not.
                                if (entireRange.Value2 != null && entireRange.Value2.ToString() != ExcludingKey)
                                {
                                    entireRange.Rows.Font.Bold = true;
                                    entireRange.Rows.Font.Color = ColorTranslator.ToOle(ColorKey);
                                }
                            }
                        }
                    }

                    if (HiddenColIndex != null)
                    {
                        foreach (int ColIndex in HiddenColIndex)
                        {
                            // Only row 1 of the column is addressed, because hiding it hides the
                            // whole sheet column.
                            entireRange = range.Range[range.Cells[1, ColIndex], range.Cells[1, ColIndex]];
                            entireRange.Columns.Hidden = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    trace.WriteLine(ex.Message, TraceLevel.Error);
                    throw ex;
                }
                finally
                {
                    excelApp.UserControl = false;
                    try
                    {
                        // Save runs on the error path too, so any values written before a failure
                        // are kept in the file.
                        if (workBook != null) workBook.Save();
                    }
                    finally
                    {
                        // The nested finally still closes the workbooks and quits Excel if Save
                        // throws.
                        workBooks.Close();
                        excelApp.Quit();
                        workBooks = null;
                        excelApp = null;
                        _CleanExcel(apps);
                    }
                }
            }
        }
    }
}
