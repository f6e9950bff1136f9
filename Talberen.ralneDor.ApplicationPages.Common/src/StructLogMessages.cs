namespace Talberen.ralneDor.ApplicationPages.Common
{
	/// <summary>
	/// Several messages end with a space, colon or "on " so callers append a name, status or time
	/// directly.
	/// </summary>
	public struct StructLogMessages
	{
		// Data file Log messages
		public const string DataWorkflowCreated = "Data Review Workflow created on ";
		public const string WorkflowActivated = "Workflow activated";
		public const string DataTaskUpdated = "Data task updated";
		
		// Run file Log messages
		public const string RunTaskAssigned = "Run task assigned to ";
		/// <summary>
		/// The status value follows the colon and space.
		/// </summary>
		public const string TaskStatus = "Task status: ";
		public const string RunTaskChangedInvoked = "Run Task changed invoked";
		public const string RunTaskUpdated = "Run task updated";

		public const string EmptyMetadata = "Empty existing metadata";

		public const string CreateDataTask = "Create Data Collector Task";
		public const string DataTaskCreated = "Data Collector Task Created";
		public const string DataTaskChangedInvoked = "Data Collector Task changed invoked";


		/// <summary>
		/// This message will be used when Server Runner is called.
		/// </summary>
		public const string ServerRunnerCalled = "Talberen SERVER for TRANSACTION Called";

		/// <summary>
		/// This message will be used when Server Runner returned with a success.
		/// </summary>
		public const string ServerRunnerCompleted = "Talberen SERVER for TRANSACTION Completed Execution";

		/// <summary>
		/// This message will be used when Server Runner gets exception while executing a package; the exception message follows it.
		/// </summary>
		public const string ServerRunnerException = "Talberen SERVER for TRANSACTION returned with an exception: ";

		//Review task Log messages
		public const string ReviewTaskAssigned = "Review task assigned to ";
		public const string ReviewTaskChangedInvoked = "Review Task changed invoked";
		public const string TaskStatusChanged = "Task Status changed to: ";

		public const string AutoPostFile = "File is of Autopost type";
		public const string CheckinValidation = "Checking Autopost validation";
		public const string ValidationSuccessful = "Autopost validation successful";
		public const string ValidationFailed = "Autopost validation failed";
		public const string NotAutoPostFile = "File is not of Autopost type";

		public const string ReviewTaskUpdated = "Review task updated";

		public const string UploadingFile = "Uploading File after Autopost";

		public const string WritingLog = "Writing log in database.";
		
		// constants for enable disable timerjobs
		public const string CheckNoDataReviewProcessInvoked = "Check No Data Review Process Code condition started.";
		public const string SleepCalled = "Sleep called at: ";
		public const string SleepOver = "Sleep over at: ";

		//constants for server runner
		public const string TimerJobCreate = "Timer job created for Server Runner. Recurrence {0}";
		public const string RunTaskCompleteCalled = "Update run task with status Complete.";
		public const string RunTaskCompleted = "Run Task Completed.";

		public const string AutoPostCallBack = "Call received back from Server Runner.";
		public const string AutoPostFailed = "Autopost Failed";

		public const string AutoPostCallBackValidate = "Call received back from Server Runner for Script Validation.";

	  	/// <summary>
	  	/// Format string with {0} as the library id and {1} as the site; "witih" is part of the
	  	/// text.
	  	/// </summary>
	  	public const string CheckCompltedDocLibFailed = "Completed Document library witih id {0} not found on site {1}";

	}
}
