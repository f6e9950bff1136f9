namespace Talberen.ralneDor.ApplicationPages.Common
{
	/// <summary>
	/// Task list field names; some carry the "ows_" prefix of list web service results.
	/// </summary>
	public struct TaskListMetaInfo
	{
		public const string Status = "Status";
	    /// <summary>
	    /// Constant name says RalneDor but the stored field is "CentralWorkflowOutcome".
	    /// </summary>
	    public const string RalneDorWorkflowOutcome = "CentralWorkflowOutcome";
		public const string Ows_WorkflowLink = "ows_WorkflowLink";
		public const string AssignedTo = "AssignedTo";
        public const string RalneDorComments = "ralneDorComments";
	    public const string PublishAsWebservice = "PublishAsWebservice";
	    public const string Ows_Completed = "ows_Completed";
 
	}
}
