/*
 * Writes a 2-D string array into one worksheet of an existing workbook through a hidden Excel
 * instance, then styles and hides columns of the written block. Column indexes are 1-based and
 * count from the start cell. The finally blocks save the workbook even after an error, so changes
 * made before it persist, then close Excel and pass the earlier process list to _CleanExcel.
 */
using System;
using System.Diagnostics;
using Excel = Microsoft.Office.Interop.Excel;
using System.Drawing;

namespace AutomationUtil
{
    public partial class ExcelSystem
    {
        #region "Function"

        public static void WriteArrayDataToExcel(string ExcelFile, int WorksheetID, string StartCell, string[,] ArrayData, int[] CheckColIndex, string ExcludingKey, Color ColorKey, int[] HiddenColIndex)
        {
            using (TraceSystem tracer = new TraceSystem(String.Concat("ExcelFile=", ExcelFile, ", WorkSheetID=", WorksheetID, ", StartCell=", StartCell, ", ArrayData length=", ArrayData.Length)))
            {
                Process[] proc = null;
                Excel.Application excelApp = null;
                Excel.Workbooks excelWorkbooks = null;
                Excel.Workbook excelWorkbook = null;
                Excel.Worksheet excelWorksheet = null;
                Excel.Range excelrange = null;
                Excel.Range excelarea = null;
                try
                {
                    // Taken before the new Application starts, so this list holds only Excel
                    // processes already running.
                    proc = Process.GetProcessesByName("Excel");
                    excelApp = new Excel.Application();
                    excelApp.Visible = false;
                    excelWorkbooks = excelApp.Workbooks;
                    excelWorkbook = excelWorkbooks.Open(ExcelFile);
                    excelWorksheet = (Excel.Worksheet)excelWorkbook.Worksheets[WorksheetID];
                    excelrange = excelWorksheet.Range[StartCell, StartCell];
                    // The block grows from the start cell to the array's size, e.g. "B2" with a
                    // 3x4 array gives B2:E5.
                    excelrange = excelrange.get_Resize(ArrayData.GetLength(0), ArrayData.GetLength(1));
                    excelrange.Value2 = ArrayData;
                    excelrange.Cells.EntireColumn.AutoFit();
                    foreach (int col in CheckColIndex)
                    {
                        for (int i = 0; i < ArrayData.GetLength(0); i++)
                        {
                            // Cells indexes here are relative to the written block, so col 1 with
                            // start cell B2 is column B.
                            excelarea = excelrange.Range[excelrange.Cells[i + 1, col], excelrange.Cells[i + 1, col]];
                            if (excelarea.Value2 != null)
                            {
                                // Comparison is on the cell's text, so numeric values match only
                                // by their ToString form; empty cells were skipped above.
                                if (excelarea.Value2.ToString() != ExcludingKey)
                                {
                                    excelarea.Rows.Font.Bold = true;
                                    excelarea.Rows.Font.Color = ColorTranslator.ToOle(ColorKey);
                                }
                            }
                        }
                    }
                    foreach (int col in HiddenColIndex)
                    {
                        // One cell in the first row is enough to hide the whole sheet column
                        // through Columns.Hidden.
                        excelarea = excelrange.Range[excelrange.Cells[1, col], excelrange.Cells[1, col]];
                        excelarea.Columns.Hidden = true;
                    }
                }
                catch (Exception ex)
                {
                    tracer.WriteLine(ex.Message, TraceLevel.Error);
                    throw ex;
                }
                finally
                {
                    excelApp.UserControl = false;
                    // The inner finally still closes and quits Excel when Save throws.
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
                        _CleanExcel(proc);
                    }
                }
            }
        }

        #endregion

    }
}
