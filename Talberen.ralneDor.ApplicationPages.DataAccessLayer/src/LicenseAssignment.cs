using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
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

        private const string CstrOpenKey = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert ";

        /// <summary>Assigns the product from the activation; a user without a CENTRAL licence (5001) also gets one, from an activation with a free seat, for a product that is not an enterprise licence.</summary>
        public System.Collections.ArrayList AssignProductByUserID(int pintUID, string pstrPID, string pstrLicenseActivationID, string pstrAssignedBy)
        {
            System.Collections.ArrayList alResult = AssignProductByUserIDAndLicenseActivationID(pintUID, pstrPID, pstrLicenseActivationID, pstrAssignedBy);
            if (Convert.ToBoolean(alResult[0]) && pstrPID != "5001" && !CommonFunctions.IsEnterpriseLicensing(Convert.ToInt32(pstrPID)) && !IsProductExistsByUID(pintUID, "5001"))
            {
                LicensesActivated objLicensesActivated = new LicensesActivated();
                string strCentralActivationID = objLicensesActivated.GetActivationIDWithAvailableLicense("5001");
                if (strCentralActivationID != null && Convert.ToBoolean(AssignProductByUserIDAndLicenseActivationID(pintUID, "5001", strCentralActivationID, pstrAssignedBy)[0]))
                    objLicensesActivated.UpdateAvailableByLicenseActivationId(strCentralActivationID, false);
            }
            return alResult;
        }

        /// <summary>Takes the product back from the user. Returns [0] whether it was held, [1] a message and [2] the activation it came from.</summary>
        public System.Collections.ArrayList ReclaimProductByUserID(int pintUID, string pstrPID, string pstrReclaimedBy)
        {
            Logger.Debug("Parameters: pintUID: " + pintUID + ",pstrPID: " + pstrPID + ",pstrReclaimedBy: " + pstrReclaimedBy);
            object objActivationID = SqlHelper.ExecuteScalar(DBConnection.SQLDBConnection, CommandType.Text, CstrOpenKey +
                "SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATIONID)) FROM LICENSEASSIGNMENT WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(UID)) = @pstrUID AND CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = @pstrPID",
                new SqlParameter("@pstrUID", pintUID.ToString()), new SqlParameter("@pstrPID", pstrPID));
            return DeleteProductByUserIdAndLicenseActivationId(pintUID, pstrPID, Convert.ToString(objActivationID), pstrReclaimedBy);
        }

        /// <summary>Removes the user's assignment of the product from the activation. Returns [0] whether one was removed, [1] a message and [2] the activation id.</summary>
        public System.Collections.ArrayList DeleteProductByUserIdAndLicenseActivationId(int pintUID, string pstrPID, string pstrLicenseActivationID, string pstrDeletedBy)
        {
            Logger.Debug("Parameters: pintUID: " + pintUID + ",pstrPID: " + pstrPID + ",pstrLicenseActivationID: " + pstrLicenseActivationID + ",pstrDeletedBy: " + pstrDeletedBy);
            bool blnDeleted = SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, CstrOpenKey +
                "DELETE FROM LICENSEASSIGNMENT WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(UID)) = @pstrUID AND CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = @pstrPID" +
                " AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATIONID)) = @pstrActivationID",
                new SqlParameter("@pstrUID", pintUID.ToString()), new SqlParameter("@pstrPID", pstrPID), new SqlParameter("@pstrActivationID", pstrLicenseActivationID ?? string.Empty)) > 0;
            return new System.Collections.ArrayList { blnDeleted, blnDeleted ? string.Empty : "Licence not assigned.", pstrLicenseActivationID };
        }

        /// <summary>Whether the user holds a CENTRAL (5001) or Reviewer (5006) licence.</summary>
        public bool CheckUserHasCentralOrReviewerLicense(string pstrUserName)
        {
            return new ShuttleUsers().CheckUserHasCentralLicense(pstrUserName);
        }

        /// <summary>CENTRAL licences the picked users need: those who hold none yet.</summary>
        public int GetRequiredralneDorLicenses(System.Collections.ArrayList palstPickerEntities)
        {
            ShuttleUsers objUsers = new ShuttleUsers();
            int intRequired = 0;
            foreach (Microsoft.SharePoint.WebControls.PickerEntity objEntity in palstPickerEntities)
            {
                if (!objUsers.UserExists(objEntity.Key) || !IsProductExistsByUID(objUsers.GetUserIdByUsername(objEntity.Key), "5001"))
                    intRequired++;
            }
            return intRequired;
        }

        /// <summary>
        /// CENTRAL licences a change needs: users (UId) getting a product who hold no CENTRAL
        /// licence, less the CENTRAL licences (PId 5001) being reclaimed.
        /// </summary>
        public int GetRequiredralneDorLicenses(DataTable pdtblAssign, DataTable pdtblReclaim)
        {
            int intRequired = pdtblAssign.AsEnumerable().Select(r => Convert.ToInt32(r["UId"])).Distinct().Count(uid => !IsProductExistsByUID(uid, "5001"));
            return intRequired - pdtblReclaim.AsEnumerable().Count(r => Convert.ToString(r["PId"]) == "5001");
        }

        /// <summary>UId, UserName, PId and ProductName of the assignments made from the activation code.</summary>
        public DataTable GetAssignedUserListByActivationCode(string pstrActivationCode)
        {
            return GetAssignedUserList("LICENSEACTIVATION.ACTIVATIONCODE = @value", pstrActivationCode);
        }

        /// <summary>UId, UserName, PId and ProductName of the assignments of the product.</summary>
        public DataTable GetAssignedUserListByPID(string pstrPID)
        {
            return GetAssignedUserList("CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID)) = @value", pstrPID);
        }

        private DataTable GetAssignedUserList(string pstrFilter, string pstrValue)
        {
            Logger.Debug("Parameters: pstrValue: " + pstrValue);
            string strSQL = CstrOpenKey + "SELECT SHUTTLEUSERS.UID AS UId, SHUTTLEUSERS.USERNAME AS UserName, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID)) AS PId, PRODUCTS.NAME AS ProductName" +
                            " FROM LICENSEASSIGNMENT INNER JOIN SHUTTLEUSERS ON CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.UID)) = SHUTTLEUSERS.UID" +
                            " INNER JOIN PRODUCTS ON CONVERT(VARCHAR(50),DECRYPTBYKEY(PRODUCTS.PID)) = CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID))" +
                            " INNER JOIN LICENSEACTIVATION ON LICENSEACTIVATION.LICENSEACTIVATIONID = CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.LICENSEACTIVATIONID))" +
                            " WHERE " + pstrFilter + " AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.SPFARMID)) = @FarmID";
            return SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text, strSQL, new SqlParameter("@value", pstrValue),
                new SqlParameter("@FarmID", SPCommonFunctions.GetSPFarmID())).Tables[0];
        }

        /// <summary>Frees checked-out licences: the user's licence of the product, or every licence (pblnResetAll); the reset time is recorded.</summary>
        public void Reset(string pstrUserName, int pintPID, bool ResetAll)
        {
            Logger.Debug("Parameters: pstrUserName: " + pstrUserName + ",pintPID: " + pintPID + ",ResetAll: " + ResetAll);
            string strSQL = CstrOpenKey + "UPDATE LICENSEASSIGNMENT SET CHECKOUT = ENCRYPTBYKEY(KEY_GUID('ProductKey'), '0'), SESSIONCOUNT = ENCRYPTBYKEY(KEY_GUID('ProductKey'), '0'), LASTRESETTIME = GETUTCDATE()" +
                            (ResetAll ? string.Empty : " WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(UID)) = @pstrUID AND CONVERT(VARCHAR(50),DECRYPTBYKEY(PID)) = @pstrPID");
            SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, strSQL,
                new SqlParameter("@pstrUID", ResetAll ? string.Empty : new ShuttleUsers().GetUserIdByUsername(pstrUserName).ToString()), new SqlParameter("@pstrPID", pintPID.ToString()));
        }

        /// <summary>After an upgrade no licence stays checked out.</summary>
        public void ResetOnUpgrade()
        {
            Reset(string.Empty, -1, true);
        }
    }
}
