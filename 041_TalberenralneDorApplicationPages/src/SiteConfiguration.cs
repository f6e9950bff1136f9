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
    }
}
