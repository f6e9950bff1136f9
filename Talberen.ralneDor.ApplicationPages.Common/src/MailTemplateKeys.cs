/*
 * Holds the keys that select mail templates, grouped by product area: TRANSACTION tasks (Tx),
 * QUERY tasks (Qs), data file tasks, no-data review, autopost outcomes and query run outcomes.
 * Each value is the same text as its constant name, so a key can be found from either one. These
 * are const strings, so C# copies their values into every assembly that uses them at compile time.
 * If a value changes, those assemblies must be rebuilt, and any stored template keyed by the old
 * text will no longer match.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct MailTemplateKeys
	{
		public const string TxDataCollTaskCreated = "TxDataCollTaskCreated";
		public const string TxReviewTaskCreated = "TxReviewTaskCreated";
		public const string TxTaskReassigned = "TxTaskReassigned";
		public const string TxReviewTaskApproved = "TxReviewTaskApproved";
		public const string TxReviewTaskRejected = "TxReviewTaskRejected";

		/// <summary>
		/// The Qs group has separate keys for a general task being created and for a task changing.
		/// The Tx group has neither.
		/// </summary>
		public const string QsDataCollTaskCreated = "QsDataCollTaskCreated";
		public const string QsTaskCreated = "QsTaskCreated";
		public const string QsTaskChanged = "QsTaskChanged";
		public const string QsTaskReassigned = "QsTaskReassigned";
		public const string QsReviewTaskApproved = "QsReviewTaskApproved";
		public const string QsReviewTaskRejected = "QsReviewTaskRejected";

		/// <summary>
		/// DataFileRunRequired is the one key in this group that does not end in a task event.
		/// </summary>
		public const string DataFileDataCollTaskCreated = "DataFileDataCollTaskCreated";
		public const string DataFileTaskCreated = "DataFileTaskCreated";
		public const string DataFileTaskReassigned = "DataFileTaskReassigned";
		public const string DataFileTaskApproved = "DataFileTaskApproved";
		public const string DataFileTaskRejected = "DataFileTaskRejected";
		public const string DataFileRunRequired = "DataFileRunRequired";

		public const string NoDataReviewRunComplete = "NoDataReviewRunComplete";

		/// <summary>
		/// AutoPostApprovalError and AutoPostFailed are split from the three keys below, which
		/// cover a run that reached an outcome: success, job deleted, or finished with errors.
		/// </summary>
		public const string AutoPostApprovalError = "AutoPostApprovalError";
		public const string AutoPostFailed = "AutoPostFailed";
		
		public const string AutoPostSuccessful = "AutoPostSuccessful";
		public const string AutoPostJobDeleted = "AutoPostJobDeleted";
		public const string AutoPostWithErrors = "AutoPostWithErrors";

		/// <summary>
		/// The query keys tell outcomes apart by destination (SQL, SharePoint list), by an empty
		/// result, and by whether a template was used. One pair differs only by the WithoutTemplate
		/// suffix, for example QueryRunFailed and QueryRunFailedWithoutTemplate.
		/// </summary>
		public const string QueryRunSuccessful = "QueryRunSuccessful";
		public const string QueryRunValidationFailed = "QueryRunValidationFailed";
		public const string QueryRunFailed = "QueryRunFailed";
		public const string QueryWinServerError = "QueryWinServerError";
		public const string SQLQueryRunSuccessful = "SQLQueryRunSuccessful";
		public const string QueryRunSuccessfulWithZeroRecords = "QueryRunSuccessfulWithZeroRecords";
		public const string QueryRunFailedWithoutTemplate = "QueryRunFailedWithoutTemplate";
		public const string QueryRunSuccessfulWithoutTemplate = "QueryRunSuccessfulWithoutTemplate";
		public const string SharepointlistQueryRunSuccessful = "SharepointlistQueryRunSuccessful";
		/// <summary>
		/// BackupRestoreLog is grouped with the query keys, but nothing in its name ties it to a
		/// query run.
		/// </summary>
		public const string BackupRestoreLog = "BackupRestoreLog";
		
	}
}
