/*
 * Enabled is 0, so a default-initialized value reads as Enabled.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum EnumInfraState
    {
        Enabled = 0,
        Disabled = 1
    }
}
