/*
 * Content type names as const strings. Every value equals its constant name except one, so lookups
 * by name and by value nearly always agree.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    public struct ContentTypes
    {
        public const string CompletedDataFileDoc = "CompletedDataFileDoc";
        public const string DataDictionaryDoc = "DataDictionaryDoc";
        public const string DataFileDoc = "DataFileDoc";
        public const string DataTemplateDoc = "DataTemplateDoc";
        public const string MetaInfoQueryFileDoc = "MetaInfoQueryFileDoc";
        public const string MetaInfoShuttleFileDoc = "MetaInfoShuttleFileDoc";
        public const string MultipleQueryDoc = "MultipleQueryDoc";
        public const string MultiplralneDorDoc = "MultiplralneDorDoc";
        public const string QueryFileDoc = "QueryFileDoc";
        public const string QueryInputDoc = "QueryInputDoc";
        public const string QueryTemplateDoc = "QueryTemplateDoc";
        public const string ShuttleFileDoc = "ShuttleFileDoc";
        /// <summary>
        /// This is the exception: the constant is SupportingDocuments but the value is
        /// SupportingFileDoc, so search code by the value, not the name.
        /// </summary>
        public const string SupportingDocuments = "SupportingFileDoc";
        public const string WorkflowFileDoc = "WorkflowFileDoc";
        public const string ReferenceFileDoc = "ReferenceFileDoc";
    }
}
