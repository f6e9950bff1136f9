using System;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Licence activations of this farm (LICENSEACTIVATION, values stored encrypted like its
    /// SPFARMID and EXPIRYDATE): their expiry and their total and available seat counts.
    /// </summary>
    public sealed class LicensesActivated
    {
        private const string CstrOpenKey = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert ";

        /// <summary>EXPIRYDATE, MAINTENANCEDATE and EVALUATIONTYPE of the activation; no row when it does not exist.</summary>
        public DataTable GetExpiryDateByLicenseactivationID(string pstrLicenseActivationID)
        {
            Logger.Debug("Parameters: pstrLicenseActivationID: " + pstrLicenseActivationID);
            string strSQL = CstrOpenKey + "SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(EXPIRYDATE)) AS EXPIRYDATE, CONVERT(VARCHAR(50),DECRYPTBYKEY(MAINTENANCEDATE)) AS MAINTENANCEDATE," +
                            " CONVERT(VARCHAR(50),DECRYPTBYKEY(EVALUATIONTYPE)) AS EVALUATIONTYPE FROM LICENSEACTIVATION WHERE LICENSEACTIVATIONID = @pstrLicenseActivationID";
            return SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text, strSQL, new SqlParameter("@pstrLicenseActivationID", pstrLicenseActivationID)).Tables[0];
        }

        /// <summary>TotalNumberOfLicenses and AvailableNumberOfLicenses of an activation of this farm; no row for any other.</summary>
        public DataTable GetTotalAndAvailableCountByLicenseActivationId(string pstrLicenseActivationID)
        {
            Logger.Debug("Parameters: pstrLicenseActivationID: " + pstrLicenseActivationID);
            string strSQL = CstrOpenKey + "SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(TOTALNUMBEROFLICENSES)) AS TotalNumberOfLicenses," +
                            " CONVERT(VARCHAR(50),DECRYPTBYKEY(AVAILABLENUMBEROFLICENSES)) AS AvailableNumberOfLicenses FROM LICENSEACTIVATION" +
                            " WHERE LICENSEACTIVATIONID = @pstrLicenseActivationID AND CONVERT(VARCHAR(50),DECRYPTBYKEY(SPFARMID)) = @FarmID";
            return SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text, strSQL, new SqlParameter("@pstrLicenseActivationID", pstrLicenseActivationID),
                new SqlParameter("@FarmID", SPCommonFunctions.GetSPFarmID())).Tables[0];
        }

        /// <summary>Gives a seat back to the activation (pblnIncrease) or takes one from it.</summary>
        public bool UpdateAvailableByLicenseActivationId(string pstrLicenseActivationID, bool pblnIncrease)
        {
            Logger.Debug("Parameters: pstrLicenseActivationID: " + pstrLicenseActivationID + ",pblnIncrease: " + pblnIncrease);
            string strSQL = CstrOpenKey + "UPDATE LICENSEACTIVATION SET AVAILABLENUMBEROFLICENSES = ENCRYPTBYKEY(KEY_GUID('ProductKey')," +
                            " CONVERT(VARCHAR(50), CONVERT(INT, CONVERT(VARCHAR(50),DECRYPTBYKEY(AVAILABLENUMBEROFLICENSES))) + @pintChange))" +
                            " WHERE LICENSEACTIVATIONID = @pstrLicenseActivationID";
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, strSQL, new SqlParameter("@pstrLicenseActivationID", pstrLicenseActivationID),
                new SqlParameter("@pintChange", pblnIncrease ? 1 : -1)) > 0;
        }
    }
}
