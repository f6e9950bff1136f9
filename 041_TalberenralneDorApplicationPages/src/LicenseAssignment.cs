using System;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>Licence assignments of CENTRAL users (LICENSEASSIGNMENT, stored encrypted).</summary>
    public sealed class LicenseAssignment
    {
        /// <summary>Whether the user (UID) has an assignment of the product (PID).</summary>
        public bool IsProductExistsByUID(int pintUID, string pstrPID)
        {
            Logger.Debug("Parameters: pintUID: " + pintUID + ",pstrPID: " + pstrPID);
            string strSQL = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                            " SELECT COUNT(PID) FROM LICENSEASSIGNMENT" +
                            " WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(UID)) = @pstrUID" +
                            " AND CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = @pstrPID";
            int intCount = Convert.ToInt32(SqlHelper.ExecuteScalar(DBConnection.SQLDBConnection, CommandType.Text, strSQL,
                new SqlParameter("@pstrUID", pintUID.ToString()), new SqlParameter("@pstrPID", pstrPID)));
            return intCount > 0;
        }

        /// <summary>
        /// The product whose licence the user's request is checked against: the requested one when
        /// the user holds it, else the enterprise licence (5003-5006) the user holds, else the
        /// requested one (which then fails the check).
        /// </summary>
        public int CheckLicenseToUse(int pintPID, string pstrUserName)
        {
            Logger.Debug("Parameters: pintPID: " + pintPID + ",pstrUserName: " + pstrUserName);
            int intUID = new ShuttleUsers().GetUserIdByUsername(pstrUserName);
            if (IsProductExistsByUID(intUID, pintPID.ToString()))
                return pintPID;
            for (int intPID = 5003; intPID <= 5006; intPID++)
            {
                if (CommonFunctions.IsEnterpriseLicensing(intPID) && IsProductExistsByUID(intUID, intPID.ToString()))
                    return intPID;
            }
            return pintPID;
        }

        /// <summary>Number of licence assignments the user (UID) holds, of any product.</summary>
        public int GetNumberOfLicensesForUser(int pintUID)
        {
            Logger.Debug("Parameters: pintUID: " + pintUID);
            string strSQL = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                            " SELECT COUNT(PID) FROM LICENSEASSIGNMENT WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(UID)) = @pstrUID";
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DBConnection.SQLDBConnection, CommandType.Text, strSQL, new SqlParameter("@pstrUID", pintUID.ToString())));
        }

        /// <summary>Every assignment as USERNAME, PID and LICENSEACTIVATIONID.</summary>
        public DataTable GetAssignmentsForBackup()
        {
            string strSQL = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                            " SELECT SHUTTLEUSERS.USERNAME, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID)) AS PID," +
                            " CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.LICENSEACTIVATIONID)) AS LICENSEACTIVATIONID" +
                            " FROM LICENSEASSIGNMENT, SHUTTLEUSERS WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.UID)) = SHUTTLEUSERS.UID";
            return SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text, strSQL).Tables[0];
        }

        /// <summary>
        /// Assigns the product to the user (UID) from the activation, not checked out. Returns
        /// [0] whether it was assigned (false when the user already holds the product), [1] a
        /// message and [2] the activation id, whose seat the caller then takes.
        /// </summary>
        public System.Collections.ArrayList AssignProductByUserIDAndLicenseActivationID(int pintUID, string pstrPID, string pstrLicenseActivationID, string pstrAssignedBy)
        {
            Logger.Debug("Parameters: pintUID: " + pintUID + ",pstrPID: " + pstrPID + ",pstrLicenseActivationID: " + pstrLicenseActivationID + ",pstrAssignedBy: " + pstrAssignedBy);
            System.Collections.ArrayList alResult = new System.Collections.ArrayList();
            bool blnAssigned = false;
            if (!IsProductExistsByUID(pintUID, pstrPID))
            {
                string strSQL = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                                " INSERT INTO LICENSEASSIGNMENT (UID, PID, LICENSEACTIVATIONID, CHECKOUT, SESSIONCOUNT) VALUES (ENCRYPTBYKEY(KEY_GUID('ProductKey'), @pstrUID)," +
                                " ENCRYPTBYKEY(KEY_GUID('ProductKey'), @pstrPID), ENCRYPTBYKEY(KEY_GUID('ProductKey'), @pstrActivationID)," +
                                " ENCRYPTBYKEY(KEY_GUID('ProductKey'), '0'), ENCRYPTBYKEY(KEY_GUID('ProductKey'), '0'))";
                blnAssigned = SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, strSQL,
                    new SqlParameter("@pstrUID", SqlDbType.VarChar) { Value = pintUID.ToString() },
                    new SqlParameter("@pstrPID", SqlDbType.VarChar) { Value = pstrPID },
                    new SqlParameter("@pstrActivationID", SqlDbType.VarChar) { Value = pstrLicenseActivationID }) > 0;
            }
            alResult.Add(blnAssigned);
            alResult.Add(blnAssigned ? string.Empty : "Licence already assigned.");
            alResult.Add(pstrLicenseActivationID);
            return alResult;
        }

        // A concurrent licence is checked out to one system at a time: CHECKOUT holds that system's id
        // ('0' when free) and SESSIONCOUNT the sessions open from it.

        /// <summary>Whether the user's licence of the product is checked out to a system other than pstrSystemID.</summary>
        public bool IsCheckOut(string pstrUserName, int pintPID, string pstrSystemID)
        {
            string[] arrCheckOut = GetCheckOut(pstrUserName, ref pintPID);
            return arrCheckOut != null && arrCheckOut[0] != "0" && arrCheckOut[0] != pstrSystemID;
        }

        /// <summary>Whether the user's licence of the product is checked out to this system.</summary>
        public bool VerifyCheckOut(string pstrUserName, int pintPID, string pstrSystemID)
        {
            string[] arrCheckOut = GetCheckOut(pstrUserName, ref pintPID);
            return arrCheckOut != null && arrCheckOut[0] != "0" && arrCheckOut[0] == pstrSystemID;
        }

        public bool VerifyCheckOutV104(string pstrUserName, int pintPID, string pstrSystemID) { return VerifyCheckOut(pstrUserName, pintPID, pstrSystemID); }

        /// <summary>
        /// Opens a session of the user's licence of the product from this system. Refused when the
        /// user holds no such licence or it is checked out to another system.
        /// </summary>
        public bool CheckOut(string pstrUserName, int pintPID, string pstrClientVersion, string pstrSystemID)
        {
            Logger.Debug("Parameters: pstrUserName: " + pstrUserName + ",pintPID: " + pintPID + ",pstrSystemID: " + pstrSystemID);
            string[] arrCheckOut = GetCheckOut(pstrUserName, ref pintPID);
            if (arrCheckOut == null || string.IsNullOrEmpty(pstrSystemID) || (arrCheckOut[0] != "0" && arrCheckOut[0] != pstrSystemID))
                return false;
            int intSessions = arrCheckOut[0] == "0" ? 0 : Convert.ToInt32(arrCheckOut[1]);
            return SetCheckOut(pstrUserName, pintPID, pstrSystemID, intSessions + 1, pstrClientVersion);
        }

        public bool CheckOutV104(string pstrUserName, int pintPID, string pstrClientVersion, string pstrSystemID) { return CheckOut(pstrUserName, pintPID, pstrClientVersion, pstrSystemID); }

        /// <summary>Closes a session opened from this system; the licence is free when none is left.</summary>
        public bool CheckIn(string pstrUserName, int pintPID, string pstrSystemID)
        {
            Logger.Debug("Parameters: pstrUserName: " + pstrUserName + ",pintPID: " + pintPID + ",pstrSystemID: " + pstrSystemID);
            string[] arrCheckOut = GetCheckOut(pstrUserName, ref pintPID);
            if (arrCheckOut == null || arrCheckOut[0] == "0" || arrCheckOut[0] != pstrSystemID)
                return false;
            int intSessions = Convert.ToInt32(arrCheckOut[1]) - 1;
            return intSessions > 0 ? SetCheckOut(pstrUserName, pintPID, pstrSystemID, intSessions, null) : SetCheckOut(pstrUserName, pintPID, "0", 0, null);
        }

        public bool CheckInV104(string pstrUserName, int pintPID, string pstrSystemID) { return CheckIn(pstrUserName, pintPID, pstrSystemID); }

        /// <summary>CHECKOUT and SESSIONCOUNT of the assignment the user's request uses (pintPID is set to its product); null when none.</summary>
        private string[] GetCheckOut(string pstrUserName, ref int pintPID)
        {
            pintPID = CheckLicenseToUse(pintPID, pstrUserName);
            string strSQL = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                            " SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(CHECKOUT)) AS CHECKOUT, CONVERT(VARCHAR(50),DECRYPTBYKEY(SESSIONCOUNT)) AS SESSIONCOUNT FROM LICENSEASSIGNMENT" +
                            " WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(UID)) = @pstrUID AND CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = @pstrPID";
            DataTable dtbl = SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text, strSQL,
                new SqlParameter("@pstrUID", new ShuttleUsers().GetUserIdByUsername(pstrUserName).ToString()), new SqlParameter("@pstrPID", pintPID.ToString())).Tables[0];
            if (dtbl.Rows.Count == 0)
                return null;
            string strCheckOut = Convert.ToString(dtbl.Rows[0]["CHECKOUT"]);
            string strSessions = Convert.ToString(dtbl.Rows[0]["SESSIONCOUNT"]);
            return new[] { string.IsNullOrEmpty(strCheckOut) ? "0" : strCheckOut, string.IsNullOrEmpty(strSessions) ? "0" : strSessions };
        }

        private bool SetCheckOut(string pstrUserName, int pintPID, string pstrCheckOut, int pintSessions, string pstrClientVersion)
        {
            string strSQL = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert" +
                            " UPDATE LICENSEASSIGNMENT SET CHECKOUT = ENCRYPTBYKEY(KEY_GUID('ProductKey'), @pstrCheckOut)," +
                            " SESSIONCOUNT = ENCRYPTBYKEY(KEY_GUID('ProductKey'), @pstrSessions)" +
                            (pstrClientVersion == null ? string.Empty : ", CLIENTVERSION = @pstrClientVersion, LASTLOGINTIME = @pdtLogin") +
                            " WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(UID)) = @pstrUID AND CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = @pstrPID";
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, strSQL,
                new SqlParameter("@pstrCheckOut", SqlDbType.VarChar) { Value = pstrCheckOut },
                new SqlParameter("@pstrSessions", SqlDbType.VarChar) { Value = pintSessions.ToString() },
                new SqlParameter("@pstrClientVersion", (object)pstrClientVersion ?? DBNull.Value),
                new SqlParameter("@pdtLogin", DateTime.UtcNow),
                new SqlParameter("@pstrUID", new ShuttleUsers().GetUserIdByUsername(pstrUserName).ToString()),
                new SqlParameter("@pstrPID", pintPID.ToString())) > 0;
        }
    }
}
