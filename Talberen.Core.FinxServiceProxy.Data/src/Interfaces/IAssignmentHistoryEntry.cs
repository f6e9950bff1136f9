/*
 * Describes one entry in an assignment's history: the activity, who was assigned, the assignment's
 * status and note, and its dates, which are held as strings rather than DateTime.
 */
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface IAssignmentHistoryEntry
    {
        string ActivityName { get; set; }

        string AssignedDate { get; set; }

        string AssignedActor { get; set; }

        string AssignmentCompletionDate { get; set; }

        string AssignmentNote { get; set; }

        WFAssignmentStatusCode AssignmentStatusCode { get; set; }

        string ReviewDate { get; set; }
    }
}
