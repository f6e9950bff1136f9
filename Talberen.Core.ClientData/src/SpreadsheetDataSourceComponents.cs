/*
 * Plain holder of two untyped object references and two flags, with no logic of its own.
 */
namespace Talberen.Core.ClientData
{
    public class SpreadsheetDataSourceComponents
    {
        public object ExcelApplication { get; set; }
        public object ExcelMainWindow { get; set; }
        public bool WorkbookProtected { get; set; }
        public bool ExcelBusyRequired { get; set; }
    }
}
