// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
// (Kept outside Workflow/, which another part owns; an instance method there would replace it.)
namespace Microsoft.SharePoint.Workflow
{
    public static class SPWorkflowManagerRemoval
    {
        /// <summary>Ends the workflow on its item: it no longer runs (no engine runs it here anyway).</summary>
        public static void RemoveWorkflowFromListItem(this SPWorkflowManager manager, SPWorkflow workflow)
        {
            workflow.IsCompleted = true;
        }
    }
}
