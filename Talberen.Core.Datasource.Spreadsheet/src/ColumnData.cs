/*
 * Holds a sheet name, a column name, and a start and end row as plain settable properties.
 */
using Talberen.Core.ClientData.Transaction;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public class ColumnData
    {

        public string SheetName { get; set; }
        public string ColumnName { get; set; }
        public long StartRow { get; set; }
        public long EndRow { get; set; }
    }
}
