/*
 * Supplies "Windows" as the auth type value, equal to AuthProvider.Windows.
 */
namespace MelriTro.SharedInfra.Constant
{
    public struct AppSettingValue
    {
        public const string AuthTypeValue = "Windows";
    }
}
