/*
 * Gives the column names of the QUERY run log. Each value is the same text as its constant name.
 * The columns record who ran which query file, on which SAP system and client, and when. They also
 * record how long the run took, how many records it returned and where the results went.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct QS_LogColumns
	{
		public const string QueryFileName = "QueryFileName";
		public const string SAPUser = "SAPUser";
		public const string DateTimeOfRun = "DateTimeOfRun";
		public const string SAPSystem = "SAPSystem";
		public const string NumberOfRecords = "NumberOfRecords";
		public const string TimeToExecute = "TimeToExecute";
		public const string ResultFileName = "ResultFileName";
		public const string ReasonForRun = "ReasonForRun";
		public const string SAPClient = "SAPClient";		
		/// <summary>
		/// The SiteConfigId text also appears in SAPServersConfigurationColumns and
		/// TimerjobQueueingColumns.
		/// </summary>
		public const string SiteConfigId = "SiteConfigId";
		public const string ReportID = "ReportID";
		public const string ShuttleUserName = "ShuttleUserName";
		public const string SQLShuttleIP = "SQLShuttleIP";
		public const string SystemUsageLevel = "SystemUsageLevel";
		/// <summary>
		/// The UnAttendedLogID text is the same key used in QS_UnAttendedLogColumns.
		/// </summary>
		public const string UnAttendedLogID = "UnAttendedLogID";
		public const string TablesUsed = "TablesUsed";
		public const string OutputFields = "OutputFields";
		public const string OutputFileName = "OutputFileName";		
		public const string SelectionFields = "SelectionFields";
		public const string ScheduledTask = "ScheduledTask";
	}
}
