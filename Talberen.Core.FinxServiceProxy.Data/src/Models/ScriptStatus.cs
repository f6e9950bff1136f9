/*
 * PendingApproval is 0, so a default-initialized value reads as pending.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum ScriptStatus
    {
        PendingApproval,
        Approved,
        Rejected
    }
}
