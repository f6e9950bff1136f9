/*
 * Describes a query request: its text, three mode flags, and named parameters whose values and
 * types both travel as strings.
 */
namespace MelriTro.SharedInfra.Models
{
    public class DatabaseQueryModel
    {
        public string QueryString { get; set; }
        public bool IsStoredProc { get; set; }
        /// <summary>
        /// Null when no parameters are sent.
        /// </summary>
        public QueryParameterModel[] QueryParameters { get; set; }
        public bool ExecuteReader { get; set; }
        public bool ReplaceQuotes { get; set; }
    }

    public class QueryParameterModel
    {
        public string ParameterName { get; set; }
        public string ParameterType { get; set; }
        public string ParameterValue { get; set; }
    }
}
