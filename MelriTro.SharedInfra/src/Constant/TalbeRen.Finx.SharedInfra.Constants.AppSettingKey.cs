/*
 * Holds the setting key string "AuthType" as a compile-time constant.
 */
namespace MelriTro.SharedInfra.Constant
{
    public struct AppSettingKey
    {
        public const string AuthType = "AuthType";
    }
}
