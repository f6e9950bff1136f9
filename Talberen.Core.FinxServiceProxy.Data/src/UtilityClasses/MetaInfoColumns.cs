/*
 * Collects the key strings for meta-info columns, so callers name columns through members instead
 * of literals. The struct holds no instance state; every member is a static string. Most are
 * const, which the compiler copies into each calling assembly, so changing one requires rebuilding
 * callers. The others are static fields read at run time; they cannot appear in switch case labels
 * or attribute arguments, and any code can reassign them.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    public struct MetaInfoColumns
    {
        public const string ApprovalDate = "ApprovalDate";
        /// <summary>
        /// Lookups through this member use the key "ApprovalError"; the member's own name never
        /// appears as a key.
        /// </summary>
        public const string ApprovalDenied = "ApprovalError";
        public const string AutoPost = "AutoPost";
        /// <summary>
        /// From here through PasswordProtected the members are static fields, not const, so their
        /// values are read at run time and can be changed while the program runs.
        /// </summary>
        public static string AccessDenied = "AccessDenied";
        public static string Guid = "FileId";
        public static string ScriptType = "ScriptType";
        public static string ProductType = "ProductType";
        public static string ScriptName = "ScriptName";
        public static string GuiDependency = "GuiDependency";
        public static string ServerProcessor = "ServerProcessorKey";
        public static string FileInfo = "FileInfo";
        public static string FileAsAttachment = "FileAsAttachment";
        public static string PasswordProtected = "PasswordProtected";
        public const string DataSourceName = "DataSourceName";
        public const string DataSource = "DataSource";
        public const string DataTemplatePath = "DataTemplatePath";
        public const string DataTemplateVersion = "DataTemplateVersion";
        public const string Description = "Description";
        public const string DictionaryType = "DictionaryType";
        public const string InputFiles = "InputFiles";
        public const string InputFilesFolderPath = "InputFilesFolderPath";
        public const string DataReviewProcess = "DataReviewProcess";
        public const string DataReviewProcessName = "DataReviewProcessName";
        public const string IsDocumentUploadType = "IsDocumentUploadType";
        public const string LinkFileName = "LinkFileName";
        public const string LockSheet = "LockSheet";
        public const string Comments = "Comments";
        public const string ListID = "ListID";
        public const string MetaInfoFilePath = "MetaInfoFilePath";
        public const string MultiplralneDorDoc = "MultiplralneDorDoc";
        public const string PublishAsWebService = "PublishAsWebService";
        public const string QueryFilePath = "QueryFilePath";
        public const string QueryFileVersion = "QueryFileVersion";
        public const string QueryTemplatePath = "QueryTemplatePath";
        public const string QueryTemplateVersion = "QueryTemplateVersion";
        public const string RecordingMode = "RecordingMode";
        public const string Reviewer = "Reviewer";
        public const string Runable = "Runable";
        public const string RunDateTime = "RunDateTime";
        public const string Runner = "Runner";
        public const string RunnerRequired = "RunnerRequired";
        public const string RunOnErrorTxrName = "RunOnErrorTxrName";
        public const string RunReason = "RunReason";
        public const string SAPClient = "SAPClient";
        public const string SAPSystemID = "SAPSystemID";
        public const string ScheduleDateTime = "ScheduleDateTime";
        public const string SheetName = "SheetName";
        public const string ShuttleFilePath = "ShuttleFilePath";
        public const string ShuttleFileVersion = "ShuttleFileVersion";
        public const string Status = "Status";
        public const string SupportingDocuments = "SupportingDocuments";
        public const string SupportingDocumentsList = "SupportingDocumentsList";
        public const string SystemPost = "SystemPost";
        public const string SystemUsageLevel = "SystemUsageLevel";
        public const string TablesUsed = "TablesUsed";
        public const string TaskDueDate = "TaskDueDate";
        public const string TCode = "TCode";
        public const string Title = "Title";
        public const string UniqueId = "UniqueId";
        public const string Url = "Url";
        public const string ContentTypeId = "ContentTypeId";
        public const string ContentType = "ContentType";
        /// <summary>
        /// These Vti_ members hold two kinds of key: lowercase "vti_" names, and encoded column
        /// names where "_x0020_" is the XML name encoding of a space, so "Created_x0020_By" stands
        /// for "Created By".
        /// </summary>
        public const string Vti_author = "Created_x0020_By";
        public const string Vti_backlinkinfo = "vti_backlinkinfo";
        public const string Vti_Description = "vti_description";
        public const string Vti_sourcecontrolversion = "_UIVersionString";
        public const string Vti_timelastmodified = "Last_x0020_Modified";
        public const string Vti_title = "vti_title";
        /// <summary>
        /// The last two keys are static fields again, like the earlier block, so they are read at
        /// run time rather than compiled into callers.
        /// </summary>
        public static string SolutionProps = "SolutionProps";
        public static string WorkflowInProgress = "WorkflowInProgress";
    }
}
