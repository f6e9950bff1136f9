/*
 * File library names as const strings; every value but DataTemplatesXmlTag also appears in
 * DoclibURLs.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// This struct should be used for FileTypes keys
    /// </summary>
    public struct FileTypes
    {
        public const string DataFiles = "DataFiles";
        public const string DataTemplates = "Data Templates";
        /// <summary>
        /// The Data Templates name with its space XML-encoded as _x0020_, for use where a name
        /// cannot contain a space.
        /// </summary>
        public const string DataTemplatesXmlTag = "Data_x0020_Templates";
        public const string QueryFiles = "QueryFiles";
        public const string QueryInputFiles = "QueryInputFiles";
        public const string QueryTemplates = "QueryTemplates";
        public const string ShuttleFiles = "ShuttleFiles";
        public const string SupportingFiles = "SupportingFiles";
        public const string WorkflowPackages = "SolutionPackages";
    }
}
