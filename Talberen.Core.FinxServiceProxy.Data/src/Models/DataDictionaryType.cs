/*
 * Implicit values 0 to 3, the same numbers that DDType assigns explicitly.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum DataDictionaryType
    {
        Tables,
        Queries,
        LDB,
        Reports
    }
}
