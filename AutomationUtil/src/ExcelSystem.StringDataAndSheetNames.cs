/*
 * Writes string data into, and recolors cells of, existing Excel workbooks through COM automation,
 * and renames or fills sheets of a workbook the caller already holds. The three file-based methods
 * follow one order: snapshot the running Excel processes, start a hidden Excel instance, open the
 * file, pick a sheet, write, then in finally save, close, quit and pass the snapshot to
 * _CleanExcel. The two string writers may first save a copy under a new name in the source's
 * folder, so their writes and the final save land in that copy. SheetReName and
 * WriteStringArrayToExcelMutisheet work on live workbook objects and do not open, save or close
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Diagnostics;



namespace AutomationUtil
{
    public partial class ExcelSystem
    {
        //----------------寫字串陣列數據到指定的excel檔案-----------------------------
        public static void WriteStringDatatoExcel(string ExcelFile, object WorksheetID, string StartCell, string[] StringData,string ExcelNewName)
        {
            // COM references held for the whole call; the finally block checks which of them were
            // set before any failure to decide what to save and close.
            Microsoft.Office.Interop.Excel.Application ExcelApp = null;
            Microsoft.Office.Interop.Excel.Workbooks ExcelBooks = null;
            Microsoft.Office.Interop.Excel.Workbook ExcelBook = null;//指定檔案名稱
            Microsoft.Office.Interop.Excel.Worksheet ExcelWorksheet = null;
            Microsoft.Office.Interop.Excel.Range ExcelRange = null;
            Microsoft.Office.Interop.Excel.Range RangeTmp = null;
            Process[] processes = null; //執行緒計數用
            // Receives the two numbers from _ConvertStartCellToIntArray that shift the per-item
            // cell offsets in the loop.
            int[] IntArrayTmp = { 0, 0 };
            // Number of items actually written, capped at 40.
            int TmpSetCount = 0;


            try
            {
                //放在這裡就好，防止crash 後，下次開啟excel，但是取到的process其實是之前的excel process 而不是新開的process
                processes = Process.GetProcessesByName("Excel"); //取得現在的excel process
                //開啟該excel檔案
                ExcelApp = new Microsoft.Office.Interop.Excel.Application() as Microsoft.Office.Interop.Excel.Application;//設定Application物件
                ExcelApp.Visible = false;
                ExcelBooks = ExcelApp.Workbooks;
                // Every optional argument is Type.Missing, so Excel's defaults apply; if opening
                // throws, the finally block still quits the instance.
                ExcelBook = ExcelBooks.Open(ExcelFile, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);



                //指定要寫入的sheet與指定位置
                if (WorksheetID is string)
                {
                    ExcelWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)ExcelBook.Worksheets[(string)WorksheetID];
                }
                if (WorksheetID is int)
                {
                    ExcelWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)ExcelBook.Worksheets[(int)WorksheetID];
                }
                // This lookup passes WorksheetID as the raw object and runs for any type, so it
                // sets the sheet used below; a sheet name or a 1-based index both work as a
                // Worksheets key.
                ExcelWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)ExcelBook.Worksheets[WorksheetID];


                // SaveAs runs only when the file's own name is not already the new name.
                // After it, the open workbook is the new file, so the Save in finally writes to
                // the new name and leaves the source file as it was opened.
                if (Path.GetFileName(ExcelFile.Replace('\\', '/')) != ExcelNewName)
                     ExcelBook.SaveAs(ExcelBook.Path + "\\" + ExcelNewName, ExcelNewName.EndsWith(".xlsx") ? Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook : Microsoft.Office.Interop.Excel.XlFileFormat.xlWorkbookNormal, Type.Missing, Type.Missing, false, false, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Microsoft.Office.Interop.Excel.XlSaveConflictResolution.xlLocalSessionChanges, false, Type.Missing, Type.Missing, false);
                
                // A one-cell range at StartCell is the origin for the relative Cells indexing in
                // the loop.
                ExcelRange = ExcelWorksheet.Range[StartCell, StartCell];
                // At most the first 40 items are written; for 55 items, TmpSetCount is 40 and
                // items 40 to 54 are dropped.
                if (StringData.Length > 40)
                    TmpSetCount = 40;
                else
                    TmpSetCount = StringData.Length;
                // The resize is one row by TmpSetCount columns, but Cells indexes are relative to
                // the top-left corner and may fall outside it, so the resize does not bound where
                // the loop writes.
                ExcelRange = ExcelRange.Resize[1, TmpSetCount];
                IntArrayTmp = _ConvertStartCellToIntArray(StartCell);
                for (int i = 0; i < TmpSetCount ; i++)
                {
                    // Item i goes to row i + 2 - IntArrayTmp[1] and column 2 - IntArrayTmp[0]
                    // relative to StartCell, counted from 1; if both values were 1, item 0 would
                    // land on StartCell and each later item one row further down the same column.
                    RangeTmp = ExcelRange.Range[ExcelRange.Cells[i + 2 - IntArrayTmp[1], 2 - IntArrayTmp[0]], ExcelRange.Cells[i + 2 - IntArrayTmp[1], 2 - IntArrayTmp[0]]];
                    RangeTmp.Value2 = StringData[i];
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //關閉指定excel檔案
                if (ExcelApp != null)
                    ExcelApp.UserControl = false;
                // Save sits in its own try so Close, Quit and the process cleanup still run if
                // saving throws.
                try
                {
                    if (ExcelBook != null)
                        ExcelBook.Save();//會有要求是否存檔的訊息，詢問是否存檔，使用Save()
                }
                finally
                {
                    // Workbooks.Close closes every workbook open in this instance, and Quit then
                    // ends the instance.
                    if (ExcelBooks != null)
                        ExcelBooks.Close();
                    if (ExcelApp != null)
                        ExcelApp.Quit();
                    // Cleared before _CleanExcel, which receives the process list captured before
                    // this Excel instance started.
                    ExcelBooks = null;
                    ExcelApp = null;

                    //釋放第二次開啟的EXCEL PROCESS
                    _CleanExcel(processes);
                }
            }
        }


        /// <summary>
        /// Same open, optional SaveAs, write and save sequence as WriteStringDatatoExcel, but with
        /// no 40-item cap and with entries equal to "skip" left unwritten.
        /// </summary>
        public static void WriteListStringDatatoExcel(string ExcelFile, object WorksheetID, string StartCell, List<string> ListStringData, string ExcelNewName)
        {
            Microsoft.Office.Interop.Excel.Application ExcelApp = null;
            Microsoft.Office.Interop.Excel.Workbooks ExcelBooks = null;
            Microsoft.Office.Interop.Excel.Workbook ExcelBook = null;//指定檔案名稱
            Microsoft.Office.Interop.Excel.Worksheet ExcelWorksheet = null;
            Microsoft.Office.Interop.Excel.Range ExcelRange = null;
            Microsoft.Office.Interop.Excel.Range RangeTmp = null;
            Process[] processes = null; //執行緒計數用
            int[] IntArrayTmp = { 0, 0 };


            try
            {
                //放在這裡就好，防止crash 後，下次開啟excel，但是取到的process其實是之前的excel process 而不是新開的process
                processes = Process.GetProcessesByName("Excel"); //取得現在的excel process

                //開啟該excel檔案
                ExcelApp = new Microsoft.Office.Interop.Excel.Application() as Microsoft.Office.Interop.Excel.Application;//設定Application物件
                ExcelApp.Visible = false;
                
                
                ExcelBooks = ExcelApp.Workbooks;
                ExcelBook = ExcelBooks.Open(ExcelFile, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                

                //指定要寫入的sheet與指定位置
                if (WorksheetID is string)
                {
                    ExcelWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)ExcelBook.Worksheets[(string)WorksheetID];
                }
                if (WorksheetID is int)
                {
                    ExcelWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)ExcelBook.Worksheets[(int)WorksheetID];
                }
                // Reassigns the sheet from the raw object whatever its type, as in the
                // string-array version.
                ExcelWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)ExcelBook.Worksheets[WorksheetID];



                // Compares only the file-name part of ExcelFile, after turning backslashes into
                // slashes, with ExcelNewName; equal names mean the source file itself is written
                // and saved.
                if (Path.GetFileName(ExcelFile.Replace('\\', '/')) != ExcelNewName)
                    ExcelBook.SaveAs(ExcelBook.Path + "\\" + ExcelNewName, ExcelNewName.EndsWith(".xlsx") ? Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook : Microsoft.Office.Interop.Excel.XlFileFormat.xlWorkbookNormal, Type.Missing, Type.Missing, false, false, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, Microsoft.Office.Interop.Excel.XlSaveConflictResolution.xlLocalSessionChanges, false, Type.Missing, Type.Missing, false);

                ExcelRange = ExcelWorksheet.Range[StartCell, StartCell];
                // The resize width follows the list count with no upper limit.
                ExcelRange = ExcelRange.Resize[1, ListStringData.Count];
                IntArrayTmp = _ConvertStartCellToIntArray(StartCell);
                for (int i = 0; i < ListStringData.Count; i++)
                {
                    // A "skip" entry leaves its cell as it is but still uses its row, so later
                    // entries keep their positions; for ["a", "skip", "c"] the second cell keeps
                    // its old value. The match is exact and case-sensitive.
                    if (ListStringData[i] != "skip")
                    {
                        RangeTmp = ExcelRange.Range[ExcelRange.Cells[i + 2 - IntArrayTmp[1], 2 - IntArrayTmp[0]], ExcelRange.Cells[i + 2 - IntArrayTmp[1], 2 - IntArrayTmp[0]]];
                        RangeTmp.Value2 = ListStringData[i];
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //關閉指定excel檔案
                if (ExcelApp != null)
                    ExcelApp.UserControl = false;
                try
                {
                    if (ExcelBook != null)
                        ExcelBook.Save();//會有要求是否存檔的訊息，詢問是否存檔，使用Save()
                }
                finally
                {
                    if (ExcelBooks != null)
                        ExcelBooks.Close();
                    if (ExcelApp != null)
                        ExcelApp.Quit();
                    ExcelBooks = null;
                    ExcelApp = null;
                    _CleanExcel(processes);
                }
            }
        }


        /// <summary>
        /// Opens the file in place, with no rename, and sets font color indexes on a grid of cells
        /// from "0" and "1" flags; cell text is not changed.
        /// </summary>
        public static void ChangeColorArrayDataToExcel(string ExcelFile, object WorksheetID, string StartCell, List<string[]> ListStringData)
        {
            Microsoft.Office.Interop.Excel.Application ExcelApp = null;
            Microsoft.Office.Interop.Excel.Workbooks ExcelBooks = null;
            Microsoft.Office.Interop.Excel.Workbook ExcelBook = null;   //指定檔案名稱
            Microsoft.Office.Interop.Excel.Worksheet ExcelWorksheet = null;
            Microsoft.Office.Interop.Excel.Range ExcelRange = null;
            Microsoft.Office.Interop.Excel.Range RangeTmp = null;
            Process[] processes = null; //執行緒計數用
            int[] IntArrayTmp = { 0, 0 };



            try
            {
                //放在這裡就好，防止crash 後，下次開啟excel，但是取到的process其實是之前的excel process 而不是新開的process
                processes = Process.GetProcessesByName("Excel"); //取得現在的excel process

                //開啟該excel檔案
                ExcelApp = new Microsoft.Office.Interop.Excel.Application() as Microsoft.Office.Interop.Excel.Application;//設定Application物件
                ExcelApp.Visible = false;
                ExcelBooks = ExcelApp.Workbooks;
                ExcelBook = ExcelBooks.Open(ExcelFile, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);


                //指定要寫入的sheet與指定位置
                if (WorksheetID is string)
                {
                    ExcelWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)ExcelBook.Worksheets[(string)WorksheetID];
                }
                if (WorksheetID is int)
                {
                    ExcelWorksheet = (Microsoft.Office.Interop.Excel.Worksheet)ExcelBook.Worksheets[(int)WorksheetID];
                }

                // No raw-object lookup follows here, so a WorksheetID that is neither string nor
                // int leaves ExcelWorksheet null and this line throws; the finally block still
                // saves and closes.
                ExcelRange = ExcelWorksheet.Range[StartCell, StartCell];
                // The grid is ListStringData[0].Length rows by ListStringData.Count columns; an
                // empty list throws here, and each later array must be at least as long as the
                // first or the inner index throws.
                ExcelRange = ExcelRange.Resize[ListStringData[0].Length, ListStringData.Count];
                IntArrayTmp = _ConvertStartCellToIntArray(StartCell);
                // Each list entry is one column and each array position one row: flag [i][j] maps
                // to row j + 2 - IntArrayTmp[1] and column i + 2 - IntArrayTmp[0] from StartCell.
                for (int j = 0; j < ListStringData[0].Length; j++)
                {
                    for (int i = 0; i < ListStringData.Count; i++)
                    {
                        //0表示NO是正常的，點閥次數為0，try error
                        if (ListStringData[i][j] == "0" )
                        {
                            // Value "0" sets palette index 7; a value other than "0" or "1" leaves
                            // the font as it is.
                            RangeTmp = ExcelRange.Range[ExcelRange.Cells[j + 2 - IntArrayTmp[1], i + 2 - IntArrayTmp[0]], ExcelRange.Cells[j + 2 - IntArrayTmp[1], i + 2 - IntArrayTmp[0]]];
                            RangeTmp.Font.ColorIndex = 7;//表示正常
                        }
                        
                        //FAIL表示在此try時點閥次數為1，因為點第1次 就回FAIL estlatch_errror
                        if (ListStringData[i][j] == "1")
                        {
                            // Value "1" sets palette index 2; only exact strings match, so " 1" or
                            // "01" is left alone.
                            RangeTmp = ExcelRange.Range[ExcelRange.Cells[j + 2 - IntArrayTmp[1], i + 2 - IntArrayTmp[0]], ExcelRange.Cells[j + 2 - IntArrayTmp[1], i + 2 - IntArrayTmp[0]]];
                            RangeTmp.Font.ColorIndex = 2;//表示失敗
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //關閉指定excel檔案
                if (ExcelApp != null)
                    ExcelApp.UserControl = false;
                try
                {
                    if (ExcelBook != null)
                        ExcelBook.Save();//會有要求是否存檔的訊息，詢問是否存檔，使用Save()
                }
                finally
                {
                    if (ExcelBooks != null)
                        ExcelBooks.Close();
                    if (ExcelApp != null)
                        ExcelApp.Quit();
                    ExcelBooks = null;
                    ExcelApp = null;
                    _CleanExcel(processes);
                }
            }
        }


        //修改Sheet名稱
        public static void SheetReName(Microsoft.Office.Interop.Excel.Workbook WorkBook, string[] WorksheetIDArray ,int Skew)
        {
            Microsoft.Office.Interop.Excel.Worksheet worksheet = null;
            int NonameTable = 1;

            for (int i = 0; i < WorksheetIDArray.Length; i++)
            {
                // Name i goes to the sheet at 1-based position i + Skew + 1, so Skew 0 starts at
                // the first sheet and Skew 1 leaves the first sheet untouched; a position past the
                // sheet count throws out of the method because this lookup is outside the try.
                worksheet = (Microsoft.Office.Interop.Excel.Worksheet)WorkBook.Worksheets[i + Skew + 1];
                try
                {
                    // Only an exact empty string counts as missing.
                    if (WorksheetIDArray[i] != "") 
                    {
                        worksheet.Name = WorksheetIDArray[i];
                    }
                    else
                    {
                        LogSystem.WriteLogLine(mLogFilePath, TraceLevel.Error, "    --> Sheet Name is missing");
                        // Placeholder names share one counter with the failure path below, so they
                        // come out Missing1, Missing2 and so on, in the order they occur, with no
                        // repeats within one call.
                        // The counter moves on before the rename, so a failed placeholder is
                        // not tried again in the catch below.
                        worksheet.Name = "Missing" + Convert.ToString(NonameTable++);
                    }                    
                }
                catch (Exception ex)
                {
                    // For names ["A", "", "B"] with Skew 1, sheets 2, 3 and 4 become A, Missing1
                    // and B; if renaming to B failed, sheet 4 would get Missing2.
                    LogSystem.WriteLogLine(mLogFilePath, TraceLevel.Error, "    --> Set Sheet Name Error: " + ex);
                    // This fallback rename is not guarded; if Excel rejects it too, the exception
                    // leaves the method and later names are not applied.
                    worksheet.Name = "Missing" + Convert.ToString(NonameTable);
                    NonameTable++;
                }
            }
        }


		/// <summary>
		/// Applies WriteStringArrayToExcel to each sheet from the second to the last; Sheets is
		/// indexed from 1, so starting at 2 skips the first sheet, and a workbook with one sheet
		/// gets no writes.
		/// </summary>
		public static void WriteStringArrayToExcelMutisheet(Microsoft.Office.Interop.Excel.Sheets WorkSheets,
            string StartCell, string[] ArrayData, string Method, bool FontBold )
        {
            for (int i = 2; i <= WorkSheets.Count; i++)
            {
                // Every sheet gets the same StartCell, data, Method and FontBold.
                WriteStringArrayToExcel((Microsoft.Office.Interop.Excel.Worksheet)WorkSheets[i], StartCell, ArrayData, Method, FontBold);
            }
        }
    }
}
