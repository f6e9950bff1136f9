/*
 * Gives the column names of the timer job queue. They cover the queued file and site, status,
 * recurrence and run time, the runner, the creator and the reviewer. They also cover the server
 * runner GUID, the web application, the job type and the product.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct TimerjobQueueingColumns
	{
		public const string TimerJobQueueingID = "TimerJobQueueingID"; 
		public const string FileURL = "FileURL";
		
		public const string SiteConfigId = "SiteConfigId";
		public const string StatusID = "StatusID";
		public const string Recurrence = "Recurrence";
		public const string ExecutionTime = "ExecutionTime";
		public const string Runner = "Runner";
		public const string CreatedBy = "CreatedBy";
		public const string ReviewedBy = "ReviewedBy";
		public const string ServerRunnerGuid = "ServerRunnerGuid";
		public const string SiteURL = "SiteURL";
		public const string WebApplicationID = "WebApplicationID";
		public const string JobType = "JobType";
		public const string OutOfBoxWorkflow = "OutOfBoxWorkflow";
		public const string ProductId = "ProductId";

		// Query specific columns for timer job
		public const string CronString = "CronString";
		public const string SAPServer = "SAPServer";
		public const string SAPClient = "SAPClient";
		public const string ResultFileName = "ResultFileName";

        /// <summary>
        /// These columns hold the trigger type, the last run time, an enabled flag and the job
        /// info.
        /// </summary>
        public const string TriggerType = "TriggerType";
        public const string LastRunTime = "LastRunTime";
        public const string IsEnabled = "IsEnabled";
        public const string JobInfo = "JobInfo";
	}
}
