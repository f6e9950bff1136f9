/*
 * Site configuration keys as const strings: most are all lower-case, and three carry an IDDD_
 * prefix with mixed case.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// This struct should be used for SiteConfigurationKeys keys
    /// </summary>
    public struct SiteConfigurationKeys
    {
        public const string Authorizationfields = "authorizationfields";

        public const string Clientfeature = "clientfeature";
        public const string Devproflevel = "devproflevel";
        public const string Foundationpreference = "foundationpreference";
        public const string Qspreference = "qspreference";
        public const string Systemusage = "systemusage";
        public const string Txpreference = "txpreference";
        public const string BackupSAPData = "IDDD_BackupSAPData";
        /// <summary>
        /// Named ProductionServerWarning but holds IDDD_EnableProdServerWarning, so search by
        /// value.
        /// </summary>
        public const string ProductionServerWarning = "IDDD_EnableProdServerWarning";
        public const string RunNotPosted = "IDDD_RunNotPosted";
        /// <summary>
        /// The constant name starts lower-case, unlike the others, but the value follows the
        /// lower-case keys above.
        /// </summary>
        public const string applicationConfig = "applicationconfigurationsetting";
    }
}
