/*
 * Tests for the spreadsheet data source. They cover writing and reading cells, saving and
 * reopening from the in-memory stream, formulas, empty ranges, colours, type detection of
 * formatted cells, and publishing scripts into the workbook. The COM Excel variant is expected to
 * fail to open where no Excel is installed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.Datasource.Spreadsheet;
using Xunit;

namespace Talberen.Core.Datasource.Spreadsheet.Tests
{
    public class SpreadsheetDataSourceTests
    {
        /// <summary>
        /// Opens Sheet1 of a spreadsheet under the en-US culture, with the file kept in memory.
        /// With null data the workbook starts empty. Passing an earlier instance's DataSourceStream
        /// opens what that instance saved. The file name is unique per call.
        /// </summary>
        private static Excel OpenSpreadsheet(object data)
        {
            var config = new DataSourceConfig { CultureInfoName = "en-US", SavePhysicalFileInMemory = true };
            var excel = ExcelFactory.CreateExcelInstance(config, DataSourceType.SpreadSheet, data);
            excel.DataSourceName = Path.Combine(Path.GetTempPath(), "sheet-test-" + System.Guid.NewGuid() + ".xlsx");
            excel.RowSourceName = "Sheet1";
            excel.Open();
            return excel;
        }

        [Fact]
        public void SpreadsheetWritesCellsSavesAndReadsThemBack()
        {
            var excel = OpenSpreadsheet(null);
            excel.Write("A1", "hello");
            excel.Write("B2", "42");
            // Save fills DataSourceStream, which the second instance is opened from.
            excel.Save();

            var reopened = OpenSpreadsheet(excel.DataSourceStream);
            Assert.Equal("hello", reopened.Read("A1"));
            Assert.Equal("42", reopened.Read("B2"));
        }

        [Fact]
        public void SpreadsheetEvaluatesFormulasAndBlankRanges()
        {
            var excel = OpenSpreadsheet(null);
            excel.Write("A1", "2");
            excel.Write("A2", "3");
            // The formula adds the values written to A1 and A2: 2 + 3 gives "5".
            Assert.Equal("5", excel.EvaluateFormula(1, 1, "C", "=A1+A2", null, false));
            Assert.True(excel.CheckEmptyRange("D1:D6"));
            // A1 and A2 hold values, so A1:A6 is not empty, while nothing was written in column D.
            Assert.False(excel.CheckEmptyRange("A1:A6"));
        }

        [Fact]
        public void ComExcelReportsThatNoExcelIsInstalled()
        {
            var excel = ExcelFactory.CreateExcelInstance(new DataSourceConfig(), DataSourceType.ComExcel, null);
            excel.DataSourceName = Path.Combine(Path.GetTempPath(), "missing.xlsx");
            Assert.Throws<DataSourceException>(() => excel.Open());
        }

        [Fact]
        public void SixDigitHtmlColourIsOpaque()
        {
            // A six-digit colour has no alpha part, so its alpha is 255.
            Assert.Equal(255, Excel.GetColorFromHex("#99CCFF").A);
        }

        [Fact]
        public void SelectedCellInFirstColumnIsReportedAsColumnA()
        {
            var excel = OpenSpreadsheet(null);
            // On a new sheet the selected cell is in column A.
            Assert.Equal("A", excel.GetSelectedCellAttributes()["COLUMN"]);
        }

        [Fact]
        public void EmptyNumberFormattedCellIsTypedAsInt()
        {
            var excel = OpenSpreadsheet(null);
            excel.FormatRange("A1", new FormatInfo { NumberFormat = "0.00" });
            // An empty cell with the "0.00" format is typed as "int".
            Assert.Equal("int", excel.GetRangeFormattingInfo(0, 0));
        }

        [Fact]
        public void FractionalNumberIsTypedAsDecimalUnderCommaCulture()
        {
            var excel = OpenSpreadsheet(null);
            // 1.5 is written as a one-cell array with the "0.00" format.
            excel.Write("A1", new[,] { { 1.5 } }, new FormatInfo { NumberFormat = "0.00" });
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Under de-DE the decimal separator is a comma, and 1.5 must still be typed as
                // "Decimal".
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal("Decimal", excel.GetRangeFormattingInfo(0, 0));
            }
            finally
            {
                // The thread's culture is restored, because it stays set for any later code on
                // this thread.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FindEmptyRowNumberAcceptsNoColumns()
        {
            var excel = OpenSpreadsheet(null);
            // A null column list is accepted, and a blank sheet answers 6.
            Assert.Equal(6, excel.FindEmptyRowNumber(null));
        }

        [Fact]
        public void PublishingASecondScriptKeepsTheFirstInTheMaster()
        {
            var excel = OpenSpreadsheet(null);
            // Both scripts are published from Sheet1 under different names.
            Assert.True(excel.PublishTemplate(Script("First", "Sheet1")));
            Assert.True(excel.PublishTemplate(Script("Second", "Sheet1")));
            // "First" is still listed, so publishing that name from another sheet is refused.
            Assert.ThrowsAny<Exception>(() => excel.PublishTemplate(Script("First", "Sheet2")));
        }

        /// <summary>
        /// Builds the smallest publish request the tests need: the same script and publish name,
        /// the given sheet, repository "repo", and an empty Script document.
        /// </summary>
        private static PublishTemplateStructure Script(string name, string sheet)
        {
            return new PublishTemplateStructure
            {
                ScriptPublishName = name,
                ScriptName = name,
                SheetName = sheet,
                RepositoryID = "repo",
                ScriptDoc = XDocument.Parse("<Script/>")
            };
        }
    }
}
