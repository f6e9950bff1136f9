/*
 * Gives the site preference keys. Most values equal their constant names. The exceptions are
 * QueryFileApproval, which is stored as "QUERYFILEAPPROVAL", and AutoPost, which is stored as
 * "ALLOWAUTOPOST". Lookups must use these values, so changing their case or wording breaks the
 * match with stored preferences.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct StructSitePrefrences
	{
		public const string AllowSelfApproval = "AllowSelfApproval";
		public const string CollaborationMode = "CollaborationMode";
		public const string ShuttleFileApproval = "ShuttleFileApproval";
		public const string DomainGroup = "DomainGroup";
		public const string TrackNoDataReviewProcess = "TrackNoDataReviewProcess";
		public const string ArchiveDataFile = "ArchiveDataFile";
		public const string RunOnErrors = "RunOnErrors";
		public const string ReviewProcessId = "ReviewProcessId";
		public const string CentralizedDataDictionaryAdmin = "CentralizedDataDictionaryAdmin";
		public const string EnableAdaptiveQueryThrottling = "EnableAdaptiveQueryThrottling";
		public const string QueryFileApproval = "QUERYFILEAPPROVAL";
		/// <summary>
		/// AutoPost is "ALLOWAUTOPOST" here, but ServerRunnerConfigColumns.AUTOPOST is "AUTOPOST".
		/// </summary>
		public const string AutoPost = "ALLOWAUTOPOST";
		/// <summary>
		/// ReviewerOrCreator and SystemPost have the same text as the matching
		/// ServerRunnerConfigColumns values.
		/// </summary>
		public const string ReviewerOrCreator = "REVIEWERORCREATOR";
		public const string SystemPost = "SYSTEMPOST";
		public const string EnableItemLevelPermissions = "EnableItemLevelPermissions";
		public const string RunReasonRequired = "RunReasonRequired";
		public const string AllowDesktopScheduling = "AllowDesktopScheduling";
		/// <summary>
		/// The five MoveOn keys each name one run outcome: validation failure, errors while
		/// posting, an error, a cancelled job and a server error.
		/// </summary>
		public const string MoveOnValidationFailed = "MoveOnValidationFailed";
		public const string MoveOnErrorswhilePosting = "MoveOnErrorswhilePosting";
		public const string MoveOnErrorOccurred = "MoveOnErrorOccurred";
		public const string MoveOnJobCancelled = "MoveOnJobCancelled";
		public const string MoveOnServerError = "MoveOnServerError";
		/// <summary>
		/// The _QS suffix marks QUERY versions of the two TRANSACTION preferences,
		/// AllowSelfApproval and AllowDesktopScheduling.
		/// </summary>
		public const string AllowSelfApproval_QS = "AllowSelfApproval_QS";
		public const string AllowDesktopScheduling_QS = "AllowDesktopScheduling_QS";
        public const string TxrRejectReasonRequired = "TxrRejectReasonRequired";
        public const string DataRejectReasonRequired = "DataRejectReasonRequired";
        public const string QueryRejectReasonRequired = "QueryRejectReasonRequired";	
	    public const string ManageStringPadding = "ManageStringPadding";
	}
}
