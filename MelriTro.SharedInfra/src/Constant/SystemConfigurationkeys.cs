/*
 * Configuration key names whose values equal their field names; the fields stay reassignable.
 */
namespace MelriTro.SharedInfra.Constant
{
    public static class SystemConfigurationkeys
    {
        public static string CloudConnectServiceUrl = "CloudConnectServiceUrl";
        public static string SupportedMailLanguage = "SupportedMailLanguage";
    }
}
