/*
 * SQL 1, WindowsSpecific 2 and WindowsAppPool 3, with no member for 0.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum SqlAuthenticationType
    {
        SQL = 1,
        WindowsSpecific,
        WindowsAppPool
    }
}
