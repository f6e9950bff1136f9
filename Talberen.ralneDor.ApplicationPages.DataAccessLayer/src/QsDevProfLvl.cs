/*
 * Reads and writes per-site settings rows in QS_DEVPROFLEVEL, located in each WHERE clause by site
 * config id and level id, plus the level master list in QS_DEVPROFLEVELMSTR. A level is identified
 * either by its integer id, passed directly or taken from an EnuDevProfLevel cast to int, or by
 * its master Name, taken from the enum's ToString and resolved by a subquery. Add creates a row
 * and Update changes an existing one; Update matches nothing when no row exists, so a new site and
 * level pair needs Add first. Reads return the first table of the SqlHelper DataSet, and writes
 * report true only when at least one row was affected.
 */
using System;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.SQL;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    public sealed class QsDevProfLvl
    {
        #region Set Methods

        /// <summary>
        /// Level selected by its numeric id; unlike the enum overload further down, this one does
        /// not return ENABLEQUERYCREATIONONINFOSET.
        /// </summary>
        public DataTable GetDevProfLvlSettings(int pintSiteConfigId, int pintDevProfLvlMstrID)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId + ",pintDevProfLvlMstrID: " + pintDevProfLvlMstrID);
            string strSqlConnString = DBConnection.SQLDBConnection;
            string strSqlQuery = string.Empty;
            SqlParameter[] arrSqlParam = new SqlParameter[2];

            arrSqlParam[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            arrSqlParam[1] = new SqlParameter("@pintDevProfLvlMstrID", pintDevProfLvlMstrID);

            //one more column added in the below select query for manual join
            strSqlQuery = "SELECT " +
            "ALLOWJOINSCREATIONDELETION,ALLOWCLUSTERPOOLJOINS,MAXTABLESINQB,ENABLELEFTOUTERJOIN, " +
            "AllowManualJoinMismatchField " +
            "FROM QS_DEVPROFLEVEL WHERE SITECONFIGID = @pintSiteConfigId " +
            "AND DevProfLevelMstrID = @pintDevProfLvlMstrID ";

            // An unmatched site or level gives an empty table, so reading Rows[0] requires
            // checking the row count first.
            DataSet objDataSet = SqlHelper.ExecuteDataset(strSqlConnString, CommandType.Text, strSqlQuery, arrSqlParam);
            return objDataSet.Tables[0];
        }

        public DataTable GetDevProfLvls()
        {
            string strSqlConnString = DBConnection.SQLDBConnection;
            string strSqlQuery = string.Empty;
            // Unfiltered master list; each DEVPROFLEVELMSTRID here is the value that Add, Update
            // and the id-based lookup use for a level.
            strSqlQuery = "SELECT DEVPROFLEVELMSTRID,NAME,DESCRIPTION FROM QS_DEVPROFLEVELMSTR";
            DataSet objDataSet = SqlHelper.ExecuteDataset(strSqlConnString, CommandType.Text, strSqlQuery);
            return objDataSet.Tables[0];
        }

        public DataTable GetDevProfLevelSettingsBySiteConfigId(int pintSiteConfigId)
        {
            Logger.Debug("Parameters:  pintSiteConfigId: " + pintSiteConfigId);
            string strSqlConnString = DBConnection.SQLDBConnection;
            string strSqlQuery = string.Empty;
            SqlParameter[] arrSqlParam = new SqlParameter[1];
            // The id is sent as its string form, so the match against SITECONFIGID relies on SQL
            // Server converting it implicitly.
            arrSqlParam[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId.ToString());

            //A new column added AllowManualJoinMismatchField for Manual Join requiremenent.
            strSqlQuery = "SELECT " +
            "DevProfLevelMstrID,ALLOWJOINSCREATIONDELETION,ALLOWCLUSTERPOOLJOINS,MAXTABLESINQB,ENABLEQUERYCREATIONONINFOSET,ENABLELEFTOUTERJOIN, " +
            "AllowManualJoinMismatchField " +
            "FROM QS_DEVPROFLEVEL WHERE SITECONFIGID = @pintSiteConfigId ";

            // Returns every level row for the site, each tagged with DevProfLevelMstrID so the
            // caller can tell them apart; a site with no settings yields no rows.
            DataSet objDataSet = SqlHelper.ExecuteDataset(strSqlConnString, CommandType.Text, strSqlQuery, arrSqlParam);
            return objDataSet.Tables[0];
        }
        #endregion

        #region Save Functions

        //A new boolean parameter added newly: allowManualJoinMismatchField
        public bool Add(EnuDevProfLevel objEnuDevProfLevel, int pintSiteConfigId, bool blnAllowJoinsCreationDeletion, bool blnAllowClusterPoolJoins, int pintMaxTablesInQB, bool allowManualJoinMismatchField)
        {
            Logger.Debug("Parameters:  objEnuDevProfLevel: " + objEnuDevProfLevel + ",pintSiteConfigId: " + pintSiteConfigId + ",blnAllowJoinsCreationDeletion: " + blnAllowJoinsCreationDeletion + ",blnAllowClusterPoolJoins: " + blnAllowClusterPoolJoins + ",pintMaxTablesInQB: " + pintMaxTablesInQB);
            bool blnSave = false;
            string strSqlConnString = DBConnection.SQLDBConnection;

            // The level enum is cast to int so it lands in DEVPROFLEVELMSTRID directly; for
            // example, a member whose value is 2 inserts a row with DEVPROFLEVELMSTRID 2.
            SqlParameter[] arrSqlParam = new SqlParameter[6];

            arrSqlParam[0] = new SqlParameter("@objEnuDevProfLevel", (int)objEnuDevProfLevel);
            arrSqlParam[1] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            arrSqlParam[2] = new SqlParameter("@blnAllowJoinsCreationDeletion", blnAllowJoinsCreationDeletion);
            arrSqlParam[3] = new SqlParameter("@blnAllowClusterPoolJoins", blnAllowClusterPoolJoins);
            arrSqlParam[4] = new SqlParameter("@pintMaxTablesInQB", pintMaxTablesInQB);
            arrSqlParam[5] = new SqlParameter("@allowManualJoinMismatchField", allowManualJoinMismatchField);

            //Modified this method one more column added in the below insert query for manual join
            string strSqlQuery = "INSERT INTO QS_DEVPROFLEVEL" +
            "(DEVPROFLEVELMSTRID, SITECONFIGID, ALLOWJOINSCREATIONDELETION, ALLOWCLUSTERPOOLJOINS, MAXTABLESINQB, ALLOWMANUALJOINMISMATCHFIELD) " +
            "VALUES( @objEnuDevProfLevel, @pintSiteConfigId, @blnAllowJoinsCreationDeletion, @blnAllowClusterPoolJoins, @pintMaxTablesInQB, @allowManualJoinMismatchField )";


            // ENABLEQUERYCREATIONONINFOSET, ENABLELEFTOUTERJOIN and the MODIFIED columns are not
            // in the insert list, so they hold whatever the table defaults them to until Update
            // sets them; one inserted row gives true.
            int result = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSqlConnString, CommandType.Text, strSqlQuery, arrSqlParam));
            if (result > 0)
            {
                blnSave = true;
            }
            return blnSave;
        }


        /// <summary>
        /// Overwrites every setting column for one site and level and stamps who changed it and
        /// when; unlike Add it also sets ENABLEQUERYCREATIONONINFOSET and ENABLELEFTOUTERJOIN.
        /// </summary>
        public bool Update(EnuDevProfLevel objEnuDevProfLevel, int pintSiteConfigId, bool blnAllowJoinsCreationDeletion, bool blnAllowClusterPoolJoins, bool blnEnableQueryCreationOnInfosets, int pintMaxTablesInQB, string pstrShuttleUserName, bool pblnEnableLeftOuterJoin, bool allowManualJoinMismatchField)
        {
            Logger.Debug("Parameters:  objEnuDevProfLevel: " + objEnuDevProfLevel + ",pintSiteConfigId: " + pintSiteConfigId + ",blnAllowJoinsCreationDeletion: " + blnAllowJoinsCreationDeletion + ",blnAllowClusterPoolJoins: " + blnAllowClusterPoolJoins + ",pintMaxTablesInQB: " + pintMaxTablesInQB);
            string strSqlConnString = DBConnection.SQLDBConnection;
            // MODIFIEDON gets the current time converted to UTC and formatted as an ISO 8601
            // string, bound as text rather than as a DateTime.
            string strCurrentDatetime = SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime());
            SqlParameter[] arrSqlParam = new SqlParameter[10];

            arrSqlParam[0] = new SqlParameter("@objEnuDevProfLevel", (int)objEnuDevProfLevel);
            arrSqlParam[1] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            arrSqlParam[2] = new SqlParameter("@blnAllowJoinsCreationDeletion", blnAllowJoinsCreationDeletion);
            arrSqlParam[3] = new SqlParameter("@blnAllowClusterPoolJoins", blnAllowClusterPoolJoins);
            arrSqlParam[4] = new SqlParameter("@blnEnableQueryCreationOnInfosets", blnEnableQueryCreationOnInfosets);
            arrSqlParam[5] = new SqlParameter("@pintMaxTablesInQB", pintMaxTablesInQB);
            arrSqlParam[6] = new SqlParameter("@pstrShuttleUserName", pstrShuttleUserName);
            arrSqlParam[7] = new SqlParameter("@strCurrentDateTime", strCurrentDatetime);
            arrSqlParam[8] = new SqlParameter("@pblnEnableLeftOuterJoin", pblnEnableLeftOuterJoin);
            arrSqlParam[9] = new SqlParameter("@allowManualJoinMismatchField", allowManualJoinMismatchField);

            //Modified this method one more column added in the below update query for manual join
            string strSqlQuery = "UPDATE " +
            " QS_DEVPROFLEVEL " +
            "SET ALLOWJOINSCREATIONDELETION = @blnAllowJoinsCreationDeletion, " +
            " ALLOWCLUSTERPOOLJOINS = @blnAllowClusterPoolJoins, " +
            "ENABLEQUERYCREATIONONINFOSET = @blnEnableQueryCreationOnInfosets, " +
            "MAXTABLESINQB = @pintMaxTablesInQB, " +
            " ENABLELEFTOUTERJOIN = @pblnEnableLeftOuterJoin, " +
            " ALLOWMANUALJOINMISMATCHFIELD = @allowManualJoinMismatchField, " +
            " MODIFIEDBY = @pstrShuttleUserName, MODIFIEDON = @strCurrentDateTime " +
            " WHERE SITECONFIGID = @pintSiteConfigId AND DEVPROFLEVELMSTRID = @objEnuDevProfLevel ";

            bool blnUpdate = false;
            // Zero affected rows, meaning no row exists for this site and level, returns false
            // without inserting one.
            int result = Convert.ToInt32(SqlHelper.ExecuteNonQuery(strSqlConnString, CommandType.Text, strSqlQuery, arrSqlParam));
            if (result > 0)
            {
                blnUpdate = true;
            }
            return blnUpdate;

        }

        /// <summary>
        /// Same lookup as the id overload but identifies the level by name: the enum's ToString
        /// must equal a Qs_DevProfLevelMstr.Name value, otherwise the subquery yields no id and the
        /// result is empty.
        /// </summary>
        public DataTable GetDevProfLvlSettings(int pintSiteConfigId, EnuDevProfLevel pobjenuDevProfLevel)
        {
            string strSqlConnString = DBConnection.SQLDBConnection;
            string strSqlQuery = string.Empty;
            SqlParameter[] arrSqlParam = new SqlParameter[2];

            arrSqlParam[0] = new SqlParameter("@pintSiteConfigId", pintSiteConfigId);
            // Binds the enum member's name, not its number; renaming an enum member therefore
            // breaks the match unless the master row's Name changes too.
            arrSqlParam[1] = new SqlParameter("@pobjenuDevProfLevel", pobjenuDevProfLevel.ToString());

            //Modified this method one more column added in the below select query for manual join
            strSqlQuery = "SELECT ALLOWJOINSCREATIONDELETION,ALLOWCLUSTERPOOLJOINS,MAXTABLESINQB,ENABLEQUERYCREATIONONINFOSET," +
            " ENABLELEFTOUTERJOIN, ALLOWMANUALJOINMISMATCHFIELD " +
            "FROM QS_DEVPROFLEVEL WHERE SITECONFIGID = @pintSiteConfigId" +
            " AND DevProfLevelMstrID = (select DevProfLevelMstrID from Qs_DevProfLevelMstr where Qs_DevProfLevelMstr.Name = @pobjenuDevProfLevel )";

            // The subquery compared with = must produce at most one id; given that, the table
            // holds the site's row for that level or none.
            DataSet objDataSet = SqlHelper.ExecuteDataset(strSqlConnString, CommandType.Text, strSqlQuery, arrSqlParam);
            return objDataSet.Tables[0];
        }

        #endregion
    }
}
