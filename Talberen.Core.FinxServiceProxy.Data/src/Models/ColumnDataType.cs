/*
 * Column data kinds numbered 0 to 5; String is the default.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum ColumnDataType
    {
        String,
        Integer,
        Boolean,
        Date,
        Decimal,
        ExcelObject
    }
}
