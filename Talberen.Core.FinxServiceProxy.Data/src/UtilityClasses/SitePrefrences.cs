/*
 * Site preference names as const strings. Every one except ReviewProcessId appears again with an
 * identical value in SitePrefrencesKeys, which adds more keys. Because that one value differs, the
 * two structs cannot be swapped for that key.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// Use these property names with UserProperties of the user context to return the values and after that cast them to their data types.
    /// </summary>
    public struct SitePrefrences
    {
        public const string AllowDesktopScheduling = "AllowDesktopScheduling";
        public const string AllowDesktopScheduling_Access = "AllowDesktopScheduling_Access";
        public const string AllowDesktopScheduling_Excel = "AllowDesktopScheduling_Excel";
        public const string AllowDesktopScheduling_Text = "AllowDesktopScheduling_Text";
        public const string AllowDesktopScheduling_Xml = "AllowDesktopScheduling_Xml";
        /// <summary>
        /// Named for files, but the value names data templates.
        /// </summary>
        public const string AllowRevisionOfFiles = "GenAllowRevisionofDataTemplates";
        public const string AllowSelfApproval = "AllowSelfApproval";
        /// <summary>
        /// Named VersioningOfTemplates; the value is GenControlVersionofDataTemplates.
        /// </summary>
        public const string AllowVersioningOfTemplates = "GenControlVersionofDataTemplates";
        public const string ArchiveDataFile = "ArchiveDataFile";
        /// <summary>
        /// The constant is AutoPost and the value is ALLOWAUTOPOST; QueryFileApproval below is
        /// likewise upper-case.
        /// </summary>
        public const string AutoPost = "ALLOWAUTOPOST";
        public const string CentralizedDataDictionaryAdmin = "GenCentralizedDataDictionaryUsage";
        public const string CollaborationMode = "CollaborationMode";
        public const string DomainGroup = "DomainGroup";
        public const string EnableAdaptiveQueryThrottling = "GenEnableAdaptiveQueryThrottling";
        public const string ManageStringPadding = "GenAllowUsertoManagestringPaddingofCriteria";
        public const string QueryFileApproval = "QUERYFILEAPPROVAL";
        /// <summary>
        /// The value is ReviewProcessId, while SitePrefrencesKeys.ReviewProcessId holds
        /// ReviewProcess.
        /// </summary>
        public const string ReviewProcessId = "ReviewProcessId";
        public const string RunOnErrors = "GenRunTransactionScriptswitherrors";
        public const string RunReasonRequired = "GenRunTransactionScriptreasonrequired";
        public const string ShuttleFileApproval = "ShuttleFileApproval";
        /// <summary>
        /// The value GenSavetoCENTRAL shares no words with the constant name, so search by value.
        /// </summary>
        public const string TrackNoDataReviewProcess = "GenSavetoCENTRAL";
        public const string EnableDetailedTaskList = "EnableDetailedTaskList";
    }
}
