/*
 * Reads configuration values for one tenant by asking a GlobalConfigurationFactory for the
 * configuration of the context's TenantId on every lookup. GetValue(key, default) does the work
 * for both GetValue(key) and GetPValue. It first checks that the tenant's configuration reports
 * itself valid, then reads the key and falls back to the default when the value is null. GetPValue
 * reads the same way with no default and decrypts the result before returning it. The
 * IConfiguration members that take site, web or list identifiers, or that expose the context, a
 * hashtable or validity, throw NotSupportedException.
 */
using System;
using System.Collections;
using Microsoft.Extensions.Logging;
using MelriTro.Workflow.Interfaces;
using System.Linq;
using Newtonsoft.Json.Linq;
using MelriTro.SharedInfra.Constant;

namespace MelriTro.Workflow.Shared.Common
{
    /// <summary>
    /// Enables retrieval of configuration values from the global configuration of the tenant
    /// </summary>
    public class ConfigurationSPImpl : IConfiguration
    {
        private readonly ILogger<ConfigurationSPImpl> logger = null;
        /// <summary>
        /// Supplies the tenant configuration; GetValue asks it afresh on each call rather than
        /// reading the globalConfiguration field.
        /// </summary>
        private readonly GlobalConfigurationFactory globalConfigurationFactory = null;
        /// <summary>
        /// Supplies the TenantId passed to the factory; it is set once in the constructor and not
        /// replaced afterwards, since SetConfigurationContext throws.
        /// </summary>
        private readonly SVConfigurationContext theConfigurationContext = null;
        private IGlobalConfiguration globalConfiguration;
        private TimeSpan ttl;

        public ConfigurationSPImpl(ILoggerFactory loggerFactory, GlobalConfigurationFactory globalConfigurationFactory, SVConfigurationContext theConfigurationContext)
        {
            logger = new Logger<ConfigurationSPImpl>(loggerFactory);
            this.globalConfigurationFactory = globalConfigurationFactory;
            this.theConfigurationContext = theConfigurationContext;
        }

        public SVConfigurationContext GetConfigurationContext()
        {
            throw new NotSupportedException();
        }

        public Hashtable GetHashtable()
        {
            throw new NotSupportedException();
        }

        public string GetPValue(string theKey)
        {
            string value = GetValue(theKey, null);
            // The stored text is decrypted with Protect.DecryptString and converted back to a
            // plain string with ToInsecureString; no default applies, so a missing key reaches
            // DecryptString as null.
            value = MelriTro.SharedInfra.Protect.ToInsecureString(MelriTro.SharedInfra.Protect.DecryptString(value));
            return value;

        }

        public string GetValue(string theKey)
        {
            return GetValue(theKey, null);
        }

        /// <summary>
        /// Retrieves the value for the key from the global configuration of
        /// this configuration instance's tenant, or the default if it is not set.
        /// </summary>
        /// <param name="theKey"></param>
        /// <param name="theDefault"></param>
        /// <returns></returns>
        public string GetValue(string theKey, string theDefault)
        {
            logger.LogDebug("Entering ConfigurationSPImpl GetValue");
            // Guarded so the key and default are only formatted when debug logging is on.
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Key: {0}", theKey);
                logger.LogDebug("Default: {0}", theDefault);
            }

            EnsureValidGlobalConfiguration();

            var value = globalConfigurationFactory.GetGlobalConfiguration(theConfigurationContext.TenantId).GetValue(theKey);

            // Only a null result falls back to the default; an empty string from the configuration
            // is returned as it is.
            if (value == null)
            {
                value = theDefault;
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                // Keys containing "Password" in any letter case have their value masked in the
                // log, so a key such as "SmtpPassword" logs ****** instead of its value.
                if (theKey.IndexOf("Password", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    logger.LogDebug("Value for {1}: {0}", "******", theKey);
                }
                else
                {
                    logger.LogDebug("Value for {1}: {0}", value, theKey);
                }
            }


            return value;
        }

        public string GetValue(string theKey, string theDefault, string theSiteGuid, string theWebGuid, string theListGuid)
        {
            throw new NotSupportedException();
        }

        public string GetValue(string theKey, string theDefault, Guid theSiteGuid, Guid theWebGuid, Guid theListGuid)
        {
            throw new NotSupportedException();
        }

        public bool IsValid()
        {
            throw new NotSupportedException();
        }

        public void SetConfigurationContext(SVConfigurationContext theConfigurationContext)
        {
            throw new NotSupportedException();
        }

        private void UpdateTtl()
        {
            try
            {
                string strTtl = globalConfiguration.GetValue("ConfiguratorValueTTL", "");

                if (strTtl.Length == 0)
                {
                    strTtl = globalConfiguration.GetValue("ConfiguratorCacheTTL", "0.00:05:00");

                }

                ttl = TimeSpan.Parse(strTtl);
            }
            catch (System.Exception)
            {
                // default is 5 minutes
                ttl = new TimeSpan(0, 0, 5, 0, 0);

            }
        }

        /// <summary>
        /// Asks the factory for the tenant's configuration and, only when that reports IsValid as
        /// false, stores a fresh result from the factory in the globalConfiguration field.
        /// </summary>
        private void EnsureValidGlobalConfiguration()
        {
            if (!globalConfigurationFactory.GetGlobalConfiguration(theConfigurationContext.TenantId).IsValid())
            {
                if (theConfigurationContext != null)
                {
                    globalConfiguration = globalConfigurationFactory.GetGlobalConfiguration(theConfigurationContext.TenantId);

                }
                else
                {
                    globalConfiguration = globalConfigurationFactory.GetGlobalConfiguration(theConfigurationContext.TenantId);
                }
            }
        }
    }
}
