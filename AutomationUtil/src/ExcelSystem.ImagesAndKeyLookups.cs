/*
 * Places picture files into Excel worksheets through Office interop and reads typed settings from
 * two-dimensional string tables keyed by a name column. The grid insert works on a worksheet and
 * range the caller already has open. It enlarges rows and columns so each picture fits. The
 * single-image insert starts its own hidden Excel instance, opens the workbook, adds the picture,
 * saves, closes and quits, then hands the list of Excel processes taken before startup to
 * _CleanExcel. The int and bool lookups call the string lookup with an empty default and convert
 * its result. Every lookup returns the caller's default instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Excel = Microsoft.Office.Interop.Excel;


namespace AutomationUtil
{
    public partial class ExcelSystem
    {

        #region ImageInsert

        /// <summary>
        /// Walks ImagePathArray row by row and column by column, placing each existing image in the
        /// cell given by its row and by InsertImageColIndex for its column. Rows taller than 50
        /// points are capped and the picture is scaled down. InsertImageColIndex needs at least as
        /// many entries as ImagePathArray has columns.
        /// </summary>
        public static void InsertContinueColumnsImagesToExcel(string ExcelFile,Excel.Worksheet MyWorksheet, string StartCell, Excel.Range MyRange, string[,] ImagePathArray, int[] InsertImageColIndex)
        {
            using (TraceSystem trace = new TraceSystem())
            {
                Image img = null;
                float l = 0;
                float t = 0;
                float ImageWidthinPoint = 0;
                float ImageHeightinPoint = 0;

                float ImageWidth = 0;
                float RowCode100pPercent = 0;

                int iPicID = 0;

                string relativepath=null;
                
                FileInfo MyOldFile, ExcelFileInfo;
                int[]CurrentCellIndex=new int[2]{0,0};
                Excel.Range tempRange = null;

                try
                {
                    // Element 0 of the result is subtracted from the target column and element 1
                    // from the target row when the cell is picked below.
                    CurrentCellIndex = _ConvertStartCellToIntArray(StartCell);

                    for (int iRowLoop = 0; iRowLoop < ImagePathArray.GetLength(0); iRowLoop++)
                    {
                        for (int iColLoop = 0; iColLoop < ImagePathArray.GetLength(1); iColLoop++)
                        {
                            // Null entries and paths that do not exist are skipped, leaving that
                            // cell without a picture.
                            if (ImagePathArray[iRowLoop, iColLoop] != null && File.Exists(ImagePathArray[iRowLoop, iColLoop]))
                            {
                                // The image is opened only to read its size and is disposed before
                                // AddPicture and Delete, because Image.FromFile keeps the file
                                // locked until disposal.
                                using (img = Image.FromFile(ImagePathArray[iRowLoop, iColLoop]))
                                {
                                    // Converts pixels to points at 72 points per inch, e.g. 192 px
                                    // at 96 dpi gives 144 points.
                                    ImageWidthinPoint = (float)(img.Width*72.0/img.HorizontalResolution);
                                    ImageWidth = img.Width;
                                    ImageHeightinPoint = (float)(img.Height * 72.0 / img.VerticalResolution);
                                }
                                
                                // Single-cell range relative to MyRange: with CurrentCellIndex
                                // {1,1}, iRowLoop 0 and InsertImageColIndex[0] = 3, this is
                                // Cells[1,3].
                                tempRange = MyRange.Range[MyRange.Cells[iRowLoop + 2 - CurrentCellIndex[1], InsertImageColIndex[iColLoop] - CurrentCellIndex[0] + 1], MyRange.Cells[iRowLoop + 2 - CurrentCellIndex[1], InsertImageColIndex[iColLoop] - CurrentCellIndex[0] + 1]];
                                
                                // Top and Left come back as object, so they are converted through
                                // a string to float.
                                t = Convert.ToSingle(Convert.ToString(tempRange.Top));
                                l = Convert.ToSingle(Convert.ToString(tempRange.Left));
                                //For increasing row height
                                if ((float)Convert.ToInt32(tempRange.RowHeight) < ImageHeightinPoint)
                                {
                                    // Heights over 50 points are capped and a shrink ratio is
                                    // kept, e.g. 100 points gives ratio 0.5 and a 50-point
                                    // picture.
                                    if (ImageHeightinPoint > 50)
                                    {
                                        RowCode100pPercent = 50.0f / ImageHeightinPoint;

                                        ImageHeightinPoint = 50.0f;
                                    }
                                    else
                                    {
                                        RowCode100pPercent = 1.0f;
                                    }

                                    // One extra point leaves room for the 1-point offset at which
                                    // the picture is placed.
                                    tempRange.RowHeight = ImageHeightinPoint+1.0f;

                                }
                                else
                                {
                                    // The row is already tall enough, so the picture keeps its
                                    // full size.
                                    RowCode100pPercent = 1.0f;
                                }

                                // Width is scaled by the same ratio as height to keep the aspect
                                // ratio; the pixel width is scaled too because it drives the
                                // column check.
                                ImageWidth *= RowCode100pPercent;
                                ImageWidthinPoint *= RowCode100pPercent;

                                //For increasing Column width
                                if ((float)Convert.ToInt32(tempRange.ColumnWidth) < (ImageWidth - 4) / 8)
                                {
                                    tempRange.ColumnWidth = (ImageWidth - 4) / 8;
                                }
                                
                                Console.WriteLine("i=" + iRowLoop + ",tempRange.Left=" + l + ", tempRange.Top=" + t);

                                // LinkToFile false and SaveWithDocument true embed the image in
                                // the workbook, 1 point in from the cell's top-left. The shape's
                                // ZOrderPosition is kept to find the shape again for the
                                // hyperlink.
                                iPicID = MyWorksheet.Shapes.AddPicture(ImagePathArray[iRowLoop, iColLoop], Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoCTrue, l + 1, t + 1,
                                    ImageWidthinPoint, ImageHeightinPoint).ZOrderPosition;

                                MyOldFile = new FileInfo(ImagePathArray[iRowLoop, iColLoop]);

                                ExcelFileInfo = new FileInfo(ExcelFile);

                                // Strips the workbook directory from the image path, so the result
                                // is only a usable relative path when the image sits under that
                                // directory; e.g. workbook dir D:\out and image D:\out\img\a.png
                                // give img\a.png after the leading backslash is removed.
                                relativepath = MyOldFile.FullName.Substring(ExcelFileInfo.DirectoryName.Length);

                                if (relativepath.StartsWith("\\"))
                                {
                                    relativepath = relativepath.Substring(1);
                                }

                                // An unscaled picture holds the full image, so the source file is
                                // deleted. A scaled one keeps the file and links to it, so the
                                // full-size original stays reachable from the shrunk picture.
                                if (RowCode100pPercent == 1.0f)
                                {
                                    MyOldFile.Delete();
                                }
                                else
                                {
                                    // The stored ZOrderPosition is used as the Shapes index; the
                                    // hyperlink is attached to the picture, not the cell text,
                                    // with the relative path as its address.
                                    tempRange.Hyperlinks.Add(MyWorksheet.Shapes.Item(iPicID), relativepath, "", "ImagePath", "ImagePath");
                                }

                            }
                        }
                    }
                }
                catch (Exception MyException)
                {
                    throw MyException;
                }
            }
        }
        #endregion

        /// <summary>
        /// Two-column form: keys in column 0, values in column 1; the int and bool overloads below
        /// follow the same layout.
        /// </summary>
        public static string GetSafeStringFrom2dArrayByKey(string[,] ArrayData, string Key, string DefaultValue)
        {
            return GetSafeStringFrom2dArrayByKey(ArrayData, 0, 1, Key, DefaultValue);
        }

        public static int GetSafeIntFrom2dArrayByKey(string[,] ArrayData, string Key, int DefaultValue)
        {
            return GetSafeIntFrom2dArrayByKey(ArrayData, 0, 1, Key, DefaultValue);
        }

        public static bool GetSafeBoolFrom2dArrayByKey(string[,] ArrayData, string Key, bool DefaultValue)
        {
            return GetSafeBoolFrom2dArrayByKey(ArrayData,0, 1, Key, DefaultValue);
        }

        /// <summary>
        /// Scans rows in order and returns the first match, so later duplicate keys are ignored.
        /// Rows with a null or empty key are skipped. A matched but empty value yields
        /// DefaultValue. Any failure, including a null Key or a column index out of range, is
        /// caught, logged as a warning and turned into DefaultValue.
        /// </summary>
        public static string GetSafeStringFrom2dArrayByKey(string[,] ArrayData, int KeyColIndex, int ValueColIndex,string Key, string DefaultValue)
        {
            using (TraceSystem trace = new TraceSystem("Key=" + Key))
            {
                try
                {
                    int NumberofItems = ArrayData.GetLength(0);
                    for (int i = 0; i < NumberofItems; i++)
                    {
                        if (ArrayData[i, KeyColIndex] != null && ArrayData[i, KeyColIndex].Length != 0)
                        {
                            // Both sides are trimmed and lowercased, so " Width " matches "width".
                            if (ArrayData[i, KeyColIndex].Trim().ToLower() == Key.Trim().ToLower())
                            {
                                if (ArrayData[i, ValueColIndex] == null || ArrayData[i, ValueColIndex].Length == 0)
                                {
                                    return DefaultValue;
                                }
                                else
                                {

                                    // The value is returned trimmed; a value of only spaces comes
                                    // back as an empty string, not DefaultValue.
                                    return ArrayData[i, ValueColIndex].Trim();
                                }
                            }
                        }
                    }
                    // Sends the no-match case into the catch below so it is logged the same way as
                    // other failures.
                    throw new Exception("no key matched");
                }
                catch (Exception Err)
                {
                    trace.WriteLine(Err.Message, TraceLevel.Warning);
                    return DefaultValue;
                }
            }
        }

        public static int GetSafeIntFrom2dArrayByKey(string[,] ArrayData,int KeyColIndex,int ValueColIndex, string Key, int DefaultValue)
        {
            using (TraceSystem trace = new TraceSystem("Key=" + Key))
            {
                try
                {
                    // An empty default makes an empty result mean "missing or blank", which is
                    // mapped to DefaultValue next.
                    string ResultStr = GetSafeStringFrom2dArrayByKey(ArrayData, KeyColIndex, ValueColIndex, Key, "");
                    if (ResultStr.Length == 0)
                    {
                        return DefaultValue;
                    }
                    else
                    {
                        // Text such as "abc" or "3.5" makes Convert.ToInt32 throw, which the catch
                        // turns into DefaultValue.
                        return Convert.ToInt32(ResultStr);
                    }
                }
                catch (Exception Err)
                {
                    trace.WriteLine(Err.Message, TraceLevel.Warning);
                    return DefaultValue;
                }
            }
        }

        public static bool GetSafeBoolFrom2dArrayByKey(string[,] ArrayData,int KeyColIndex, int ValueColIndex, string Key, bool DefaultValue)
        {
            using (TraceSystem trace = new TraceSystem("Key=" + Key))
            {
                try
                {
                    string ResultStr = GetSafeStringFrom2dArrayByKey(ArrayData, KeyColIndex, ValueColIndex, Key, "");
                    if (ResultStr.Length == 0)
                    {
                        return DefaultValue;
                    }
                    else
                    {
                        // Only the exact strings "1" and "0" are recognised; "true", "yes" or any
                        // other text falls back to DefaultValue.
                        if (ResultStr == "1")
                        {
                            return true;
                        }
                        else if (ResultStr == "0")
                        {
                            return false;
                        }
                        else
                        {
                            return DefaultValue;
                        }
                    }
                }
                catch (Exception Err)
                {
                    trace.WriteLine(Err.Message, TraceLevel.Warning);
                    return DefaultValue;
                }
            }
        }
        #region ImageInsert

        /// <summary>
        /// Opens ExcelFile in a fresh hidden Excel instance, puts the image at its natural size 1
        /// point inside StartCell on the given worksheet, deletes the image file, then saves the
        /// workbook and shuts Excel down, even when inserting fails.
        /// </summary>
        public static void InsertOneImageToExcel(string ExcelFile, int WorksheetID, string StartCell, string ImagePath)
        {
            using (TraceSystem trace = new TraceSystem())
            {
                Excel.Application MyApp = null;
                Excel.Workbooks MyBooks = null;
                Excel.Workbook MyBook = null;
                Excel.Worksheet MySheet = null;
                Excel.Range ExcelRange = null;

                System.Drawing.Image img = null;

                float l = 0;
                float t = 0;
                float ImageWidth = 0;
                float ImageHeight = 0;

                System.IO.FileInfo MyFile = null;

                System.Diagnostics.Process[] processes = null;

                try
                {
                    // Snapshot of Excel processes running before this method starts its own,
                    // passed to _CleanExcel at the end.
                    processes = Process.GetProcessesByName("Excel");

                    //Start Excel and get Application object.
                    const string MICROSOFT_EXCEL_CLSID = "00024500-0000-0000-C000-000000000046";
                    // Creates Excel through its COM class ID rather than a version-specific
                    // ProgID.
                    MyApp = (Excel.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(MICROSOFT_EXCEL_CLSID)));

                    MyApp.Visible = false;


                    // Open the workbook.

                    MyBooks = MyApp.Workbooks;
                    MyBook = MyBooks.Open(ExcelFile,
                            System.Type.Missing, System.Type.Missing, System.Type.Missing,
                            System.Type.Missing, System.Type.Missing,
                            System.Type.Missing, System.Type.Missing,
                            System.Type.Missing, System.Type.Missing,
                            System.Type.Missing, System.Type.Missing,
                            System.Type.Missing, System.Type.Missing,
                            System.Type.Missing);

                    //Get the worksheet
                    MySheet = (Excel.Worksheet)MyBook.Worksheets[WorksheetID];

                    ExcelRange = MySheet.get_Range(StartCell, StartCell);

                    // Disposed before AddPicture and Delete so the file is not held locked.
                    using (img = Image.FromFile(ImagePath))
                    {
                        ImageWidth = (float)(img.Width * 72.0 / img.HorizontalResolution);
                        ImageHeight = (float)(img.Height * 72.0 / img.VerticalResolution);
                    }

                    t = Convert.ToSingle(Convert.ToString(ExcelRange.Top));
                    l = Convert.ToSingle(Convert.ToString(ExcelRange.Left));

                    Console.WriteLine("Cell=" + StartCell + ",tempRange.Left=" + l + ", tempRange.Top=" + t);

                    // Unlike the grid insert, no row or column is resized and the picture is never
                    // scaled.
                    MySheet.Shapes.AddPicture(ImagePath, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoCTrue, l + 1, t + 1,
                       ImageWidth, ImageHeight);


                    MyFile = new System.IO.FileInfo(ImagePath);
                    // The picture is embedded, so the source file is removed after a successful
                    // insert.
                    MyFile.Delete();
                }
                catch (Exception Err)
                {
                    trace.WriteLine(Err.Message, TraceLevel.Error);
                    throw Err;
                }
                finally
                {
                    if (MyApp != null)
                    {
                        // Handing control back from the user lets Quit close this instance.
                        MyApp.UserControl = false;
                    }

                    // Save runs even after a failed insert. The inner finally still closes and
                    // quits if Save itself throws.
                    try
                    {
                        if (MyBook != null)
                        {
                            MyBook.Save();
                        }
                    }
                    finally
                    {
                        if (MyBooks != null)
                        {
                            // Closes every workbook open in this instance; the workbook was saved
                            // just before.
                            MyBooks.Close();
                        }
                        if (MyApp != null)
                        {
                            MyApp.Quit();
                        }

                        // References are dropped before _CleanExcel runs with the earlier process
                        // snapshot.
                        MyBooks = null;
                        MyApp = null;

                        _CleanExcel(processes);
                    }
                }
            }
        }
        #endregion
    }
}
