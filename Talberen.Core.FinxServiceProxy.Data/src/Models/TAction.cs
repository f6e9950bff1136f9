/*
 * Task actions take implicit values 0 to 7, so Save is 7.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum TAction
    {
        Assigned,
        Reassigned,
        Approved,
        Rejected,
        CompleteRunTask,
        Completed,
        SetReviewDate,
        Save
    }
}
