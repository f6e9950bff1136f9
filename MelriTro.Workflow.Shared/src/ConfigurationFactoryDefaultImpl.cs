/*
 * Hands out IConfiguration objects, caching one per SVConfigurationContext and a separate one for
 * a null context. GetConfiguration does its lookup and any rebuild under a single lock. It takes
 * the cached entry, and if that entry is missing or its IsValid reports false, it reads the
 * tenant's global configuration. When ConfiguratorCacheType is "table" or absent, it builds a
 * fresh ConfigurationTableCacheImpl and stores it in place of the old entry. With any other cache
 * type the stale or missing entry is returned unchanged, so callers can receive null.
 */
using System;
using System.Collections;
using MelriTro.Workflow.Interfaces;
using Microsoft.Extensions.Logging;

namespace MelriTro.Workflow.Shared {
  public class ConfigurationFactoryDefaultImpl {
		/// <summary>
		/// Keyed by the context object itself, so Hashtable matching follows
		/// SVConfigurationContext's Equals and GetHashCode.
		/// </summary>
		private Hashtable configurations = new Hashtable();
		private IConfiguration mainConfiguration = null;
		private Object syncLock = new Object();
		readonly ILogger<ConfigurationFactoryDefaultImpl> logger = null;
		readonly GlobalConfigurationFactory globalConfigurationFactory = null;
		readonly ILoggerFactory loggerFactory = null;

		public ConfigurationFactoryDefaultImpl(ILoggerFactory loggerFactory, MelriTro.Workflow.Shared.GlobalConfigurationFactory globalConfigurationFactory) {
            logger = new Logger<ConfigurationFactoryDefaultImpl>(loggerFactory);
            this.globalConfigurationFactory = globalConfigurationFactory;
            this.loggerFactory = loggerFactory;
		}

		public virtual IConfiguration GetConfiguration(SVConfigurationContext theConfigurationContext) {
			logger.LogDebug("Entering ConfigurationFactoryDefaultImpl GetConfiguration");
			IConfiguration factoryConfiguration = null;

			lock (syncLock) {
				if (theConfigurationContext != null) {
					logger.LogInformation("About to look up cached item.");
					if (logger.IsEnabled(LogLevel.Debug)) {
						logger.LogDebug("Configuration Context: {0}", theConfigurationContext.ToString());
					}
					factoryConfiguration = (IConfiguration) configurations[theConfigurationContext];
				} else {
					logger.LogInformation("Configuration Context was null.  Getting cached main.");
					factoryConfiguration = mainConfiguration;
				}
				if (logger.IsEnabled(LogLevel.Debug)) {
					logger.LogDebug("Cached entry: {0}", factoryConfiguration);
				}
				if (factoryConfiguration == null ||
							  factoryConfiguration.IsValid() == false) {
					logger.LogInformation("Return was null or invalid.");

                    // A null context asks the factory for the default tenant.
                    var globalConfiguration = globalConfigurationFactory.GetGlobalConfiguration(theConfigurationContext != null ? theConfigurationContext.TenantId : default);

					// A missing key defaults to "table"; the comparison is exact, so "Table" does
					// not match.
					if (globalConfiguration.GetValue("ConfiguratorCacheType", "table") == "table") {
						factoryConfiguration = new ConfigurationTableCacheImpl(globalConfigurationFactory, loggerFactory, theConfigurationContext);
						if (theConfigurationContext != null) {
							configurations[theConfigurationContext] = factoryConfiguration;
						} else {
							mainConfiguration = factoryConfiguration;
						}
					}
				}
			}
			if (logger.IsEnabled(LogLevel.Debug)) {
				logger.LogDebug("Return: {0}", factoryConfiguration);
			}
			logger.LogDebug("Exiting ConfigurationFactoryDefaultImpl GetConfiguration");
			return factoryConfiguration;
		}
	}
}
