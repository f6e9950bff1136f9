/*
 * Reads and writes application settings and mail templates in a SQL Server database through
 * SqlHelper, always using the connection string from DBConnection.SQLDBConnection. Settings are
 * read through the GetConfiguration stored procedure, filtered by environment and the current UI
 * culture, and written back by key together with the user name and a UTC timestamp. Mail templates
 * are fetched once into a static table that both template lookups share and query in memory by key
 * and locale.
 */
using System;
using System.Globalization;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.ApplicationPages.Common;


namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Description: Reads and updates the records of the Configuration table and reads the mail templates
    /// </summary>
    public static class RalneDorConfiguration
    {
        /// <summary>
        /// Description : It will return the datatable based on config env.
        /// </summary>
        /// <returns></returns>
        public static DataTable GetConfiguration(string env)
        {

            string strConnectionString = DBConnection.SQLDBConnection;
            string strSQLQuery = "GetConfiguration";
            // The LCID of the current UI culture (for example 1033 for en-US) is sent as
            // @localeId, so the rows returned depend on the calling thread's culture.
            int localizeID = CultureInfo.CurrentUICulture.LCID;
            // A null or empty environment is widened to "ALL" before being sent as @env.
            if (string.IsNullOrEmpty(env))
            {
                env = "ALL";
            }
            SqlParameter[] arrPrams = new SqlParameter[3];
            arrPrams[0] = new SqlParameter("@env", env);
            arrPrams[1] = new SqlParameter("@localeId", localizeID);
            // Passing false for @Editable is the only difference in the procedure call from
            // GetOnlyEditableSettings, which passes true.
            arrPrams[2] = new SqlParameter("@Editable", false);
            DataSet result = SqlHelper.ExecuteDataset(strConnectionString, CommandType.StoredProcedure, strSQLQuery, arrPrams);
            // Only the first result table is returned; any further tables in the DataSet are
            // ignored.
            DataTable dtbResult = result.Tables[0];

            return dtbResult;
        }

        public static DataTable GetOnlyEditableSettings(string env)
        {
            string strConnectionString = DBConnection.SQLDBConnection;
            string strSQLQuery = "GetConfiguration";
            int localizeID = CultureInfo.CurrentUICulture.LCID;
            if (string.IsNullOrEmpty(env))
            {
                env = "ALL";
            }
            SqlParameter[] arrPrams = new SqlParameter[3];
            arrPrams[0] = new SqlParameter("@env", env);
            arrPrams[1] = new SqlParameter("@localeId", localizeID);
            arrPrams[2] = new SqlParameter("@Editable", true);
            DataSet result = SqlHelper.ExecuteDataset(strConnectionString, CommandType.StoredProcedure, strSQLQuery, arrPrams);
            return SPResources.GetLocalizedTable(result.Tables[0]);
            
        }
			
        /// <summary>
        /// Description : Update the value of the config key and record the user name of the change
        /// </summary>
        /// <param name="pstrKey"></param>
        /// <param name="pstrValue"></param>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        public static bool UpdateKeyValue(string pstrKey, string pstrValue, string pstrUserName)
        {
            string strConnectionString = DBConnection.SQLDBConnection;

            bool bReturnState = false;
            //Current UTC time as an ISO 8601 formatted string (Example: 2012-01-12T10:01:25.0000000Z)
            string strModifiedDate = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

            SqlParameter[] arrParams = new SqlParameter[4];

            arrParams[0] = new SqlParameter("@KEY", pstrKey);
            arrParams[1] = new SqlParameter("@VALUE", pstrValue);
            arrParams[2] = new SqlParameter("@ModifiedBy", pstrUserName);
            // The timestamp is sent as a formatted string, not as a DateTime parameter.
            arrParams[3] = new SqlParameter("@ModifiedOn", strModifiedDate);

            string strSQLQuery = "UPDATE Configuration SET VALUE = @VALUE,ModifiedBy = @ModifiedBy,ModifiedOn = @ModifiedOn WHERE [KEY]= @KEY";
            // The statement reports how many rows it changed; a key with no matching row changes
            // none.
            int UpdateCount = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConnectionString, CommandType.Text, strSQLQuery, arrParams));

            // True when at least one row was updated; an unknown key leaves the method returning
            // false rather than throwing.
            if (UpdateCount > 0)
            {
                bReturnState = true;
            }

            return bReturnState;
        }

        /// <summary>
        /// Shared cache of the MailConfiguration table, filled on the first call to GetTemplateXml
        /// or GetTemplateXmlSubject and kept for the life of the process, so rows changed in the
        /// database later are not seen by these lookups.
        /// </summary>
        static DataTable dtbMailConfiguration = null;

        /// <summary>
        /// Description : Return template xml filtered by templateId and locale.
        /// </summary>
        /// <param name="pstrTemplateID"></param>
        /// <param name="intLocaleID"></param>
        /// <returns></returns>
        public static string GetTemplateXml(string pstrTemplateID, int intLocaleID)
        {
            string stRetunValue = string.Empty;

            if (dtbMailConfiguration == null)
            {
                dtbMailConfiguration = GetMailTemplates();
            }

            // Single quotes are doubled for the DataTable filter expression, so an ID of O'Hara
            // becomes '[key] = 'O''Hara''; a null ID matches against an empty string.
            string strFilter = "[key] = '" + (pstrTemplateID ?? string.Empty).Replace("'", "''") + "' AND LocaleID = " + intLocaleID;
            DataRow[] drRows = dtbMailConfiguration.Select(strFilter);

            // If no row matches the key and locale, drRows is empty and indexing it throws; when
            // several match, the first one is used.
            stRetunValue = drRows[0]["value"].ToString();

            return stRetunValue;
        }

        /// <summary>
        /// Description : Return template subject filtered by templateId and locale.
        /// </summary>
        /// <param name="pstrTemplateID"></param>
        /// <param name="intLocaleID"></param>
        /// <returns></returns>
        public static string GetTemplateXmlSubject(string pstrTemplateID, int intLocaleID)
        {
            string stRetunValue = string.Empty;

            if (dtbMailConfiguration == null)
            {
                dtbMailConfiguration = GetMailTemplates();
            }

            string strFilter = "[key] = '" + (pstrTemplateID ?? string.Empty).Replace("'", "''") + "' AND LocaleID = " + intLocaleID;
            DataRow[] drRows = dtbMailConfiguration.Select(strFilter);

            // Same lookup as GetTemplateXml, but returns the subject column of the first matching
            // row.
            stRetunValue = drRows[0]["subject"].ToString();

            return stRetunValue;
        }

        /// <summary>
        /// Description : Return all templates
        /// </summary>
        /// <returns></returns>
        public static DataTable GetMailTemplates()
        {
            string strConnectionString = DBConnection.SQLDBConnection;

            // Loads every template for every locale; the two lookups above filter this table in
            // memory.
            string strSQLQuery = "SELECT [Key],Value,LocaleID,subject FROM MailConfiguration";
            DataSet result = SqlHelper.ExecuteDataset(strConnectionString, CommandType.Text, strSQLQuery);
            DataTable dtbResult = result.Tables[0];

            return dtbResult;
        }

        /// <summary>
        /// Description : Return the configuration value of the given Key
        /// </summary>
        /// <param name="pstrKey"></param>
        /// <returns></returns>
        public static string GetKeyValue(string pstrKey)
        {
            string strConnectionString = DBConnection.SQLDBConnection;

            SqlParameter[] arrParams = new SqlParameter[1];
            // A null key is sent as an empty string instead of a null parameter value.
            arrParams[0] = new SqlParameter("@KEY", (object)pstrKey ?? string.Empty);

            string strSQLQuery = "SELECT Value FROM Configuration where [key]= @KEY";
            // Convert.ToString turns a null or DBNull scalar into an empty string, so callers get
            // "" rather than null for a missing value.
            string result = Convert.ToString(SqlHelper.ExecuteScalar(strConnectionString, CommandType.Text, strSQLQuery, arrParams));

            return result;
        }
		
    }
}
