/*
 * Holds one site-level key/value setting, identified by a site URL and a key, and reads, updates
 * or deletes it in storage. Every operation first turns the site URL into a numeric site
 * configuration id with SiteConfiguration.GetSiteConfigIDBySiteUrl, then passes that id and the
 * key to SiteLevelConfigurationsAccess. The two-argument constructor loads the row at once through
 * Populate, while the Exists property queries only on demand. Any failure in these steps is
 * rethrown as a plain Exception that carries the original message.
 */
using System;
using System.Data;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    /// <summary>
    /// This class is used to perform CRUD operations.
    /// </summary>
    public class SiteLevelConfiguration
    {
        #region Private Members

        /// <summary>
        /// Set only by Populate, from the row's SiteConfigId column; it stays 0 until a matching
        /// row has been read.
        /// </summary>
        int siteConfigID = 0;

        /// <summary>
        /// The site URL and key below select the row for every query, so they must be set before
        /// Populate, Update, Delete or Exists is used.
        /// </summary>
        string siteURL = string.Empty;
        string key = string.Empty;
        string value = string.Empty;
        string dataType = string.Empty;
        string description = string.Empty;
        string configurationtype = string.Empty;

        /// <summary>
        /// Acts as a latch: Populate and IsExists only ever set it to true, and nothing in this
        /// class resets it to false.
        /// </summary>
        bool exists = false;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// This constructor is used to initialize the data.
        /// </summary>
        public SiteLevelConfiguration()
        {
        }

        /// <summary>
        /// This constructor is used to initialize the data.
        /// </summary>
        /// <param name="pstrSiteURL">The Site URL.</param>
        /// <param name="pstrKey">The Key.</param>
        public SiteLevelConfiguration(string pstrSiteURL, string pstrKey)
        {
            // Both fields are assigned before Populate runs, because Populate looks up the row by
            // this URL and key.
            siteURL = pstrSiteURL;
            key = pstrKey;
            Populate();
        }
        #endregion Constructors

        #region Public Struct

        /// <summary>
        /// This struct is used to represnt data base table.
        /// </summary>
        public struct SitelevelConfigTableColumns
        {
            /// <summary>
            /// Column names used when reading the DataTable in Populate; the Created and Modified
            /// names are not read anywhere in this class.
            /// </summary>
            public const string Key = "Key";
            public const string SiteConfigId = "SiteConfigId";
            public const string Value = "Value";
            public const string DataType = "DataType";
            public const string Description = "Description";
            public const string ConfigurationType = "ConfigurationType";
            public const string CreatedBy = "CreatedBy";
            public const string CreatedOn = "CreatedOn";
            public const string ModifiedBy = "ModifiedBy";
            public const string ModifiedOn = "ModifiedOn";
        }
        #endregion Public Struct

        #region public Properties

        /// <summary>
        /// This property will get the Site Configuration iD.
        /// </summary>
        public int SiteConfigID
        {
            get { return siteConfigID; }
        }

        /// <summary>
        /// This property will get/set the Site Configuration URL.
        /// </summary>
        public string SiteURL
        {
            get { return siteURL; }
            set { siteURL = value; }
        }

        /// <summary>
        /// This property will get/set the Key value.
        /// </summary>
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        /// <summary>
        /// This property will get/set the Value.
        /// </summary>
        public string Value
        {
            // Inside the getter, value means the field; in the setter, value is the implicit
            // parameter, so this.value is needed to reach the field.
            get { return value; }
            set { this.value = value; }
        }

        /// <summary>
        /// This property will get/set the datatype value.
        /// </summary>
        public string DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        /// <summary>
        /// This property will get/set the Description Value.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string Configurationtype
        {
            get { return configurationtype; }
            set { configurationtype = value; }
        }

        /// <summary>
        /// This property tells if the site configuration exists or not.
        /// </summary>
        public bool Exists
        {
            get
            {
                // Only a false flag triggers a database query, and a true result is cached.
                // Changing SiteURL or Key after a true result does not check again.
                if (!exists)
                {
                    // The return value is not used here; IsExists reports its result by setting
                    // the exists field.
                    IsExists();
                }
                return exists;
            }
        }
        #endregion public Properties

        #region Public Methods

        /// <summary>
        /// This method is used to delete the configuration.
        /// </summary>
        /// <returns>true/flase.</returns>
        public bool Delete(string pstrUserNAme)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            bool result = false;

            try
            {
                SiteConfiguration oSites = new SiteConfiguration();
                // The id is resolved from the current siteURL on every call, so the delete targets
                // whatever URL and key the object holds now.
                int siteConfigId = oSites.GetSiteConfigIDBySiteUrl(siteURL);
                SiteLevelConfigurationsAccess objAccess = new SiteLevelConfigurationsAccess();
                // The boolean from the data-access call is returned unchanged as this method's
                // result.
                result = objAccess.DeleteBySiteConfigIdandKey(siteConfigId, key, pstrUserNAme);
                Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
                return result;
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw new Exception(message, ex.InnerException);
            }
        }

        /// <summary>
        /// This method is used to read the configuration data.
        /// </summary>
        public void Populate()
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            DataTable dt = null;
            try
            {
                SiteConfiguration oSites = new SiteConfiguration();
                // This follows the same URL-to-id lookup and key query as IsExists, but it also
                // copies the row's values into the fields.
                int siteConfigId = oSites.GetSiteConfigIDBySiteUrl(siteURL);
                SiteLevelConfigurationsAccess objAccess = new SiteLevelConfigurationsAccess();
                dt = objAccess.GetBySiteConfigIdandKey(siteConfigId, key);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // Only the first row is read; any further rows that match the id and key
                        // are ignored.
                        siteConfigID = Convert.ToInt32(dt.Rows[0][SitelevelConfigTableColumns.SiteConfigId]);

                        value = dt.Rows[0][SitelevelConfigTableColumns.Value].ToString();
                        dataType = dt.Rows[0][SitelevelConfigTableColumns.DataType].ToString();
                        description = dt.Rows[0][SitelevelConfigTableColumns.Description].ToString();
                        // This literal column name is the same text as
                        // SitelevelConfigTableColumns.ConfigurationType.
                        configurationtype = dt.Rows[0]["ConfigurationType"].ToString();
                        // If the table is null or empty, this line is not reached and every field
                        // keeps its earlier value instead of being cleared.
                        exists = true;
                    }
                }
                Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw new Exception(message, ex.InnerException);
            }
        }

        /// <summary>
        /// This method is used to update the Site Configuration.
        /// </summary>
        /// <param name="pstrModifiedBy">Modified By.</param>
        /// <param name="pstrModifiedOn">Modified On.</param>
        /// <returns>true/false.</returns>
        public bool Update(string pstrModifiedBy, string pstrModifiedOn)
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            try
            {
                SiteConfiguration oSites = new SiteConfiguration();
                int siteConfigId = oSites.GetSiteConfigIDBySiteUrl(siteURL);
                SiteLevelConfigurationsAccess objAccess = new SiteLevelConfigurationsAccess();
                // Only key, value and dataType are sent together with the audit arguments, so
                // changes to Description or Configurationtype are not written by this call.
                objAccess.UpdateBySiteConfigId(siteConfigId, key, value, dataType, pstrModifiedBy, pstrModifiedOn);
                Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw new Exception(message, ex.InnerException);
            }
            // Returns true whenever the call above does not throw.
            return true;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Runs the same query as Populate but sets only the exists flag, leaving the value fields
        /// untouched; it returns true when at least one row matches.
        /// </summary>
        private bool IsExists()
        {
            Talberen.ralneDor.Logging.Logger.Debug("Entering...");
            bool result = false;
            DataTable dt = null;
            try
            {
                SiteConfiguration oSites = new SiteConfiguration();
                int siteConfigId = oSites.GetSiteConfigIDBySiteUrl(siteURL);
                SiteLevelConfigurationsAccess objAccess = new SiteLevelConfigurationsAccess();
                dt = objAccess.GetBySiteConfigIdandKey(siteConfigId, key);
                if (dt != null)
                {
                    if (dt.Rows.Count > 0)
                    {
                        result = true;
                        // The flag is never set to false here, so a missing row leaves an earlier
                        // true result in place.
                        exists = true;
                    }
                }
                Talberen.ralneDor.Logging.Logger.Debug("Exiting...");
                return result;
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw new Exception(message, ex.InnerException);
            }
        }
        #endregion Private Methods
    }
}
