using MelriTro.Workflow.Shared;

namespace MelriTro.Workflow 
{    
    /// <summary>
    /// Builds the links that notifications use to reach an item or an assignment.
    /// </summary>
    public interface IUrlCreator
    {
        string GetItemUrl(WFContext theContext, WFAssignmentModel theAssignment);
        /// <summary>
        /// an action item allows a task to be completed directly from the task view page.
        /// </summary>
        /// <param name="ai"></param>
        /// <returns></returns>
        string GetAssignmentCompletionUrl(WFContext theContext, WFAssignmentModel theAssignment);
    }
}
