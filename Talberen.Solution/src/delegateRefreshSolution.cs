/*
 * Signature for handlers that are told whether to refresh the workflow and whether to refresh the
 * site.
 */
namespace Talberen.Solution
{
	public delegate void delegateRefreshSolution(bool blnRefreshWorkflow, bool blnRefreshSite);
}
