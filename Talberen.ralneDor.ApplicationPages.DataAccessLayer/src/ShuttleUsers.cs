/*
 * Reads and writes the SHUTTLEUSERS table on SQL Server and turns a user's license assignments
 * into a one-row authentication result. Plain helpers look users up by id or name, add, list and
 * delete them. GetUserIdByUsername inserts any unknown name, so a license check can create a user
 * row as a side effect. ShuttleUserExists walks a fixed order of license checks: first those tied
 * to the current SharePoint farm, then fallbacks. It fills the row shaped by
 * GetAuthenticationDataTable, and the three-argument overload first checks site membership before
 * delegating. Queries on encrypted columns open the symmetric key in the same batch before calling
 * DECRYPTBYKEY.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.SharePoint;
using System.DirectoryServices;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Localization;
using System;
using System.Globalization;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Instances carry no fields, only the column-name constants, so any instance can serve any
    /// call. Each method builds its own parameter array and query text, and every method that runs
    /// SQL itself reads DBConnection.SQLDBConnection at call time.
    /// </summary>
    public sealed class ShuttleUsers
    {
        #region COLUMN NAMES
        /// <summary>
        /// These names label the columns that GetAuthenticationDataTable creates and are the keys
        /// both ShuttleUserExists overloads use to fill its row. Renaming one changes the column
        /// name the returned DataSet exposes.
        /// </summary>
        const string CstrCol_authenticated = "authenticated";
        const string CstrCol_error = "error";
        const string CstrCol_expirydate = "expirydate";
        const string CstrCol_evaluation = "evaluation";
        const string CstrCol_Maintenance = "maintenance";
        const string CstrCol_ServerVersion = "serverversion";
        const string CstrCol_ralneDorLicenseOnly = "ralneDorLicenseOnly";
        #endregion

        /// <summary>
        /// Checks if the supplied user id exists
        /// </summary>
        /// <param name="pintUserId"></param>
        /// <returns></returns>
        public bool UserExists(Int32 pintUserId)
        {
            Logger.Debug("Parameters:  pintUserId: " + pintUserId);
            bool lbReturnValue = false;
            string dbConnection = DBConnection.SQLDBConnection;
            string strQuery;
            int rowCount;

            // The id is bound as a parameter rather than pasted into the SQL text.
            SqlParameter[] prmArray = { new SqlParameter("@pintUserId", pintUserId) };

            // COUNT(USERNAME) skips rows whose USERNAME is NULL, so a matching UID row with no
            // name counts as zero and the method returns false.
            strQuery = "SELECT COUNT(USERNAME) FROM SHUTTLEUSERS WHERE UID = @pintUserId";
            rowCount = Convert.ToInt32(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, strQuery, prmArray));

            // Any positive count gives true, so a count of 2 from duplicate rows reads the same as
            // 1.
            if (rowCount > 0)
            {

                lbReturnValue = true;
            }
            return lbReturnValue;
        }

        /// <summary>
        /// Checks if the supplied username exists
        /// </summary>
        /// <param name="pstrUsername"></param>
        /// <returns></returns>
        public bool UserExists(string pstrUsername)
        {
            Logger.Debug("Parameters:  pstrUsername: " + pstrUsername);
            bool lbReturnValue = false;
            string dbConnection = DBConnection.SQLDBConnection;
            string strQuery;
            int rowCount;

            // RemoveEscSeqs is applied to the name before binding here and in every other place
            // this class binds a username. Lookups, inserts and license queries therefore all
            // compare the same transformed text.
            SqlParameter[] prmArray = { new SqlParameter("@pstrUsername", DBConnection.RemoveEscSeqs(pstrUsername)) };

            // Matching is plain equality, so whether case matters follows the collation of the
            // USERNAME column.
            strQuery = "SELECT COUNT(USERNAME) FROM SHUTTLEUSERS WHERE USERNAME= @pstrUsername";
            rowCount = Convert.ToInt32(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, strQuery, prmArray));

            if (rowCount > 0)
            {

                lbReturnValue = true;
            }
            return lbReturnValue;
        }

        /// <summary>
        /// Adds a new user with the supplied username to the SHUTTLEUSERS
        /// table and returns the new user id
        /// </summary>
        /// <param name="pstrUserName"></param>
        /// <returns></returns>
        public int AddUser(string pstrUserName)
        {
            Logger.Debug("Parameters:  pstrUserName: " + pstrUserName);
            string dbConnection = DBConnection.SQLDBConnection;
            string strQuery;
            int intUserId;

            // No existence check happens here; GetUserIdByUsername calls UserExists before
            // reaching this method.
            SqlParameter[] prmArray = { new SqlParameter("@pstrUserName", DBConnection.RemoveEscSeqs(pstrUserName)) };

            // The INSERT and the SELECT @@IDENTITY run as one batch on one connection, so the
            // scalar returned is the identity value produced in that session, read back as the new
            // UID.
            strQuery = "INSERT INTO ShuttleUsers(UserName) VALUES (@pstrUserName) SELECT @@IDENTITY";
            // @@IDENTITY comes back as a numeric value that Convert.ToInt32 narrows to int; a
            // value beyond the Int32 range would throw OverflowException.
            intUserId = Convert.ToInt32(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, strQuery, prmArray));

            return intUserId;
        }

        /// <summary>
        /// Returns all users of Shuttle in datatable format
        /// </summary>
        /// <returns></returns>
        public DataTable GetUserList()
        {
            string dbConnection = DBConnection.SQLDBConnection;
            string strQuery;
            DataSet objDataSet;

            // There is no WHERE or ORDER BY, so every user row comes back in whatever order the
            // server returns.
            strQuery = "SELECT UID, USERNAME FROM SHUTTLEUSERS";
            objDataSet = SqlHelper.ExecuteDataset(dbConnection, CommandType.Text, strQuery);

            // The single SELECT produces one result set, returned as table zero.
            return objDataSet.Tables[0];
        }

        /// <summary>
        /// Deletes a user from the SHUTTLEUSERS table
        /// </summary>
        /// <param name="pintUID"></param>
        public void DeleteByUserId(Int32 pintUID)
        {
            Logger.Debug("Parameters:  pintUID: " + pintUID);
            string dbConnection = DBConnection.SQLDBConnection;
            string strQuery;

            SqlParameter[] prmArray = { new SqlParameter("@pintUID", pintUID) };

            // Only the SHUTTLEUSERS row is removed; this method issues no statement against
            // LICENSEASSIGNMENT. An id with no row deletes nothing, and the affected-row count
            // from ExecuteNonQuery is discarded.
            strQuery = "DELETE FROM SHUTTLEUSERS WHERE UID = @pintUID";
            SqlHelper.ExecuteNonQuery(dbConnection, CommandType.Text, strQuery, prmArray);

        }

        /// <summary>
        /// Retrieves the username supplied by parameter pintUID
        /// </summary>
        /// <param name="pintUID"></param>
        /// <returns></returns>
        public string GetUsernameByUserId(Int32 pintUID)
        {
            Logger.Debug("Parameters:  pintUID: " + pintUID);
            string dbConnection = DBConnection.SQLDBConnection;
            string strQuery;
            string strUsername;

            SqlParameter[] prmArray = { new SqlParameter("@pintUID", pintUID) };

            strQuery = " SELECT USERNAME FROM SHUTTLEUSERS" +
                "  WHERE UID = @pintUID";
            // When no row matches, ExecuteScalar yields null and Convert.ToString turns it into an
            // empty string. An unknown id therefore returns an empty string rather than null.
            strUsername = Convert.ToString(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, strQuery, prmArray));

            return strUsername;
        }

        /// <summary>
        /// Retrieve the UID of the user supplied by parameter
        /// pstrUsername
        /// </summary>
        /// <param name="pstrUsername"></param>
        /// <returns></returns>
        public Int32 GetUserIdByUsername(string pstrUsername)
        {
            Logger.Debug("Parameters:  pstrUsername: " + pstrUsername);
            string dbConnection = DBConnection.SQLDBConnection;
            string strQuery;
            Int32 intUserId;
            // Because missing names are inserted below, this getter writes to the database for any
            // name not yet stored and never returns a not-found value.
            bool blnUserExists = UserExists(pstrUsername);

            // Add the user if he doesn't already exist
            if (blnUserExists == false)
            {
                // The identity from AddUser is returned directly, skipping the SELECT below.
                intUserId = AddUser(pstrUsername);
                return intUserId;
            }

            SqlParameter[] prmArray = { new SqlParameter("@pstrUsername", DBConnection.RemoveEscSeqs(pstrUsername)) };

            strQuery = " SELECT UID FROM SHUTTLEUSERS" +
                "  WHERE USERNAME = @pstrUsername";
            // If more than one row shares the name, ExecuteScalar takes the UID from the first row
            // returned.
            intUserId = Convert.ToInt32(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, strQuery, prmArray));

            return intUserId;
        }

        public DataSet ShuttleUserExists(string pstrUserName, Int32 pintPID)
        {
            Logger.Debug("Parameters:  " +
                "pstrUserName: " + pstrUserName +
                ",pintPID: " + pintPID);

            // This single instance serves CheckLicenseToUse now and the IsProductExistsByUID
            // checks in the fallback branches.
            LicenseAssignment objLicenseAssignment = new Talberen.ralneDor.ApplicationPages.DataAccessLayer.LicenseAssignment();

            // Calling this first ensures a SHUTTLEUSERS row exists for the name. The SQL below
            // resolves the UID through a username subquery, while intUserId is used only for
            // IsProductExistsByUID.
            int intUserId = this.GetUserIdByUsername(pstrUserName);
            // The caller's product id is overwritten here, so every later query and parameter uses
            // the value CheckLicenseToUse returns, not the one passed in.
            pintPID = objLicenseAssignment.CheckLicenseToUse(pintPID, pstrUserName);

            // The row starts as not authenticated, with empty text and false flags. Each branch
            // below overwrites only the columns it decides, so untouched columns keep these
            // defaults.
            DataTable objAuthenticationTable = this.GetAuthenticationDataTable();
            DataRow rowAuthentication = objAuthenticationTable.NewRow();
            rowAuthentication[CstrCol_authenticated] = false;
            rowAuthentication[CstrCol_error] = string.Empty;
            rowAuthentication[CstrCol_expirydate] = string.Empty;
            rowAuthentication[CstrCol_evaluation] = string.Empty;
            rowAuthentication[CstrCol_Maintenance] = false;
            rowAuthentication[CstrCol_ServerVersion] = string.Empty;
            rowAuthentication[CstrCol_ralneDorLicenseOnly] = false;


            string dbConnection = DBConnection.SQLDBConnection;
            // The farm id is bound only in the first count query; none of the later queries
            // carries a farm condition.
            string strCurrentFarmID = SPCommonFunctions.GetSPFarmID();
            // Ids are bound as strings because the WHERE clauses compare them with decrypted
            // VARCHAR(50) text. For example, a pintPID of 7 is sent as "7" and matches only that
            // exact text.
            SqlParameter[] prmArray = new SqlParameter[]{
                new SqlParameter("@pstrUserName", DBConnection.RemoveEscSeqs(pstrUserName))
                ,new SqlParameter("@pintPID", pintPID.ToString())
                ,new SqlParameter("@PIDralneDor", 5001.ToString())
                ,new SqlParameter("@FarmID", strCurrentFarmID)
                ,new SqlParameter("@PIDReviewer", 5006.ToString())
            };

            // The count is over every license assignment of this user whose activation is tied to
            // the current farm and whose product id is the requested one or one of the
            // @PIDralneDor and @PIDReviewer ids. A nonzero result means the user holds some
            // license activated on this farm, and only then is the first branch taken.
            string sqlQuery = @"OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                                "  SELECT COUNT(LICENSEASSIGNMENT.PID) FROM LICENSEASSIGNMENT , LICENSEACTIVATION " +
                                " WHERE  CONVERT(VARCHAR(50),DECRYPTBYKEY(UID)) = (SELECT UID FROM SHUTTLEUSERS WHERE  USERNAME = @pstrUserName)" +
                                " AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.LICENSEACTIVATIONID)) = LICENSEACTIVATION.LICENSEACTIVATIONID" +
                                " AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.SPFARMID)) = @FarmID " +
                                " AND (CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID)) = @pintPID" +
                                " or CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID)) = @PIDralneDor" +
                                " or CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID)) = @PIDReviewer)";

            // The batch opens ProductKey before its SELECT because DECRYPTBYKEY returns NULL when
            // the key is not open in the session. NULL matches nothing, which would make every
            // count zero.
            int Result = Convert.ToInt32(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, sqlQuery, prmArray));

            if (Result > 0)
            {
                // The array is rebuilt without @FarmID, which no query in this branch references;
                // @PIDralneDor and @PIDReviewer stay in it for the fallback query.
                prmArray = new SqlParameter[]{
                new SqlParameter("@pstrUserName", DBConnection.RemoveEscSeqs(pstrUserName))
                ,new SqlParameter("@pintPID", pintPID.ToString())
                ,new SqlParameter("@PIDralneDor", 5001.ToString())
                ,new SqlParameter("@PIDReviewer", 5006.ToString())
            };

                // Counts this user's assignments to the resolved product on any farm, since
                // LICENSEACTIVATION is not joined here.
                sqlQuery = @"OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                           "  SELECT COUNT(PID) FROM LICENSEASSIGNMENT" +
                           "  WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(UID)) = (SELECT UID FROM SHUTTLEUSERS WHERE  USERNAME = @pstrUserName )" +
                           " AND CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = @pintPID";

                int count = Convert.ToInt32(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, sqlQuery, prmArray));
                // Only a direct assignment to the resolved product takes this path. Otherwise the
                // code falls back to the @PIDralneDor or @PIDReviewer assignments below.
                if (count > 0)
                {
                    // The activation is found through the user's assignment for the resolved
                    // product. The subquery is compared with =, so SQL Server raises an error if
                    // it yields more than one activation id. The outer SELECT must return a row,
                    // because Rows[0] is read next.
                    sqlQuery = @"OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                               " SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.EXPIRYDATE)) as EXPIRYDATE, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.MAINTENANCEDATE)) as MAINTENANCEDATE, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.EVALUATIONTYPE)) as EVALUATIONTYPE FROM LICENSEACTIVATION" +
                               " WHERE LICENSEACTIVATION.LICENSEACTIVATIONID = (SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.LICENSEACTIVATIONID)) FROM LICENSEASSIGNMENT" +
                               " WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.UID)) " +
                               " = (SELECT SHUTTLEUSERS.UID FROM SHUTTLEUSERS" +
                               " WHERE SHUTTLEUSERS.USERNAME = @pstrUserName)" +
                               " AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID)) = @pintPID)";

                    // Parameters the query text does not name, such as @PIDralneDor here, are sent
                    // but not used.
                    DataSet pobjResultSet = SqlHelper.ExecuteDataset(dbConnection, CommandType.Text, sqlQuery, prmArray);
                    // Expiry, maintenance and evaluation come back as decrypted text; only the
                    // expiry and maintenance values are parsed into dates.
                    string expiryDate = pobjResultSet.Tables[0].Rows[0]["EXPIRYDATE"].ToString();
                    DateTime expiredTime = CommonFunctions.GetCurrentCultureDateTime(expiryDate);

                    // Only the date parts are compared. An expiry equal to today's date still
                    // authenticates, and one a day earlier sets the expired error.
                    if (expiredTime.Date >= DateTime.Now.Date)
                    {
                        rowAuthentication[CstrCol_authenticated] = true;
                        // The column gets the raw decrypted text, not the parsed DateTime, so its
                        // format is whatever was stored.
                        rowAuthentication[CstrCol_expirydate] = pobjResultSet.Tables[0].Rows[0]["EXPIRYDATE"].ToString();
                        rowAuthentication[CstrCol_evaluation] = pobjResultSet.Tables[0].Rows[0]["EVALUATIONTYPE"].ToString();
                    }
                    else
                    {
                        // On expiry, authenticated stays false and expirydate and evaluation stay
                        // empty, but the maintenance flag and server version below are still
                        // filled.
                        rowAuthentication[CstrCol_error] = SPResources.GetPropertyName(() => Resources.Talberen_Common.ShuttleUsers_IDM_LicenseExpired);
                    }

                    string maintenceDate = pobjResultSet.Tables[0].Rows[0]["MAINTENANCEDATE"].ToString();

                    // An empty or blank maintenance text leaves DateTime.MinValue, whose date is
                    // always before today, so the maintenance flag stays false.
                    DateTime maintenceTime = DateTime.MinValue;
                    if (maintenceDate.Trim().Length > 0)
                    {
                        maintenceTime = CommonFunctions.GetCurrentCultureDateTime(maintenceDate);
                    }

                    if (maintenceTime.Date >= DateTime.Now.Date)
                    {
                        rowAuthentication[CstrCol_Maintenance] = true;
                    }
                    // The version comes from the VERSIONS row with id '1'. It is filled only on
                    // branches that reach an activation or the unconditional grant; the error-only
                    // branches leave it empty.
                    sqlQuery = "SELECT VERSIONNUMBER FROM VERSIONS WHERE VERSIONID = '1'";
                    string serverVersion = Convert.ToString(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, sqlQuery));
                    rowAuthentication[CstrCol_ServerVersion] = serverVersion;
                }
                else
                {
                    // This branch still uses the prmArray built for the nonzero-count path. That
                    // array supplies @PIDralneDor and @PIDReviewer, but this query does not filter
                    // by farm.
                    sqlQuery = @"OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                               "  SELECT COUNT(PID) FROM LICENSEASSIGNMENT" +
                               "  WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(UID)) = (SELECT UID FROM SHUTTLEUSERS WHERE  USERNAME = @pstrUserName) AND (CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = @PIDralneDor OR CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = @PIDReviewer)";

                    // ralnedorCount counts the user's @PIDralneDor and @PIDReviewer assignments
                    // together, so a nonzero value does not say which one exists.
                    int ralnedorCount = Convert.ToInt32(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, sqlQuery, prmArray));

                    if (ralnedorCount > 0)
                    {
                        // A reviewer assignment is checked first. When it exists, its activation
                        // dates decide the result. A user with only the @PIDralneDor assignment
                        // falls to the else branch, which always authenticates.
                        bool reviewerLicenseExists = objLicenseAssignment.IsProductExistsByUID(intUserId, 5006.ToString());

                        if (reviewerLicenseExists)
                        {
                            // This is the same activation lookup as the direct path, keyed on the
                            // @PIDReviewer assignment, with the same single-row requirement.
                            sqlQuery = @"OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                                       " SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.EXPIRYDATE)) as EXPIRYDATE, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.MAINTENANCEDATE)) as MAINTENANCEDATE, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.EVALUATIONTYPE)) as EVALUATIONTYPE FROM LICENSEACTIVATION" +
                                       " WHERE LICENSEACTIVATION.LICENSEACTIVATIONID = (SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.LICENSEACTIVATIONID)) FROM LICENSEASSIGNMENT" +
                                       " WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.UID)) " +
                                       " = (SELECT SHUTTLEUSERS.UID FROM SHUTTLEUSERS" +
                                       " WHERE SHUTTLEUSERS.USERNAME = @pstrUserName)" +
                                       " AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID)) = @PIDReviewer)";

                            DataSet pobjResultSet = SqlHelper.ExecuteDataset(dbConnection, CommandType.Text, sqlQuery, prmArray);
                            string expiryDate = pobjResultSet.Tables[0].Rows[0]["EXPIRYDATE"].ToString();
                            DateTime expiredTime = CommonFunctions.GetCurrentCultureDateTime(expiryDate);

                            if (expiredTime.Date >= DateTime.Now.Date)
                            {
                                rowAuthentication[CstrCol_authenticated] = true;
                                rowAuthentication[CstrCol_expirydate] = pobjResultSet.Tables[0].Rows[0]["EXPIRYDATE"].ToString();
                                rowAuthentication[CstrCol_evaluation] = pobjResultSet.Tables[0].Rows[0]["EVALUATIONTYPE"].ToString();
                            }
                            else
                            {
                                rowAuthentication[CstrCol_error] = SPResources.GetPropertyName(() => Resources.Talberen_Common.ShuttleUsers_IDM_LicenseExpired);
                            }

                            string maintenceDate = pobjResultSet.Tables[0].Rows[0]["MAINTENANCEDATE"].ToString();

                            DateTime maintenceTime = DateTime.MinValue;
                            if (maintenceDate.Trim().Length > 0)
                            {
                                maintenceTime = CommonFunctions.GetCurrentCultureDateTime(maintenceDate);
                            }

                            if (maintenceTime.Date >= DateTime.Now.Date)
                            {
                                rowAuthentication[CstrCol_Maintenance] = true;
                            }
                            // This flag is set whether or not the reviewer license has expired. It
                            // marks that access came from the @PIDralneDor or @PIDReviewer
                            // assignment rather than from the requested product.
                            rowAuthentication[CstrCol_ralneDorLicenseOnly] = true;
                            sqlQuery = "SELECT VERSIONNUMBER FROM VERSIONS WHERE VERSIONID = '1'";
                            string serverVersion = Convert.ToString(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, sqlQuery));
                            rowAuthentication[CstrCol_ServerVersion] = serverVersion;
                        }
                        else
                        {
                            // No activation is read on this path, so authenticated and maintenance
                            // are set to true without any date check.
                            rowAuthentication[CstrCol_authenticated] = true;
                            // DateTime.MaxValue is formatted with this culture, so the expirydate
                            // text follows its date pattern rather than the thread's current
                            // culture.
                            CultureInfo enUS = new CultureInfo("en-ZW");
                            rowAuthentication[CstrCol_expirydate] = DateTime.MaxValue.ToString(enUS);
                            // Evaluation is the literal text "0" here, whereas the date-checked
                            // branches copy EVALUATIONTYPE from the activation.
                            rowAuthentication[CstrCol_evaluation] = "0";
                            rowAuthentication[CstrCol_Maintenance] = true;
                            rowAuthentication[CstrCol_ralneDorLicenseOnly] = true;
                            sqlQuery = "SELECT VERSIONNUMBER FROM VERSIONS WHERE VERSIONID = '1'";
                            string serverVersion = Convert.ToString(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, sqlQuery));
                            rowAuthentication[CstrCol_ServerVersion] = serverVersion;
                        }
                    }
                    else
                    {
                        // This is reached when the farm-bound count was nonzero but the user has
                        // no direct assignment for the resolved product and none for @PIDralneDor
                        // or @PIDReviewer.
                        rowAuthentication[CstrCol_error] = SPResources.GetPropertyName(() => Resources.Talberen_Common.ShuttleUsers_IDM_UseNotExistOrLicenseExpired);
                    }
                }
            }
            else
            {
                // This array swaps in @PIDProfessional and @PIDStandard for the fallback lookups
                // and, like the nonzero-count array, omits @FarmID.
                prmArray = new SqlParameter[]{
                new SqlParameter("@pstrUserName", DBConnection.RemoveEscSeqs(pstrUserName))
                ,new SqlParameter("@pintPID", pintPID.ToString())
                ,new SqlParameter("@PIDProfessional", 5004.ToString())
                ,new SqlParameter("@PIDStandard", 5005.ToString())
                            };
                

                // The @PIDProfessional id is checked before @PIDStandard, so a user holding both
                // is judged only by the @PIDProfessional activation. intUserId comes from the
                // lookup at the start of the method.
                if (objLicenseAssignment.IsProductExistsByUID(intUserId, 5004.ToString()))
                {
                    // This is an activation lookup keyed on the @PIDProfessional assignment, with
                    // the same one-row requirement as the other lookups.
                    sqlQuery = @"OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                               " SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.EXPIRYDATE)) as EXPIRYDATE, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.MAINTENANCEDATE)) as MAINTENANCEDATE, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.EVALUATIONTYPE)) as EVALUATIONTYPE FROM LICENSEACTIVATION" +
                               " WHERE LICENSEACTIVATION.LICENSEACTIVATIONID = (SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.LICENSEACTIVATIONID)) FROM LICENSEASSIGNMENT" +
                               " WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.UID)) " +
                               " = (SELECT SHUTTLEUSERS.UID FROM SHUTTLEUSERS" +
                               " WHERE SHUTTLEUSERS.USERNAME = @pstrUserName)" +
                               " AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID)) = @PIDProfessional)";

                    DataSet pobjResultSet = SqlHelper.ExecuteDataset(dbConnection, CommandType.Text, sqlQuery, prmArray);
                    string expiryDate = pobjResultSet.Tables[0].Rows[0]["EXPIRYDATE"].ToString();
                    DateTime expiredTime = CommonFunctions.GetCurrentCultureDateTime(expiryDate);

                    if (expiredTime.Date >= DateTime.Now.Date)
                    {
                        rowAuthentication[CstrCol_authenticated] = true;
                        rowAuthentication[CstrCol_expirydate] = pobjResultSet.Tables[0].Rows[0]["EXPIRYDATE"].ToString();
                        rowAuthentication[CstrCol_evaluation] = pobjResultSet.Tables[0].Rows[0]["EVALUATIONTYPE"].ToString();
                    }
                    else
                    {
                        rowAuthentication[CstrCol_error] = SPResources.GetPropertyName(() => Resources.Talberen_Common.ShuttleUsers_IDM_LicenseExpired);
                    }

                    string maintenceDate = pobjResultSet.Tables[0].Rows[0]["MAINTENANCEDATE"].ToString();

                    DateTime maintenceTime = DateTime.MinValue;
                    if (maintenceDate.Trim().Length > 0)
                    {
                        maintenceTime = CommonFunctions.GetCurrentCultureDateTime(maintenceDate);
                    }

                    if (maintenceTime.Date >= DateTime.Now.Date)
                    {
                        rowAuthentication[CstrCol_Maintenance] = true;
                    }
                    // As in the reviewer branch, this flag is set whether or not this license has
                    // expired.
                    rowAuthentication[CstrCol_ralneDorLicenseOnly] = true;
                    sqlQuery = "SELECT VERSIONNUMBER FROM VERSIONS WHERE VERSIONID = '1'";
                    string serverVersion = Convert.ToString(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, sqlQuery));
                    rowAuthentication[CstrCol_ServerVersion] = serverVersion;
                }
                else if (objLicenseAssignment.IsProductExistsByUID(intUserId, 5005.ToString()))
                {
                    // This is the same lookup as the @PIDProfessional branch, keyed on the
                    // @PIDStandard assignment.
                    sqlQuery = @"OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                               " SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.EXPIRYDATE)) as EXPIRYDATE, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.MAINTENANCEDATE)) as MAINTENANCEDATE, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.EVALUATIONTYPE)) as EVALUATIONTYPE FROM LICENSEACTIVATION" +
                               " WHERE LICENSEACTIVATION.LICENSEACTIVATIONID = (SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.LICENSEACTIVATIONID)) FROM LICENSEASSIGNMENT" +
                               " WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.UID)) " +
                               " = (SELECT SHUTTLEUSERS.UID FROM SHUTTLEUSERS" +
                               " WHERE SHUTTLEUSERS.USERNAME = @pstrUserName)" +
                               " AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID)) = @PIDStandard)";

                    DataSet pobjResultSet = SqlHelper.ExecuteDataset(dbConnection, CommandType.Text, sqlQuery, prmArray);
                    string expiryDate = pobjResultSet.Tables[0].Rows[0]["EXPIRYDATE"].ToString();
                    DateTime expiredTime = CommonFunctions.GetCurrentCultureDateTime(expiryDate);

                    if (expiredTime.Date >= DateTime.Now.Date)
                    {
                        rowAuthentication[CstrCol_authenticated] = true;
                        rowAuthentication[CstrCol_expirydate] = pobjResultSet.Tables[0].Rows[0]["EXPIRYDATE"].ToString();
                        rowAuthentication[CstrCol_evaluation] = pobjResultSet.Tables[0].Rows[0]["EVALUATIONTYPE"].ToString();
                    }
                    else
                    {
                        rowAuthentication[CstrCol_error] = SPResources.GetPropertyName(() => Resources.Talberen_Common.ShuttleUsers_IDM_LicenseExpired);
                    }

                    string maintenceDate = pobjResultSet.Tables[0].Rows[0]["MAINTENANCEDATE"].ToString();

                    DateTime maintenceTime = DateTime.MinValue;
                    if (maintenceDate.Trim().Length > 0)
                    {
                        maintenceTime = CommonFunctions.GetCurrentCultureDateTime(maintenceDate);
                    }

                    if (maintenceTime.Date >= DateTime.Now.Date)
                    {
                        rowAuthentication[CstrCol_Maintenance] = true;
                    }
                    rowAuthentication[CstrCol_ralneDorLicenseOnly] = true;
                    sqlQuery = "SELECT VERSIONNUMBER FROM VERSIONS WHERE VERSIONID = '1'";
                    string serverVersion = Convert.ToString(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, sqlQuery));
                    rowAuthentication[CstrCol_ServerVersion] = serverVersion;
                }
                else
                {
                    // Reached when no assignment is tied to the current farm and neither fallback
                    // product is assigned; only the error column changes from its default.
                    rowAuthentication[CstrCol_error] = SPResources.GetPropertyName(() => Resources.Talberen_Common.ShuttleUsers_IDM_UseNotExistOrLicenseExpired);
                }
            }
            // Every path through the branches above ends here, so the result always holds exactly
            // one row.
            objAuthenticationTable.Rows.Add(rowAuthentication);

            // The table is new from GetAuthenticationDataTable on each call. This matters because
            // a DataTable can belong to only one DataSet, and adding it to a second one throws.
            DataSet ds = new DataSet() { Tables = { objAuthenticationTable } };
            return ds;
        }

        /// <summary>
        /// Checks whether the name is a member of the given site collection first. On a match, the
        /// two-argument overload does all the work and its DataSet is returned, so the row prepared
        /// here is discarded. On a miss, this class runs no SQL and creates no user row.
        /// </summary>
        public DataSet ShuttleUserExists(string pstrUserName, Int32 pintPID, string pstrSiteUrl)
        {
            Logger.Debug("Parameters:  " +
                    "pstrUserName: " + pstrUserName +
                    ",pintPID: " + pintPID +
                    ",pstrSiteUrl" + pstrSiteUrl);

            // This row is used only on the miss path below.
            DataTable objAuthenticationTable = this.GetAuthenticationDataTable();
            DataRow rowAuthentication = objAuthenticationTable.NewRow();
            rowAuthentication[CstrCol_authenticated] = false;
            rowAuthentication[CstrCol_error] = string.Empty;
            rowAuthentication[CstrCol_expirydate] = string.Empty;
            rowAuthentication[CstrCol_evaluation] = string.Empty;
            rowAuthentication[CstrCol_Maintenance] = false;
            rowAuthentication[CstrCol_ServerVersion] = string.Empty;
            rowAuthentication[CstrCol_ralneDorLicenseOnly] = false;

            // ensure the user exists on the specified site collection
            if (SPCommonFunctions.CheckUserExistsOnSite(pstrSiteUrl, pstrUserName))
            {
                Logger.Debug("User found on site");
                // The delegated call resolves the user through GetUserIdByUsername, so a name
                // found on the site but absent from SHUTTLEUSERS is inserted there.
                return this.ShuttleUserExists(pstrUserName, pintPID);
            }
            else
            {
               Logger.Debug("User not found on site");
                // Only the error column differs from the defaults, so the result reads
                // authenticated false with this message.
                rowAuthentication[CstrCol_error] = SPResources.GetPropertyName(() => Resources.Talberen_Common.Messages_IDM_UserNotFoundOnSiteColl);
                objAuthenticationTable.Rows.Add(rowAuthentication);

                DataSet ds = new DataSet() { Tables = { objAuthenticationTable } };
                return ds;
            }
        }

        /// <summary>
        /// Lists every license assignment joined to its product and user through decrypted ids,
        /// with no session filter; ViewCurrentActiveUsers adds one.
        /// </summary>
        public DataTable ViewAllActiveUsers()
        {
            string dbConnection = DBConnection.SQLDBConnection;
            string strQuery;
            DataSet MyDataSet;

            // Both times are sent as ISO 8601 text. The query adds @CurrentUserDateTime minus
            // @CurrentUTCDateTime to the stored login and reset times, shifting them by the user's
            // offset from UTC. For a user two hours ahead, a stored 08:00 is shown as 10:00.
            SqlParameter[] prmArray = { 
                                        new SqlParameter("@CurrentUTCDateTime", SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime()))
                                      , new SqlParameter("@CurrentUserDateTime", SPCommonFunctions.GetISO8601FormattedString(SPCommonFunctions.GetCurrentDateTimeForUser()))

                                      };
            // CLIENTVERSION is converted without DECRYPTBYKEY, so it is read as stored, while PID,
            // UID, CHECKOUT and SESSIONCOUNT are decrypted. PRODUCTS.PID is decrypted for the join
            // as well.
            strQuery = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                       " SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID)) AS  PID, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.UID)) AS UID, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.CHECKOUT)) AS CHECKOUT, PRODUCTS.NAME, SHUTTLEUSERS.USERNAME, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.SESSIONCOUNT)) AS SESSIONCOUNT, CONVERT(VARCHAR(50),(LICENSEASSIGNMENT.CLIENTVERSION)) AS CLIENTVERSION, (LICENSEASSIGNMENT.LASTLOGINTIME+ @CurrentUserDateTime - @CurrentUTCDateTime) AS LASTLOGINTIME, (LICENSEASSIGNMENT.LASTRESETTIME+ @CurrentUserDateTime - @CurrentUTCDateTime) AS LASTRESETTIME FROM LICENSEASSIGNMENT,PRODUCTS,SHUTTLEUSERS WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.UID)) = SHUTTLEUSERS.UID AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID))  = CONVERT(VARCHAR(50),DECRYPTBYKEY(PRODUCTS.PID)) ";
            MyDataSet = SqlHelper.ExecuteDataset(dbConnection, CommandType.Text, strQuery, prmArray);
            // Returns the single result set; rows come in server order since there is no ORDER BY.
            return MyDataSet.Tables[0];
        }

        /// <summary>
        /// Uses the same columns and time shift as ViewAllActiveUsers, limited to assignments whose
        /// decrypted SESSIONCOUNT is not the text '0'.
        /// </summary>
        public DataTable ViewCurrentActiveUsers()
        {
            string dbConnection = DBConnection.SQLDBConnection;
            string strQuery;
            DataSet MyDataSet;

            SqlParameter[] prmArray = { new SqlParameter("@CurrentUTCDateTime", SPCommonFunctions.GetISO8601FormattedString(DateTime.Now.ToUniversalTime()))
                                      , new SqlParameter("@CurrentUserDateTime", SPCommonFunctions.GetISO8601FormattedString(SPCommonFunctions.GetCurrentDateTimeForUser()))
                                      
                                      };
            // A NULL decrypted SESSIONCOUNT makes the <> test unknown, so such rows are dropped
            // along with those whose text is exactly '0'. The compare is textual, so a stored '00'
            // would still pass.
            strQuery = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                       " SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID)) AS  PID, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.UID)) AS UID, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.CHECKOUT)) AS CHECKOUT, PRODUCTS.NAME, SHUTTLEUSERS.USERNAME, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.SESSIONCOUNT)) AS SESSIONCOUNT, CONVERT(VARCHAR(50),(LICENSEASSIGNMENT.CLIENTVERSION)) AS CLIENTVERSION, (LICENSEASSIGNMENT.LASTLOGINTIME+ @CurrentUserDateTime - @CurrentUTCDateTime) AS LASTLOGINTIME, (LICENSEASSIGNMENT.LASTRESETTIME+ @CurrentUserDateTime - @CurrentUTCDateTime) AS LASTRESETTIME FROM LICENSEASSIGNMENT,PRODUCTS,SHUTTLEUSERS WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.UID)) = SHUTTLEUSERS.UID AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID))  = CONVERT(VARCHAR(50),DECRYPTBYKEY(PRODUCTS.PID)) AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.SESSIONCOUNT))  <> '0' ";
            MyDataSet = SqlHelper.ExecuteDataset(dbConnection, CommandType.Text, strQuery, prmArray);
            return MyDataSet.Tables[0];
        }

        public bool CheckUserHasCentralLicense(string pstrUserName)
        {
            Logger.Debug("Checking CENTRAL license for " + pstrUserName);
            bool result = false;
            string dbConnection = DBConnection.SQLDBConnection;
            SqlParameter[] prmArray = new SqlParameter[]{
                new SqlParameter("@pstrUserName", DBConnection.RemoveEscSeqs(pstrUserName))
                ,new SqlParameter("@PIDralneDor", 5001.ToString())
                ,new SqlParameter("@PIDReviewer", 5006.ToString())
            };

            // The farm is not checked here. Any @PIDralneDor or @PIDReviewer assignment on any
            // farm makes the result true.
            string sqlQuery = @"OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                               "  SELECT COUNT(PID) FROM LICENSEASSIGNMENT" +
                               "  WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(UID)) = (SELECT UID FROM SHUTTLEUSERS WHERE  USERNAME = @pstrUserName) AND (CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = @PIDralneDor OR CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = @PIDReviewer)";

            // A user holding both assignments gives a count of 2, which still yields just true.
            int licenseCount = Convert.ToInt32(SqlHelper.ExecuteScalar(dbConnection, CommandType.Text, sqlQuery, prmArray));
            if (licenseCount > 0)
                result = true;

            Logger.Debug("CENTRAL license for " + pstrUserName + (result ? " found." : " not found."));
            return result;
        }

        /// <summary>
        /// The column order and types here define the row shape that both ShuttleUserExists
        /// overloads fill. The authenticated, maintenance and ralneDorLicenseOnly columns are
        /// Boolean, and expirydate defaults to string.
        /// </summary>
        private DataTable GetAuthenticationDataTable()
        {
            // A new table named eAuthentication is built on each call, so rows from one check
            // never appear in another check's result.
            return new DataTable("eAuthentication")
            {
                Columns = { 
                        new DataColumn(CstrCol_authenticated, System.Type.GetType("System.Boolean")),
                        new DataColumn(CstrCol_error, System.Type.GetType("System.String")),
                        new DataColumn(CstrCol_expirydate),
                        new DataColumn(CstrCol_evaluation,System.Type.GetType("System.String")),
                        new DataColumn(CstrCol_Maintenance, System.Type.GetType("System.Boolean")),
                        new DataColumn(CstrCol_ServerVersion, System.Type.GetType("System.String")),
                        new DataColumn(CstrCol_ralneDorLicenseOnly, System.Type.GetType("System.Boolean"))
                }
            };
        }
    }
}
