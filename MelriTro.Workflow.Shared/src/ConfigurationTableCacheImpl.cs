/*
 * Serves configuration values for one context on top of an IGlobalConfiguration, with an expiry of
 * its own. GetValue(key, default) reads straight from the global configuration, first swapping it
 * for a fresh one from the factory if it has gone invalid. The GUID overloads build a composite
 * key and check a per-instance result cache. They then try the values dictionary at list level and
 * at the team space All_ level, and finally fall back to the plain GetValue, caching whatever they
 * resolve. IsValid turns false once the TTL fixed in the constructor passes or the global
 * configuration goes invalid, and that is when ConfigurationFactoryDefaultImpl builds a
 * replacement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Policy;
using MelriTro.SharedInfra;
using MelriTro.Workflow.Interfaces;
using ZenteVex.SVCore;
using Microsoft.Extensions.Logging;

namespace MelriTro.Workflow.Shared {
	public class ConfigurationTableCacheImpl : IConfiguration {
		readonly ILogger<ConfigurationTableCacheImpl> logger = null;
		readonly GlobalConfigurationFactory globalConfigurationFactory = null;

		SVConfigurationContext configurationContext;

		private DateTime lastUpdatedTime = DateTime.MinValue;
		private Dictionary<string, string> values = new Dictionary<string, string>();
		/// <summary>
		/// Resolved results keyed by the composite key plus "_" and the default, guarded by locking
		/// on the dictionary itself. Entries never expire one by one; the whole instance is
		/// replaced instead.
		/// </summary>
		private Dictionary<string, string> cache = new Dictionary<string, string>();
		private IGlobalConfiguration globalConfiguration;
		/// <summary>
		/// The UTC moment after which IsValid returns false; it is set once in the constructor and
		/// never moved.
		/// </summary>
		DateTime reloadDateTime;

		public ConfigurationTableCacheImpl(GlobalConfigurationFactory globalConfigurationFactory, ILoggerFactory loggerFactory, SVConfigurationContext theConfigurationContext) {
            this.globalConfigurationFactory = globalConfigurationFactory;
            logger = new Logger<ConfigurationTableCacheImpl>(loggerFactory);

			if (logger.IsEnabled(LogLevel.Debug)) {
				logger.LogDebug("Configuration Context: {0}", theConfigurationContext);
			}

			configurationContext = theConfigurationContext;
			if (theConfigurationContext != null) {
				globalConfiguration = this.globalConfigurationFactory.GetGlobalConfiguration(theConfigurationContext.TenantId);
			} else {
				globalConfiguration = this.globalConfigurationFactory.GetGlobalConfiguration(default);
			}

			// The TTL is read from the global configuration just fetched, so a
			// ConfiguratorCacheTTL of "0.01:00:00" makes this instance valid for one hour.
			TimeSpan reloadInterval = GetTtl(globalConfiguration);
			reloadDateTime = DateTime.UtcNow.Add(reloadInterval);
			if (logger.IsEnabled(LogLevel.Debug)) {
				logger.LogDebug("Reload Time: {0}, UTC Now: {1}", reloadDateTime, DateTime.UtcNow);
			}
		}

		public Hashtable GetHashtable() {
			EnsureValidGlobalConfiguration();
			return globalConfiguration.GetHashtable();
		}

		/// <summary>
		/// Passes whatever GetValue returns, including null for an absent key, on to
		/// Protect.DecryptString.
		/// </summary>
		public string GetPValue(string theKey) {
			string pValue = GetValue(theKey, null);
			pValue = Protect.ToInsecureString(Protect.DecryptString(pValue));
			return pValue;
		}

		public string GetValue(string theKey) {
			return GetValue(theKey, null);
		}

		public string GetValue(string theKey, string theDefault) {
			if (logger.IsEnabled(LogLevel.Debug)) {
				logger.LogDebug("Key: {0}", theKey);
				logger.LogDebug("Default: {0}", theDefault);
			}

			EnsureValidGlobalConfiguration();
			// A value that is present but empty is returned as is; only null takes the default.
			string tempResult = globalConfiguration.GetValue(theKey);
			if (tempResult == null) {
				tempResult = theDefault;
			}

			if (logger.IsEnabled(LogLevel.Debug)) {
				// Any key containing "Password" has its value masked in the debug log, and the
				// exact key "SqlConnection" is logged through HidePasswordSQLConnection.
				if (theKey.IndexOf("Password") != -1) {
					logger.LogDebug("Value for {1}: {0}", "******", theKey);
				} else {
					if (theKey.Equals("SqlConnection")) {
						logger.LogDebug("Value for {1}: {0}", SVLogUtility.HidePasswordSQLConnection(tempResult), theKey);
					} else {
						logger.LogDebug("Value for {1}: {0}", tempResult, theKey);
					}
				}
			}

			return tempResult;
		}

		/// <summary>
		/// Null or empty strings become Guid.Empty; a non-empty string that is not a GUID makes the
		/// Guid constructor throw FormatException.
		/// </summary>
		public string GetValue(string theKey, string theDefault, string theTenantGuid, string theTeamSpaceGuid, string theListGuid) {
			Guid tenantGuid = (theTenantGuid != null && theTenantGuid.Length > 0 ? new Guid(theTenantGuid) : Guid.Empty);
			Guid teamSpaceGuid = (theTeamSpaceGuid != null && theTeamSpaceGuid.Length > 0 ? new Guid(theTeamSpaceGuid) : Guid.Empty);
			Guid guidList = (theListGuid != null && theListGuid.Length > 0 ? new Guid(theListGuid) : Guid.Empty);

			return GetValue(theKey, theDefault, tenantGuid, teamSpaceGuid, guidList);
		}

		public string GetValue(string theKey, string theDefault, Guid theTenantGuid, Guid theTeamSpaceGuid, Guid theListGuid) {
			if (logger.IsEnabled(LogLevel.Debug)) {
				logger.LogDebug("Key: {0}", theKey);
				logger.LogDebug("Default: {0}", theDefault);
				logger.LogDebug("Site GUID: {0}", theTenantGuid);
				logger.LogDebug("Web GUID: {0}", theTeamSpaceGuid);
				logger.LogDebug("List GUID: {0}", theListGuid);
			}

			string globalKey = theTenantGuid + "_" + theTeamSpaceGuid + "_" + theListGuid + "_" + theKey;
			// Tenant T, team space W, list L, key "K" and default "d" give globalKey "T_W_L_K" and
			// cache key "T_W_L_K_d". A null default and an empty default both end in "_" and share
			// one cache entry.
			string globalCacheKey = globalKey + "_" + theDefault;

			if (logger.IsEnabled(LogLevel.Debug)) {
				logger.LogDebug("About to look up with key: {0}", globalKey);
			}

			// We will now look for results in our cache.

			string result = null;
			lock (cache) {
				if (cache.ContainsKey(globalCacheKey)) {
					result = cache[globalCacheKey];
				}
			}

			if (result == null) {
				// Only go through the lookup proces if we could not find the value in our cache.
				if (theTenantGuid != Guid.Empty && theTeamSpaceGuid != Guid.Empty) {
					// Only do the lookup in our values if our tenant and team space ids are not empty.
					if (logger.IsEnabled(LogLevel.Information)) {
						logger.LogInformation("Cache doesn't contain value.");
					}

					if (values.ContainsKey(globalKey)) {
						result = values[globalKey];
					}

					// If we did not find the value at the list level, check the team space
					// level for an entry of the key prefaced by All_
					if (result == null) {
						if (logger.IsEnabled(LogLevel.Information)) {
							logger.LogInformation("Did not find value.");
						}

						// The second try replaces the list GUID with All_, giving for example
						// "T_W_All_K".
						globalKey = theTenantGuid + "_" + theTeamSpaceGuid + "_" + "All_" + theKey;

						if (logger.IsEnabled(LogLevel.Debug)) {
							logger.LogDebug("About to look up with key for all lists: {0}", globalKey);
						}
						if (values.ContainsKey(globalKey)) {
							result = values[globalKey];
						}

						if (result == null) {
							if (logger.IsEnabled(LogLevel.Information)) {
								logger.LogInformation("Did not find value.");
								logger.LogInformation("About to iterate over the parent SPWebs.");
							}							
						}
					}
				}
			}

			// If at this point we cannot find the value, we will get it from the global
			// configuration via our GetValue() method.
			if (result == null) {
				if (logger.IsEnabled(LogLevel.Information)) {
					logger.LogInformation("Did not find value.");
					logger.LogInformation("About to get the value from the global configuration via GetValue().");
				}
				result = GetValue(theKey, theDefault);
			}

			// Checked again under a second lock because another thread may have stored the key
			// since the first check, and the first stored value wins. A null result is stored too,
			// but a cached null reads as a miss, so its lookup is repeated on every call.
			lock (cache) {
				if (!cache.ContainsKey(globalCacheKey)) {
					if (logger.IsEnabled(LogLevel.Information)) {
						logger.LogInformation("Adding to the cache.");
					}
					cache[globalCacheKey] = result;
				}
			}

			if (logger.IsEnabled(LogLevel.Debug)) {
				logger.LogDebug("Return: {0}", theKey != null && theKey.IndexOf("Password") != -1 ? "******" : result);
			}

			return result;
		}

		public bool IsValid() {
			// CompareTo below zero means the current UTC time is still before reloadDateTime.
			return globalConfiguration.IsValid() && DateTime.UtcNow.CompareTo(reloadDateTime) < 0;
		}

		public SVConfigurationContext GetConfigurationContext() {
			return configurationContext;
		}

		public void SetConfigurationContext(SVConfigurationContext theConfigurationContext) {
			configurationContext = theConfigurationContext;
		}

		private void LoadData(IGlobalConfiguration theConfiguration) {

		}

		/// <summary>
		/// Tries ConfiguratorValueTTL first and, if that is empty, ConfiguratorCacheTTL, whose
		/// default "0.00:05:00" parses as five minutes. Any exception, such as one from an
		/// unparseable string, also falls back to five minutes.
		/// </summary>
		private TimeSpan GetTtl(IGlobalConfiguration theConfiguration) {
			TimeSpan ttl;

			try {
				string tempTtl = globalConfiguration.GetValue("ConfiguratorValueTTL", "");

				if (tempTtl.Length == 0) {
					tempTtl = globalConfiguration.GetValue("ConfiguratorCacheTTL", "0.00:05:00");
				}
				ttl = TimeSpan.Parse(tempTtl);
			} catch (Exception) {
				ttl = new TimeSpan(0, 0, 5, 0);
			}
			return ttl;
		}

		private void EnsureValidGlobalConfiguration() {
			// Only the global configuration is refreshed here; this instance's expiry and cache
			// are left as they are, so IsValid can still report false afterwards.
			if (globalConfiguration.IsValid() == false) {
				if (configurationContext != null) {
					globalConfiguration = globalConfigurationFactory.GetGlobalConfiguration(configurationContext.TenantId);
				} else {
					globalConfiguration = globalConfigurationFactory.GetGlobalConfiguration(default);
				}
			}
		}
	}
}
