/*
 * Loads a tenant's shared global default settings from the application defaults service into a
 * key-to-value table, serves string lookups from it with decryption of marked values and masked
 * debug logging, and reports when the loaded copy should be refreshed. Both constructors fill the
 * table first and only then compute the expiry time, because that calculation reads TTL settings
 * through GetValue. IsValid and Invalidate drive refreshes together: with an existing file path
 * they use the file's write time, otherwise the expiry time. Instances built from a tenant id
 * alone have no path, so they always use the expiry time.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.Workflow.Interfaces;
using ZenteVex.SVCore;

namespace MelriTro.Workflow.Shared
{
    public class GlobalConfigurationDefaultImpl : IGlobalConfiguration
	{
		private Hashtable values;
		private string path;
		private DateTime lastWrite;
		/// <summary>
		/// Static, so shared by every instance; each constructor overwrites it with the table it
		/// just loaded.
		/// </summary>
		private static Hashtable valuesCache = null;
		private static string pathCache = null;
		private static DateTime lastWriteCache; // Cached Database Vars
		/// <summary>
		/// Local-time moment after which IsValid reports the copy stale when there is no file; set
		/// from the TTL settings at construction and forced to DateTime.MinValue by Invalidate.
		/// </summary>
		private DateTime m_oDBCacheExpireTime;
        private string installDirectory = null;
        private readonly ILogger<GlobalConfigurationDefaultImpl> logger = null;

        public GlobalConfigurationDefaultImpl(ILoggerFactory loggerFactory, IApplicationDefaultsService applicationDefaultsService, Guid TenantId)
		{
            this.logger = new Logger<GlobalConfigurationDefaultImpl>(loggerFactory);
            logger.LogDebug("Entering : GlobalConfigurationDefaultImpl.");
            values = new Hashtable();
            logger.LogDebug("About to get the global configuration from  appdefaults.");
            logger.LogDebug("TenantId: {0}", TenantId);
            // The service call runs on a thread-pool task and the constructor blocks on it; the
            // first Result waits for the task, the second reads the returned item collection.
            var result = Task.Run(async () => await applicationDefaultsService.GetGlobalDefault(EnumResource.Global, EnumKeyCategory.Shared, TenantId));
            
            foreach(var item in result.Result.Result)
            {
                // Hashtable.Add throws ArgumentException if the same KeyName arrives twice, which
                // aborts construction.
                values.Add(item.KeyName, item.KeyValue);
            }
  
            logger.LogDebug("About to set the DBCacheExpiryTime");
            // Must follow the loading loop, since the expiry time is read from TTL keys in the
            // table.
            SetDBCacheExpiryTime();
            valuesCache = values;
            if (values == null)
            {
                path = pathCache;
                lastWrite = lastWriteCache;
                values = valuesCache;
            }
            logger.LogDebug("Existing : GlobalConfigurationDefaultImpl.");
        }
		/// <summary>
		/// Loads the same way but keeps thePath, so IsValid and Invalidate use that file's write
		/// time when the file exists.
		/// </summary>
		public GlobalConfigurationDefaultImpl(ILoggerFactory loggerFactory, IApplicationDefaultsService applicationDefaultsService, string thePath, Guid TenantId)
		{
            this.logger = new Logger<GlobalConfigurationDefaultImpl>(loggerFactory);
            logger.LogDebug("Entering :" + MethodInfo.GetCurrentMethod().Name);
            logger.LogDebug("Path: {0}", thePath);
            path = thePath;
            logger.LogInformation("BRANCH: Path cache was null.");
            logger.LogInformation("About to process items.");
            values = new System.Collections.Hashtable();
            var result = applicationDefaultsService.GetGlobalDefault(EnumResource.Global, EnumKeyCategory.Shared, TenantId).Result;
            foreach (var item in result.Result)
            {
                values.Add(item.KeyName, item.KeyValue);
            }

            SetDBCacheExpiryTime();
            valuesCache = values;
            if (values == null)
            {
                path = pathCache;
                lastWrite = lastWriteCache;
                values = valuesCache;
            }
            
            logger.LogInformation("Processed the items.");
            logger.LogDebug("Exiting :" + MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Any exception from the Guid constructor, such as for null or badly formatted input,
        /// yields false.
        /// </summary>
        private bool IsValidGuid(string pstrGuid)
        {
            bool blnIsValidGuid = true;
            try
            {
                Guid newGuid = new Guid(pstrGuid);
            }
            catch (Exception ex)
            {
                blnIsValidGuid = false;
            }
            return blnIsValidGuid;
        }

        /// <summary>
        /// Runs the GetValue result through DecryptString and ToInsecureString, on top of the
        /// decryption GetValue already applies to prefixed values.
        /// </summary>
        public string GetPValue(string theKey)
        {
            string val = Protect.ToInsecureString(Protect.DecryptString(GetValue(theKey))); ;
            return val;
        }
		public string GetValue(string theKey)
		{
            logger.LogDebug("Entering : GetValue");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Key: {0}", theKey);
            }            
            // A missing key yields null, which is returned as is; a null key makes the Hashtable
            // indexer throw.
            string theValue = (string)values[theKey];

            // Values starting with this marker prefix are stored encrypted and are decrypted
            // before return; others come back unchanged.
            if (theValue != null && theValue.StartsWith("!~@/"))
                theValue = Protect.ToInsecureString(Protect.DecryptString(theValue));

            if (logger.IsEnabled(LogLevel.Debug))
            {
                // Debug output masks values for keys containing "Password" and passes the
                // "SqlConnection" value through the password-hiding helper before logging.
                if (theKey.IndexOf("Password") != -1)
                {
                    logger.LogDebug("Return: {0}", "******");
                }
                else if (theKey.Equals("SqlConnection"))
                {
                    logger.LogDebug("Return: {0}", SVLogUtility.HidePasswordSQLConnection(theValue));
                }
                else
                {
                    logger.LogDebug("Return: {0}", theValue);
                }
            }
            logger.LogDebug("Exiting : GetValue");
            return theValue;
		}
		/// <summary>
		/// Gets the value. If none exists then the default is used.
		/// </summary>
		/// <param name="theKey"></param>
		/// <param name="theDefault"></param>
		/// <returns></returns>
		public string GetValue(string theKey, string theDefault)
		{
            logger.LogDebug("Entering : GetValue");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Key: {0}", theKey);
                logger.LogDebug("Default: {0}", theDefault);
            }
            string theValue = (string)values[theKey];
			// The default is returned as given and never decrypted, even if it starts with the
			// marker prefix.
			if (theValue == null)
			{
				theValue = theDefault;
			}
			else if (theValue.StartsWith("!~@/"))
			{
				theValue = Protect.ToInsecureString(Protect.DecryptString(theValue));
			} 
            
            if (logger.IsEnabled(LogLevel.Debug))
            {
                if (theKey.IndexOf("Password") != -1)
                {
                    logger.LogDebug("Return: {0}", "******");
                }
                else if (theKey.Equals("SqlConnection"))
                {
                    logger.LogDebug("Return: {0}", SVLogUtility.HidePasswordSQLConnection(theValue));
                }
                else
                {
                    logger.LogDebug("Return: {0}", theValue);
                }
            }
            logger.LogDebug("Exiting : GetValue");
            return theValue;
		}
		/// <summary>
		/// Get the key:value table.
		/// </summary>
		/// <returns></returns>
		public Hashtable GetHashtable()
		{
			// Shallow copy, so callers can add or remove entries without changing this instance's
			// table.
			return (Hashtable)values.Clone();
		}
		/// <summary>
		/// Returns the Path
		/// </summary>
		/// <returns></returns>
		public string GetPath()
		{
			return path;
		}
		/// <summary>
		/// Checks if the prop file has changed since last load
		/// </summary>
		/// <returns></returns>
		public bool IsValid()
		{
			bool isValid = true;
			// With an existing file, the copy stays valid only while the file's UTC write time
			// equals lastWrite; without one, until the expiry time passes.
			if (path != null && path.Length > 0 && File.Exists(path))
			{
				FileInfo fi = new FileInfo(path);
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("File & Time: {0}, {1}", path, fi.LastWriteTimeUtc);
                    logger.LogDebug("Last Time: {0}", lastWrite);
                }
				isValid = (fi.LastWriteTimeUtc == lastWrite);
			}
            else
            {
                isValid = (DateTime.Now < m_oDBCacheExpireTime);
            }
            logger.LogDebug("Valid: {0}", isValid);
            return isValid;
		}
		/// <summary>
		/// Invalidates the proprety file for refreshes. Next call to IsValid will return false.
		/// </summary>
		public void Invalidate()
		{
			if (path != null && path.Length > 0 && File.Exists(path))
			{
                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Current File & Time: {0}, {1}", path, new FileInfo(path).LastWriteTimeUtc);
                }
                // Sets the file's write time to the current local time, which IsValid then reads
                // back as its UTC write time.
                new FileInfo(path).LastWriteTime = DateTime.Now;
			}
            else
            {
                // MinValue makes DateTime.Now < m_oDBCacheExpireTime false, so the next IsValid
                // call returns false.
                m_oDBCacheExpireTime = DateTime.MinValue;
            }
		}

        private void SetDBCacheExpiryTime()
        {
            m_oDBCacheExpireTime = GetCacheExpireTime();
        }

       
        /// <summary>
        /// Prefers ConfiguratorValueTTL, then ConfiguratorCacheTTL, then five minutes; for example
        /// "0.01:00:00" parses as one hour, giving an expiry one hour after now, and an unparsable
        /// value also falls back to five minutes.
        /// </summary>
        private DateTime GetCacheExpireTime()
        {
            TimeSpan oTimeSpan = new TimeSpan();
            try
            {
                String sTTL = GetValue("ConfiguratorValueTTL", "");
                if (sTTL.Length == 0)
                {
                    sTTL = GetValue("ConfiguratorCacheTTL", "0.00:05:00");
                }
                oTimeSpan = TimeSpan.Parse(sTTL);
            }
            catch (Exception ex)
            {
                oTimeSpan = new TimeSpan(0, 0, 5, 0, 0);
            }

            DateTime oCurrentTime = DateTime.Now;
            return oCurrentTime.Add(oTimeSpan);
        }
	}
}
