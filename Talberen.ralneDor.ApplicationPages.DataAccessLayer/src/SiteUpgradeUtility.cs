using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.Localization;


namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer 
{
    /// <summary>
    /// This class contains methods for Upgrade Site Collection(SiteConfig)
    /// </summary>
    public sealed class SiteUpgradeUtility 
    {
        /// <summary>
        /// Get the Site Collection Version
        /// </summary>
        /// <returns>Returns ralnedor version</returns>
        public static string GetRalnedorversion()
        {
            string strDBConnection = DBConnection.SQLDBConnection;
            // When the Versions table is missing, PRINT returns no result set, so ExecuteScalar
            // gives null and the check below supplies the "2.0" default.
            string strRalnedorMailSql = @" IF OBJECT_ID ('Versions','U') IS NOT NULL
                                 select VersionNumber from Versions 
                                 ELSE
                                 Print '2.0' ";
            string pstrCurRalnedorVersion = Convert.ToString(SqlHelper.ExecuteScalar(strDBConnection, System.Data.CommandType.Text, strRalnedorMailSql));
            // Convert.ToString turns null or DBNull into an empty string, so this covers both a
            // missing table and a NULL version.
            if (pstrCurRalnedorVersion == string.Empty)
            {
                pstrCurRalnedorVersion = "2.0";
            }
            
            return pstrCurRalnedorVersion;

        }

        /// <summary>
        /// Check ralneDor ConnectionString
        /// </summary>
        public void CheckSiteConFarmLevel()
        {
            // The farm property bag is read under elevated privileges so the check does not depend
            // on the rights of the calling user.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The method only throws when the key is missing; it returns nothing and does not
                // check whether the stored value is empty.
                if (!SPFarm.Local.Properties.Contains("ralneDorConnectionString"))
                {
                    throw new Exception(SPResources.GetLocalizedString(Resources.Talberen_Common.ResourceManager.BaseName,
                            () => Resources.Talberen_Common.SiteUpgradeUtility_IDM_ErrorRetrivingConnString));
                }
            });
        }
      
        /// <summary>
        /// Gets the standard name of the timezone at the given index.
        /// </summary>
        /// <param name="pintTimeId">index of timezone</param>
        /// <returns>Returns the standard name of the timezone</returns>
        public string GetTimeZoneInfo(int pintTimeId)
        {
            Logger.Debug("Parameters: pintTimeId: " + pintTimeId);
            TimeZoneInformation objTimeZone = null;
            // The index is passed straight to FromIndex and its result is used without a null
            // check.
            objTimeZone = TimeZoneInformation.FromIndex(pintTimeId);
            return objTimeZone.StandardName;
        }
       
        /// <summary>
        /// To Change the Timezone date in Policy table
        /// </summary>
        /// <param name="intTimeZone">timezone id may be the previous timezone id</param>
        /// <param name="pstrTimezoneName">Timezone Name</param>
        /// <param name="pintSiteConfigId">SiteConfig Id </param>
        /// <returns>True if Change Timezone information is successfully done, otherwise False</returns>
        public bool ChangeTimeZoneInfo(int intTimeZone, string pstrTimezoneName, int pintSiteConfigId)
        {
            Logger.Debug("Parameters: intTimeZone: " + intTimeZone + ",pstrTimezoneName: " + pstrTimezoneName + 
                ",pintSiteConfigId: " + pintSiteConfigId);
            bool pblnCheck = false;
            string pstrSQLConnection = DBConnection.SQLDBConnection;
            SqlParameter[] inSqlParamArray = new SqlParameter[3];
            inSqlParamArray[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            inSqlParamArray[1] = new SqlParameter("@pstrTimezoneName", pstrTimezoneName);
            // The numeric id is compared as text, so stored values must match its plain ToString
            // form, for example 35 as "35".
            inSqlParamArray[2] = new SqlParameter("@intTimeZone", intTimeZone.ToString());
            // Only policies for this site still holding the old numeric id are changed, and the
            // new value is the time zone name; running it again finds no rows and returns false.
            string pstrSQLQuery = @"UPDATE POLICY 
                                    SET TimeZoneId =  @pstrTimezoneName  
                                    WHERE TimeZoneId =  @intTimeZone AND SiteConfigID =  @pintSiteConfigId";

            int intRecordAffected = SqlHelper.ExecuteNonQuery(pstrSQLConnection, System.Data.CommandType.Text, pstrSQLQuery, inSqlParamArray);
            if (intRecordAffected > 0)
            {
                pblnCheck = true;
            }
            return pblnCheck;
        }

        /// <summary>
        /// To Get the TimeZones
        /// </summary>
        /// <param name="pintSiteConfigId">SiteConfig Id</param>
        /// <returns>Datatable containing TimeZone Id</returns>
        public DataTable GetTimeZoneIDs(int pintSiteConfigId)
        {
            Logger.Debug("Parameters: pintSiteConfigId: " + pintSiteConfigId);
            string pstrSQLConnection = DBConnection.SQLDBConnection;
            System.Data.SqlClient.SqlParameter[] sqlarrParam = new System.Data.SqlClient.SqlParameter[1];
            sqlarrParam[0] = new System.Data.SqlClient.SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            // Each time zone id appears once even when several policies share it, giving the set
            // of values ChangeTimeZoneInfo may remap.
            string pstrSQLQuery = @"SELECT DISTINCT(TimeZoneId) FROM Policy WHERE SITECONFIGID= @pintSiteConfigId ";
            DataSet pdstRecord = SqlHelper.ExecuteDataset(pstrSQLConnection, CommandType.Text, pstrSQLQuery, sqlarrParam);
            return pdstRecord.Tables[0];
        }
       


    }
} 
