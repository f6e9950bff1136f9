using System.IO;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.Datasource.Spreadsheet;
using Xunit;

namespace Talberen.Core.Datasource.Spreadsheet.Tests
{
    public class SpreadsheetDataSourceTests
    {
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
            Assert.Equal("5", excel.EvaluateFormula(1, 1, "C", "=A1+A2", null, false));
            Assert.True(excel.CheckEmptyRange("D1:D6"));
            Assert.False(excel.CheckEmptyRange("A1:A6"));
        }

        [Fact]
        public void ComExcelReportsThatNoExcelIsInstalled()
        {
            var excel = ExcelFactory.CreateExcelInstance(new DataSourceConfig(), DataSourceType.ComExcel, null);
            excel.DataSourceName = Path.Combine(Path.GetTempPath(), "missing.xlsx");
            Assert.Throws<DataSourceException>(() => excel.Open());
        }
    }
}
