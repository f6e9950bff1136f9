/*
 * Two credential sources, SapServerCreds 0 and WindowsCreds 1.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum SapCredsType
    {
        SapServerCreds = 0,
        WindowsCreds = 1
    }
}
