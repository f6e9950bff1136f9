/*
 * Site preference keys as const strings. A first group of specific keys comes first, then a group
 * that repeats the values in SitePrefrences. After that come keys for moving completed files,
 * approval, auto-run and e-mail settings, run modes and SQL output.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// This struct should be used for SitePrefrences keys
    /// </summary>
    public struct SitePrefrencesKeys
    {
        public const string GenRestrictGuiFileOnServer = "GenRestrictGuiFileOnServer";
        /// <summary>
        /// Self-approval is split by script type here, separate from the general AllowSelfApproval
        /// key below.
        /// </summary>
        public const string TxScriptSelfApproval = "GenAllowSelfApprovalonTRANSACTIONScripts";
        public const string QueryScriptSelfApproval = "GenAllowSelfApprovalonQUERYScripts";
        public const string AllowToScheduleWithChangedSettings = "GenAllowScheduleWithChangedSettings";
        /// <summary>
        /// ReviewProcesses and ReviewProcessId below share the value ReviewProcess, so either
        /// constant reads the same entry.
        /// </summary>
        public const string ReviewProcesses = "ReviewProcess";
        /// <summary>
        /// The three rejection-reason keys start with Require, not Gen.
        /// </summary>
        public const string QueryScriptRejectionReasonRequired = "RequireRejectionReasonForQueryScript";
        public const string TransactionScriptRejectionReasonRequired = "RequireRejectionReasonForTransactionScript";
        public const string TxDataFileRejectionReasonRequired = "RequireRejectionReasonForTransactionDataFile";

        /// <summary>
        /// The site preferences keys as in SitePreferences list.
        /// </summary>
        public const string AllowDesktopScheduling = "AllowDesktopScheduling";
        public const string AllowDesktopScheduling_Access = "AllowDesktopScheduling_Access";
        public const string AllowDesktopScheduling_Excel = "AllowDesktopScheduling_Excel";
        public const string AllowDesktopScheduling_Text = "AllowDesktopScheduling_Text";
        public const string AllowDesktopScheduling_Xml = "AllowDesktopScheduling_Xml";
        public const string AllowRevisionOfFiles = "GenAllowRevisionofDataTemplates";
        /// <summary>
        /// The general self-approval key, distinct from the per-script keys at the top.
        /// </summary>
        public const string AllowSelfApproval = "AllowSelfApproval";
        public const string AllowVersioningOfTemplates = "GenControlVersionofDataTemplates";
        public const string ArchiveDataFile = "ArchiveDataFile";
        public const string AutoPost = "ALLOWAUTOPOST";
        public const string CentralizedDataDictionaryAdmin = "GenCentralizedDataDictionaryUsage";
        public const string CollaborationMode = "CollaborationMode";
        public const string DomainGroup = "DomainGroup";
        public const string EnableAdaptiveQueryThrottling = "GenEnableAdaptiveQueryThrottling";
        public const string ManageStringPadding = "GenAllowUsertoManagestringPaddingofCriteria";
        public const string QueryFileApproval = "QUERYFILEAPPROVAL";
        /// <summary>
        /// Holds ReviewProcess, not ReviewProcessId as in SitePrefrences, so code reading through
        /// the two structs addresses different entries.
        /// </summary>
        public const string ReviewProcessId = "ReviewProcess";
        public const string RunOnErrors = "GenRunTransactionScriptswitherrors";
        public const string RunReasonRequired = "GenRunTransactionScriptreasonrequired";
        public const string ShuttleFileApproval = "ShuttleFileApproval";
        public const string TrackNoDataReviewProcess = "GenSavetoCENTRAL";
        /// <summary>
        /// Named MoveFileToCompletedDocLib but holds MoveToRunCompletedDocLib; MoveOnCompleted on
        /// the next line is a separate key.
        /// </summary>
        public const string MoveFileToCompletedDocLib = "MoveToRunCompletedDocLib";
        public const string MoveOnCompleted = "MoveOnCompleted";
        public const string QueryScriptApproval = "GenQueryScriptApproval";
        public const string TransactionWorkflowRequired = "GenTransactionWorkflowrequired";
        /// <summary>
        /// The two auto-run account keys, SystemAccountAutorun and ReviewerCreator, lack the Gen
        /// prefix, while the two e-mail keys after them have it.
        /// </summary>
        public const string SystemAccountAutoRun = "SystemAccountAutorun";
        public const string ReviewerCreatorAutoRun = "ReviewerCreator";
        public const string AutorunFailureEmail = "GenAutorunFailureEmail";
        public const string AutorunSuccessEmail = "GenAutorunSuccessEmail";
        public const string EnableDetailedTaskList = "EnableDetailedTaskList";
        /// <summary>
        /// Autorun, ManualRun and RunDeveloperDefined hold values equal to their constant names,
        /// with no prefix.
        /// </summary>
        public const string Autorun = "Autorun";
        public const string ManualRun = "ManualRun";
        public const string RunDeveloperDefined = "RunDeveloperDefined";
        /// <summary>
        /// The value equals its constant name, without the Gen prefix.
        /// </summary>
        public const string QueryOutputToSqlServer = "QueryOutputToSqlServer";
    }
}
