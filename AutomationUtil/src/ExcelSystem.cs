/*
 * Reads cell values from Excel workbooks into string arrays and writes a string array back into a
 * sheet, by driving a hidden Excel instance through COM interop. Every public read or write
 * follows the same sequence: snapshot the running Excel processes, create a hidden Application,
 * open the workbook, pick a worksheet by name or 1-based index, and take a Range from a start and
 * end cell or a start cell plus a size. In the finally block each one closes the workbooks, quits
 * Excel, and passes the snapshot to _CleanExcel, which kills Excel processes that were not running
 * before. Cell values come back as a 1-based object[,] that _GetValueArray normalises and
 * _GetSafeString turns into strings with null read as "". ReadValueByKeys reads a table through
 * ReadDataFromExcel and looks up a value beside a row key and a column key.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace AutomationUtil
{
    /// <summary>
    /// Provide some basic method to operate excel file
    /// </summary>
    /// <example>
    ///     using AutomationUtil;
    ///     
    ///     static void Main(string[] args)
    ///     {
    ///     string[,] aa = new string[,]{ { "a", "bb", "cc" }, { "d", "e", "f" }, { "g", "h", "i" } };
    ///     ExcelSystem.WriteArrayDataToExcel(@"D:\Application Data\a.xls", "CustomerDB", "B5", aa);
    ///     }  
    /// </example>
    public partial class ExcelSystem
    {
        /// <summary>
        /// 將起始格轉換為int[] 0：col 1：row
        /// </summary>
        /// <param name="StartCell"></param>
        /// <returns></returns>
        private static int[] _ConvertStartCellToIntArray(string StartCell )
        {
            // Splits an A1-style reference at the first character that sorts below 'A', which for
            // a reference is the first digit. The letters before it are read as a base-26 column
            // number and the rest is parsed as the row. For "B5" the split is at index 1, the
            // column is 'B'-'A'+1 = 2 and the row is 5, giving {2, 5}.
            int[] intStartCell=new int[2];
            for ( int int_i=0; int_i<StartCell.Length ;int_i++)
            {
                // Digits sort below 'A' and letters of either case do not, so this test finds
                // where the column letters end. Lowercase letters pass the test and are uppercased
                // before they are used below.
                if (Convert.ToInt32(StartCell[int_i]) < Convert.ToInt32('A'))
                {
                    char[] chrCol;
                    chrCol = StartCell.ToUpper( ).ToCharArray(0,int_i);
                    for (int int_j = 0 ; int_j < int_i; int_j++)
                    {
                        // Accumulates the letters with A=1 through Z=26, so "AA" gives 26*1+1 = 27
                        // and "AB" gives 28.
                        intStartCell[0] = 26*intStartCell[0]+Convert.ToInt32(chrCol[int_j])-Convert.ToInt32('A')+1;
                    }
                    // Everything from the first digit to the end is parsed as the row. A character
                    // such as '$' also sorts below 'A', so "$A$1" would split at index 0 and
                    // Convert.ToInt32 would throw on "$A$1".
                    intStartCell[1] = Convert.ToInt32((StartCell).Substring(int_i));	
                    break;
                }
            }
            // A reference that contains no character below 'A', such as "AA", never reaches the
            // break, so {0, 0} is returned.
            return intStartCell;
        }

        /// <summary>
        /// 清掉剛用 UFTWrapper 開的 Excel process
        /// </summary>
        /// <param name="OriExcelProcesses">紀錄原本system既有的excel process</param>
        private static void _CleanExcel(Process[] OriExcelProcesses)
        {
            // Lists the Excel processes running now and keeps each one whose Id is missing from
            // the snapshot taken before the hidden instance was created.
            Process[] ps = Process.GetProcessesByName("Excel");
            List<Process> psNewOpen = new List<Process>();
            bool blnIsNew;
            foreach (Process newProcess in ps)
            {
                blnIsNew = true;
                foreach (Process p in OriExcelProcesses)
                {
                    // Processes are matched by Id only, so the comparison does not depend on the
                    // Process objects being the same instances.
                    if (p.Id == newProcess.Id)
                    {
                        blnIsNew = false;
                        break;
                    }
                }
                if (blnIsNew)
                {
                    psNewOpen.Add(newProcess);
                }
            }

            // Kills every process that was not in the snapshot. This includes any Excel that
            // someone else started while the call was running, not only the instance created here.
            foreach (Process p in psNewOpen)
            {
                // A process that has exited since the listing needs no Kill.
                try
                {
                    p.Kill();
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// 讀取input進來的object，如果此object等於null則回傳""，否則回傳input.ToString()。因為excel讀進來的值可能會是null。
        /// </summary>
        /// <param name="InputObj">欲讀取object</param>
        /// <returns></returns>
        private static string _GetSafeString(object InputObj)
        {
            if (InputObj != null)
                return InputObj.ToString();
            else
                return "";
        }

        /// <summary>
        /// Excel gives one cell's value as a single object and several cells' values as a 1-based
        /// object[,]; a single value is returned here as a 1-based 1x1 array.
        /// </summary>
        private static object[,] _GetValueArray(object Value)
        {
            if (Value is object[,])
                return (object[,])Value;
            // Lower bounds of {1, 1} let the callers index the result with [i + 1, j + 1] whether
            // Excel returned one value or an array.
            object[,] valueArray = (object[,])Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 });
            valueArray[1, 1] = Value;
            return valueArray;
        }

        /// <summary>
        /// 讀取單一欄位但多組RECORD的EXCEL的資料
        /// </summary>
        /// <param name="ExcelFile">部份路徑使用相對路徑是以指令碼存在所在之路徑為基準，另外部份路徑使用絕對路徑時建議使用UFT內建之Environment尋找目標路徑</param>
        /// <param name="WorksheetID">有可能是sheet的名字或sheet的index</param>
        /// <param name="StartCell">需讀取資料的範圍，起始位置為整個Excel File的第一個cell左上角的位置(注意如果該Excel資料有開Freezed窗格，會導致資料屬於不同範圍，盡量避免凍結窗格)</param>
        /// <param name="EndCell">需讀取資料的範圍，結束位置為整個Excel File的第一個cell左上角的位置(注意如果該Excel資料有開Freezed窗格，會導致資料屬於不同範圍，盡量避免凍結窗格)</param>
        /// <returns>Single column data</returns>
        public static string[] ReadOneColumn(string ExcelFile, object WorksheetID, string StartCell, string EndCell)
        {
            // Opens the workbook in a hidden Excel, reads the given range, and returns one string
            // for each row of the first column of that range. Empty cells come back as "".
            Microsoft.Office.Interop.Excel.Application xlsApp = null;
            Microsoft.Office.Interop.Excel.Workbooks xlsAllbooks = null;
            Microsoft.Office.Interop.Excel.Workbook xlsBook = null;
            Microsoft.Office.Interop.Excel.Worksheet xlsSheet = null;
            Microsoft.Office.Interop.Excel.Range xlsRange = null;
            object[,] valueReadFromRange = null;
            //存放從Excel讀出的資料
            string[] valueArray = null;
            Process[] originalExcelProcesses = null;

            try
            {
                // The snapshot must be taken before the Application is created. Otherwise the new
                // instance would be in it and _CleanExcel would leave it running.
                originalExcelProcesses = Process.GetProcessesByName("Excel");
                // Creates the COM class registered under this CLSID and casts it to the interop
                // Application interface, which starts a new Excel process.
                xlsApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                // Keeps the instance hidden, because it is driven only through code.
                xlsApp.Visible = false;
                xlsAllbooks = xlsApp.Workbooks;
                // Only the file name is passed. Type.Missing fills each of the 14 optional Open
                // parameters so that Excel uses its own defaults.
                xlsBook = xlsAllbooks.Open(ExcelFile,
                                               Type.Missing,
                                               Type.Missing,
                                               Type.Missing,
                                               Type.Missing,
                                               Type.Missing,
                                               Type.Missing,
                                               Type.Missing,
                                               Type.Missing,
                                               Type.Missing,
                                               Type.Missing,
                                               Type.Missing,
                                               Type.Missing,
                                               Type.Missing,
                                               Type.Missing);

                //判斷WorksheetID的型態，使用default property取得sheet
                if (WorksheetID is string)
                    xlsSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlsBook.Worksheets[(string)WorksheetID];
                // WorksheetID must be a string (sheet name) or an int (1-based index). For any
                // other type xlsSheet stays null and the get_Range call below throws, which sends
                // control to catch and finally.
                if (WorksheetID is int)
                    xlsSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlsBook.Worksheets[(int)WorksheetID];

                // get_Range(StartCell, EndCell) spans the rectangle between the two corners.
                xlsRange = xlsSheet.get_Range(StartCell, EndCell);

                // Separate strings mean a multi-cell range, whose Value Excel returns as a 1-based
                // object[,]. Equal strings mean a single cell, whose Value is one object.
                if (StartCell != EndCell)//起始欄不是結尾欄時，range=(多格)
                {
                    // Only column 1 of the range is read. For the range A1:C3 the result holds A1,
                    // A2 and A3, and columns B and C are ignored.
                    valueReadFromRange = (object[,])xlsRange.Value;
                    valueArray = new string[valueReadFromRange.GetLength(0)];
                    for (int int_i = 0; int_i < valueArray.Length; int_i++)
                        valueArray[int_i] = _GetSafeString(valueReadFromRange[int_i + 1, 1]);
                }
                else//起始欄=結尾欄時
                {
                    valueArray = new string[1];
                    // A single cell gives a one-element array, or [""] if the cell is empty.
                    valueArray[0] = _GetSafeString(xlsRange.Value);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                //關閉Excel
                if (xlsApp != null) xlsApp.UserControl = false;
                // Marked as saved before Close, so the workbook closes without a save prompt that
                // would block the hidden instance, and the file read is left as it was.
                if (xlsBook != null) xlsBook.Saved = true;
                // Closes all workbooks before Quit so that Excel has nothing open when it shuts
                // down. Each call is guarded, because the failure may have happened before these
                // objects were created.
                if (xlsAllbooks != null) xlsAllbooks.Close();
                if (xlsApp != null) xlsApp.Quit();
                xlsAllbooks = null;
                xlsApp = null;
                // Runs even when the read failed, so that no hidden Excel is left behind. Excel
                // processes that appeared after the snapshot, including the one just quit, are
                // killed.
                _CleanExcel(originalExcelProcesses);
            }

            return valueArray;
        }
        /// <summary>
        /// 讀取單一欄位但多組RECORD的EXCEL的資料
        /// </summary>
        /// <param name="ExcelFile">部份路徑使用相對路徑是以指令碼存在所在之路徑為基準，另外部份路徑使用絕對路徑時建議使用UFT內建之Environment尋找目標路徑</param>
        /// <param name="WorksheetName">Worksheet名稱</param>
        /// <param name="StartCell">需讀取資料的範圍，起始位置為整個Excel File的第一個cell左上角的位置(注意如果該Excel資料有開Freezed窗格，會導致資料屬於不同範圍，盡量避免使用凍結窗格)</param>
        /// <param name="EndCell">需讀取資料的範圍，結束位置為整個Excel File的第一個cell左上角的位置(注意如果該Excel資料有開Freezed窗格，會導致資料屬於不同範圍，盡量避免使用凍結窗格)</param>
        /// <returns>Single column data</returns>
        public static string[] ReadOneColumn(string ExcelFile, string WorksheetName, string StartCell, string EndCell)
        {
            // The cast to object is needed. Without it, overload resolution would pick this string
            // overload again and the call would recurse until the stack overflows.
            return ReadOneColumn(ExcelFile, (object)WorksheetName, StartCell, EndCell);
        }

        /// <summary>
        /// 讀取單一欄位但多組RECORD的EXCEL的資料
        /// </summary>
        /// <param name="ExcelFile">部份路徑使用相對路徑是以指令碼存在所在之路徑為基準，另外部份路徑使用絕對路徑時建議使用UFT內建之Environment尋找目標路徑</param>
        /// <param name="WorksheetIndex">Worksheet位於Excel內的位置，由左側第1開始</param>
        /// <param name="StartCell">需讀取資料的範圍，起始位置為整個Excel File的第一個cell左上角的位置(注意如果該Excel資料有開Freezed窗格，會導致資料屬於不同範圍，盡量避免使用凍結窗格)</param>
        /// <param name="EndCell">需讀取資料的範圍，結束位置為整個Excel File的第一個cell左上角的位置(注意如果該Excel資料有開Freezed窗格，會導致資料屬於不同範圍，盡量避免使用凍結窗格)</param>
        /// <returns>Single column data</returns>
        public static string[] ReadOneColumn(string ExcelFile, int WorksheetIndex, string StartCell, string EndCell)
        {
            // The cast to object is needed for the same reason: it sends the int index to the
            // object overload instead of back to this method.
            return ReadOneColumn(ExcelFile, (object)WorksheetIndex, StartCell, EndCell);
        }

        /// <summary>
        /// 讀取一張EXCEL的資料
        /// 考量目的可能是想要將資料導入不同的資料庫資訊中，通常目標資料庫的欄位基本上會有數量限制(若要支援動態資料庫寫入，請自行處理時另行處理相關程式碼)
        /// 因此讀取表格時應該提供起始欄位與結束欄位來做為限制，以防泛用導致寫入資料庫出現其他錯誤
        /// 此資料亦有回傳行數與欄位數
        /// 關於起始欄與結束欄，大多使用於固定資料行，即起始與結束皆平齊，並且於目標欄位填入資料，若是目標有兩行則起始欄位結尾欄位要為4欄位
        /// 另外亦可類似非固定行數進行資料讀取，列如下圖使用(AAA,BBB)->(DDD,EEE)區塊圈起來，讀取出來大小會為3X2
        /// *******************
        /// * STATUS AAA BBB  *
        /// * xyz    c   cc   *
        /// * abc    e   dd   *
        /// * qwe    r   werf *
        /// * sdf    t   erew *
        /// *        DDD EEE *
        /// *******************
        ///  ReadDataFromExcel(FilePath, "工作表1", "AAA", "EEE");
        /// </summary>                                      
        /// <param name="ExcelFile">欲讀取的excel檔案路徑</param>
        /// <param name="WorksheetID">Worksheet位於Excel內的位置，由左側第1開始</param>
        /// <param name="StartCell">需讀取資料的範圍，起始位置為整個Excel File的第一個cell左上角的位置(注意如果該Excel資料有開Freezed窗格，會導致資料屬於不同範圍，盡量避免凍結窗格)</param>
        /// <param name="EndCell">需讀取資料的範圍，結束位置為整個Excel File的第一個cell左上角的位置</param>
        /// <returns>Multiple columns data</returns>
        public static string[,] ReadDataFromExcel(string ExcelFile, int WorksheetID, string StartCell, string EndCell)
        {
            // With both flags false nothing is trimmed, so the result has the full size of the
            // range between StartCell and EndCell.
            return ReadDataFromExcel(ExcelFile, WorksheetID, StartCell, EndCell, false, false);
        }
        /// <summary>
        /// use row and column count to specify range
        /// </summary>
        /// <param name="ExcelFile">excel file path</param>
        /// <param name="WorksheetID"> The position of Worksheet in Excel, counted from 1 at the leftmost side.</param>
        /// <param name="StartCell">The range of data needed to be read. The staring location is the left-up corner of the first cell, in Excel column letter + the row number format. E.g. A1,C2,D3</param>
        /// <param name="RowCount">Row counts</param>
        /// <param name="ColumnCount">Column counts</param>
        /// <returns></returns>
        public static string[,] ReadDataFromExcel(string ExcelFile, int WorksheetID, string StartCell, int RowCount, int ColumnCount)
        {
            // Reads a block of RowCount by ColumnCount cells whose top-left corner is StartCell,
            // and returns it as a 0-based string array. Empty cells come back as "".
            Microsoft.Office.Interop.Excel.Application xlsApp = null;
            Microsoft.Office.Interop.Excel.Workbooks xlsWorkBooks = null;
            Microsoft.Office.Interop.Excel.Workbook xlsBook = null;
            Microsoft.Office.Interop.Excel.Worksheet xlsSheet = null;
            Microsoft.Office.Interop.Excel.Range xlsRange = null;

            object[,] valueReadFromRange = null;
            //存放從Excel讀出的資料
            string[,] valueArray = null;
            Process[] originalExcelProcesses = null;

            try
            {
                originalExcelProcesses = Process.GetProcessesByName("Excel");
                xlsApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                xlsApp.Visible = false;
                xlsWorkBooks = xlsApp.Workbooks;
                xlsBook = xlsWorkBooks.Open(ExcelFile,
                                                Type.Missing,
                                                Type.Missing,
                                                Type.Missing,
                                                Type.Missing,
                                                Type.Missing,
                                                Type.Missing,
                                                Type.Missing,
                                                Type.Missing,
                                                Type.Missing,
                                                Type.Missing,
                                                Type.Missing,
                                                Type.Missing,
                                                Type.Missing,
                                                Type.Missing);


                //由於WorksheetID為int，所以直接轉int使用default property取得sheet
                xlsSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlsBook.Worksheets[WorksheetID];
                // The range starts as the single StartCell and get_Resize grows it down and to the
                // right. For StartCell "B2" with counts 3 and 2 it becomes B2:C4.
                xlsRange = xlsSheet.get_Range(StartCell, StartCell);
                xlsRange = xlsRange.get_Resize(RowCount, ColumnCount);
                // With RowCount and ColumnCount both 1 the value is a single object, which
                // _GetValueArray turns into a 1x1 array.
                valueReadFromRange = _GetValueArray(xlsRange.Value);

                // The result is sized from the requested counts. After Resize these equal the
                // dimensions Excel returns, so the loops below, which run over the returned array,
                // fill every element.
                valueArray = new string[RowCount, ColumnCount];
                for (int int_i = 0; int_i < valueReadFromRange.GetLength(0); int_i++)
                    for (int int_j = 0; int_j < valueReadFromRange.GetLength(1); int_j++)
                        valueArray[int_i, int_j] = _GetSafeString(valueReadFromRange[int_i + 1, int_j + 1]);

            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally
            {
                //關閉Excel
                if (xlsApp != null) xlsApp.UserControl = false;
                // Reading does not change the file. Marking the workbook as saved lets Close
                // finish without asking to save.
                if (xlsBook != null) xlsBook.Saved = true;
                if (xlsWorkBooks != null) xlsWorkBooks.Close();
                if (xlsApp != null) xlsApp.Quit();
                xlsWorkBooks = null;
                xlsApp = null;
                // Runs on success and on failure, so that the hidden instance does not stay
                // behind.
                _CleanExcel(originalExcelProcesses);
            }

            return valueArray;
        }
        /// <summary>
        /// 讀取一張EXCEL的資料
        /// 考量目的可能是想要將資料導入不同的資料庫資訊中，通常目標資料庫的欄位基本上會有數量限制(若要支援動態資料庫寫入，請自行處理時另行處理相關程式碼)
        /// 因此讀取表格時應該提供起始欄位與結束欄位來做為限制，以防泛用導致寫入資料庫出現其他錯誤
        /// 此資料亦有回傳行數與欄位數
        /// 關於起始欄與結束欄，大多使用於固定資料行，即起始與結束皆平齊，並且於目標欄位填入資料，若是目標有兩行則起始欄位結尾欄位要為4欄位
        /// 另外亦可類似非固定行數進行資料讀取，列如下圖使用(AAA,BBB)->(DDD,EEE)區塊圈起來，讀取出來大小會為3X2
        /// *******************
        /// * STATUS AAA BBB  *
        /// * xyz    c   cc   *
        /// * abc    e   dd   *
        /// * qwe    r   werf *
        /// * sdf    t   erew *
        /// *        DDD EEE *
        /// *******************
        ///  ReadDataFromExcel(FilePath, (Worksheet1), "AAA", "EEE");
        /// </summary>
        /// <param name="ExcelFile">欲讀取的excel檔案路徑</param>
        /// <param name="WorksheetID">Worksheet位於Excel內的位置，由左側第1開始</param>
        /// <param name="StartCell">需讀取資料的範圍，起始位置為整個Excel File的第一個cell左上角的位置(注意如果該Excel資料有開Freezed窗格，會導致資料屬於不同範圍，盡量避免凍結窗格)</param>
        /// <param name="EndCell">需讀取資料的範圍，結束位置為整個Excel File的第一個cell左上角的位置</param>
        /// <param name="ReadUntilEmptyRow">指定起始與結束範圍內，於起始欄位遇到第一個空字串的cell時，即停止讀取後面的資料(即使你後面的欄位還有資料)，預設為否</param>
        /// <returns>Multiple columns data</returns>
        public static string[,] ReadDataFromExcel(string ExcelFile, int WorksheetID, string StartCell, string EndCell, bool ReadUntilEmptyRow)
        {
            // Only empty rows are trimmed here; columns are always kept.
            return ReadDataFromExcel(ExcelFile, WorksheetID, StartCell, EndCell, ReadUntilEmptyRow, false);
        }

        /// <summary>
        /// 讀取一張EXCEL的資料
        /// 考量目的可能是想要將資料導入不同的資料庫資訊中，通常目標資料庫的欄位基本上會有數量限制(若要支援動態資料庫寫入，請自行處理時另行處理相關程式碼)
        /// 因此讀取表格時應該提供起始欄位與結束欄位來做為限制，以防泛用導致寫入資料庫出現其他錯誤
        /// 此資料亦有回傳行數與欄位數
        /// 關於起始欄與結束欄，大多使用於固定資料行，即起始與結束皆平齊，並且於目標欄位填入資料，若是目標有兩行則起始欄位結尾欄位要為4欄位
        /// 另外亦可類似非固定行數進行資料讀取，列如下圖使用(AAA,BBB)->(DDD,EEE)區塊圈起來，讀取出來大小會為3X2
        /// *******************
        /// * STATUS AAA BBB  *
        /// * xyz    c   cc   *
        /// * abc    e   dd   *
        /// * qwe    r   werf *
        /// * sdf    t   erew *
        /// *        DDD EEE *
        /// *******************
        ///  ReadDataFromExcel(FilePath, (Worksheet1), "AAA", "EEE");
        /// </summary>
        /// <param name="ExcelFile">欲讀取的excel檔案路徑</param>
        /// <param name="WorksheetID">Worksheet位於Excel內的位置，由左側第1開始</param>
        /// <param name="StartCell">需讀取資料的範圍，起始位置為整個Excel File的第一個cell左上角的位置</param>
        /// <param name="EndCell">需讀取資料的範圍，結束位置為整個Excel File的第一個cell左上角的位置</param>
        /// <param name="ReadUntilEmptyRow">指定起始與結束範圍內，於起始欄位遇到第一個空字串的cell時，即停止讀取後面的資料(即使你後面的欄位還有資料)，預設為否</param>
        /// <param name="ReadUntilEmptyCol">指定起始與結束範圍內，於起始欄位遇到第一個空字串的cell時，即停止讀取後面的資料(即使你後面的欄位還有資料)，預設為否</param>
        /// <returns>Multiple columns data</returns>
        public static string[,] ReadDataFromExcel(string ExcelFile, int WorksheetID, string StartCell, string EndCell, bool ReadUntilEmptyRow, bool ReadUntilEmptyCol)
        {
            // The TraceSystem is built from every argument, and the catch block below writes the
            // error message to it before rethrowing.
            using (TraceSystem trace = new TraceSystem("ExcelFile=" + ExcelFile + ", worksheetID=" + WorksheetID + ", StartCell=" + StartCell + ", EndCell=" + EndCell + ", ReadUntilEmptyRow=" + ReadUntilEmptyRow + ", ReadUntilEmptyCol=" + ReadUntilEmptyCol))
            {
                Microsoft.Office.Interop.Excel.Application xlsApp = null;
                Microsoft.Office.Interop.Excel.Workbooks xlsBooks = null;
                Microsoft.Office.Interop.Excel.Workbook xlsBook = null;
                Microsoft.Office.Interop.Excel.Worksheet xlsSheet = null;
                Microsoft.Office.Interop.Excel.Range xlsRange = null;

                object[,] valueReadFromRange = null;
                string[,] valueArray = null;
                string[,] valueArrayTemp = null;
                string[,] valueArrayFinal = null;
                Process[] originalExcelProcesses = null;

                string strTemp = "";
                int int_NoOfRow = 0;
                int int_NoOfCol = 0;

                try
                {
                    originalExcelProcesses = Process.GetProcessesByName("Excel");
                    xlsApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                    xlsApp.Visible = false;
                    xlsBooks = xlsApp.Workbooks;
                    xlsBook = xlsBooks.Open(ExcelFile,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing);

                    //由於WorksheetID為int，所以直接轉int使用default property取得sheet
                    xlsSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlsBook.Worksheets[WorksheetID];
                    xlsRange = xlsSheet.get_Range(StartCell, EndCell);
                    // A range of a single cell yields one value, which is wrapped into a 1x1 array
                    // so that the same loops work.
                    valueReadFromRange = _GetValueArray(xlsRange.Value);

                    valueArray = new string[valueReadFromRange.GetLength(0), valueReadFromRange.GetLength(1)];
                    // Starts as the full row count and is lowered only when ReadUntilEmptyRow
                    // finds an empty cell in the first column.
                    int_NoOfRow = valueReadFromRange.GetLength(0);
                    for (int int_i = 0; int_i < valueReadFromRange.GetLength(0); int_i++)
                    {
                        strTemp = _GetSafeString(valueReadFromRange[int_i + 1, 1]);
                        // Only the first column decides where the rows stop. A row with an empty
                        // first cell ends the read even if its other cells hold data.
                        if (ReadUntilEmptyRow && strTemp == "")
                        {
                            // Rows from the empty one onward are never copied and stay null in
                            // valueArray. For the range A1:C4 with A3 empty, the row count becomes
                            // 2.
                            int_NoOfRow = int_i;
                            break;
                        }
                        for (int int_j = 0; int_j < valueReadFromRange.GetLength(1); int_j++)
                        {
                            valueArray[int_i, int_j] = _GetSafeString(valueReadFromRange[int_i + 1, int_j + 1]);
                        }
                    }

                    // The second pass trims columns and uses the first row of the range
                    // (valueArray[0, j]) to decide where they stop.
                    valueArrayTemp = new string[valueArray.GetLength(0), valueArray.GetLength(1)];
                    int_NoOfCol = valueArray.GetLength(1);
                    for (int int_j = 0; int_j < valueArray.GetLength(1); int_j++)
                    {
                        // If the row pass stopped at row 0, valueArray[0, j] is null and reads as
                        // "". With ReadUntilEmptyCol also true the column count then becomes 0,
                        // and the result is an empty 0x0 array.
                        strTemp = _GetSafeString(valueArray[0, int_j]);
                        if (ReadUntilEmptyCol && strTemp == "")
                        {
                            int_NoOfCol = int_j;
                            break;
                        }
                        for (int int_i = 0; int_i < valueArray.GetLength(0); int_i++)
                        {
                            // Passing each cell through _GetSafeString again turns the null rows
                            // left by the row cut into "". Those rows are then dropped by the
                            // final copy.
                            valueArrayTemp[int_i, int_j] = _GetSafeString(valueArray[int_i, int_j]);
                        }
                    }

                    // The result is cut to the counted rows and columns. Continuing the example,
                    // A1:C4 with A3 empty and B1 empty, with both flags set, gives a 2x1 array
                    // holding A1 and A2.
                    valueArrayFinal = new string[int_NoOfRow, int_NoOfCol];
                    for (int int_i = 0; int_i < int_NoOfRow; int_i++)
                        for (int int_j = 0; int_j < int_NoOfCol; int_j++)
                            valueArrayFinal[int_i, int_j] = valueArrayTemp[int_i, int_j];
                }
                catch (Exception exc)
                {
                    // Logs the message before rethrowing. The finally block still closes Excel
                    // afterwards.
                    trace.WriteLine(exc.Message, TraceLevel.Error);
                    throw exc;
                }
                finally
                {
                    //關閉Excel
                    if (xlsApp != null) xlsApp.UserControl = false;
                    if (xlsBook != null) xlsBook.Saved = true;
                    // Closes all open workbooks, then quits the instance. Each step is guarded
                    // against the objects never having been created.
                    if (xlsBooks != null) xlsBooks.Close();
                    if (xlsApp != null) xlsApp.Quit();
                    xlsBooks = null;
                    xlsApp = null;
                    // Kills the Excel processes that were not in the snapshot, so that the hidden
                    // instance is gone once the method returns.
                    _CleanExcel(originalExcelProcesses);
                }

                return valueArrayFinal;
            } 
        }

        /// <summary>
        /// 讀取一張EXCEL的資料
        /// 考量目的可能是想要將資料導入不同的資料庫資訊中，通常目標資料庫的欄位基本上會有數量限制(若要支援動態資料庫寫入，請自行處理時另行處理相關程式碼)
        /// 因此讀取表格時應該提供起始欄位與結束欄位來做為限制，以防泛用導致寫入資料庫出現其他錯誤
        /// 此資料亦有回傳行數與欄位數
        /// 關於起始欄與結束欄，大多使用於固定資料行，即起始與結束皆平齊，並且於目標欄位填入資料，若是目標有兩行則起始欄位結尾欄位要為4欄位
        /// 另外亦可類似非固定行數進行資料讀取，列如下圖使用(AAA,BBB)->(DDD,EEE)區塊圈起來，讀取出來大小會為3X2
        /// *******************
        /// * STATUS AAA BBB  *
        /// * xyz    c   cc   *
        /// * abc    e   dd   *
        /// * qwe    r   werf *
        /// * sdf    t   erew *
        /// *        DDD EEE *
        /// *******************
        /// ReadDataFromExcel(FilePath, "工作表1", "AAA", "EEE", true, false);
        /// </summary>
        /// <param name="ExcelFile">欲讀取的excel檔案路徑</param>
        /// <param name="WorksheetName">Worksheet名稱</param>
        /// <param name="StartCell">需讀取資料的範圍，起始位置為整個Excel File的第一個cell左上角的位置</param>
        /// <param name="EndCell">需讀取資料的範圍，結束位置為整個Excel File的第一個cell左上角的位置</param>
        /// <param name="ReadUntilEmptyRow">指定起始與結束範圍內，於起始欄位遇到第一個空字串的cell時，即停止讀取後面的資料(即使你後面的欄位還有資料)，預設為否</param>
        /// <param name="ReadUntilEmptyCol">指定起始與結束範圍內，於第一列遇到第一個空字串的cell時，即停止讀取後面的欄位</param>
        /// <returns>Multiple columns data</returns>
        public static string[,] ReadDataFromExcel(string ExcelFile, string WorksheetName, string StartCell, string EndCell, bool ReadUntilEmptyRow, bool ReadUntilEmptyCol)
        {
            // Follows the same steps as the int overload above, except that the worksheet is
            // looked up by name.
            using (TraceSystem trace = new TraceSystem("ExcelFile=" + ExcelFile + ", WorksheetName=" + WorksheetName + ", StartCell=" + StartCell + ", EndCell=" + EndCell + ", ReadUntilEmptyRow=" + ReadUntilEmptyRow + ", ReadUntilEmptyCol=" + ReadUntilEmptyCol))
            {
                Microsoft.Office.Interop.Excel.Application xlsApp = null;
                Microsoft.Office.Interop.Excel.Workbooks xlsBooks = null;
                Microsoft.Office.Interop.Excel.Workbook xlsBook = null;
                Microsoft.Office.Interop.Excel.Worksheet xlsSheet = null;
                Microsoft.Office.Interop.Excel.Range xlsRange = null;

                object[,] valueReadFromRange = null;
                string[,] valueArray = null;
                string[,] valueArrayTemp = null;
                string[,] valueArrayFinal = null;
                Process[] originalExcelProcesses = null;

                string strTemp = "";
                int int_NoOfRow = 0;
                int int_NoOfCol = 0;

                try
                {
                    originalExcelProcesses = Process.GetProcessesByName("Excel");
                    xlsApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                    xlsApp.Visible = false;
                    xlsBooks = xlsApp.Workbooks;
                    xlsBook = xlsBooks.Open(ExcelFile,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing);

                    // Looks the sheet up by its tab name. A name that is not in the workbook makes
                    // this lookup throw, and the error is logged and rethrown.
                    xlsSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlsBook.Worksheets[WorksheetName];
                    xlsRange = xlsSheet.get_Range(StartCell, EndCell);
                    // Wraps a single-cell value into a 1x1 array, just as the index overload does.
                    valueReadFromRange = _GetValueArray(xlsRange.Value);

                    valueArray = new string[valueReadFromRange.GetLength(0), valueReadFromRange.GetLength(1)];
                    int_NoOfRow = valueReadFromRange.GetLength(0);
                    for (int int_i = 0; int_i < valueReadFromRange.GetLength(0); int_i++)
                    {
                        strTemp = _GetSafeString(valueReadFromRange[int_i + 1, 1]);
                        // As in the index overload, the first empty cell in the first column ends
                        // the rows.
                        if (ReadUntilEmptyRow && strTemp == "")
                        {
                            int_NoOfRow = int_i;
                            break;
                        }
                        for (int int_j = 0; int_j < valueReadFromRange.GetLength(1); int_j++)
                        {
                            valueArray[int_i, int_j] = _GetSafeString(valueReadFromRange[int_i + 1, int_j + 1]);
                        }
                    }

                    valueArrayTemp = new string[valueArray.GetLength(0), valueArray.GetLength(1)];
                    int_NoOfCol = valueArray.GetLength(1);
                    for (int int_j = 0; int_j < valueArray.GetLength(1); int_j++)
                    {
                        strTemp = _GetSafeString(valueArray[0, int_j]);
                        // As in the index overload, the first empty cell in the first row ends the
                        // columns.
                        if (ReadUntilEmptyCol && strTemp == "")
                        {
                            int_NoOfCol = int_j;
                            break;
                        }
                        for (int int_i = 0; int_i < valueArray.GetLength(0); int_i++)
                        {
                            valueArrayTemp[int_i, int_j] = _GetSafeString(valueArray[int_i, int_j]);
                        }
                    }

                    // Copies only the counted block, so trailing rows and columns that were cut
                    // are dropped.
                    valueArrayFinal = new string[int_NoOfRow, int_NoOfCol];
                    for (int int_i = 0; int_i < int_NoOfRow; int_i++)
                        for (int int_j = 0; int_j < int_NoOfCol; int_j++)
                            valueArrayFinal[int_i, int_j] = valueArrayTemp[int_i, int_j];
                }
                catch (Exception exc)
                {
                    trace.WriteLine(exc.Message, TraceLevel.Error);
                    throw exc;
                }
                finally
                {
                    //關閉Excel
                    if (xlsApp != null) xlsApp.UserControl = false;
                    if (xlsBook != null) xlsBook.Saved = true;
                    // Closes and quits on both the success and the failure path.
                    if (xlsBooks != null) xlsBooks.Close();
                    if (xlsApp != null) xlsApp.Quit();
                    xlsBooks = null;
                    xlsApp = null;
                    _CleanExcel(originalExcelProcesses);
                }

                return valueArrayFinal;
            }
        }

        /// <summary>
        /// 透過指定的RowKey與CellKey找到指定的值
        /// </summary>
        /// <param name="ExcelPath">欲讀取的excel檔案路徑</param>
        /// <param name="WorkSheetId">Worksheet位於Excel內的位置，由左側第1開始</param>
        /// <param name="RowKey">列名</param>
        /// <param name="CellKey">欄位名</param>
        /// <param name="StartCell">需讀取資料的範圍，起始位置為整個Excel File的第一個cell左上角的位置</param>
        /// <param name="EndCell">需讀取資料的範圍，結束位置為整個Excel File的第一個cell左上角的位置</param>
        /// <returns>Get the value right of the CellKey in the row of the RowKey</returns>
        /// <example>
        /// A is table data</br>
        ///       | A | B | C |</br>
        ///     a | A | B | C |</br>
        ///     b | A | B | C |</br>
        ///     c | A | B | C |</br>
        /// ReadValueByKeys(FilePath, 1, "a","B","A5","D8") will get "C";
        /// </example>
        public static string ReadValueByKeys(string ExcelPath, int WorkSheetId, string RowKey, string CellKey, string StartCell, string EndCell)
        {
            // The string "null" marks "not found yet". It is tested after each row of the key's
            // block and again after the loop.
            string value = "null";
            bool isFindKey = false;
            string[,] table = null;
            try
            {
                // The whole range is read without trimming, so continuation rows whose first cell
                // is empty stay in the table.
                table = ReadDataFromExcel(ExcelPath, WorkSheetId, StartCell, EndCell);
                for (int i = 0; i < table.GetLength(0); i++)
                {
                    // A key's block runs from the row that matches RowKey through the following
                    // rows whose first cell is empty. The next row with a non-empty first cell
                    // ends the search.
                    if (isFindKey && table[i, 0] != "")
                        break;
                    // Rows are matched by their first column. Once the key is found, later rows
                    // inside the block are searched as well.
                    if (table[i, 0] == RowKey || isFindKey)
                    {
                        isFindKey = true;
                        for (int j = 1; j < table.GetLength(1); j++)
                        {
                            // Column 0 is skipped and so is the last column, because the last
                            // column has no cell to its right. If CellKey appears twice in a row,
                            // the later match wins. Example: rows ["a","x","1"], ["","y","2"],
                            // ["b","y","3"] with RowKey "a" and CellKey "y" give "2", found on the
                            // continuation row before row "b" ends the block.
                            if (table[i, j] == CellKey && j != table.GetLength(1) - 1)
                                value = table[i, j + 1];
                        }
                        // Stops at the first row in the block that produced a value.
                        if (value != "null")
                            break;
                    }
                }

                // The message says which key failed: the row key was never matched, or the row key
                // was found but no CellKey with a right neighbour was in its block.
                if (isFindKey)
                {
                    if (value == "null")
                        throw new Exception("Can't find CellKey");

                    return value;
                }
                else
                {
                    throw new Exception("Can't find rowkey");
                }

            }
            catch (Exception exc)
            {
                // Every failure, including the two "Can't find" cases and errors from reading
                // Excel, reaches the caller as a plain Exception that carries only the message.
                throw new Exception(exc.Message);
            }
        }

        /// <summary>
        /// 將陣列資料寫入試算表中，起始位置由左上角為開始位置，陣列超出原先設定大小會自動進行延展
        /// </summary>
        /// <param name="ExcelFile">部份路徑使用相對路徑是以指令碼存在所在之路徑為基準，另外部份路徑使用絕對路徑時建議使用UFT內建之Environment尋找目標路徑</param>
        /// <param name="WorksheetID">有可能是sheet的名字或sheet的index</param>
        /// <param name="StartCell">需讀取資料的範圍，起始位置為整個Excel File的第一個cell左上角的位置</param>
        /// <param name="ArrayData">欲寫入的資料</param>
        /// <example>
        ///     using AutomationUtil;
        ///     
        ///     static void Main(string[] args)
        ///     {
        ///     string[,] aa = new string[,]{ { "a", "bb", "cc" }, { "d", "e", "f" }, { "g", "h", "i" } };
        ///     ExcelSystem.WriteArrayDataToExcel(@"D:\Application Data\a.xls", 4, "B5", aa);
        ///     }  
        /// </example>
        public static void WriteArrayDataToExcel(string ExcelFile, object WorksheetID, string StartCell, string[,] ArrayData)
        {
            // Writes ArrayData into a hidden Excel so that its top-left element lands on
            // StartCell, then saves the workbook in place and closes Excel.
            using (TraceSystem trace = new TraceSystem("ExcelFile=" + ExcelFile + ", WorksheetID=" + WorksheetID + ", StartCell=" + StartCell))
            {
                Microsoft.Office.Interop.Excel.Application xlsApp = null;
                Microsoft.Office.Interop.Excel.Workbooks xlsBooks = null;
                Microsoft.Office.Interop.Excel.Workbook xlsBook = null;
                Microsoft.Office.Interop.Excel.Worksheet xlsSheet = null;
                Microsoft.Office.Interop.Excel.Range xlsRange = null;

                Process[] originalExcelProcesses = null;

                try
                {
                    // The snapshot is taken before Excel starts, so that _CleanExcel can tell the
                    // new instance apart from the ones already running.
                    originalExcelProcesses = Process.GetProcessesByName("Excel");
                    xlsApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                    xlsApp.Visible = false;
                    xlsBooks = xlsApp.Workbooks;
                    xlsBook = xlsBooks.Open(ExcelFile,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing,
                                            Type.Missing);

                    //判斷WorksheetID的型態，使用default property取得sheet
                    if (WorksheetID is string)
                        xlsSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlsBook.Worksheets[(string)WorksheetID];
                    // WorksheetID may be a sheet name (string) or a 1-based index (int). For any
                    // other type xlsSheet stays null and the get_Range call below throws.
                    if (WorksheetID is int)
                        xlsSheet = (Microsoft.Office.Interop.Excel.Worksheet)xlsBook.Worksheets[(int)WorksheetID];

                    // Starts from the single StartCell. Only its top-left position matters,
                    // because the range is resized next.
                    xlsRange = xlsSheet.get_Range(StartCell, StartCell);

                    // Grows the range to the array's rows and columns. For StartCell "B5" and a
                    // 3x3 array it becomes B5:D7, overwriting whatever those cells held.
                    xlsRange = xlsRange.get_Resize(ArrayData.GetLength(0), ArrayData.GetLength(1));
                    // Assigning the whole 2-D array sets every cell of the range in one call.
                    // Element [0, 0] goes to StartCell.
                    xlsRange.Value2 = ArrayData;
                }
                catch (Exception exc)
                {
                    throw exc;
                }
                finally
                {
                    //關閉Excel
                    if (xlsApp != null) xlsApp.UserControl = false;
                    try
                    {
                        // Save runs in finally, so once the workbook is open it runs even if the
                        // write above failed, saving whatever state the sheet is in.
                        if (xlsBook != null) xlsBook.Save();
                    }
                    finally
                    {
                        // The inner finally makes sure that Close, Quit and the process cleanup
                        // still run if Save throws, for example when the file is read-only.
                        if (xlsBooks != null) xlsBooks.Close();
                        if (xlsApp != null) xlsApp.Quit();
                        xlsBooks = null;
                        xlsApp = null;
                        _CleanExcel(originalExcelProcesses);
                    }
                }
            }
            
        }
    }
}
