/*
 * Table names for workflows and tasks.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct WorkflowTaskTableNames
	{
		public const string WorkFlow = "WorkFlow";
		public const string Tasks = "Tasks";
	}
}
