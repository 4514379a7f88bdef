// Stand-in for Microsoft Excel (a host program these machines lack) and its interop assembly
// Microsoft.Office.Interop.Excel, which no registry serves. It keeps the type and member names
// the project calls and does the file work through ClosedXML. See README, "Stand-ins".
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
    public enum XlInsertShiftDirection { xlShiftToRight = -4161, xlShiftDown = -4121 }
    public enum XlInsertFormatOrigin { xlFormatFromLeftOrAbove = 0, xlFormatFromRightOrBelow = 1 }
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignGeneral = 1, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
    public enum XlFileFormat { xlWorkbookNormal = -4143, xlOpenXMLWorkbook = 51 }
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }
    public enum XlSaveConflictResolution { xlUserResolution = 1, xlLocalSessionChanges = 2, xlOtherSessionChanges = 3 }

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
            SheetsInNewWorkbook = 1;
        }

        public bool Visible { get; set; }
        public bool UserControl { get; set; }
        public int SheetsInNewWorkbook { get; set; }
        public Workbooks Workbooks { get; private set; }

        public void Quit()
        {
            Workbooks.Close();
        }
    }

    public class Workbooks
    {
        private readonly Application mApp;
        private readonly List<Workbook> mOpen = new List<Workbook>();

        internal Workbooks(Application App)
        {
            mApp = App;
        }

        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null,
            object Delimiter = null, object Editable = null, object Notify = null, object Converter = null, object AddToMru = null,
            object Local = null, object CorruptLoad = null)
        {
            string path = Path.GetFullPath(Filename);
            // ClosedXML reads from the stream it was given again when it saves, so it keeps a copy.
            Workbook wb = new Workbook(new XLWorkbook(new MemoryStream(File.ReadAllBytes(path))), path);
            mOpen.Add(wb);
            return wb;
        }

        public Workbook Add(object Template = null)
        {
            XLWorkbook book = new XLWorkbook();
            for (int i = 1; i <= mApp.SheetsInNewWorkbook; i++)
            {
                book.Worksheets.Add("Sheet" + i);
            }
            Workbook wb = new Workbook(book, null);
            mOpen.Add(wb);
            return wb;
        }

        public void Close()
        {
            foreach (Workbook wb in mOpen)
            {
                wb.Book.Dispose();
            }
            mOpen.Clear();
        }
    }

    public class Workbook
    {
        internal readonly XLWorkbook Book;
        private string mFullName;

        internal Workbook(XLWorkbook Book, string FullName)
        {
            this.Book = Book;
            mFullName = FullName;
            Worksheets = new Sheets(this);
        }

        public Sheets Worksheets { get; private set; }

        public bool CheckCompatibility { get; set; }

        public bool Saved { get; set; }

        /// <summary>
        /// The folder of the workbook's file; empty for a workbook never saved.
        /// </summary>
        public string Path
        {
            get { return mFullName == null ? "" : System.IO.Path.GetDirectoryName(mFullName); }
        }

        public void Save()
        {
            if (mFullName == null)
                throw new InvalidOperationException("the workbook has no file name yet");
            // Written through a stream so the file name's extension is not checked: the content is
            // xlsx whatever format the name suggests. The stream stays open: ClosedXML reads the
            // last one it saved to when it saves again.
            MemoryStream ms = new MemoryStream();
            Book.SaveAs(ms);
            File.WriteAllBytes(mFullName, ms.ToArray());
        }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
            object CreateBackup, object AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
            object TextVisualLayout, object Local)
        {
            mFullName = System.IO.Path.GetFullPath(Filename.ToString());
            Save();
        }
    }

    public class Sheets
    {
        private readonly Workbook mBook;

        internal Sheets(Workbook Book)
        {
            mBook = Book;
        }

        public int Count
        {
            get { return mBook.Book.Worksheets.Count; }
        }

        /// <summary>
        /// A 1-based position or a sheet name.
        /// </summary>
        public Worksheet this[object Index]
        {
            get
            {
                IXLWorksheet ws = (Index is string) ? mBook.Book.Worksheet((string)Index) : mBook.Book.Worksheet(Convert.ToInt32(Index));
                return new Worksheet(ws);
            }
        }

        /// <summary>
        /// Adds Count new sheets before Before or after After (before the first sheet when neither
        /// is a sheet), as Excel does, and returns the last one added.
        /// </summary>
        public Worksheet Add(object Before, object After, object Count, object Type)
        {
            int count = (Count is int || Count is short || Count is long) ? Convert.ToInt32(Count) : 1;
            int position = 1;
            if (Before is Worksheet)
                position = ((Worksheet)Before).Sheet.Position;
            else if (After is Worksheet)
                position = ((Worksheet)After).Sheet.Position + 1;
            IXLWorksheet added = null;
            for (int i = 0; i < count; i++)
            {
                int n = this.Count + 1;
                while (mBook.Book.Worksheets.Contains("Sheet" + n))
                    n++;
                added = mBook.Book.Worksheets.Add("Sheet" + n, position + i);
            }
            return added == null ? null : new Worksheet(added);
        }
    }
}
