/*
 * Gives the column names for workflow task tables. There are columns for links, and common columns
 * in both plain and ows_ prefixed forms.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct WorkflowTaskTableColumns
	{
		public const string WorkFlowStart = "WorkFlowStart";
		public const string WorkFlowHistory = "WorkFlowHistory";
		public const string EditURL = "EditURL";
	
		// Common columns
		public const string Title = "Title";
		public const string ID = "ID";
		public const string UniqueID = "UniqueID";
		public const string Ows_Title = "ows_Title";
		public const string Ows_WorkflowLink = "ows_WorkflowLink";
		public const string Ows_PercentComplete = "ows_PercentComplete";
		public const string Ows_Id = "ows_Id";
		public const string Ows_UniqueId = "ows_UniqueId";
		public const string Ows_Status = "ows_Status";
		public const string Ows_Priority = "ows_Priority";
		/// <summary>
		/// Ows_Created_Date is stored with a space, as "ows_Created Date".
		/// </summary>
		public const string Ows_Created_Date = "ows_Created Date";
		
	}
}
