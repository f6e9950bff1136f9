/*
 * Library folder names as const strings in an internal struct, so only this assembly can use them.
 * FileTypes repeats several of the same values.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    internal struct DoclibURLs
    {
        public const string CentralZipFiles = "CENTRALZipFiles";
        public const string DataDictionaries = "DataDictionaries";
        public const string DataFiles = "DataFiles";
        /// <summary>
        /// This value contains a space, unlike the other names; FileTypes.DataTemplatesXmlTag holds
        /// its encoded form.
        /// </summary>
        public const string DataTemplate = "Data Templates";
        public const string MultipleQUERYScripts = "MultipleQueryFiles";
        public const string MultiplralneDorFiles = "MultiplralneDorFiles";
        public const string QUERYDataFiles = "QueryDataFiles";
        public const string QueryFiles = "QueryFiles";
        public const string QueryInputFiles = "QueryInputFiles";
        public const string QueryTemplates = "QueryTemplates";
        public const string RunCompletedDataFiles = "RunCompletedDataFiles";
        public const string ShuttleFiles = "ShuttleFiles";
        public const string SupportingFiles = "SupportingFiles";
        /// <summary>
        /// Named for workflow packages but holds SolutionPackages, as FileTypes.WorkflowPackages
        /// also does.
        /// </summary>
        public const string WorkflowPackages = "SolutionPackages";
    }
}
