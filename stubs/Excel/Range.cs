// Stand-in for Microsoft Excel's Range object (see Application.cs). Range is an interface, as in
// the interop assembly, so it may hold a member named Range. Cells[r, c] counts from the range's
// top-left cell and may point above or left of it; only a cell before row 1 or column 1 fails.
using System;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Maps Excel's Range, Font, Borders, Interior and Hyperlinks calls onto one ClosedXML class,
    /// which holds a sheet, a block of rows and columns, and the kind of view that chose it.
    /// </summary>
    public interface Range
    {
        Range this[object RowIndex, object ColumnIndex] { get; }
        RangeSelector Range { get; }
        ResizeSelector Resize { get; }
        Range get_Resize(object RowSize, object ColumnSize);
        Range Cells { get; }
        Range Rows { get; }
        Range Columns { get; }
        Range EntireRow { get; }
        Range EntireColumn { get; }
        object Value { get; set; }
        object get_Value(object RangeValueDataType = null);
        object Value2 { get; set; }
        object Hidden { get; set; }
        object AutoFit();
        object Insert(object Shift, object CopyOrigin);
        Font Font { get; }
        Interior Interior { get; }
        Borders Borders { get; }
        object HorizontalAlignment { get; set; }
        Hyperlinks Hyperlinks { get; }
        object Left { get; }
        object Top { get; }
        object RowHeight { get; set; }
        object ColumnWidth { get; set; }
    }

    public interface Font
    {
        object Bold { get; set; }
        object Color { get; set; }
        object ColorIndex { get; set; }
    }

    public interface Borders
    {
        object ColorIndex { get; set; }
    }

    public interface Interior
    {
        object ColorIndex { get; set; }
    }

    public interface Hyperlinks
    {
        object Add(object Anchor, string Address, object SubAddress, object ScreenTip, object TextToDisplay);
    }

    internal enum RangeKind { Cells, Rows, Columns, EntireRow, EntireColumn }

    internal class XlRange : Range, Font, Borders, Interior, Hyperlinks
    {
        internal readonly IXLWorksheet Sheet;
        internal readonly int R1, C1, R2, C2;
        private readonly RangeKind mKind;

        internal XlRange(IXLWorksheet Sheet, int R1, int C1, int R2, int C2, RangeKind Kind)
        {
            if (R1 < 1 || C1 < 1)
                throw new ArgumentException("the range starts before row 1 or column 1");
            this.Sheet = Sheet;
            this.R1 = R1;
            this.C1 = C1;
            this.R2 = R2;
            this.C2 = C2;
            mKind = Kind;
        }

        private XlRange As(RangeKind Kind)
        {
            return new XlRange(Sheet, R1, C1, R2, C2, Kind);
        }

        private IXLRange Block
        {
            get { return Sheet.Range(R1, C1, R2, C2); }
        }

        private IXLStyle Style
        {
            get
            {
                if (mKind == RangeKind.EntireRow)
                    return Sheet.Rows(R1, R2).Style;
                if (mKind == RangeKind.EntireColumn)
                    return Sheet.Columns(C1, C2).Style;
                return Block.Style;
            }
        }

        public Range this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int r = R1 + Convert.ToInt32(RowIndex) - 1, c = C1 + Convert.ToInt32(ColumnIndex) - 1;
                return new XlRange(Sheet, r, c, r, c, RangeKind.Cells);
            }
        }

        public RangeSelector Range { get { return new RangeSelector(Sheet); } }
        public ResizeSelector Resize { get { return new ResizeSelector(this); } }
        public Range get_Resize(object RowSize, object ColumnSize) { return Resize[RowSize, ColumnSize]; }
        public Range Cells { get { return As(RangeKind.Cells); } }
        public Range Rows { get { return As(RangeKind.Rows); } }
        public Range Columns { get { return As(RangeKind.Columns); } }
        public Range EntireRow { get { return As(RangeKind.EntireRow); } }
        public Range EntireColumn { get { return As(RangeKind.EntireColumn); } }

        /// <summary>
        /// One cell gives its value (null when empty); several give a 1-based object[,].
        /// </summary>
        public object Value
        {
            get
            {
                if (R1 == R2 && C1 == C2)
                    return CellValue(Sheet.Cell(R1, C1));
                object[,] values = (object[,])Array.CreateInstance(typeof(object), new int[] { R2 - R1 + 1, C2 - C1 + 1 }, new int[] { 1, 1 });
                for (int r = R1; r <= R2; r++)
                    for (int c = C1; c <= C2; c++)
                        values[r - R1 + 1, c - C1 + 1] = CellValue(Sheet.Cell(r, c));
                return values;
            }
            set
            {
                Array block = value as Array;
                for (int r = R1; r <= R2; r++)
                {
                    for (int c = C1; c <= C2; c++)
                    {
                        object v = value;
                        if (block != null && block.Rank == 2)
                        {
                            int i = block.GetLowerBound(0) + r - R1, j = block.GetLowerBound(1) + c - C1;
                            // A two-dimensional array smaller than the range leaves the extra
                            // cells empty here, whereas Excel fills them with #N/A.
                            v = (i <= block.GetUpperBound(0) && j <= block.GetUpperBound(1)) ? block.GetValue(i, j) : null;
                        }
                        if (v == null)
                            Sheet.Cell(r, c).Clear(XLClearOptions.Contents);
                        else
                            Sheet.Cell(r, c).Value = v;
                    }
                }
            }
        }

        public object get_Value(object RangeValueDataType = null) { return Value; }
        public object Value2 { get { return Value; } set { Value = value; } }

        private static object CellValue(IXLCell Cell)
        {
            return Cell.IsEmpty() ? null : Cell.Value;
        }

        /// <summary>
        /// Hides or shows the columns for Columns/EntireColumn, else the rows.
        /// </summary>
        public object Hidden
        {
            get
            {
                return (mKind == RangeKind.Columns || mKind == RangeKind.EntireColumn) ? Sheet.Column(C1).IsHidden : Sheet.Row(R1).IsHidden;
            }
            set
            {
                bool hide = Convert.ToBoolean(value);
                if (mKind == RangeKind.Columns || mKind == RangeKind.EntireColumn)
                {
                    if (hide) Sheet.Columns(C1, C2).Hide(); else Sheet.Columns(C1, C2).Unhide();
                }
                else
                {
                    if (hide) Sheet.Rows(R1, R2).Hide(); else Sheet.Rows(R1, R2).Unhide();
                }
            }
        }

        public object AutoFit()
        {
            if (mKind == RangeKind.EntireRow || mKind == RangeKind.Rows)
                Sheet.Rows(R1, R2).AdjustToContents();
            else
                Sheet.Columns(C1, C2).AdjustToContents();
            return true;
        }

        /// <summary>
        /// Inserts empty cells at the range: xlShiftDown moves the cells of its columns down,
        /// xlShiftToRight the cells of its rows to the right.
        /// </summary>
        public object Insert(object Shift, object CopyOrigin)
        {
            // Any Shift other than xlShiftToRight shifts down here, whereas Excel picks the
            // direction from the range's shape when Shift is omitted; CopyOrigin is ignored,
            // whereas Excel uses it to choose which neighbour the new cells take their format
            // from.
            if (Shift is XlInsertShiftDirection && (XlInsertShiftDirection)Shift == XlInsertShiftDirection.xlShiftToRight)
                Block.InsertColumnsBefore(C2 - C1 + 1);
            else
                Block.InsertRowsAbove(R2 - R1 + 1);
            return true;
        }

        public Font Font { get { return this; } }
        public Interior Interior { get { return this; } }
        public Borders Borders { get { return this; } }
        public Hyperlinks Hyperlinks { get { return this; } }

        object Font.Bold
        {
            get { return Style.Font.Bold; }
            set { Style.Font.Bold = Convert.ToBoolean(value); }
        }

        /// <summary>
        /// An OLE colour (0x00BBGGRR), as ColorTranslator.ToOle gives it.
        /// </summary>
        object Font.Color
        {
            get
            {
                System.Drawing.Color c = Style.Font.FontColor.Color;
                // This gives an int, whereas Excel gives a double.
                return c.R | (c.G << 8) | (c.B << 16);
            }
            set
            {
                int ole = Convert.ToInt32(value);
                Style.Font.FontColor = XLColor.FromArgb(ole & 0xFF, (ole >> 8) & 0xFF, (ole >> 16) & 0xFF);
            }
        }

        object Font.ColorIndex
        {
            get { return Style.Font.FontColor.Indexed - 7; }
            set { Style.Font.FontColor = PaletteColor(value); }
        }

        object Interior.ColorIndex
        {
            get { return Style.Fill.BackgroundColor.Indexed - 7; }
            set { Style.Fill.BackgroundColor = PaletteColor(value); }
        }

        /// <summary>
        /// Gives every border of the range a thin line in that colour, as Excel draws them.
        /// </summary>
        object Borders.ColorIndex
        {
            get { return Style.Border.TopBorderColor.Indexed - 7; }
            set
            {
                XLColor color = PaletteColor(value);
                IXLBorder border = Style.Border;
                border.OutsideBorder = XLBorderStyleValues.Thin;
                border.OutsideBorderColor = color;
                border.InsideBorder = XLBorderStyleValues.Thin;
                border.InsideBorderColor = color;
            }
        }

        /// <summary>
        /// Excel's ColorIndex counts its 56-colour palette from 1 (1 black, 2 white, 3 red); the
        /// file's indexed colours hold that palette from index 8.
        /// </summary>
        private static XLColor PaletteColor(object ColorIndex)
        {
            return XLColor.FromIndex(Convert.ToInt32(ColorIndex) + 7);
        }

        public object HorizontalAlignment
        {
            // This gives a ClosedXML alignment value, not the XlHAlign number Excel returns; in
            // the setter, any value other than right, left or center becomes General.
            get { return Style.Alignment.Horizontal; }
            set
            {
                XlHAlign align = (XlHAlign)Convert.ToInt32(value);
                Style.Alignment.Horizontal = align == XlHAlign.xlHAlignRight ? XLAlignmentHorizontalValues.Right
                    : align == XlHAlign.xlHAlignLeft ? XLAlignmentHorizontalValues.Left
                    : align == XlHAlign.xlHAlignCenter ? XLAlignmentHorizontalValues.Center : XLAlignmentHorizontalValues.General;
            }
        }

        /// <summary>
        /// A cell anchor gets the link and, when given, the text. A picture cannot carry a link in
        /// the file, so a shape anchor puts it on this range's first cell, the cell under it.
        /// </summary>
        object Hyperlinks.Add(object Anchor, string Address, object SubAddress, object ScreenTip, object TextToDisplay)
        {
            XlRange target = (Anchor as XlRange) ?? this;
            IXLCell cell = Sheet.Cell(target.R1, target.C1);
            // SubAddress is ignored here, whereas Excel uses it as the place inside the document.
            cell.Hyperlink = new XLHyperlink(new Uri(Address, UriKind.RelativeOrAbsolute), ScreenTip as string ?? "");
            if (Anchor is XlRange && TextToDisplay is string)
                cell.Value = TextToDisplay;
            return cell.Hyperlink;
        }

        /// <summary>
        /// Distance in points from the sheet's left edge to the range; hidden columns count 0.
        /// </summary>
        public object Left
        {
            get
            {
                double points = 0;
                for (int c = 1; c < C1; c++)
                    points += Sheet.Column(c).IsHidden ? 0 : (Math.Truncate(Sheet.Column(c).Width * 7 + 5)) * 0.75;
                return points;
            }
        }

        /// <summary>
        /// Distance in points from the sheet's top edge to the range; hidden rows count 0.
        /// </summary>
        public object Top
        {
            get
            {
                double points = 0;
                for (int r = 1; r < R1; r++)
                    points += Sheet.Row(r).IsHidden ? 0 : Sheet.Row(r).Height;
                return points;
            }
        }

        public object RowHeight
        {
            // This reads only the first row, whereas Excel gives null when the rows' heights
            // differ.
            get { return Sheet.Row(R1).Height; }
            set { Sheet.Rows(R1, R2).Height = Convert.ToDouble(value); }
        }

        public object ColumnWidth
        {
            // This reads only the first column, whereas Excel gives null when the columns' widths
            // differ.
            get { return Sheet.Column(C1).Width; }
            set { Sheet.Columns(C1, C2).Width = Convert.ToDouble(value); }
        }
    }
}
