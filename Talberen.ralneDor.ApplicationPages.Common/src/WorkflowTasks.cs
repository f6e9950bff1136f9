/*
 * Workflow task kinds. CreateReviewTask reuses 2 and CreateAutoApproveRunTask reuses 3, and
 * ListItemPermissionInitial becomes 4.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public enum WorkflowTasks
	{
		DataCollector = 1,
		Review = 2,
		RunRequired = 3,
		CreateReviewTask = Review,
		CreateAutoApproveRunTask = RunRequired,
		ListItemPermissionInitial
	}
}
