/*
 * Rejected is 0, so a default-initialized value reads as Rejected.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum DecisionValue
    {
        Rejected,
        Approved,
        Save
    }
}
