/*
 * Like the first five members of ColumnDataType, but with Bit in place of Boolean.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum ComposerDataType
    {
        String,
        Integer,
        Bit,
        Date,
        Decimal
    }
}
