/*
 * Hands out one IGlobalConfiguration per tenant, keeping built instances in a table keyed by
 * tenant id. A cached instance is reused while its IsValid check passes; once it fails, or when no
 * instance exists, a new GlobalConfigurationDefaultImpl is built from the application defaults
 * service and replaces the entry. Because those instances have no file path, reuse lasts until
 * their TTL-based expiry or an Invalidate call.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using MelriTro.SharedInfra.IServices;
using MelriTro.Workflow.Interfaces;

namespace MelriTro.Workflow.Shared
{
    public class GlobalConfigurationFactory
    {
        private readonly IApplicationDefaultsService applicationDefaultsService = null;
        private Hashtable webIdentifierToConfiguration;
        private Hashtable urlToWebIdentifier;   
        /// <summary>
        /// Keyed by tenant Guid; each value is the configuration last built for that tenant.
        /// </summary>
        private Hashtable m_oGlobalConfigurationCache;  //DB Globalconfig Cache to maintain cache based on tenantID
        private static GlobalConfigurationFactory instance;
        private readonly ILogger<GlobalConfigurationFactory> logger = null;
        private readonly ILoggerFactory loggerFactory = null;
        public GlobalConfigurationFactory(IApplicationDefaultsService applicationDefaultsServic, ILoggerFactory loggerFactory)
        {
            this.loggerFactory = loggerFactory;
            this.applicationDefaultsService = applicationDefaultsServic;
            logger = new Logger<GlobalConfigurationFactory>(loggerFactory);
            webIdentifierToConfiguration = new Hashtable();
            urlToWebIdentifier = new Hashtable();
            m_oGlobalConfigurationCache = new Hashtable();
        }
        /// <summary>
		/// Gets the global configuration for the tenant
		/// </summary>
		/// <returns></returns>
		public IGlobalConfiguration GetGlobalConfiguration(Guid TenantId)
        {
            
            logger.LogDebug("Entering GlobalConfigurationFactory GetGlobalConfiguration.");
            logger.LogDebug("TenantId: {0}", TenantId);      
            IGlobalConfiguration theReturn = null;

            //Return mapping according to Tenant
            if (m_oGlobalConfigurationCache[TenantId] != null)
            {
                logger.LogDebug("Existing GlobalConfigurationCache is not null.");
                theReturn = m_oGlobalConfigurationCache[TenantId] as IGlobalConfiguration;
                logger.LogDebug("About to valid the GlobalConfiguration.");
                if (!theReturn.IsValid())
                {
                    logger.LogDebug("Existing Cache is not valid.");
                    logger.LogDebug("Going to set theReturn to null, so it will fetch the data from database.");
                    theReturn = null;
                }
            }
            if (theReturn == null)
            {
                logger.LogDebug("theReturn is null.");
                logger.LogDebug("About to get the GlobalConfiguration.");
                // Construction blocks while the defaults are fetched, and the new instance
                // overwrites the stale or absent entry.
                theReturn = new GlobalConfigurationDefaultImpl(loggerFactory, applicationDefaultsService, TenantId);                
                m_oGlobalConfigurationCache[TenantId] = theReturn;
            }
            logger.LogDebug("Exiting GlobalConfigurationFactory GetGlobalConfiguration.");
            return (theReturn);
        }
	}
}
