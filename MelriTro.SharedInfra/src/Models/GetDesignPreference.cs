/*
 * Flat read model of one int setting, seventeen bool flags and two system-account strings. Every
 * member also appears in PreferenceModel with the same name and type.
 */
namespace MelriTro.SharedInfra.Models
{
    public class GetDesignPreference
    {
        /// <summary>
        /// Reads 0 when unset, and every bool reads false.
        /// </summary>
        public int ReviewProcess { get; set; }
        public bool ReviewerCreator { get; set; }
        public bool SystemAccountAutorun { get; set; }
        public bool Autorun { get; set; }
        public bool ManualRun { get; set; }
        public bool RunDeveloperDefined { get; set; }
        public bool QueryOutputToSqlServer { get; set; }
        public bool GenAllowSelfApprovalonTRANSACTIONScripts { get; set; }
        public bool GenAllowSelfApprovalonQUERYScripts  { get; set; }
        public bool GenQueryScriptApproval  { get; set; }
        public bool GenTransactionWorkflowrequired  { get; set; }
        public bool RequireRejectionReasonForQueryScript { get; set; }
        public bool RequireRejectionReasonForTransactionScript { get; set; }
        public bool RequireRejectionReasonForTransactionDataFile { get; set; }
        public bool GenAllowRevisionofDataTemplates { get; set; }
        public bool GenControlVersionofDataTemplates { get; set; }
        public bool GenCentralizedDataDictionaryUsage { get; set; }
        public bool GenAllowUsertoManagestringPaddingofCriteria { get; set; }
        /// <summary>
        /// The account name and id are both typed as strings, so no Guid format is enforced on the
        /// id.
        /// </summary>
        public string SystemAccountName { get; set; }
        public string SystemAccountId { get; set; }
    }
}
