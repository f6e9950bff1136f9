using System;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Row of SITECONFIGURATION that belongs to a SharePoint site (SITEIDENTIFIER = the site's ID).
    /// </summary>
    public sealed class SiteConfiguration
    {
        /// <summary>The SITECONFIGID of the site, 0 when the site has none.</summary>
        public int GetSiteConfigIDBySiteID(string pstrSiteID)
        {
            Logger.Debug("Parameters:  pstrSiteID: " + pstrSiteID);
            string strcommand = "SELECT SITECONFIGID FROM SITECONFIGURATION WHERE SITEIDENTIFIER = @pstrSiteId";
            object objResult = SqlHelper.ExecuteScalar(DBConnection.SQLDBConnection, CommandType.Text, strcommand, new SqlParameter("@pstrSiteId", pstrSiteID));
            return objResult == null || objResult == DBNull.Value ? 0 : Convert.ToInt32(objResult);
        }

        public int GetSiteConfigIDBySiteUrl(string pstrSiteUrl)
        {
            return GetSiteConfigIDBySiteID(SPCommonFunctions.GetSiteIDBySiteUrl(pstrSiteUrl));
        }

        /// <summary>
        /// Registers the site (its ID only) unless it is registered; true when it was added now,
        /// i.e. the site still has to be set up.
        /// </summary>
        public bool AddWithOnlySiteID(string pstrSiteID, string pstrAdminRoleName, string pstrRunnersRoleName, string pstrSiteUrl)
        {
            Logger.Debug("Parameters:  pstrSiteID: " + pstrSiteID + ",pstrAdminRoleName: " + pstrAdminRoleName + ",pstrRunnersRoleName: " + pstrRunnersRoleName + ",pstrSiteUrl: " + pstrSiteUrl);
            string strcommand = "IF NOT EXISTS (SELECT SITECONFIGID FROM SITECONFIGURATION WHERE SITEIDENTIFIER = @pstrSiteId) " +
                                "INSERT INTO SITECONFIGURATION (SITEIDENTIFIER) VALUES (@pstrSiteId)";
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, strcommand, new SqlParameter("@pstrSiteId", pstrSiteID)) > 0;
        }

        /// <summary>Deletes the site's policies (ids in the POLICYID column) and then the site's row; false when the database refuses.</summary>
        public bool DeleteSite(int pintSiteConfigID, DataTable pdtblPolicyIDs)
        {
            Logger.Debug("Parameters:  pintSiteConfigID: " + pintSiteConfigID);
            try
            {
                Policy objPolicy = new Policy();
                foreach (DataRow drow in pdtblPolicyIDs.Rows)
                    objPolicy.DeletePolicyByPolicyId(Convert.ToInt32(drow["POLICYID"]));
                SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, "DELETE FROM SITECONFIGURATION WHERE SITECONFIGID = @siteConfigId",
                    new SqlParameter("@siteConfigId", pintSiteConfigID));
                return true;
            }
            catch (SqlException ex)
            {
                Logger.Error("Error occured: ", ex);
                return false;
            }
        }
    }
}
