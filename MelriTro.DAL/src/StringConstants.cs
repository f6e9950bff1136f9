/*
 * Shared string keys and display names, plus two byte-backed enums for server configuration type
 * and status.
 */
namespace MelriTro.DAL
{
    /// <summary>
    /// These are compile-time constants, so their values are copied into every assembly that
    /// references them, and changing one requires rebuilding those callers.
    /// </summary>
    public static class StringConstants
    {
        public const string DataFileViewNamePrefix = "DataFileView_";
        public const string TaskViewNamePrefix = "TaskView_";
        /// <summary>
        /// Most values equal their own identifier text; for example, UserId is "UserId". The
        /// exceptions are the two prefixes and the display names with spaces further down.
        /// </summary>
        public const string MessageReqType = "MessageReqType";
        public const string ProcDefName = "ProcDefName";
        public const string LibraryType = "LibraryType";
        public const string ProcessDataItemType = "ProcessDataItemType";
        public const string ReferenceId = "ReferenceId";
        public const string FileMetaData = "FileMetaData";
        public const string TaskMetaData = "TaskMetaData";
        public const string AssignmentId = "AssignmentId";
        public const string SAPClient = "SAPClient";
        public const string Reviewer = "Reviewer";
        public const string SystemPost = "SystemPost";
        public const string SAPSystemId = "SAPSystemId";
        public const string Autorun = "Autorun";
        public const string AutoRuntime = "AutoRuntime";
        public const string AutoRunAfterReview = "AutoRunAfterReview";
        public const string Note = "Note";
        public const string ZipId = "ZipId";
        public const string IsApproved = "IsApproved";
        public const string CompleteTaskModel = "CompleteTaskModel";
        public const string UserName = "UserName";

        public const string UserId = "UserId";

        public const string UserEmail = "UserEmail";
        public const string TenantId = "TenantId";
        public const string Teamspace = "Teamspace";

        public const string FileName = "FileName";
        public const string IsEdited = "IsEdited";

        public const string CurrentUserName = "CurrentUserName";

        public const string LibraryName = "LibraryName";
        public const string LibraryId = "LibraryId";
        public const string SolutionLibraryId = "SolutionLibraryId";
        public const string ItemId = "ItemId";
        public const string DocumentId = "DocumentId";

        public const string NewDataFileInitiateWorkflow = "NewDataFileInitiateWorkflow";

        public const string CompleteTask = "CompleteTask";
        public const string NewScriptInitiateWorkflow = "NewScriptInitiateWorkflow";
        public const string Reviewer_User = "Reviewer_User";

        public const string WorkflowParams = "WorkflowParams";
        public const string WorkflowName = "WorkflowName";
        /// <summary>
        /// These values contain spaces. Under the default ordinal string equality, any difference
        /// in case, spacing or dash character makes two of them unequal.
        /// </summary>
        public const string NoDataReview = "No Data Review Process";
        public const string ScriptReviewWorkflow = "ScriptReviewWorkflow";
        /// <summary>
        /// Uses an en dash, whereas ReviewAndPostOneStep uses an ASCII hyphen.
        /// </summary>
        public const string ReviewAndPostSeparately = "Review And Post – Separately";

        public const string ReviewAndPostOneStep = "Review And Post - One Step";

        public const string Custom = "Custom Workflow";
        public const string DataFileReviewWorkflow = "DataFileReviewWorkflow";

        /// <summary>
        /// Differs from ReviewAndPostOneStep only in the lowercase "and", so ordinal comparison
        /// treats them as distinct strings.
        /// </summary>
        public const string OneStepWFName = "Review and Post - One Step";
        /// <summary>
        /// Upper case with two spaces and no dash, so it equals neither ReviewAndPostSeparately nor
        /// that value upper-cased.
        /// </summary>
        public const string TwoStepWFName = "REVIEW AND POST  SEPARATELY";

        public const string ScriptStatus = "ScriptStatus";
        public const string Comments = "Comments";
        public const string ReviewerId = "ReviewerId";
        public const string SystemUsageLevel = "SystemUsageLevel";

        public const string SAPConnectionName = "SAPConnectionName";
        public const string Status = "Status";
        public const string Production = "Production";
        public const string Approved = "Approved";
        public const string Runnable = "Runnable";
        public const string RunnerRequired = "RunnerRequired";
        public const string Transaction = "Transaction";
        public const string Query = "Query";
        public const string DataFile = "DataFile";
        public const string Script = "Script";

        public const string FileType = "FileType";
        public const string JobDetail = "JobDetail";
        public const string AutoRunStatus = "AutoRunStatus";
        public const string AutoRunMessage = "AutoRunMessage";
        public const string ErrorRows = "ErrorRows";
        public const string TotalRows = "TotalRows";
    }

    /// <summary>
    /// Byte-backed with explicit values 1 to 5, so default(ServerConfigurationType), which is 0,
    /// matches no named member; a cast of 0 or 6 still compiles.
    /// </summary>
    public enum ServerConfigurationType : byte
    {
        Plugin = 1,
        PR = 2,
        FormControl = 3,
        ConfigOption = 4,
        WorkflowConfig = 5
    }

    /// <summary>
    /// Has no explicit values, so Active is 0 and InActive is 1; a default or zero-filled value
    /// therefore reads as Active.
    /// </summary>
    public enum ServerConfigurationStatus :byte
    {
        Active,
        InActive
    }
}
