/*
 * Moves string arrays between C# and Excel worksheets through Office interop. The worksheet-level
 * methods write or insert an array cell by cell: each value's position is an offset from the start
 * cell and from the two numbers _ConvertStartCellToIntArray returns, and each cell is then
 * autofitted, bordered and bolded by row. The file-level methods each start a hidden Excel
 * Application, open the workbook, and pick a sheet by name or index. In a finally block they save
 * the workbook or mark it saved, close it, quit Excel, and pass _CleanExcel a snapshot of the
 * Excel processes taken before startup. InitialTempExcel builds a report workbook by calling
 * CompareSheetName, SheetReName, WriteStringArrayToExcel and WriteStringArrayToExcelMutisheet in
 * that order.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;

namespace AutomationUtil
{
    public partial class ExcelSystem
    {
        /// <summary>
        /// Set once when the class is first initialized and shared by every caller of the static
        /// members.
        /// </summary>
        public static string myDir = ProcessUtil.GetMyselfDir();
        /// <summary>
        /// Twelve digits (year, month, day, hour, minute) taken at type initialization, so every
        /// value built from it in one run carries the same stamp however long the run lasts.
        /// </summary>
        public static string myReportDate = System.DateTime.Now.ToString("yyyyMMddHHmm");
        /// <summary>
        /// Relies on myDir and myReportDate being declared above it, since static field
        /// initializers in one file run in text order; the parts are concatenated with no separator
        /// added.
        /// </summary>
        public static string mLogFilePath = myDir + myReportDate + "errorLog.txt";
        /// <summary>
        /// ArrayData and Method must be non-null, since both are dereferenced before the loop.
        /// </summary>
        public static void WriteStringArrayToExcel(Microsoft.Office.Interop.Excel.Worksheet WorkSheet, string StartCell, string[] ArrayData, string Method, bool FontBold)
        {
            Microsoft.Office.Interop.Excel.Range Mrg = null;
            Microsoft.Office.Interop.Excel.Range Mrg2 = null;
            int[] ConvertStartCell;
            int i, j;

            try
            {
                // Cells indexes below count from this single cell, starting at 1, so Cells[1, 1]
                // is StartCell itself; the later resize keeps the same top-left cell and does not
                // confine the indexes.
                Mrg = WorkSheet.get_Range(StartCell, StartCell);
                // Element 1 of this array is subtracted from the row offset and element 0 from the
                // column offset in both branches.
                ConvertStartCell = _ConvertStartCellToIntArray(StartCell);

                // Case-insensitive: "row", "Row" and "ROW" take this branch, and every other
                // value, including "column", takes the else branch.
                if (Method.ToLower() == "row")
                {
                    Mrg = Mrg.get_Resize(1, ArrayData.Length);
                    for (i = 0; i < ArrayData.Length; i++)
                    {
                        // The row index grows with i while the column index is fixed, so this
                        // branch fills a vertical run of cells. For example, if the converted
                        // array were {1, 1}, i = 0 gives Cells[2, 1], the cell just below
                        // StartCell, and i = 1 gives Cells[3, 1].
                        Mrg2 = ((Microsoft.Office.Interop.Excel.Range)Mrg.Range[Mrg.Cells[i + 3 - ConvertStartCell[1], 2 - ConvertStartCell[0]], Mrg.Cells[i + 3 - ConvertStartCell[1], 2 - ConvertStartCell[0]]]);

                        Mrg2.Value2 = ArrayData[i];
                        // Autofit runs once per value, after that value is in place, so the column
                        // width accounts for every value written so far.
                        Mrg2.Cells.EntireColumn.AutoFit();
                        Mrg2.Borders.ColorIndex = 1;
                        // Bold is set on the whole sheet row, not only the written cell, so any
                        // other cells in that row change too.
                        Mrg2.Cells.EntireRow.Font.Bold = FontBold;
                    }
                }
                else
                {
                    Mrg = Mrg.get_Resize(ArrayData.Length, 1);
                    for (j = 0; j < ArrayData.Length; j++)
                    {
                        // Here the column index grows with j and the row index is fixed, so values
                        // run across one row; with a converted array of {1, 1}, j = 0 gives
                        // Cells[1, 2], the cell just right of StartCell. Because the row is the
                        // same for every value, the bold setting below hits that one row each
                        // time.
                        Mrg2 = ((Microsoft.Office.Interop.Excel.Range)Mrg.Range[Mrg.Cells[2 - ConvertStartCell[1], j + 3 - ConvertStartCell[0]], Mrg.Cells[2 - ConvertStartCell[1], j + 3 - ConvertStartCell[0]]]);
                        Mrg2.Value2 = ArrayData[j];
                        Mrg2.Cells.EntireColumn.AutoFit();
                        Mrg2.Borders.ColorIndex = 1;
                        Mrg2.Cells.EntireRow.Font.Bold = FontBold;
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the entries of CompareStringArray that match no worksheet name, ignoring case,
        /// keeping their order and duplicates. If every entry matches, or the array is empty,
        /// NeedAddString stays null and the final Trim throws a NullReferenceException, which sends
        /// InitialTempExcel into its catch block.
        /// </summary>
        public static string[] CompareSheetName(Microsoft.Office.Interop.Excel.Workbook WorkBook, string[] CompareStringArray)
        {
            Microsoft.Office.Interop.Excel.Worksheet Sheet = null;
            int Checkicon = 0;
            string NeedAddString = null;
            for (int i = 0; i < CompareStringArray.Length; i++)
            {
                Checkicon = 0;
                // Worksheets is indexed from 1, so j runs from 1 to Count inclusive; the scan
                // stops at the first match.
                for (int j = 1; j <= WorkBook.Worksheets.Count; j++)
                {
                    Sheet = (Microsoft.Office.Interop.Excel.Worksheet)WorkBook.Worksheets[j];
                    if (CompareStringArray[i].ToLower() == Sheet.Name.ToLower())
                    {
                        Checkicon = 1;
                        break;
                    }
                }

                if (Checkicon == 0)
                {
                    if (NeedAddString == null)
                    {
                        NeedAddString = CompareStringArray[i];
                    }
                    else
                    {
                        // Missing names are joined with commas and split again at the end. For
                        // sheets {"Summary", "A"} and input {"a", "B", "C"}, "a" matches "A", so
                        // the text becomes "B,C" and the result is {"B", "C"}; a name that itself
                        // contains a comma comes back as several entries.
                        NeedAddString = NeedAddString + "," + CompareStringArray[i];
                    }
                }
            }

            // Trim removes whitespace only at the two ends of the joined text, not around each
            // name.
            return NeedAddString.Trim().Split(',');
        }

        /// <summary>
        /// Shifts existing cells right to open space at StartCell, then writes ArrayData into it
        /// right-aligned and bordered.
        /// </summary>
        public static void InsertStringArrayToExcel(Microsoft.Office.Interop.Excel.Worksheet WorkSheet, string StartCell, string[] ArrayData, string Method, bool FontBold)
        {
            Microsoft.Office.Interop.Excel.Range Mrg = null;
            Microsoft.Office.Interop.Excel.Range Mrg2 = null;
            int[] ConvertStartCell;
            int i;

            try
            {
                Mrg = WorkSheet.get_Range(StartCell, StartCell);
                // The inserted block is one row taller than ArrayData, so ArrayData.Length + 1
                // cells starting at StartCell move one column right.
                Mrg = Mrg.get_Resize(ArrayData.Length + 1, 1);
                Mrg.Insert(Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftToRight, Microsoft.Office.Interop.Excel.XlInsertFormatOrigin.xlFormatFromRightOrBelow);

                // Mrg is fetched again from the StartCell address so writing starts from the cell
                // now at that address.
                Mrg = WorkSheet.get_Range(StartCell, StartCell);
                ConvertStartCell = _ConvertStartCellToIntArray(StartCell);

                Mrg = Mrg.get_Resize(ArrayData.Length, 1);
                // Method is never read in this method, so values are always laid out along the
                // loop index, whatever value the caller passes.
                for (i = 0; i < ArrayData.Length; i++)
                {
                    // Same offset formula as the "row" branch of WriteStringArrayToExcel: the row
                    // index grows with i and the column index is fixed, so the values fill a
                    // vertical run.
                    Mrg2 = ((Microsoft.Office.Interop.Excel.Range)Mrg.Range[Mrg.Cells[i + 3 - ConvertStartCell[1], 2 - ConvertStartCell[0]], Mrg.Cells[i + 3 - ConvertStartCell[1], 2 - ConvertStartCell[0]]]);

                    Mrg2.Value2 = ArrayData[i];
                    Mrg2.Cells.EntireColumn.AutoFit();
                    Mrg2.Borders.ColorIndex = 1;
                    Mrg2.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignRight;
                    Mrg2.Cells.EntireRow.Font.Bold = FontBold;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Opens ExcelFile in a hidden Excel instance, inserts ArrayData at StartCell on the chosen
        /// sheet and saves the file. WorksheetID must be a string (sheet name) or an int (position
        /// counted from 1); any other type leaves Worksheet null and the insert call then throws.
        /// </summary>
        public static void InsertOneColumnStringDataToExcel(string ExcelFile, object WorksheetID, string StartCell, string[] ArrayData)
        {
            Microsoft.Office.Interop.Excel.Application ExcelApp = null;
            Microsoft.Office.Interop.Excel.Workbooks WorkbookS = null;
            Microsoft.Office.Interop.Excel.Workbook WorkBook = null;
            Microsoft.Office.Interop.Excel.Worksheet Worksheet = null;
            Process[] PS = null;

            try
            {
                // Taken before the new Application starts, so the list holds only Excel processes
                // already running; it is handed to _CleanExcel at the end.
                PS = Process.GetProcessesByName("Excel");
                ExcelApp = new Microsoft.Office.Interop.Excel.Application();
                ExcelApp.Visible = false;
                WorkbookS = ExcelApp.Workbooks;
                WorkBook = WorkbookS.Open(ExcelFile, //Filename 
                Type.Missing,   //UpdateLinks 
                Type.Missing, //ReadOnly 
                Type.Missing, //Format 
                Type.Missing, //Password 
                Type.Missing, //WriteResPassword 
                Type.Missing, //IgnoreReadOnlyRecommended 
                Type.Missing, //Origin 
                Type.Missing, //Delimiter 
                Type.Missing, //Editable 
                Type.Missing, //Notify 
                Type.Missing, //Converter 
                Type.Missing, //AddToMru 
                Type.Missing, //Local 
                Type.Missing);//CorruptLoad 

                if (WorksheetID is string)
                {
                    Worksheet = (Microsoft.Office.Interop.Excel.Worksheet)WorkBook.Worksheets[(string)WorksheetID];
                }

                if (WorksheetID is int)
                {
                    Worksheet = (Microsoft.Office.Interop.Excel.Worksheet)WorkBook.Worksheets[(int)WorksheetID];
                }
                // The "row" argument has no effect, because InsertStringArrayToExcel ignores
                // Method.
                InsertStringArrayToExcel(Worksheet, StartCell, ArrayData, "row", false);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // With UserControl false, Quit can end the Excel instance this method started.
                ExcelApp.UserControl = false;
                // Save sits in its own try so that Close, Quit and _CleanExcel still run when
                // saving throws.
                try
                {
                    if (WorkBook != null) WorkBook.Save();
                }
                finally
                {
                    WorkbookS.Close();
                    ExcelApp.Quit();
                    WorkbookS = null;
                    ExcelApp = null;
                    _CleanExcel(PS);
                }
            }
        }

        /// <summary>
        /// Opens ExcelFile hidden and returns RowCount values read downward from StartCell, each
        /// passed through _GetSafeString. WorksheetID is handled as in
        /// InsertOneColumnStringDataToExcel, and RowCount must be at least 1 because the range is
        /// resized to that many rows.
        /// </summary>
        public static string[] ReadOneColumn(string ExcelFile, object WorksheetID, string StartCell, int RowCount)
        {
            Microsoft.Office.Interop.Excel.Application ExcelApp = null;
            Microsoft.Office.Interop.Excel.Workbooks WorkbookS = null;
            Microsoft.Office.Interop.Excel.Workbook WorkBook = null;
            Microsoft.Office.Interop.Excel.Worksheet Worksheet = null;
            Microsoft.Office.Interop.Excel.Range Mrg = null;
            Object[,] ResultObj = null;
            string[] ResultString = null;
            Process[] PS = null;
            try
            {
                PS = Process.GetProcessesByName("Excel");
                ExcelApp = new Microsoft.Office.Interop.Excel.Application();
                ExcelApp.Visible = false;
                WorkbookS = ExcelApp.Workbooks;
                WorkBook = WorkbookS.Open(ExcelFile, //Filename 
                Type.Missing,   //UpdateLinks 
                Type.Missing, //ReadOnly 
                Type.Missing, //Format 
                Type.Missing, //Password 
                Type.Missing, //WriteResPassword 
                Type.Missing, //IgnoreReadOnlyRecommended 
                Type.Missing, //Origin 
                Type.Missing, //Delimiter 
                Type.Missing, //Editable 
                Type.Missing, //Notify 
                Type.Missing, //Converter 
                Type.Missing, //AddToMru 
                Type.Missing, //Local 
                Type.Missing);//CorruptLoad 

                if (WorksheetID is string)
                {
                    Worksheet = (Microsoft.Office.Interop.Excel.Worksheet)WorkBook.Worksheets[(string)WorksheetID];
                }

                if (WorksheetID is int)
                {
                    Worksheet = (Microsoft.Office.Interop.Excel.Worksheet)WorkBook.Worksheets[(int)WorksheetID];
                }

                Mrg = Worksheet.get_Range(StartCell, StartCell);
                // For a single cell, get_Value returns a scalar rather than an array, which
                // _GetValueArray turns into a 1x1 array.
                Mrg = Mrg.get_Resize(RowCount, 1);
                ResultObj = _GetValueArray(Mrg.get_Value());
                ResultString = new string[RowCount];

                // The range is one column wide, so ResultObj.Length equals RowCount, and the code
                // indexes ResultObj from 1. For RowCount 3 the loop reads [1,1], [2,1] and [3,1]
                // into entries 0, 1 and 2.
                for (int k = 0; k < ResultObj.Length; k++)
                {
                    ResultString[k] = _GetSafeString(ResultObj[k + 1, 1]);
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Marked as saved, so Close raises no prompt and the file read is left as it was.
                ExcelApp.UserControl = false;
                if (WorkBook != null) WorkBook.Saved = true;
                WorkbookS.Close();
                ExcelApp.Quit();
                WorkbookS = null;
                ExcelApp = null;
                _CleanExcel(PS);
            }

            return ResultString;
        }

        /// <summary>
        /// Prepares a report workbook with a "Summary" sheet plus one sheet per name in
        /// WorksheetIDArray, and writes WorksheetIDArray and TitleString as bold headers. An
        /// existing file gets only the missing sheets added; a missing file is created and saved as
        /// an Open XML workbook.
        /// </summary>
        public static void InitialTempExcel(string ExcelFile, string[] WorksheetIDArray, string StartCell, string[] TitleString)
        {
            Microsoft.Office.Interop.Excel.Application ExcelApp = null;
            Microsoft.Office.Interop.Excel.Workbooks WorkbookS = null;
            Microsoft.Office.Interop.Excel.Workbook WorkBook = null;
            Microsoft.Office.Interop.Excel.Worksheet Worksheet = null;
            Process[] PS = null;
            string[] NeedReName = null;
            try
            {

                PS = Process.GetProcessesByName("Excel");
                ExcelApp = new Microsoft.Office.Interop.Excel.Application();
                ExcelApp.Visible = false;
                WorkbookS = ExcelApp.Workbooks;
                // An existing file must already contain a sheet named "Summary"; only a new file
                // gets one created here.
                if (System.IO.File.Exists(ExcelFile))
                {
                    WorkBook = (Microsoft.Office.Interop.Excel.Workbook)WorkbookS.Open(ExcelFile, //Filename 
                    Type.Missing,   //UpdateLinks 
                    Type.Missing, //ReadOnly 
                    Type.Missing, //Format 
                    Type.Missing, //Password 
                    Type.Missing, //WriteResPassword 
                    Type.Missing, //IgnoreReadOnlyRecommended 
                    Type.Missing, //Origin 
                    Type.Missing, //Delimiter 
                    Type.Missing, //Editable 
                    Type.Missing, //Notify 
                    Type.Missing, //Converter 
                    Type.Missing, //AddToMru 
                    Type.Missing, //Local 
                    Type.Missing);//CorruptLoad 

                    try
                    {
                        // Throws when every name already has a sheet, which moves control to the
                        // catch below without adding any sheet.
                        NeedReName = CompareSheetName(WorkBook, WorksheetIDArray);
                        Worksheet = (Microsoft.Office.Interop.Excel.Worksheet)WorkBook.Worksheets[WorkBook.Worksheets.Count];
                        // Adds NeedReName.Length blank sheets after the current last sheet.
                        WorkBook.Worksheets.Add(Type.Missing, Worksheet, NeedReName.Length, Type.Missing);
                        // The index passed is that of the last sheet before the addition. For a
                        // workbook with 3 sheets and 2 missing names, Count becomes 5 and 5 - 2 =
                        // 3, while the new sheets sit at 4 and 5.
                        SheetReName(WorkBook, NeedReName, WorkBook.Worksheets.Count - NeedReName.Length);
                        Worksheet = (Microsoft.Office.Interop.Excel.Worksheet)WorkBook.Worksheets["Summary"];
                        // Names are written with "row" and titles with "column" from the same
                        // StartCell, so they run in two directions away from it.
                        WriteStringArrayToExcel(Worksheet, StartCell, WorksheetIDArray, "row", true);
                        WriteStringArrayToExcel(Worksheet, StartCell, TitleString, "column", true);
                        WriteStringArrayToExcelMutisheet(WorkBook.Worksheets, StartCell, TitleString, "row", true);

                    }
                    catch
                    {
                        // Reached when CompareSheetName throws because no sheet is missing, or
                        // when any step above fails; headers are then rewritten on the existing
                        // sheets. An exception here, such as having no "Summary" sheet, goes to
                        // the outer catch.
                        Worksheet = (Microsoft.Office.Interop.Excel.Worksheet)WorkBook.Worksheets["Summary"];
                        WriteStringArrayToExcel(Worksheet, StartCell, WorksheetIDArray, "row", true);
                        WriteStringArrayToExcel(Worksheet, StartCell, TitleString, "column", true);
                        WriteStringArrayToExcelMutisheet(WorkBook.Worksheets, StartCell, TitleString, "row", true);
                    }
                }
                else
                {
                    // Set before Add so the new workbook starts with a single sheet, which becomes
                    // "Summary"; the setting stays on this Application.
                    ExcelApp.SheetsInNewWorkbook = 1;
                    WorkBook = (Microsoft.Office.Interop.Excel.Workbook)WorkbookS.Add(Type.Missing);
                    Worksheet = (Microsoft.Office.Interop.Excel.Worksheet)WorkBook.Worksheets[1];
                    Worksheet.Name = "Summary";
                    WorkBook.Worksheets.Add(Type.Missing, Worksheet, WorksheetIDArray.Length, Type.Missing);
                    // Start index 1 is the Summary sheet, matching the existing-file branch, where
                    // the index passed is also the sheet just before the new ones.
                    SheetReName(WorkBook, WorksheetIDArray, 1);

                    Worksheet = (Microsoft.Office.Interop.Excel.Worksheet)WorkBook.Worksheets["Summary"];
                    WriteStringArrayToExcel(Worksheet, StartCell, WorksheetIDArray, "row", true);
                    WriteStringArrayToExcel(Worksheet, StartCell, TitleString, "column", true);
                    WriteStringArrayToExcelMutisheet(WorkBook.Worksheets, StartCell, TitleString, "row", true);

                    // Saved with no read-only recommendation and no backup, and added to the
                    // recently used file list.
                    WorkBook.SaveAs(ExcelFile,
                    Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook,
                    Type.Missing,
                    Type.Missing,
                    false,
                    false,
                    Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
                    Microsoft.Office.Interop.Excel.XlSaveConflictResolution.xlUserResolution,
                    true,
                    Type.Missing, Type.Missing, Type.Missing);

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                ExcelApp.UserControl = false;
                try
                {
                    // For a new file this saves again to the path SaveAs just used; for an opened
                    // file it is the only save.
                    if (WorkBook != null) WorkBook.Save();
                }
                finally
                {
                    WorkbookS.Close();
                    ExcelApp.Quit();
                    WorkbookS = null;
                    ExcelApp = null;
                    _CleanExcel(PS);
                }
            }
        }
    }
}
