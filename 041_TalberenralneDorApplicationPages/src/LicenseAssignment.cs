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
    }
}
