using System.Data.SqlClient;
using System.Data;
using Talberen.ralneDor.SQL;
using System;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Data access for QS_SYSTEMUSAGE rows, keyed by site config ID and usage level. The class
    /// holds no state, and each call uses DBConnection.SQLDBConnection.
    /// </summary>
    public sealed class QsSystemUsage
    {
        /// <summary>
        /// Gets the system usage level settings.
        /// </summary>
        /// <param name="pintSiteConfigId">The pint site config id.</param>
        /// <param name="pintQuerySystemUsageLevel">The pint query system usage level.</param>
        /// <returns></returns>
        public DataTable GetSystemUsageLevelSettings(int pintSiteConfigId, int pintQuerySystemUsageLevel)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId
                + ",pintQuerySystemUsageLevel: " + pintQuerySystemUsageLevel);
            string strConnection = DBConnection.SQLDBConnection;
            SqlParameter[] arrParams = new SqlParameter[2];

            //Passing arguments to the query using SQL Parameters in array.
            //Pulling the system usage level information form the database
            arrParams[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId.ToString());
            arrParams[1] = new SqlParameter("@pintQuerySystemUsageLevel", pintQuerySystemUsageLevel.ToString());

            string strSQLQuery = string.Empty;

            strSQLQuery = "SELECT MAXRESULTROWS,TIMEOUT FROM QS_SYSTEMUSAGE" +
            " WHERE SITECONFIGID = @pintSiteConfigId" +
            " AND SYSTEMUSAGEMSTRID = @pintQuerySystemUsageLevel";
            DataSet dsQsSystemUsage =
            SqlHelper.ExecuteDataset(strConnection, CommandType.Text, strSQLQuery, arrParams);

            // The filter does not guarantee exactly one row, so callers must cope with zero or
            // several rows in this table.
            return dsQsSystemUsage.Tables[0];
        }

        /// <summary>
        /// Gets the system usage levels.
        /// </summary>
        /// <returns></returns>
        public DataTable GetSystemUsageLevels()
        {
            string strConnection = DBConnection.SQLDBConnection;
            string strSQLQuery = string.Empty;
            // Each ID is returned one lower than stored, so a stored SYSTEMUSAGEMSTRID of 3 comes
            // back as 2. The other methods here read and write the stored value unshifted, so IDs
            // from this list must be shifted back by one before they are matched against those.
            strSQLQuery = "SELECT (CAST(SYSTEMUSAGEMSTRID AS INT)-1) AS SYSTEMUSAGEMSTRID,NAME,DESCRIPTION" +
                          " FROM QS_SYSTEMUSAGEMSTR";

            //Pulling the system usage levels information form the database
            DataSet dsQsSystemUsage = SqlHelper.ExecuteDataset(strConnection,
                                                                          CommandType.Text, strSQLQuery);

            return dsQsSystemUsage.Tables[0];
        }

        /// <summary>
        /// Gets the system usage level settings by site config id.
        /// </summary>
        /// <param name="pintSiteConfigId">The pint site config id.</param>
        /// <returns></returns>
        public DataTable GetSystemUsageLevelSettingsBySiteConfigId(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strConnection = DBConnection.SQLDBConnection;
            string strSQLQuery = string.Empty;
            SqlParameter[] arrParams = new SqlParameter[1];

            //Passing arguments to the query using SQL Parameters in array.
            //Pulling the system usage level information form the database
            arrParams[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId.ToString());
            // SYSTEMUSAGEMSTRID is returned as stored, unlike GetSystemUsageLevels. The result has
            // one row per level saved for the site and no rows if the site has none.
            strSQLQuery = "SELECT SYSTEMUSAGEMSTRID,MAXRESULTROWS,TIMEOUT FROM QS_SYSTEMUSAGE" +
                          " WHERE SITECONFIGID = @pintSiteConfigId";
            DataSet dsQsSystemUsage = SqlHelper.ExecuteDataset(strConnection,
                                                                          CommandType.Text, strSQLQuery, arrParams);

            return dsQsSystemUsage.Tables[0];
        }

        /// <summary>
        /// Adds the specified objEnu query system usage level.
        /// </summary>
        /// <param name="objEnuQuerySystemUsageLevel">The objEnu query system usage level.</param>
        /// <param name="pintSiteConfigId">The pint site config id.</param>
        /// <param name="pintMaxResultRows">The pint max result rows.</param>
        /// <param name="pintTimeout">The pint timeout.</param>
        /// <returns></returns>
        public bool Add(EnuQuerySystemUsageLevel objEnuQuerySystemUsageLevel, int pintSiteConfigId,
                             int pintMaxResultRows, int pintTimeout)
        {
            Logger.Debug("Parameters:  objEnuQuerySystemUsageLevel: " + objEnuQuerySystemUsageLevel
                + ",pintSiteConfigId: " + pintSiteConfigId
                + ",pintMaxResultRows: " + pintMaxResultRows
                + ",pintTimeout: " + pintTimeout);
            bool boolIsRecordAdded = false;
            string strConnection = DBConnection.SQLDBConnection;

            SqlParameter[] arrParams = new SqlParameter[4];
            //Passing arguments to the query using SQL Parameters in array.
            arrParams[0] = new SqlParameter("@objEnuQuerySystemUsageLevel", (int)objEnuQuerySystemUsageLevel);
            arrParams[1] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            arrParams[2] = new SqlParameter("@pintMaxResultRows", pintMaxResultRows);
            arrParams[3] = new SqlParameter("@pintTimeout", pintTimeout);

            string strSQLQuery = "INSERT INTO QS_SYSTEMUSAGE(SYSTEMUSAGEMSTRID, SITECONFIGID, MAXRESULTROWS, TIMEOUT)" +
                                 " VALUES(@objEnuQuerySystemUsageLevel, @pintSiteConfigId, @pintMaxResultRows, @pintTimeout )";

            //Inserting into the system usage table by passing DB command values in array
            int intResult = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConnection,
                                                                    CommandType.Text, strSQLQuery, arrParams));

            // A failing insert surfaces as an exception from the call rather than as false. False
            // is returned only when no row is reported as affected.
            if (intResult > 0)
            {
                boolIsRecordAdded = true;
            }
            return boolIsRecordAdded;
        }

        /// <summary>
        /// Updates the specified objEnu query system usage level.
        /// </summary>
        /// <param name="objEnuQuerySystemUsageLevel">The objEnu query system usage level.</param>
        /// <param name="pintSiteConfigId">The pint site config id.</param>
        /// <param name="pintMaxResultRows">The pint max result rows.</param>
        /// <param name="pintTimeout">The pint timeout.</param>
        /// <param name="pstrShuttleUserName">Name of the pstr shuttle user.</param>
        /// <returns></returns>
        public bool Update(EnuQuerySystemUsageLevel objEnuQuerySystemUsageLevel,
                                                int pintSiteConfigId, int pintMaxResultRows,
                                                int pintTimeout, string pstrShuttleUserName)
        {
            Logger.Debug("Parameters:  objEnuQuerySystemUsageLevel: " + objEnuQuerySystemUsageLevel
                + ",pintSiteConfigId: " + pintSiteConfigId
                + ",pintMaxResultRows: " + pintMaxResultRows
                + ",pintTimeout: " + pintTimeout);
            string strConnection = DBConnection.SQLDBConnection;
            // MODIFIEDON is written as an ISO 8601 string of the current UTC time, not local time.
            string strCurrentDateTime = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());

            SqlParameter[] arrParams = new SqlParameter[6];

            //Passing arguments to the query using SQL Parameters in array.
            arrParams[0] = new SqlParameter("@objEnuQuerySystemUsageLevel", (int)objEnuQuerySystemUsageLevel);
            arrParams[1] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            arrParams[2] = new SqlParameter("@pintMaxResultRows", pintMaxResultRows);
            arrParams[3] = new SqlParameter("@pintTimeout", pintTimeout);
            arrParams[4] = new SqlParameter("@pstrShuttleUserName", pstrShuttleUserName);
            arrParams[5] = new SqlParameter("@strCurrentDateTime", strCurrentDateTime);

            // Only MAXRESULTROWS, TIMEOUT and the audit columns change; the site and level only
            // select the row.
            string strSQLQuery = "UPDATE  QS_SYSTEMUSAGE"
                                    + " SET MAXRESULTROWS= @pintMaxResultRows,"
                                        + " TIMEOUT = @pintTimeout,"
                                        + "  MODIFIEDBY = @pstrShuttleUserName,"
                                        + "  MODIFIEDON = @strCurrentDateTime"
                                    + "  WHERE SITECONFIGID = @pintSiteConfigId AND SYSTEMUSAGEMSTRID = @objEnuQuerySystemUsageLevel";

            //Updating the system usage table by passing DB command values in array
            bool blnResultStatus = false;
            int intResult = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strConnection,
                                                                    CommandType.Text, strSQLQuery, arrParams));

            // False means no row matched the site and level; this method never inserts, so the row
            // must first be created through Add. If several rows match, all are changed and the
            // result is still true.
            if (intResult > 0)
            {
                blnResultStatus = true;
            }

            return blnResultStatus;
        }
    }
}
