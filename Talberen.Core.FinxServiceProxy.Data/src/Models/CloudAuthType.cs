/*
 * None is 0, so a default-initialized value reads as None.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum CloudAuthType
    {
        None = 0,
        Headless = 1,
        OpenAuth = 2
    }
}
