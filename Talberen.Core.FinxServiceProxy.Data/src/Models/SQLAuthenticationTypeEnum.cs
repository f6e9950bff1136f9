/*
 * SQL authentication choices with explicit values 0 to 3; AppPoolAccount is the default.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum SQLAuthenticationTypeEnum
    {
        AppPoolAccount = 0,
        SqlServerAuthentication = 1,
        WindowsAuthentication = 2,
        WindowsDefaultAccount = 3
    }
}
