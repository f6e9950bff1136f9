/*
 * Reads and writes site-level key/value configuration for a site identified by its URL. Each
 * method first resolves the site's configuration ID through
 * SiteConfiguration.GetSiteConfigIDBySiteUrl and then works on rows through
 * SiteLevelConfigurationsAccess, or hands off to a SiteLevelConfiguration object built from the
 * URL and key. GetConfigurationBySite also rewrites two document-library settings so that the
 * returned table shows library titles.
 */
using System;
using System.Data;

using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.ApplicationPages.Common;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// Holds no state; every method creates its own data-access objects.
    /// </summary>
    public class ConfigurationManager
    {
        /// <summary>
        /// To add application level configuration
        /// </summary>
        public bool AddSiteLevelConfiguration(SiteLevelConfiguration pobjSiteLevelConfiguration, string pstrCreateby, string pstrCreatedOn)
        {
            Logger.Debug("Entering...");
            
            try
            {
                SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                // The ID is looked up before the Exists check, so a failing lookup aborts both the
                // update and the insert branch.
                int intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pobjSiteLevelConfiguration.SiteURL);

                // An existing key is updated with the caller's user and timestamp; otherwise a new
                // row is inserted under the site's configuration ID, using every field of the
                // passed object.
                if (pobjSiteLevelConfiguration.Exists)
                {
                    pobjSiteLevelConfiguration.Update(pstrCreateby, pstrCreatedOn);
                }
                else
                {
                    SiteLevelConfigurationsAccess objSLConfiguration = new SiteLevelConfigurationsAccess();
                    objSLConfiguration.AddBySiteConfigId(intSiteConfigId, pobjSiteLevelConfiguration.Key, pobjSiteLevelConfiguration.Value, pobjSiteLevelConfiguration.DataType, pobjSiteLevelConfiguration.Description, pobjSiteLevelConfiguration.Configurationtype,pstrCreateby,pstrCreatedOn);
                }

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                string strErrorMessage = ex.Message;
                // Any failure is rethrown as a plain Exception that carries the same message and
                // the original's inner exception.
                throw new Exception(strErrorMessage, ex.InnerException);
            }

            // True is returned whenever no exception escaped, so failures show up only as
            // exceptions and never as false.
            return true;
        }


        /// <summary>
        /// To delete application level configuration
        /// </summary>
        public bool DeleteConfig(string pstrSiteURL,string pstrKey,string pstrShuttleUserName)
        {
            SiteLevelConfiguration objConfigurationObject = new SiteLevelConfiguration(pstrSiteURL, pstrKey);
            // The result comes straight from SiteLevelConfiguration.Delete, so unlike the other
            // methods this one can return false, and it neither logs nor wraps exceptions.
            return objConfigurationObject.Delete(pstrShuttleUserName);
        }

        /// <summary>
        /// To delete all site level settings
        /// </summary>
        public bool DeleteSiteLevelConfiguration(string pstrSiteUrl)
        {
            Logger.Debug("Entering...");
            
            try
            {
                SiteConfiguration objSiteConfiguration = new SiteConfiguration();
                int intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);
                
                SiteLevelConfigurationsAccess objSLConfiguration = new SiteLevelConfigurationsAccess();
                // Removes every configuration row stored under the resolved ID, not a single key;
                // DeleteConfig handles one key.
                objSLConfiguration.DeleteBySiteConfigId(intSiteConfigId);

                Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                string strErrorMessage = ex.Message;
                throw new Exception(strErrorMessage, ex.InnerException);
            }

            return true;
        }

        /// <summary>
        /// To fetch application level configuration by key
        /// </summary>
        public SiteLevelConfiguration GetConfigurationByKey(string pstrSiteurl, string pstrKey)
        {
            Logger.Debug("Entering...");
            // The object is returned as constructed from the URL and key, and this method adds no
            // check of whether the key exists.
            SiteLevelConfiguration objSiteLevelConfigurationObject = new SiteLevelConfiguration(pstrSiteurl, pstrKey);
            Logger.Debug("Exiting...");
            return objSiteLevelConfigurationObject;
        }

        /// <summary>
        /// To get application level congiuration
        /// </summary>
        public DataTable GetConfigurationBySite(string pstrSiteurl)
        {
            Logger.Debug("Entering...");

            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int intSiteConfigId = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteurl);
            SiteLevelConfigurationsAccess objSLConfiguration = new SiteLevelConfigurationsAccess();
            // All rows for the site are loaded in one call and then adjusted in memory.
            DataTable dtConfigDetails = objSLConfiguration.GetBySiteConfigId(intSiteConfigId);

            foreach (DataRow drConfigDetails in dtConfigDetails.Rows)
            {
                // Key matching is ordinal and case-sensitive, so only these two exact key names
                // are rewritten.
                if (drConfigDetails["Key"].ToString().Equals("TxRunCompletedDocLib") || drConfigDetails["Key"].ToString().Equals("QsDataDocLib"))
                {
                    string strDocUrl = drConfigDetails["Value"].ToString();
                    // A stored library ID whose library no longer exists is left as it is.
                    Microsoft.SharePoint.SPList targetEntityDocLibrary = SPCommonFunctions.GetDocumentLibraryIfExist(pstrSiteurl, strDocUrl);
                    if (targetEntityDocLibrary != null)
                    {
                        // Only the returned table is changed here: the stored value is replaced
                        // with that library's title.
                        drConfigDetails["Value"] = targetEntityDocLibrary.Title;
                    }
                }

            }

            Logger.Debug("Exiting...");
            return dtConfigDetails;
        }
    }
}
