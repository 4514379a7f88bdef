// Stand-in for Microsoft Excel's worksheet, range and shape objects (see Application.cs): the
// members the project calls, on ClosedXML.
using System;
using System.Collections;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet
    {
        internal readonly IXLWorksheet Sheet;

        internal Worksheet(IXLWorksheet Sheet)
        {
            this.Sheet = Sheet;
        }

        public string Name
        {
            get { return Sheet.Name; }
            set { Sheet.Name = value; }
        }

        public XlSheetVisibility Visible
        {
            get
            {
                return Sheet.Visibility == XLWorksheetVisibility.Visible ? XlSheetVisibility.xlSheetVisible
                    : Sheet.Visibility == XLWorksheetVisibility.Hidden ? XlSheetVisibility.xlSheetHidden : XlSheetVisibility.xlSheetVeryHidden;
            }
            set
            {
                Sheet.Visibility = value == XlSheetVisibility.xlSheetVisible ? XLWorksheetVisibility.Visible
                    : value == XlSheetVisibility.xlSheetHidden ? XLWorksheetVisibility.Hidden : XLWorksheetVisibility.VeryHidden;
            }
        }

        public Shapes Shapes
        {
            get { return new Shapes(Sheet); }
        }

        /// <summary>
        /// Range[Cell1, Cell2]: the block that spans both (addresses such as "B2", or ranges).
        /// </summary>
        public RangeSelector Range
        {
            get { return new RangeSelector(Sheet); }
        }

        public Range get_Range(object Cell1, object Cell2 = null)
        {
            return Range[Cell1, Cell2];
        }
    }

    /// <summary>
    /// What C# reads in x.Range[a, b]: an object with a two-argument indexer.
    /// </summary>
    public class RangeSelector
    {
        private readonly IXLWorksheet mSheet;

        internal RangeSelector(IXLWorksheet Sheet)
        {
            mSheet = Sheet;
        }

        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                XlRange a = Resolve(Cell1);
                XlRange b = (Cell2 == null || Cell2 is System.Reflection.Missing) ? a : Resolve(Cell2);
                return new XlRange(mSheet, Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2), RangeKind.Cells);
            }
        }

        private XlRange Resolve(object Cell)
        {
            if (Cell is XlRange)
                return (XlRange)Cell;
            IXLRangeAddress address = mSheet.Range(Cell.ToString()).RangeAddress;
            return new XlRange(mSheet, address.FirstAddress.RowNumber, address.FirstAddress.ColumnNumber,
                address.LastAddress.RowNumber, address.LastAddress.ColumnNumber, RangeKind.Cells);
        }
    }

    /// <summary>
    /// What C# reads in r.Resize[rows, columns].
    /// </summary>
    public class ResizeSelector
    {
        private readonly XlRange mRange;

        internal ResizeSelector(XlRange Range)
        {
            mRange = Range;
        }

        public Range this[object RowSize, object ColumnSize]
        {
            get
            {
                return new XlRange(mRange.Sheet, mRange.R1, mRange.C1, mRange.R1 + Convert.ToInt32(RowSize) - 1,
                    mRange.C1 + Convert.ToInt32(ColumnSize) - 1, RangeKind.Cells);
            }
        }
    }

    public class Shape
    {
        internal Shape(int ZOrderPosition)
        {
            this.ZOrderPosition = ZOrderPosition;
        }

        public int ZOrderPosition { get; private set; }
    }

    public class Shapes
    {
        private readonly IXLWorksheet mSheet;

        internal Shapes(IXLWorksheet Sheet)
        {
            mSheet = Sheet;
        }

        /// <summary>
        /// Places the picture at Left/Top with Width/Height, all in points. LinkToFile and
        /// SaveWithDocument are Office MsoTriState values; the picture is always embedded.
        /// </summary>
        public Shape AddPicture(string Filename, object LinkToFile, object SaveWithDocument, float Left, float Top, float Width, float Height)
        {
            mSheet.AddPicture(Filename)
                .MoveTo(PointsToPixels(Left), PointsToPixels(Top))
                .WithSize(PointsToPixels(Width), PointsToPixels(Height));
            // ZOrderPosition here is the count of pictures on the sheet, whereas in Excel it ranks
            // the shape among all shapes on the sheet.
            return new Shape(mSheet.Pictures.Count);
        }

        /// <summary>
        /// Index must convert to an integer, so passing a shape name throws here; Excel's Item also
        /// accepts a shape's name. The returned Shape carries only the number.
        /// </summary>
        public Shape Item(object Index)
        {
            int i = Convert.ToInt32(Index);
            if (i < 1 || i > mSheet.Pictures.Count)
                throw new ArgumentOutOfRangeException("Index");
            return new Shape(i);
        }

        private static int PointsToPixels(float Points)
        {
            return (int)Math.Round(Points * 96 / 72);
        }
    }
}
