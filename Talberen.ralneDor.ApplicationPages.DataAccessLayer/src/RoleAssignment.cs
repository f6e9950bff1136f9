/*
 * Reads, for one site, the user names held in the ROLEASSIGNMENT table under a single role id.
 * Every public method takes the same two steps. It first turns the site URL into a site
 * configuration id through SiteConfiguration.GetSiteConfigIDBySiteUrl, then runs a parameterised
 * SELECT of SHUTTLEUSERNAME filtered by that id and a fixed ROLEID, and returns SqlHelper's
 * DataSet unchanged. The nine methods differ only in the ROLEID literal, 1 through 9. The class
 * keeps no state, so the methods can be called in any order.
 */
namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    #region NameSpaces declared
    using System.Data;
    using System.Data.SqlClient;
    using Talberen.ralneDor.Logging;
    using Talberen.ralneDor.SQL;
    #endregion

    /// <summary>
    /// List  Security Trimming in ralneDor
    /// Columns   : ROLEASSIGNMENTID, ROLEID, SITECONFIGID, SHUTTLEUSERNAME,CREATEDBY ,CREATEDON, MODIFIEDBY,MODIFIEDON
    /// </summary>
    public sealed class RoleAssignment
    {
        #region Member Functions

        #region Functions to handle the administrators having access to All Features

        /// <summary>
        /// Function to Get the ShuttleDevelopers for a Particular Site Url 
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static DataSet GetShuttleDevelopers(string pstrSiteUrl)
        {
            // A new SiteConfiguration is built on each call only to resolve the URL to the integer
            // id used in the WHERE clause. Whatever id comes back is used as-is with no check, so
            // an id that matches no rows gives a result with no rows rather than an error.
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int nSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            // The connection string is read from the shared DBConnection setting on every call
            // rather than kept in a field here.
            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;
            // The id goes in as a parameter rather than being concatenated into the SQL, so the
            // statement text stays constant. The name @intSiteConfigID must match the placeholder
            // in strSQL.
            SqlParameter[] parameters = { new SqlParameter("@intSiteConfigID", nSiteConfigID) };
            // ROLEID = 1 is the only thing that sets this method apart from its siblings.
            // SHUTTLEUSERNAME is the only column returned, and with no DISTINCT a user assigned
            // this role more than once for the site appears once per row.
            string strSQL = "SELECT SHUTTLEUSERNAME FROM ROLEASSIGNMENT  WHERE SITECONFIGID = @intSiteConfigID AND ROLEID = 1";

            // The DataSet is returned straight from SqlHelper with no null or row-count check, so
            // callers must handle an empty result themselves.
            return SqlHelper.ExecuteDataset(DBConnection, CommandType.Text, strSQL, parameters);
        }

        /// <summary>
        /// Function to Get the ShuttleReviewers for a Particular Site Url 
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static DataSet GetShuttleReviewers(string pstrSiteUrl)
        {
            // Same lookup-then-query steps as GetShuttleDevelopers.
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int nSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;
            SqlParameter[] parameters = { new SqlParameter("@intSiteConfigID", nSiteConfigID) };
            // Filters on ROLEID = 2; the rest is identical to the other eight methods, so a change
            // to the query shape has to be made in all nine.
            string strSQL = "SELECT SHUTTLEUSERNAME FROM ROLEASSIGNMENT  WHERE SITECONFIGID = @intSiteConfigID AND ROLEID = 2";

            return SqlHelper.ExecuteDataset(DBConnection, CommandType.Text, strSQL, parameters);
        }

        /// <summary>
        /// Function to Get the ShuttleRunners for a Particular Site Url 
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static DataSet GetShuttleRunners(string pstrSiteUrl)
        {
            // Resolves the URL exactly as the other role methods do before querying.
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int nSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;
            SqlParameter[] parameters = { new SqlParameter("@intSiteConfigID", nSiteConfigID) };
            // Filters on ROLEID = 3.
            string strSQL = "SELECT SHUTTLEUSERNAME FROM ROLEASSIGNMENT  WHERE SITECONFIGID = @intSiteConfigID AND ROLEID = 3";

            return SqlHelper.ExecuteDataset(DBConnection, CommandType.Text, strSQL, parameters);
        }
        #endregion

        #region Functions to handle the administrators having access to Specific Features

        /// <summary>
        /// Function to Get the DataReviewers for a Particular Site Url 
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static DataSet GetDataReviewers(string pstrSiteUrl)
        {
            // Same lookup-then-query steps; only the ROLEID literal differs from the methods
            // above.
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int nSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;
            SqlParameter[] parameters = { new SqlParameter("@intSiteConfigID", nSiteConfigID) };
            // Filters on ROLEID = 4.
            string strSQL = "SELECT SHUTTLEUSERNAME FROM ROLEASSIGNMENT  WHERE SITECONFIGID = @intSiteConfigID AND ROLEID = 4";

            return SqlHelper.ExecuteDataset(DBConnection, CommandType.Text, strSQL, parameters);
        }

        /// <summary>
        /// Function to Get the LicAdmins for a Particular Site Url 
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static DataSet GetLicAdmins(string pstrSiteUrl)
        {
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int nSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;
            SqlParameter[] parameters = { new SqlParameter("@intSiteConfigID", nSiteConfigID) };
            // Filters on ROLEID = 5.
            string strSQL = "SELECT SHUTTLEUSERNAME FROM ROLEASSIGNMENT  WHERE SITECONFIGID = @intSiteConfigID AND ROLEID = 5";

            return SqlHelper.ExecuteDataset(DBConnection, CommandType.Text, strSQL, parameters);
        }

        /// <summary>
        /// Function to Get the SiteAdmins for a Particular Site Url 
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static DataSet GetSiteAdmins(string pstrSiteUrl)
        {
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int nSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;
            SqlParameter[] parameters = { new SqlParameter("@intSiteConfigID", nSiteConfigID) };
            // Filters on ROLEID = 6.
            string strSQL = "SELECT SHUTTLEUSERNAME FROM ROLEASSIGNMENT  WHERE SITECONFIGID = @intSiteConfigID AND ROLEID = 6";

            return SqlHelper.ExecuteDataset(DBConnection, CommandType.Text, strSQL, parameters);
        }

        /// <summary>
        /// Function to Get the QueryDevelopers for a Particular Site Url 
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static DataSet GetqueryDevelopers(string pstrSiteUrl)
        {
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int nSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;
            SqlParameter[] parameters = { new SqlParameter("@intSiteConfigID", nSiteConfigID) };
            // Filters on ROLEID = 7.
            string strSQL = "SELECT SHUTTLEUSERNAME FROM ROLEASSIGNMENT  WHERE SITECONFIGID = @intSiteConfigID AND ROLEID = 7";

            return SqlHelper.ExecuteDataset(DBConnection, CommandType.Text, strSQL, parameters);
        }

        /// <summary>
        /// Function to Get the QueryReviewers for a Particular Site Url 
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static DataSet GetqueryReviewers(string pstrSiteUrl)
        {
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int nSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;
            SqlParameter[] parameters = { new SqlParameter("@intSiteConfigID", nSiteConfigID) };
            // Filters on ROLEID = 8.
            string strSQL = "SELECT SHUTTLEUSERNAME FROM ROLEASSIGNMENT  WHERE SITECONFIGID = @intSiteConfigID AND ROLEID = 8";

            return SqlHelper.ExecuteDataset(DBConnection, CommandType.Text, strSQL, parameters);
        }

        /// <summary>
        /// Function to Get the QueryRunners for a Particular Site Url 
        /// </summary>
        /// <param name="pstrSiteUrl"></param>
        /// <returns></returns>
        public static DataSet GetqueryRunners(string pstrSiteUrl)
        {
            SiteConfiguration objSiteConfiguration = new SiteConfiguration();
            int nSiteConfigID = objSiteConfiguration.GetSiteConfigIDBySiteUrl(pstrSiteUrl);

            string DBConnection = Talberen.ralneDor.SQL.DBConnection.SQLDBConnection;
            SqlParameter[] parameters = { new SqlParameter("@intSiteConfigID", nSiteConfigID) };
            // Filters on ROLEID = 9, the highest id used in this class.
            string strSQL = "SELECT SHUTTLEUSERNAME FROM ROLEASSIGNMENT  WHERE SITECONFIGID = @intSiteConfigID AND ROLEID = 9";

            return SqlHelper.ExecuteDataset(DBConnection, CommandType.Text, strSQL, parameters);
        }
        #endregion
        #endregion
    }
}
