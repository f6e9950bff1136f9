/*
 * Loads key/value settings and mail templates from the database into static NameValueCollection
 * caches on first read, and passes template XML and subject lookups straight through uncached.
 * AppSettings picks the environment from the machine-level variable ralneDorEnv before querying.
 * If a query returns null, the cache stays null, so the property returns null and the next read
 * queries again. DisposeAppSettings empties only the settings cache, so the next read reloads it.
 */
using System;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;

namespace Talberen.ralneDor.Configuration
{
    /// <summary>
    /// Provides cached application settings and mail templates loaded from the database.
    /// </summary>
    public static class ConfigurationSettings
    {

        /// <summary>
        /// A null value here means the data is loaded on the next read of the property.
        /// </summary>
        static System.Collections.Specialized.NameValueCollection sAppSettings = null;
        static System.Collections.Specialized.NameValueCollection sMailTemplates = null;


        #region properties

        public static System.Collections.Specialized.NameValueCollection AppSettings
        {
            get
            {
                System.Data.DataTable dt;
                string env;
                if (sAppSettings == null)
                {
                    dt = new System.Data.DataTable();
                    env = string.Empty;
                    // When the machine variable is missing, env stays empty and the empty name is
                    // passed to GetConfiguration.
                    if (System.Environment.GetEnvironmentVariable("ralneDorEnv", System.EnvironmentVariableTarget.Machine) != null)
                    {
                        env = System.Environment.GetEnvironmentVariable("ralneDorEnv", System.EnvironmentVariableTarget.Machine);
                    }

                    dt = RalneDorConfiguration.GetConfiguration(env);

                    // With a null table nothing is cached and the getter returns null.
                    if (dt != null)
                    {
                        System.Collections.Specialized.NameValueCollection settings = new System.Collections.Specialized.NameValueCollection();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // NameValueCollection.Add appends to an existing key, so two rows with
                            // Key "k" and Values "a" and "b" give "a,b".
                            settings.Add(dt.Rows[i]["Key"].ToString(), dt.Rows[i]["Value"].ToString());
                        }
                        // The field is set only once the collection is filled.
                        sAppSettings = settings;
                    }
                }

                return sAppSettings;
            }
        }

        public static System.Collections.Specialized.NameValueCollection MailTemplates
        {
            get
            {
                System.Data.DataTable dt;
                if (sMailTemplates == null)
                {
                    dt = new System.Data.DataTable();
                    dt = RalneDorConfiguration.GetMailTemplates();

                    if (dt != null)
                    {
                        System.Collections.Specialized.NameValueCollection templates = new System.Collections.Specialized.NameValueCollection();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            templates.Add(dt.Rows[i]["Key"].ToString(), dt.Rows[i]["Value"].ToString());
                        }
                        sMailTemplates = templates;
                    }
                }
                return sMailTemplates;
            }
        }
        #endregion

        #region method


        /// <summary>
        /// Each call queries through RalneDorConfiguration, because nothing here caches template
        /// XML.
        /// </summary>
        public static string GetXmlString(string pstrTemplateid, int intLocaleId)
        {

            return RalneDorConfiguration.GetTemplateXml(pstrTemplateid, intLocaleId);
        }

        public static string GetXmlStringSubject(string pstrTemplateid, int intLocaleId)
        {

            return RalneDorConfiguration.GetTemplateXmlSubject(pstrTemplateid, intLocaleId);
        }
        #endregion method

        /// <summary>
        /// Mail templates stay cached; only app settings are reloaded afterwards.
        /// </summary>
        public static void DisposeAppSettings()
        {
            sAppSettings = null;
        }
    }
}
