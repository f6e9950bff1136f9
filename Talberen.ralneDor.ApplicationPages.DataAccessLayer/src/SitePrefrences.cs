/*
 * Reads and writes per-site preference data in a SQL Server database through SqlHelper, reading
 * the connection string from DBConnection.SQLDBConnection inside every method. Each method builds
 * one command, runs it, and returns a DataTable, a DataSet, a single value converted to bool, int
 * or string, or a success flag. Most commands are parameterized text, and BackupSitePreferences
 * calls a stored procedure instead. EnuProductType selects between the TX_ and QS_ preference
 * tables, and some lookups pass their table through SPResources.GetLocalizedTable before returning
 * it. The class keeps no fields, so its methods share no state and can be called in any order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using System.Globalization;
using Talberen.ralneDor.Localization;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Has no fields or constructor logic, so one instance can serve any number of calls, and each
    /// call is independent of earlier ones.
    /// </summary>
    public sealed class SitePrefrences
    {
        /// <summary>
        /// Returns every review process row after passing the first result table through
        /// SPResources.GetLocalizedTable. GetReviewProcessesAndDescription reads the same table but
        /// returns its rows unlocalized.
        /// </summary>
        public DataTable GetReviewProcesses()
        {
            string strDb = DBConnection.SQLDBConnection;
            int productLocale = CultureInfo.CurrentUICulture.LCID;
            // The DESCRIPTION alias fixes the result column's name, and the localization helper
            // receives the table with that name.
            string strcommand = "SELECT REVIEWPROCESSID, NAME, TX_DATAREVIEWPROCESS.DESCRIPTION as 'DESCRIPTION' FROM TX_DATAREVIEWPROCESS";
            DataSet ds = SqlHelper.ExecuteDataset(strDb, CommandType.Text, strcommand);
            return SPResources.GetLocalizedTable(ds.Tables[0]);
        }
        public DataTable GetReviewProcessesAndDescription()
        {
            string strDb = DBConnection.SQLDBConnection;
            // Joins name and description into one display column, with two spaces before the
            // parenthesis. For example, NAME 'Two-step' with DESCRIPTION 'Manager' gives 'Two-step
            // (Manager)'. Under SQL Server's default null concatenation, a NULL DESCRIPTION makes
            // the whole NAME NULL.
            string strcommand = "SELECT REVIEWPROCESSID, NAME + '  (' + DESCRIPTION + ')' AS NAME FROM TX_DATAREVIEWPROCESS";
            DataSet ds = SqlHelper.ExecuteDataset(strDb, CommandType.Text, strcommand);
            return ds.Tables[0];
        }
        public string GetReviewProcessNameByID(int intReviewProcessID)
        {
            Logger.Debug("Parameters:  intReviewProcessID: " + intReviewProcessID);
            string strDb = DBConnection.SQLDBConnection;
            SqlParameter[] parameter;
            parameter = new SqlParameter[]{
                new SqlParameter("@intReviewProcessID", intReviewProcessID)
            };

            string strcommand = "SELECT NAME FROM TX_DATAREVIEWPROCESS WHERE REVIEWPROCESSID = @intReviewProcessID";
            // If the scalar comes back null or DBNull, Convert.ToString returns an empty string,
            // so an unknown ID produces "" rather than an exception.
            return System.Convert.ToString(SqlHelper.ExecuteScalar(strDb, CommandType.Text, strcommand, parameter));
        }

        public DataTable GetSitePrefrenceList(EnuProductType objenuProductType)
        {
            Logger.Debug("Parameters:  objenuProductType: " + objenuProductType);
            string strDb = DBConnection.SQLDBConnection;
            int productLocale = CultureInfo.CurrentUICulture.LCID;
            SqlParameter[] parameter;
            parameter = new SqlParameter[]{
                new SqlParameter("@objenuProductType", (int)objenuProductType)
            };
            // Selects the preferences for the requested product plus those whose PRODUCTTYPEID is
            // NULL, which apply to every product, sorted by PREFERENCETYPE so that rows of one
            // type come out together.
            string strcommand = "SELECT SITEPREFERENCEID, SitePreferencesDetails.Name as 'Name', " +
                                      "SitePreferencesDetails.Description as 'Description', " +
                                      "PRODUCTTYPEID, SitePreferencesDetails.PREFERENCETYPE as 'PREFERENCETYPE' FROM SITEPREFERENCESDETAILS WHERE PRODUCTTYPEID = @objenuProductType OR PRODUCTTYPEID IS NULL ORDER BY PREFERENCETYPE";

            DataSet ds = SqlHelper.ExecuteDataset(strDb, CommandType.Text, strcommand, parameter);
            // Only the first table of the DataSet is localized and returned.
            return SPResources.GetLocalizedTable(ds.Tables[0]);
        }

        public DataTable GetAllSitePrefrences()
        {
            string strDb = DBConnection.SQLDBConnection;
            string strcommand = "SELECT SITEPREFERENCEID, NAME, DESCRIPTION, PRODUCTTYPEID FROM SITEPREFERENCESDETAILS";
            DataSet ds = SqlHelper.ExecuteDataset(strDb, CommandType.Text, strcommand);
            return ds.Tables[0];
        }

        public bool GetDomainGroupPreference(int pintSiteConfigID)
        {
            Logger.Debug("Parameters:  pintSiteConfigID: " + pintSiteConfigID);
            string strDb = DBConnection.SQLDBConnection;

            SqlParameter[] parameter;
            parameter = new SqlParameter[]{
                new SqlParameter("@pintSiteConfigID", pintSiteConfigID.ToString())
            };

            string strcommand = "SELECT DOMAINGROUP FROM SITEPREFERENCES WHERE SITECONFIGID= @pintSiteConfigID";
            // Convert.ToBoolean maps a null scalar to false but throws on DBNull. A missing row
            // can therefore read as false, while a row with a NULL DOMAINGROUP raises an
            // InvalidCastException.
            return System.Convert.ToBoolean(SqlHelper.ExecuteScalar(strDb, CommandType.Text, strcommand, parameter));
        }

        public DataSet GetSitePreferencesBySiteConfigID(int intSiteConfigID)
        {
            Logger.Debug("Parameters:  intSiteConfigID: " + intSiteConfigID);
            string strDb = DBConnection.SQLDBConnection;

            SqlParameter[] parameter;
            parameter = new SqlParameter[]{
                new SqlParameter("@intSiteConfigID", intSiteConfigID)
            };

            // The comma join with the equality test acts as an inner join. A site whose
            // REVIEWPROCESSID has no matching TX_DATAREVIEWPROCESS row returns an empty table, not
            // a row with a NULL name.
            string strcommand = "SELECT TX_SITEPREFERENCES.ALLOWSELFAPPROVAL, TX_SITEPREFERENCES.REVIEWPROCESSID, " +
                                    "TX_DATAREVIEWPROCESS.NAME AS NAME " +
                                    "FROM TX_SITEPREFERENCES, TX_DATAREVIEWPROCESS WHERE  TX_SITEPREFERENCES.REVIEWPROCESSID = TX_DATAREVIEWPROCESS.REVIEWPROCESSID  " +
                                    "AND TX_SITEPREFERENCES.SITECONFIGID = @intSiteConfigID";
            return SqlHelper.ExecuteDataset(strDb, CommandType.Text, strcommand, parameter);
        }

        public bool GetSelfApprovalBySiteConfigID(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strDb = DBConnection.SQLDBConnection;

            SqlParameter[] parameter;
            parameter = new SqlParameter[]{
                new SqlParameter("@pintSiteConfigId", pintSiteConfigId)
            };

            string strcommand = "SELECT ALLOWSELFAPPROVAL FROM TX_SITEPREFERENCES WHERE SITECONFIGID = @pintSiteConfigId";
            // Same conversion rule as the domain group lookup: a null scalar gives false and
            // DBNull throws.
            bool strResult = System.Convert.ToBoolean(SqlHelper.ExecuteScalar(strDb, CommandType.Text, strcommand, parameter));

            return strResult;
        }

        public bool GetSelfApprovalBySiteConfigID_QS(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strDb = DBConnection.SQLDBConnection;

            SqlParameter[] parameter;
            parameter = new SqlParameter[]{
                new SqlParameter("@pintSiteConfigId", pintSiteConfigId)
            };

            string strcommand = "SELECT ALLOWSELFAPPROVAL_QS FROM QS_SITEPREFERENCES WHERE SITECONFIGID = @pintSiteConfigId";
            // Reads the QS table's own self-approval column, which is separate from the TX table's
            // ALLOWSELFAPPROVAL.
            bool strResult = System.Convert.ToBoolean(SqlHelper.ExecuteScalar(strDb, CommandType.Text, strcommand, parameter));

            return strResult;
        }

        public DataTable GetSitePrefrencesBySiteID(string pstrSiteIdentifier, EnuProductType objenuProductType)
        {
            Logger.Debug("Parameters:  pstrSiteIdentifier: " + pstrSiteIdentifier + ",objenuProductType: " + objenuProductType);
            string strSitePreferenceTable = string.Empty;
            // Maps the four handled product types onto the two preference tables. Any other value
            // leaves the table name as string.Empty.
            switch (objenuProductType)
            {
                case EnuProductType.DataRequestor:
                case EnuProductType.SharePoint:
                    strSitePreferenceTable = "TX_SITEPREFERENCES";
                    break;
                case EnuProductType.Query:
                case EnuProductType.SQL:
                    strSitePreferenceTable = "QS_SITEPREFERENCES";
                    break;
            }

            string strDb = DBConnection.SQLDBConnection;
            SqlParameter[] parameter;
            parameter = new SqlParameter[]{
                new SqlParameter("@pstrSiteIdentifier", pstrSiteIdentifier)
            };

            // The table name is concatenated rather than passed as a parameter because SQL
            // identifiers cannot be parameters. Its only sources are the literals in the switch
            // above. SELECT * returns the columns of all three joined tables, and only sites that
            // have rows in all three come back.
            string strcommand = "SELECT * FROM " + strSitePreferenceTable +
                                    " INNER JOIN SITECONFIGURATION ON SITECONFIGURATION.SITECONFIGID = " + strSitePreferenceTable + ".SITECONFIGID " +
                                    " INNER JOIN SITEPREFERENCES ON  " + strSitePreferenceTable + ".SITECONFIGID = SITEPREFERENCES.SITECONFIGID " +
                                    " WHERE SITECONFIGURATION.SITEIDENTIFIER = @pstrSiteIdentifier";
            DataSet ds = SqlHelper.ExecuteDataset(strDb, CommandType.Text, strcommand, parameter);
            return ds.Tables[0];
        }

        /// <summary>
        /// Runs the caller's statement text exactly as given and reports true only when at least
        /// one row was affected. An update that matches nothing returns false.
        /// </summary>
        public bool UpdateSitePrefrencesBySiteID(string pstrUpdateQuery)
        {
            Logger.Debug("Parameters:  pstrUpdateQuery: " + pstrUpdateQuery);
            bool blnResult = false;

            string strDb = DBConnection.SQLDBConnection;
            string strcommand = pstrUpdateQuery;
            // The affected-row count from ExecuteNonQuery is what decides the result. Zero, or a
            // negative count for statements that report none, both give false.
            int intResult = System.Convert.ToInt32(SqlHelper.ExecuteNonQuery(strDb, true, CommandType.Text, strcommand));
            if (intResult > 0)
            {
                blnResult = true;
            }
            return blnResult;
        }

        /// <summary>
        /// Returns the review process ID of the TX preferences row for the site whose
        /// SITEIDENTIFIER matches.
        /// </summary>
        public int GetReviewProcessBySiteID(string pstrSiteIdentifier)
        {
            Logger.Debug("Parameters:  pstrSiteIdentifier: " + pstrSiteIdentifier);
            SqlParameter[] parameter;
            parameter = new SqlParameter[]{
                new SqlParameter("@pstrSiteIdentifier", pstrSiteIdentifier)
            };

            string strDb = DBConnection.SQLDBConnection;
            string strcommand = "SELECT REVIEWPROCESSID FROM TX_SITEPREFERENCES INNER JOIN " +
                                "SITECONFIGURATION ON SITECONFIGURATION.SITECONFIGID=TX_SITEPREFERENCES.SITECONFIGID WHERE " +
                                " SITECONFIGURATION.SITEIDENTIFIER = @pstrSiteIdentifier";

            // Convert.ToInt32 turns a null scalar into 0, so an unknown site identifier can read
            // as process 0. A NULL REVIEWPROCESSID comes back as DBNull and throws.
            return System.Convert.ToInt32(SqlHelper.ExecuteScalar(strDb, CommandType.Text, strcommand, parameter));
        }

        public DataSet GetMoveToRunCompleteSitePrefrences(int intSiteConfigID)
        {
            Logger.Debug("Parameters:  intSiteConfigID: " + intSiteConfigID);
            string strParameterized = string.Empty;
            string strDb = DBConnection.SQLDBConnection;

            SqlParameter[] parameter;
            parameter = new SqlParameter[]{
                new SqlParameter("@intSiteConfigID", intSiteConfigID)
            };

            // Selects the six move-on flags for the site. With no preferences row the DataSet
            // still holds one table, but that table has no rows.
            strParameterized = "SELECT TX_SITEPREFERENCES.MoveOnValidationFailed, TX_SITEPREFERENCES.MoveOnErrorswhilePosting," +
                       " TX_SITEPREFERENCES.MoveOnErrorOccurred, TX_SITEPREFERENCES.MoveOnJobCancelled, TX_SITEPREFERENCES.MoveOnServerError, TX_SITEPREFERENCES.MoveOnCompleted" +
                       " FROM TX_SITEPREFERENCES" +
                       " WHERE TX_SITEPREFERENCES.SITECONFIGID = @intSiteConfigID";

            return SqlHelper.ExecuteDataset(strDb, CommandType.Text, strParameterized, parameter);
        }

        public DataSet GetSitePrefrencesBySiteConfigID(int intSiteConfigID, EnuProductType objenuProductType)
        {
            Logger.Debug("Parameters:  intSiteConfigID: " + intSiteConfigID + ",objenuProductType: " + objenuProductType);
            string strParameterized = string.Empty;
            SqlParameter[] parameter;

            // The same parameter serves both branches. In the TX query it is used four times: in
            // the outer WHERE and in each SERVERRUNNERCONFIGURATION subquery.
            parameter = new SqlParameter[]{
                new SqlParameter("@intSiteConfigID", intSiteConfigID)
            };

            // Picks the column list by product type. TX products read review, approval,
            // scheduling, reject-reason and move-on settings, and QS products read query-side
            // settings. The four handled types are the same as in GetSitePrefrencesBySiteID.
            switch (objenuProductType)
            {
                case EnuProductType.DataRequestor:
                case EnuProductType.SharePoint:
                    // Each SERVERRUNNERCONFIGURATION subquery is scalar. It yields NULL when the
                    // site has no runner configuration row, and SQL Server raises an error if more
                    // than one row matches.
                    strParameterized =
                        "SELECT TX_SITEPREFERENCES.REVIEWPROCESSID, TX_SITEPREFERENCES.ALLOWSELFAPPROVAL, TX_SITEPREFERENCES.SHUTTLEFILEAPPROVAL, (SELECT NAME FROM TX_DATAREVIEWPROCESS " +
                        " WHERE  TX_DATAREVIEWPROCESS.REVIEWPROCESSID = TX_SITEPREFERENCES.REVIEWPROCESSID) AS REVIEWPROCESSNAME, " +
                        "TX_SITEPREFERENCES.TRACKNODATAREVIEWPROCESS, TX_SITEPREFERENCES.RUNONERRORS, TX_SITEPREFERENCES.ALLOWDESKTOPSCHEDULING, TX_SITEPREFERENCES.RUNREASONREQUIRED, TX_SITEPREFERENCES.MoveOnValidationFailed, " +
                        "TX_SITEPREFERENCES.MoveOnErrorswhilePosting, TX_SITEPREFERENCES.MoveOnErrorOccurred, TX_SITEPREFERENCES.MoveOnJobCancelled, TX_SITEPREFERENCES.MoveOnServerError, TX_SITEPREFERENCES.TXRREJECTREASONREQUIRED, TX_SITEPREFERENCES.DATAREJECTREASONREQUIRED, TX_SITEPREFERENCES.ALLOWREVISIONOFFILES," +
                        "(SELECT AUTOPOST FROM SERVERRUNNERCONFIGURATION WHERE  SERVERRUNNERCONFIGURATION.SITECONFIGID = @intSiteConfigID) AS ALLOWAUTOPOST, " +
                        "(SELECT REVIEWERORCREATOR FROM SERVERRUNNERCONFIGURATION WHERE  SERVERRUNNERCONFIGURATION.SITECONFIGID = @intSiteConfigID) AS REVIEWERORCREATOR, " +
                        "(SELECT SYSTEMPOST FROM SERVERRUNNERCONFIGURATION WHERE  SERVERRUNNERCONFIGURATION.SITECONFIGID = @intSiteConfigID) AS SYSTEMPOST " +
                        "FROM TX_SITEPREFERENCES WHERE TX_SITEPREFERENCES.SITECONFIGID = @intSiteConfigID";
                    break;
                case EnuProductType.Query:
                case EnuProductType.SQL:
                    strParameterized =
                        "SELECT QS_SITEPREFERENCES.CENTRALIZEDDATADICTIONARYADMIN, QS_SITEPREFERENCES.ALLOWSELFAPPROVAL_QS,QS_SITEPREFERENCES.ENABLEADAPTIVEQUERYTHROTTLING, QS_SITEPREFERENCES.QUERYFILEAPPROVAL, QS_SITEPREFERENCES.AllowDesktopScheduling_Excel, QS_SITEPREFERENCES.AllowDesktopScheduling_Xml, QS_SITEPREFERENCES.AllowDesktopScheduling_Access, QS_SITEPREFERENCES.AllowDesktopScheduling_Text, " +
                        "QS_SITEPREFERENCES.QueryRejectReasonRequired, QS_SITEPREFERENCES.ManageStringPadding " +
                        " FROM QS_SITEPREFERENCES " +
                        " WHERE QS_SITEPREFERENCES.SITECONFIGID = @intSiteConfigID";

                    break;
            }

            string strDb = DBConnection.SQLDBConnection;
            DataSet ds = SqlHelper.ExecuteDataset(strDb, CommandType.Text, strParameterized, parameter);
            // Only TX products need post-processing, because only their query pulls the runner
            // columns that can come back NULL.
            switch (objenuProductType)
            {
                case EnuProductType.DataRequestor:
                case EnuProductType.SharePoint:
                    // A missing runner configuration makes ALLOWAUTOPOST DBNull, whose ToString is
                    // empty. In that case the three runner flags in the first row are all set to
                    // "False". The row-count check avoids indexing an empty table. Only
                    // ALLOWAUTOPOST is tested, so a NULL SYSTEMPOST beside a non-NULL
                    // ALLOWAUTOPOST is left as it is.
                    if (ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0]["ALLOWAUTOPOST"].ToString().Length == 0)
                    {
                        ds.Tables[0].Rows[0]["ALLOWAUTOPOST"] = "False";
                        ds.Tables[0].Rows[0]["SYSTEMPOST"] = "False";
                        ds.Tables[0].Rows[0]["REVIEWERORCREATOR"] = "False";
                    }
                    break;
            }
            return ds;
        }

        public DataSet GetReviewProcessBySiteConfigID(int intSiteConfigID)
        {
            Logger.Debug("Parameters:  intSiteConfigID: " + intSiteConfigID);
            string strDb = DBConnection.SQLDBConnection;
            SqlParameter[] parameter;

            parameter = new SqlParameter[]{
                new SqlParameter("@intSiteConfigID", intSiteConfigID)
            };
            // The IN subquery returns the process rows assigned to the site. The result is empty
            // if the site has no TX preferences row or its process ID matches no process.
            string strcommand = "SELECT REVIEWPROCESSID, NAME FROM TX_DATAREVIEWPROCESS " +
                                            " WHERE REVIEWPROCESSID in " +
                                            " (SELECT REVIEWPROCESSID FROM TX_SITEPREFERENCES " +
                                            " WHERE SITECONFIGID = @intSiteConfigID)";

            return SqlHelper.ExecuteDataset(strDb, CommandType.Text, strcommand,parameter);
        }

        public DataSet GetReviewProcessList(int intSiteConfigID)
        {
            Logger.Debug("Parameters:  intSiteConfigID: " + intSiteConfigID);
            string strDb = DBConnection.SQLDBConnection;

            // Lists every review process, ordered by ID, without filtering by site.
            string strcommand = "SELECT REVIEWPROCESSID, NAME FROM TX_DATAREVIEWPROCESS ORDER BY " +
                                    " REVIEWPROCESSID ";

            return SqlHelper.ExecuteDataset(strDb, CommandType.Text, strcommand);
        }

        public DataSet GetSystemUsageLevelsList(int intSiteConfigID)
        {
            Logger.Debug("Parameters:  intSiteConfigID: " + intSiteConfigID);
            string strDb = DBConnection.SQLDBConnection;

            // Lists all system usage levels, ordered by SystemUsageMSTRID.
            string strcommand = "SELECT SystemUsageMSTRID, NAME, DESCRIPTION FROM QS_SystemUsageMSTR ORDER BY SystemUsageMSTRID ";

            return SqlHelper.ExecuteDataset(strDb, CommandType.Text, strcommand);
        }

        public bool GetItemLevelPermissionPrefernce(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strDb = DBConnection.SQLDBConnection;

            SqlParameter[] parameter;

            parameter = new SqlParameter[]{
                new SqlParameter("@pintSiteConfigId", pintSiteConfigId)
            };

            string strcommand = "SELECT ENABLEITEMLEVELPERMISSIONS FROM TX_SITEPREFERENCES WHERE SITECONFIGID = @pintSiteConfigId";
            // A null scalar gives false and DBNull throws, as in the other boolean lookups.
            bool strResult = System.Convert.ToBoolean(SqlHelper.ExecuteScalar(strDb, CommandType.Text, strcommand, parameter));

            return strResult;
        }

        public bool GetEnableAdaptiveQueryThrottlingPrefernce(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strDb = DBConnection.SQLDBConnection;

            SqlParameter[] parameter;

            parameter = new SqlParameter[]{
                new SqlParameter("@pintSiteConfigId", pintSiteConfigId)
            };

            // Reads the throttling flag from the QS table. GetSitePrefrencesBySiteConfigID also
            // returns this column for Query and SQL products.
            string strcommand = "SELECT ENABLEADAPTIVEQUERYTHROTTLING FROM QS_SITEPREFERENCES WHERE SITECONFIGID = @pintSiteConfigId";
            bool strResult = System.Convert.ToBoolean(SqlHelper.ExecuteScalar(strDb, CommandType.Text, strcommand, parameter));

            return strResult;
        }

        public bool GetManageStringPaddingPrefernce(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strDb = DBConnection.SQLDBConnection;

            SqlParameter[] parameter;

            parameter = new SqlParameter[]{
                new SqlParameter("@pintSiteConfigId", pintSiteConfigId)
            };

            // Same column as the ManageStringPadding field in the QS branch of
            // GetSitePrefrencesBySiteConfigID, fetched here on its own as a bool.
            string strcommand = "SELECT MANAGESTRINGPADDING FROM QS_SITEPREFERENCES WHERE SITECONFIGID = @pintSiteConfigId";
            bool strResult = System.Convert.ToBoolean(SqlHelper.ExecuteScalar(strDb, CommandType.Text, strcommand, parameter));

            return strResult;
        }

        public DataSet BackupSitePreferences(int pintSiteConfigID, EnuProductType pEnuProductType)
        {
            string strDb = DBConnection.SQLDBConnection;

            SqlParameter[] parameter;
            // The parameter names must match those declared by the stored procedure. The product
            // type is sent as its integer enum value.
            parameter = new SqlParameter[]{
                new SqlParameter("@pintSiteConfigID", pintSiteConfigID),
                new SqlParameter("@pintProductType", (int)pEnuProductType)
            };
            string strcommand = "BackUpSitePrefrenceData";
            // Returns whatever result sets the stored procedure produces. The method itself reads
            // none of them.
            return SqlHelper.ExecuteDataset(strDb, CommandType.StoredProcedure, strcommand, parameter);
        }

        public bool AddSitePrefrencesBySiteID(int intSiteConfigId, bool blnDomainGroup)
        {
            bool blnResult = false;
            string strDb = DBConnection.SQLDBConnection;

            SqlParameter[] parameter;
            parameter = new SqlParameter[]{
                new SqlParameter("@intSiteConfigId", intSiteConfigId),
                new SqlParameter("@blnDomainGroup", blnDomainGroup)
            };

            // Adds the base SitePreferences row that GetSitePrefrencesBySiteID later joins with
            // the product preference table. Without this row that join returns nothing for the
            // site.
            string strcommand = "insert into SitePreferences(SiteConfigId, DomainGroup) " +
                                    " VALUES(@intSiteConfigId, @blnDomainGroup)";
            // The insert counts as a success when at least one row was affected, and that count
            // becomes the method's boolean result.
            int intResult = System.Convert.ToInt32(SqlHelper.ExecuteNonQuery(strDb, true, CommandType.Text, strcommand, parameter));
            if (intResult > 0)
            {
                blnResult = true;
            }

            return blnResult;
        }
    }
}
