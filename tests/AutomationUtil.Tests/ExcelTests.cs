/*
 * Checks ExcelSystem's jobs end to end. Each test builds a small workbook in the temp folder with
 * ClosedXML, runs one job on the file, then reopens the saved file and asserts on values, styles,
 * hidden rows and columns, links and pictures. Expected addresses follow from the anchor passed to
 * each job, so a change in placement shows up as a shifted address. Temp workbooks and image
 * folders get unique names and are left behind.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using AutomationUtil;
using ClosedXML.Excel;
using Xunit;

namespace AutomationUtil.Tests
{
    /// <summary>
    /// ExcelSystem's jobs through the Excel stand-in, on workbooks made and read back with ClosedXML.
    /// </summary>
    public class ExcelTests
    {
        /// <summary>
        /// Builds a workbook whose only sheet is named "Data", lets the test fill it, and saves it
        /// under a unique name. Tests that pass the sheet as 1 or as "Data" rely on this being the
        /// only sheet.
        /// </summary>
        private static string NewWorkbook(Action<IXLWorksheet> fill)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            using (XLWorkbook book = new XLWorkbook())
            {
                IXLWorksheet sheet = book.Worksheets.Add("Data");
                fill(sheet);
                book.SaveAs(file);
            }
            return file;
        }

        [Fact]
        public void WriteArrayDataMarksCheckedCellsAndHidesColumns()
        {
            string file = NewWorkbook(s => s.Cell("A1").Value = "title");
            // Three rows by three columns written from B2 fill B2:D4. Column numbers given to the
            // job count from the first data column, so 2 is sheet column C and 3 is D.
            string[,] data = { { "n1", "ok", "h1" }, { "n2", "bad", "h2" }, { "n3", null, "h3" } };

            ExcelSystem.WriteArrayDataToExcel(file, 1, "B2", data, new[] { 2 }, "ok", Color.Red, new[] { 3 });

            using (XLWorkbook book = new XLWorkbook(file))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                Assert.Equal("n1", sheet.Cell("B2").GetString());
                Assert.Equal("h3", sheet.Cell("D4").GetString());
                // In the checked column only the value that differs from "ok" is made bold and
                // red. "ok" in C2 and the null in C4 stay plain, and C1 above the data is
                // untouched.
                Assert.False(sheet.Cell("C2").Style.Font.Bold);
                Assert.True(sheet.Cell("C3").Style.Font.Bold);
                Assert.Equal(Color.Red.ToArgb(), sheet.Cell("C3").Style.Font.FontColor.Color.ToArgb());
                Assert.False(sheet.Cell("C4").Style.Font.Bold);
                Assert.False(sheet.Cell("C1").Style.Font.Bold);
                Assert.True(sheet.Column("D").IsHidden);
                Assert.False(sheet.Column("C").IsHidden);
            }

            string top = NewWorkbook(s => { });
            // With the anchor at A1, hidden column 2 is sheet column B. A missing workbook must
            // raise FileNotFoundException.
            ExcelSystem.WriteArrayDataToExcel(top, 1, "A1", new[,] { { "a", "b" } }, new int[0], "", Color.Red, new[] { 2 });
            using (XLWorkbook book = new XLWorkbook(top))
            {
                Assert.True(book.Worksheet(1).Column("B").IsHidden);
            }
            Assert.Throws<FileNotFoundException>(() => ExcelSystem.WriteArrayDataToExcel(top + ".missing", 1, "A1", data, new int[0], "", Color.Red, new int[0]));
        }

        [Fact]
        public void InsertArrayDataShiftsTheCellsBelowDown()
        {
            string file = NewWorkbook(s => { s.Cell("B2").Value = "old"; s.Cell("E2").Value = "beside"; });

            // A line is preloaded as console input and read back afterwards, so the test fails if
            // the job consumes it.
            Console.SetIn(new StringReader("typed\n"));
            ExcelSystem.InsertArrayDataToExcel(file, 1, "B2", new[,] { { "a", "b" }, { "c", "d" } });
            Assert.Equal("typed", Console.In.ReadLine());

            using (XLWorkbook book = new XLWorkbook(file))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                Assert.Equal("a", sheet.Cell("B2").GetString());
                Assert.Equal("d", sheet.Cell("C3").GetString());
                // The 2 by 2 block pushes "old" down two rows from B2 to B4. E2 lies outside the
                // block's columns B and C and does not move.
                Assert.Equal("old", sheet.Cell("B4").GetString());
                Assert.Equal("beside", sheet.Cell("E2").GetString());
            }
        }

        [Fact]
        public void InitialTempExcelMakesSummaryAndSheetsThenAddsMissingOnes()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");

            // The empty host name gets the sheet Missing1. The second call adds only HostC because
            // HostA already exists, and the third call adds nothing.
            ExcelSystem.InitialTempExcel(file, new[] { "HostA", "", "HostB" }, "A1", new[] { "Name", "Value" });
            ExcelSystem.InitialTempExcel(file, new[] { "HostA", "HostC" }, "A1", new[] { "Name", "Value" });
            ExcelSystem.InitialTempExcel(file, new[] { "HostB" }, "A1", new[] { "Name", "Value" });

            using (XLWorkbook book = new XLWorkbook(file))
            {
                Assert.Equal(new[] { "Summary", "HostA", "Missing1", "HostB", "HostC" }, book.Worksheets.Select(w => w.Name).ToArray());
                // Headers run down column A from row 2 on each host sheet, in bold with thin
                // borders, and across the summary from B1. The summary's host column holds the
                // last call's list, which puts HostB in A2.
                Assert.Equal("Name", book.Worksheet("HostB").Cell("A2").GetString());
                Assert.Equal("Value", book.Worksheet("HostC").Cell("A3").GetString());
                Assert.True(book.Worksheet("HostA").Cell("A2").Style.Font.Bold);
                Assert.Equal(XLBorderStyleValues.Thin, book.Worksheet("HostA").Cell("A2").Style.Border.TopBorder);
                Assert.Equal("HostB", book.Worksheet("Summary").Cell("A2").GetString());
                Assert.Equal("Name", book.Worksheet("Summary").Cell("B1").GetString());
            }
        }

        [Fact]
        public void ReadOneColumnReadsOneOrMoreRowsAndLeavesTheFile()
        {
            string file = NewWorkbook(s => { s.Cell("C3").Value = "x"; s.Cell("C4").Value = 5; });

            // Reading three rows from C3 returns the number 5 as text and an empty string for the
            // blank C5.
            Assert.Equal(new[] { "x", "5", "" }, ExcelSystem.ReadOneColumn(file, "Data", "C3", 3));
            // The write time is set back before the next reads and compared afterwards, so the
            // test fails if reading saves the file. The sheet may be given by name or by number.
            File.SetLastWriteTimeUtc(file, new DateTime(2020, 1, 1));
            Assert.Equal(new[] { "x", "5" }, ExcelSystem.ReadOneColumn(file, (object)1, "C3", 2));
            Assert.Equal(new[] { "x" }, ExcelSystem.ReadOneColumn(file, "Data", "C3", 1));
            Assert.Equal(new DateTime(2020, 1, 1), File.GetLastWriteTimeUtc(file));
            Assert.Throws<FileNotFoundException>(() => ExcelSystem.ReadOneColumn(file + ".missing", "Data", "C3", 2));
        }

        [Fact]
        public void InsertOneColumnStringDataShiftsTheRowRight()
        {
            string file = NewWorkbook(s => { s.Cell("A2").Value = "first"; s.Cell("A5").Value = "below"; });

            ExcelSystem.InsertOneColumnStringDataToExcel(file, "Data", "A1", new[] { "p", "q" });

            using (XLWorkbook book = new XLWorkbook(file))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                // Data starts one row below the anchor A1. "first", which was in A2, is pushed
                // right to B2, and the written cells are right-aligned.
                Assert.Equal("p", sheet.Cell("A2").GetString());
                Assert.Equal("q", sheet.Cell("A3").GetString());
                Assert.Equal("first", sheet.Cell("B2").GetString());
                Assert.Equal(XLAlignmentHorizontalValues.Right, sheet.Cell("A2").Style.Alignment.Horizontal);
            }
        }

        [Fact]
        public void WriteListStringDataSkipsSkipEntriesAndSavesUnderTheNewName()
        {
            string file = NewWorkbook(s => s.Cell("A2").Value = "kept");
            string newName = Guid.NewGuid().ToString("N") + ".xlsx";

            // The "skip" entry leaves its row untouched but still takes up a row, so "kept" in A2
            // survives between x and z. The result is saved beside the original under newName.
            ExcelSystem.WriteListStringDatatoExcel(file, 1, "A1", new List<string> { "x", "skip", "z" }, newName);

            using (XLWorkbook book = new XLWorkbook(Path.Combine(Path.GetDirectoryName(file), newName)))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                Assert.Equal("x", sheet.Cell("A1").GetString());
                Assert.Equal("kept", sheet.Cell("A2").GetString());
                Assert.Equal("z", sheet.Cell("A3").GetString());
            }
        }

        [Fact]
        public void WriteStringDataWritesFortyEntriesDownColumnAAndSavesInPlace()
        {
            string file = NewWorkbook(s => s.Cell("B1").Value = "beside");
            string[] data = Enumerable.Range(1, 41).Select(i => "v" + i).ToArray();

            // Forty-one entries and the anchor C3 are passed, yet the test expects only the first
            // forty, in A1:A40, with A41 and C3 empty. Passing the workbook's own name saves it in
            // place.
            ExcelSystem.WriteStringDatatoExcel(file, "Data", "C3", data, Path.GetFileName(file));

            using (XLWorkbook book = new XLWorkbook(file))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                Assert.Equal("v1", sheet.Cell("A1").GetString());
                Assert.Equal("v40", sheet.Cell("A40").GetString());
                Assert.True(sheet.Cell("A41").IsEmpty());
                Assert.True(sheet.Cell("C3").IsEmpty());
                Assert.Equal("beside", sheet.Cell("B1").GetString());
            }
        }

        [Fact]
        public void ChangeColorMarksZeroAndOneAndLeavesOtherValues()
        {
            string file = NewWorkbook(s => s.Cell("B2").Style.Font.FontColor = XLColor.Blue);
            var columns = new List<string[]> { new[] { "0", "1" }, new[] { "1", "x" } };

            // Each array is one column going down from A1: "0" turns magenta, "1" turns white, and
            // "x" in B2 keeps its blue.
            ExcelSystem.ChangeColorArrayDataToExcel(file, "Data", "A1", columns);

            using (XLWorkbook book = new XLWorkbook(file))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                Assert.Equal(Color.Magenta.ToArgb(), sheet.Cell("A1").Style.Font.FontColor.Color.ToArgb());
                Assert.Equal(Color.White.ToArgb(), sheet.Cell("A2").Style.Font.FontColor.Color.ToArgb());
                Assert.Equal(Color.White.ToArgb(), sheet.Cell("B1").Style.Font.FontColor.Color.ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), sheet.Cell("B2").Style.Font.FontColor.Color.ToArgb());
            }
        }

        /// <summary>
        /// A picture in a folder under the workbook's folder, as the image jobs expect.
        /// </summary>
        private static string NewImage(string workbook, string name, int width, int height)
        {
            // The image folder is named after the workbook without its extension and sits beside
            // it. The resolution is fixed at 96, so pixels convert to points at 96 to 72.
            string folder = Path.Combine(Path.GetDirectoryName(workbook), Path.GetFileNameWithoutExtension(workbook));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, name);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                bitmap.SetResolution(96, 96);
                bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            }
            return file;
        }

        [Fact]
        public void InsertOneColumnImagesHidesEmptyRowsPlacesSmallAndLinksScaledPictures()
        {
            string file = NewWorkbook(s => { });
            string small = NewImage(file, "small.png", 20, 10);
            string tall = NewImage(file, "tall.png", 40, 500);

            // The empty entry hides row 1. The small image is placed without a link, and its file
            // is removed. The 40 by 500 image is scaled to 400 pixels (300 points), its row is set
            // to 301, a link is put in A3, and its file is kept.
            ExcelSystem.InsertOneColumnImagesToExcel(file, 1, "A1", new List<string> { "", small, tall });

            Assert.False(File.Exists(small));
            Assert.True(File.Exists(tall));
            using (XLWorkbook book = new XLWorkbook(file))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                Assert.True(sheet.Row(1).IsHidden);
                Assert.Equal(2, sheet.Pictures.Count);
                Assert.False(sheet.Cell("A2").HasHyperlink);
                Assert.True(sheet.Cell("A3").HasHyperlink);
                Assert.Equal(301, sheet.Row(3).Height, 1);
                Assert.Equal(400, sheet.Pictures.Max(p => p.Height));
            }
        }

        [Fact]
        public void InsertContinueColumnsImagesSkipsMissingEntriesAndCapsAtFiftyPoints()
        {
            string file = NewWorkbook(s => { });
            string small = NewImage(file, "small.png", 20, 10);
            string tall = NewImage(file, "tall.png", 30, 100);
            // A null entry and a path to a file that does not exist are both skipped, which leaves
            // two pictures. Column numbers 2 and 4 map to sheet columns B and D.
            string[,] images = { { small, null }, { Path.Combine(Path.GetDirectoryName(small), "none.png"), tall } };

            var app = new Microsoft.Office.Interop.Excel.Application();
            var workbook = app.Workbooks.Open(file);
            var worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets[1];
            ExcelSystem.InsertContinueColumnsImagesToExcel(file, worksheet, "B2", worksheet.Range["B2", "B2"], images, new[] { 2, 4 });
            workbook.Save();
            app.Workbooks.Close();

            Assert.False(File.Exists(small));
            Assert.True(File.Exists(tall));
            using (XLWorkbook book = new XLWorkbook(file))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                Assert.Equal(2, sheet.Pictures.Count);
                Assert.True(sheet.Cell("D2").HasHyperlink);
                Assert.False(sheet.Cell("B1").HasHyperlink);
                Assert.Equal(51, sheet.Row(2).Height, 1);
                Assert.Equal(67, sheet.Pictures.Max(p => p.Height));
            }
        }
    }
}
