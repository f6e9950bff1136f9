/*
 * Flat model of preference settings, with three int ids that each open a run of declarations.
 * Every GetDesignPreference member appears here with the same name and type.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class PreferenceModel
    {
        /// <summary>
        /// Opens the run of desktop scheduling and account-type flags. Guids here default to
        /// Guid.Empty and bools to false when unset.
        /// </summary>
        public int QueryPreferenceId { get; set; }
        public Guid MoveToRunCompletedDocLibQuery { get; set; }
        /// <summary>
        /// One flag per output format (Excel, Xml, Access and Text); AllowDesktopScheduling further
        /// down is a separate flag with no suffix.
        /// </summary>
        public bool AllowDesktopScheduling_Excel { get; set; }
        public bool AllowDesktopScheduling_Xml { get; set; }
        public bool AllowDesktopScheduling_Access { get; set; }
        public bool AllowDesktopScheduling_Text { get; set; }
        public bool AppPool { get; set; }
        public bool SystemAccount { get; set; }
        public bool Password { get; set; }
        public bool SQLAuthenticationType { get; set; }
        /// <summary>
        /// Opens the run of Gen-prefixed flags, which continues until TransactionPreferenceId.
        /// </summary>
        public int FoundationPreferenceId { get; set; }
        public bool GenSavetoCENTRAL { get; set; }
        public bool GenEnableItemLevelPermissions { get; set; }
        public bool GenAllowSelfApprovalonTRANSACTIONScripts { get; set; }
        public bool GenAllowSelfApprovalonQUERYScripts { get; set; }
        public bool GenQueryScriptApproval { get; set; }
        public bool GenTransactionWorkflowrequired { get; set; }
        public bool GenRunTransactionScriptswitherrors { get; set; }
        public bool GenRunTransactionScriptreasonrequired { get; set; }
        public bool GenAllowRevisionofDataTemplates { get; set; }
        public bool GenControlVersionofDataTemplates { get; set; }
        public bool GenCentralizedDataDictionaryUsage { get; set; }
        public bool GenEnableAdaptiveQueryThrottling { get; set; }
        public bool GenAllowUsertoManagestringPaddingofCriteria { get; set; }
        public bool GenPropertyPromotion { get; set; }
        public bool GenAutorunSuccessEmail { get; set; }
        public bool GenAutorunFailureEmail { get; set; }
        public bool GenReferenceDataEmail { get; set; }
        public bool GenAllowScheduleWithChangedSettings { get; set; }
        public bool GenRestrictGuiFileOnServer { get; set; }
        public bool GenSolutionPackageApproval { get; set; }
        public bool RemoveCentralWorkflows { get; set; }
        public bool RequireRejectionReasonForQueryScript { get; set; }
        public bool RequireRejectionReasonForTransactionScript { get; set; }
        public bool RequireRejectionReasonForTransactionDataFile { get; set; }
        public bool AllowDesktopScheduling { get; set; }
        /// <summary>
        /// Opens the run of review, move-on and run-mode settings, which ends with the system
        /// account and SQL Server output fields.
        /// </summary>
        public int TransactionPreferenceId { get; set; }
        /// <summary>
        /// An int that is 0 when unset, matching ReviewProcess in GetDesignPreference.
        /// </summary>
        public int ReviewProcess { get; set; }
        /// <summary>
        /// Five MoveOn flags sit beside MoveToRunCompletedDocLib; the earlier
        /// MoveToRunCompletedDocLibQuery is a separate Guid.
        /// </summary>
        public bool MoveOnErrorWhilePosting { get; set; }
        public bool MoveOnErrorOccured { get; set; }
        public bool MoveOnJobCancelled { get; set; }
        public bool MoveOnServerError { get; set; }
        public bool MoveOnCompleted { get; set; }
        public Guid MoveToRunCompletedDocLib { get; set; }
        public bool ReviewerCreator { get; set; }
        public bool SystemAccountAutorun { get; set; }
        public string SystemAccountName { get; set; }
        /// <summary>
        /// A string, as in GetDesignPreference, so no Guid format is enforced.
        /// </summary>
        public string SystemAccountId { get; set; }
        public bool Autorun { get; set; }
        public bool ManualRun { get; set; }
        public bool RunDeveloperDefined { get; set; }
        public bool QueryOutputToSqlServer { get; set; }
    }
}
