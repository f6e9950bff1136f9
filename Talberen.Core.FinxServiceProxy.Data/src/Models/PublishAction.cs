/*
 * Submission is 0 and Revision is 1, by declaration order.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum PublishAction
    {
        Submission,
        Revision
    }
}
