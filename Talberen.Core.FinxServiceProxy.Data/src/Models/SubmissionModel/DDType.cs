/*
 * Explicit values 0 to 3, matching the implicit numbering of DataDictionaryType.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models.SubmissionModel
{
    public enum DDType
    {
        Tables = 0,
        Queries = 1,
        LDB = 2,
        Reports = 3
    }
}
