using MelriTro.DAL;
using System.Collections.Generic;
using MelriTro.Workflow.Shared;

namespace MelriTro.Workflow 
{
    /// <summary>
    /// Lets an extension decide which performers a process has. The returned collection is the new
    /// list, built by filtering the existing one and/or adding to it.
    /// </summary>
    public interface IPerformerFilter
    {
        /// <summary>
        /// This method modifies the wf_performer property of the 
        /// specified process by way of filtering the existing list 
        /// of performers and/or adding new ones to the list.
        /// </summary>
        /// <param name="process"></param>
        ICollection<WF_Performer> Filter(WFContext context, WFProcessModel process, WFAssignmentModel assignment, IEnumerable<WF_Performer> existing);
    }
}
