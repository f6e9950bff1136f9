/*
 * Gives the status texts written for timer job events. Several values do not match their constant
 * names, so searches on stored history must use the value.
 */
using System.Collections.Generic;

namespace Talberen.ralneDor.ApplicationPages.Common
{
	/// <summary>
	/// This struct lists all possible states of TimerJob.
	/// </summary>
	public struct TimerJobStatusType
	{
		public const string ValidationFailed = "Validation Failed";
		public const string Success = "Success";
		public const string Failed = "Failed";
		public const string ScheduleChanged = "Schedule Changed";
		public const string Suspended = "Suspended";
		public const string Resumed = "Resumed";
		public const string Cancelled = "Cancelled";
		public const string CheckDataPosted = "Checked Data Posted";
		/// <summary>
		/// CallBackReceived is stored as "Job completed successfully".
		/// </summary>
		public const string CallBackReceived = "Job completed successfully";
		public const string CheckQueryRun = "Checked QUERY Run";
		/// <summary>
		/// TalberenSERVERCalled is stored as "Job running on Server".
		/// </summary>
		public const string TalberenSERVERCalled = "Job running on Server";
		public const string JobAddedToQueue = "Job Added to Queue";
	}
}
