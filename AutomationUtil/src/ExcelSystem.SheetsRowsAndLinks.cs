/*
 * Static helpers that each open one workbook in a new hidden Excel application created through COM
 * interop, work on it, and shut that application down in a finally block. Every method follows the
 * same order: snapshot the running Excel processes, create the application, open the file and do
 * its work. In finally, the editing methods save, then every method closes the workbooks, quits
 * and passes the snapshot to _CleanExcel. One method counts visible sheets, one writes rows of
 * strings with pass/fail colouring (optionally into a renamed copy), one hides sheets whose
 * checked columns lack a key, and one adds a column of hyperlinks. No Excel object outlives a
 * call.
 */
using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace AutomationUtil
{
    public partial class ExcelSystem
    {
        /// <summary>
        /// return count of visible WorkSheets
        /// </summary>
        /// <param name="ExcelFile">Excel File</param>
        public static int CountWorkSheetNum(String ExcelFile)
        {
            Excel.Application excelApp = null;
            Excel.Workbooks excelWorkbooks = null;
            Excel.Workbook excelWorkbookRoot = null;
            int visibleSheetLenth = 0;
            Process[] procBeforeStart = null;
            try
            {
                procBeforeStart = Process.GetProcessesByName("Excel");
                // Each call creates its own Excel.Application object from the CLSID and hides it,
                // so no window appears while the file is processed.
                excelApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                excelApp.Visible = false;
                excelWorkbooks = excelApp.Workbooks;
                // Every optional Open parameter is passed as Missing.Value so Excel applies its
                // defaults; this method never saves the workbook.
                excelWorkbookRoot = excelWorkbooks.Open(ExcelFile, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value);
                // Worksheets is 1-based, so the loop runs from 1 through Count. Only sheets whose
                // Visible equals xlSheetVisible are counted, which leaves out both hidden and very
                // hidden sheets; for example, three sheets with the second one hidden give 2.
                for (int i = 1; i <= excelWorkbookRoot.Worksheets.Count; i++)
                {
                    if (excelWorkbookRoot.Worksheets[i].Visible == Excel.XlSheetVisibility.xlSheetVisible)
                    {
                        visibleSheetLenth++;
                    }
                }
                return visibleSheetLenth;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // With UserControl set to false, Quit can end the instance. Workbooks.Close closes
                // every workbook this instance opened, which here is only the one file.
                excelApp.UserControl = false;
                excelWorkbooks.Close();
                excelApp.Quit();
                excelWorkbooks = null;
                excelApp = null;
                _CleanExcel(procBeforeStart);
            }
        }

        /// <summary>
        /// 将List类型的数据按行写入Excel
        /// </summary>
        /// <param name="ExcelFile">Excel文件路径</param>
        /// <param name="WorksheetID">Worksheet的ID,可以是整数的下标，这时String的数量与Worksheets的数量相同，也可以是Worksheet的名称</param>
        /// <param name="StartCell">开始的Excel位置</param>
        /// <param name="ListData">List类型的数据</param>
        /// <param name="ExcelNewName">导入数据的Excel文件</param>
        /// <remarks>将List类型的数据写入Excel里面</remarks>
        public static void WriteListDatatoExcelbyRow(String ExcelFile, Object WorksheetID, String StartCell, List<String[]> ListData, String ExcelNewName)
        {
            Excel.Application excelApp = null;
            Excel.Workbooks excelWorkbooks = null;
            Excel.Workbook excelWorkbookRoot = null;
            Excel.Worksheet worksheet = null;
            Excel.Range ExcelHeader = null;
            Excel.Range cell = null;
            int[] TmpTableHeaderStartCell = new int[2];
            Process[] procBeforeStart = null;

            try
            {
                procBeforeStart = Process.GetProcessesByName("Excel");
                excelApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                excelApp.Visible = false;
                excelWorkbooks = excelApp.Workbooks;
                excelWorkbookRoot = excelWorkbooks.Open(ExcelFile, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value);
                // WorksheetID selects the sheet by name when it is a string and by 1-based index
                // when it is an int. Any other type leaves worksheet null, and the get_Range call
                // below then fails.
                if (WorksheetID is string)
                {
                    worksheet = excelWorkbookRoot.Worksheets[(String)WorksheetID];  //使用名字
                }
                if (WorksheetID is int)
                {
                    worksheet = excelWorkbookRoot.Worksheets[(int)WorksheetID];  //使用下标
                }
                // Only the file name part of ExcelFile is compared. For example,
                // C:\Reports\Run.xls with ExcelNewName Run.xls skips SaveAs, so the data goes into
                // the original file. A different name saves a copy in the same folder, and the
                // open workbook becomes that copy, so the writes below and the Save in finally
                // land in the copy while the original keeps its earlier contents.
                if (Path.GetFileName(ExcelFile.Replace('\\', '/')) != ExcelNewName)
                {
                    // An ".xlsx" name is written as an Open XML workbook, any other name in the
                    // older binary workbook format.
                    excelWorkbookRoot.SaveAs(excelWorkbookRoot.Path + @"\" + ExcelNewName, ExcelNewName.EndsWith(".xlsx") ? Excel.XlFileFormat.xlOpenXMLWorkbook : Excel.XlFileFormat.xlWorkbookNormal,
                                           null, null, false, false, Excel.XlSaveAsAccessMode.xlNoChange,
                                           Excel.XlSaveConflictResolution.xlLocalSessionChanges, false, null, null, false);
                }
                // The anchor is StartCell, resized to one column with one row per list entry.
                // Cells indexes below are taken relative to its top-left cell and may reach past
                // that block, so wider rows still land in the columns to the right.
                ExcelHeader = worksheet.get_Range(StartCell, StartCell);                
                ExcelHeader = ExcelHeader.Resize[ListData.Count, 1];
                TmpTableHeaderStartCell = _ConvertStartCellToIntArray(StartCell);
                for (int i = 0; i < ListData.Count; i++)
                {
                    for (int j = 0; j < ListData[i].Length; j++)
                    {
                        LogSystem.WriteLogLine(mLogFilePath, TraceLevel.Info, "    --> Write List Data To Excel:" + ListData[i][j]);

                        // Element j of row i goes to Cells[i + 2 - TmpTableHeaderStartCell[1], j +
                        // 2 - TmpTableHeaderStartCell[0]]. When both elements equal 1, entry
                        // [0][0] lands in Cells[1, 1], which is StartCell itself, and the block
                        // extends right and down from there. Each extra unit in either element
                        // shifts the block one row up or one column left.
                        cell = ExcelHeader.Cells[i + (2 - TmpTableHeaderStartCell[1]), j + (2 - TmpTableHeaderStartCell[0])];
                        cell.Value2 = ListData[i][j];
                        // Each element must be non-null, because ToLower is called on it. Matching
                        // ignores case, so "PASS" turns green and "Fail" red; any other text,
                        // including an empty string, gets the yellow fill. Every written cell gets
                        // a black border.
                        if (ListData[i][j].ToLower() == "pass")
                        {
                            cell.Interior.ColorIndex = 4;//pass的背景色为绿色
                            cell.Borders.ColorIndex = 1;//pass的边框为黑色
                        }
                        else if (ListData[i][j].ToLower() == "fail")
                        {
                            cell.Interior.ColorIndex = 3;//fail的背景色为红色
                            cell.Borders.ColorIndex = 1;//fail的边框为黑色
                        }
                        else
                        {
                            cell.Interior.ColorIndex = 6;//Blocked的背景色为黄色
                            cell.Borders.ColorIndex = 1;//Blocked的边框为黑色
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
                excelApp.UserControl = false;
                // Save sits in its own try so that closing, quitting and _CleanExcel still run if
                // saving throws. After the SaveAs above, this Save writes the renamed copy.
                try
                {
                    if (excelWorkbookRoot != null) excelWorkbookRoot.Save();
                }
                finally
                {
                    excelWorkbooks.Close();
                    excelApp.Quit();
                    excelWorkbooks = null;
                    excelApp = null;
                    _CleanExcel(procBeforeStart);
                }
            }
        }

        /// <summary>
        /// 根据条件隐藏一些Excel的Worksheets 
        /// </summary>
        /// <param name="ExcelFile">Excel文件名路径</param>
        /// <param name="StartCell">检查开始的位置</param>
        /// <param name="EndCell">结束的检查位置</param>
        /// <param name="CheckColIndex">检查的列的下标</param>
        /// <param name="ExcludingKey">如果discard这个关键字出现，改行被discard</param>
        /// <param name="SkipNum">忽略前x个Worksheets，不会被隐藏</param>
        public static void HiddenWorkSheet(String ExcelFile, String StartCell, String EndCell, int[] CheckColIndex, String ExcludingKey, Boolean SaveAsOldV, int SkipNum)
        {
            Excel.Application excelApp = null;
            Excel.Workbooks excelWorkbooks = null;
            Excel.Workbook excelWorkbookRoot = null;
            Excel.Range x = null;
            Excel.Range cell = null;
            Boolean Pass = true;
            int HiddenWorkseetsNum = 0;
            int[] TmpTableHeaderStartCell = new int[2];
            int[] TmpTableHeaderEndCell = new int[2];
            Process[] procBeforeStart = null;

            try
            {
                // The snapshot lets _CleanExcel in finally end only the instance started here.
                procBeforeStart = Process.GetProcessesByName("Excel");
                excelApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                excelApp.Visible = false;
                excelWorkbooks = excelApp.Workbooks;
                excelWorkbookRoot = excelWorkbooks.Open(ExcelFile, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value);
                // Only element [0] and element [1] of the start cell, and element [1] of the end
                // cell, are used below. The start values shift the row and column offsets, and the
                // end value sets how many rows are read.
                TmpTableHeaderStartCell = _ConvertStartCellToIntArray(StartCell);
                TmpTableHeaderEndCell = _ConvertStartCellToIntArray(EndCell);
                //调整工作表的可视性
                for (int a = 1; a <= SkipNum; a++)
                {
                    // The first SkipNum sheets are forced visible, so any hidden there by an
                    // earlier run reappear, and they are never tested or hidden. SkipNum must not
                    // exceed the number of sheets, since the indexer is 1-based and bounded by
                    // Count.
                    excelWorkbookRoot.Worksheets[a].Visible = Excel.XlSheetVisibility.xlSheetVisible;
                }
                // Sheets after the skipped ones that are hidden already count as hidden.
                for (int k = 1 + SkipNum; k <= excelWorkbookRoot.Worksheets.Count; k++)
                {
                    if (excelWorkbookRoot.Worksheets[k].Visible == Excel.XlSheetVisibility.xlSheetHidden)
                        HiddenWorkseetsNum++;
                }
                //从跳过的表之后开始，隐藏不需要测试的表单
                for (int k = 1 + SkipNum; k <= excelWorkbookRoot.Worksheets.Count; k++)
                {
                    // Sheets that are already hidden are left untouched, so a sheet hidden by an
                    // earlier call stays hidden even if it would now contain the key.
                    if (excelWorkbookRoot.Worksheets[k].Visible != Excel.XlSheetVisibility.xlSheetHidden) //Excel中的工作表未被隐藏
                    {
                        Pass = true;
                       
                        // The range spans StartCell to EndCell, and Cells below addresses cells
                        // relative to its top-left corner.
                        x = ((Excel.Worksheet)excelWorkbookRoot.Worksheets[k]).get_Range(StartCell, EndCell);
                        foreach(int colIndex in CheckColIndex)
                        {
                                // For each listed column, rows i = 0 through
                                // TmpTableHeaderEndCell[1] - 1 are read from Cells[i + 2 -
                                // start[1], colIndex + 1 - start[0]]. With start values of 1 and 1
                                // and colIndex 3, i = 0 reads the first row and third column of
                                // the range. Empty cells are skipped, and a cell matches only when
                                // its text equals ExcludingKey exactly, case included.
                                for (int i = 0; i < TmpTableHeaderEndCell[1]; i++)
                                {
                                    cell = x.Cells[i + (2 - TmpTableHeaderStartCell[1]), colIndex + (1 - TmpTableHeaderStartCell[0])];
                                    if(cell.Value2 != null)
                                    {
                                        if (cell.Value2.ToString() == ExcludingKey)
                                        {
                                            //找到了排除掉的关键字，该表单discard
                                            Pass = false;
                                            break;
                                        }
                                    }
                                }

                                // The inner break leaves only the row loop. This second break
                                // stops the remaining columns from being checked once the key has
                                // been found.
                                if (Pass == false)
                                {
                                    break;
                                }

                        }

                        // At most Worksheets.Count - 1 sheets are hidden by this method, since
                        // Excel refuses to hide the last visible sheet; sheets hidden before the
                        // call are counted in HiddenWorkseetsNum too.
                        if ((Pass == true) && ((excelWorkbookRoot.Worksheets.Count - 1) != HiddenWorkseetsNum)) //隐藏的表单数量小于Worksheets-1
                        { 
                            // A sheet is hidden when none of its checked cells holds the key. With
                            // an empty CheckColIndex, Pass stays true and every eligible sheet is
                            // hidden, up to the cap.
                            excelWorkbookRoot.Worksheets[k].Visible = Excel.XlSheetVisibility.xlSheetHidden;
                            HiddenWorkseetsNum++;
                        }
                    }
                }

                if ((SaveAsOldV == true) && (ExcelFile.EndsWith(".xlsx") == true))
                {
                    // This setting applies only to .xlsx files when SaveAsOldV is set. It turns
                    // off the compatibility checker for the Save in finally, which still writes
                    // the file under its own name and format.
                    excelWorkbookRoot.CheckCompatibility = false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                excelApp.UserControl = false;
                // Save is wrapped in its own try so that closing, quitting and _CleanExcel still
                // run if saving fails; it writes the visibility changes back to ExcelFile.
                try
                {
                    if (excelWorkbookRoot != null) excelWorkbookRoot.Save();
                }
                finally
                {
                    excelWorkbooks.Close();
                    excelApp.Quit();
                    excelWorkbooks = null;
                    excelApp = null;
                    _CleanExcel(procBeforeStart);
                }
            }
        }

        /// <summary>
        /// 插入超链接
        /// </summary>
        /// <param name="ExcelFile">Excel文件路径</param>
        /// <param name="WorksheetID">worklsheet ID</param>
        public static void InsertOneColumnLink(String ExcelFile, Object WorksheetID, String StartCell, String[] LinkString)
        {
            Excel.Application excelApp = null;
            Excel.Workbooks excelWorkbooks = null;
            Excel.Workbook excelWorkbookRoot = null;
            Excel.Worksheet worksheet = null;
            Excel.Range ExcelHeader = null;
            Process[] procBeforeStart = null;
            try
            {
                procBeforeStart = Process.GetProcessesByName("Excel");
                excelApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                excelApp.Visible = false;
                excelWorkbooks = excelApp.Workbooks;
                excelWorkbookRoot = excelWorkbooks.Open(ExcelFile, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value,
                                                       Missing.Value, Missing.Value, Missing.Value);
                // The sheet is chosen as in WriteListDatatoExcelbyRow: by name for a string, by
                // 1-based index for an int, and left null for any other type.
                if (WorksheetID is string)
                {
                    worksheet = excelWorkbookRoot.Worksheets[(String)WorksheetID];  //使用名字
                }
                if (WorksheetID is int)
                {
                    worksheet = excelWorkbookRoot.Worksheets[(int)WorksheetID];  //使用下标
                }
                ExcelHeader = worksheet.get_Range(StartCell, StartCell);
                // The block has one column and one row per link, so link i goes into row i + 1 of
                // the block, which puts the first link in StartCell and each later link directly
                // below it.
                ExcelHeader = ExcelHeader.Resize[LinkString.Length, 1];
                for (int i = 0; i < LinkString.Length; i++)
                {
                    // The arguments are Anchor, Address, SubAddress (left missing), ScreenTip
                    // "Link" and TextToDisplay "CameraReport". Every linked cell therefore shows
                    // the same text instead of its address.
                    ExcelHeader.Hyperlinks.Add(ExcelHeader.Cells[i + 1, 1], LinkString[i],
                    Type.Missing, "Link", "CameraReport");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                excelApp.UserControl = false;
                try
                {
                    // The links are saved into ExcelFile itself, because this method never renames
                    // the workbook.
                    if (excelWorkbookRoot != null) excelWorkbookRoot.Save();
                }
                finally
                {
                    excelWorkbooks.Close();
                    excelApp.Quit();
                    excelWorkbooks = null;
                    excelApp = null;
                    _CleanExcel(procBeforeStart);
                }
            }
        }
    }
}
