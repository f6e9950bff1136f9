/*
 * Reads and writes this farm's licence activations in LICENSEACTIVATION, whose PID, SPFARMID, seat
 * counts, dates and evaluation type are stored encrypted under the ProductKey symmetric key. Every
 * statement that reads or writes an encrypted column begins with CstrOpenKey, so the key is open
 * in the same batch, and each read turns the decrypted bytes back into VARCHAR(50) text. Most
 * reads go through GetActivations, which adds a farm filter and puts the highest id first. Expiry
 * is judged in C# by IsExpired, because dates are stored as text. The Verify and Check methods
 * test an activation-file table against the stored rows, and AddNewActivationCode or
 * UpdateExistingActivationCode store or renew one row per product.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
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
        /// <summary>
        /// DECRYPTBYKEY yields NULL and ENCRYPTBYKEY has no key unless the key is open in the
        /// session, so this text must come first in every batch that touches encrypted columns. The
        /// trailing space lets a statement be appended directly.
        /// </summary>
        private const string CstrOpenKey = "OPEN SYMMETRIC KEY ProductKey DECRYPTION BY CERTIFICATE serverSHUTTLEDBCert ";

        /// <summary>EXPIRYDATE, MAINTENANCEDATE and EVALUATIONTYPE of the activation; no row when it does not exist.</summary>
        public DataTable GetExpiryDateByLicenseactivationID(string pstrLicenseActivationID)
        {
            // This lookup has no farm filter, unlike
            // GetTotalAndAvailableCountByLicenseActivationId, so an id of another farm still
            // returns its row.
            Logger.Debug("Parameters: pstrLicenseActivationID: " + pstrLicenseActivationID);
            string strSQL = CstrOpenKey + "SELECT CONVERT(VARCHAR(50),DECRYPTBYKEY(EXPIRYDATE)) AS EXPIRYDATE, CONVERT(VARCHAR(50),DECRYPTBYKEY(MAINTENANCEDATE)) AS MAINTENANCEDATE," +
                            " CONVERT(VARCHAR(50),DECRYPTBYKEY(EVALUATIONTYPE)) AS EVALUATIONTYPE FROM LICENSEACTIVATION WHERE LICENSEACTIVATIONID = @pstrLicenseActivationID";
            return SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text, strSQL, new SqlParameter("@pstrLicenseActivationID", pstrLicenseActivationID)).Tables[0];
        }

        /// <summary>TotalNumberOfLicenses and AvailableNumberOfLicenses of an activation of this farm; no row for any other.</summary>
        public DataTable GetTotalAndAvailableCountByLicenseActivationId(string pstrLicenseActivationID)
        {
            Logger.Debug("Parameters: pstrLicenseActivationID: " + pstrLicenseActivationID);
            // The farm check compares the decrypted SPFARMID text with the current farm id, so an
            // id belonging to another farm gives an empty table rather than an error.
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
            // The count is decrypted to text, made an INT, changed by @pintChange and converted
            // back to text before it is encrypted again. Stored "5" with a decrease becomes 5 - 1
            // = 4 and is written as "4". The statement itself places no bound on the result.
            string strSQL = CstrOpenKey + "UPDATE LICENSEACTIVATION SET AVAILABLENUMBEROFLICENSES = ENCRYPTBYKEY(KEY_GUID('ProductKey')," +
                            " CONVERT(VARCHAR(50), CONVERT(INT, CONVERT(VARCHAR(50),DECRYPTBYKEY(AVAILABLENUMBEROFLICENSES))) + @pintChange))" +
                            " WHERE LICENSEACTIVATIONID = @pstrLicenseActivationID";
            // Gives true when at least one row was updated, so an unknown id gives false.
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, strSQL, new SqlParameter("@pstrLicenseActivationID", pstrLicenseActivationID),
                new SqlParameter("@pintChange", pblnIncrease ? 1 : -1)) > 0;
        }

        // An activation file (its rows read into a DataTable) holds one row per product of an
        // activation code: ActivationCode, PId, SPFarmID, LicenseTypeId, TotalNumberOfLicenses,
        // ExpiryDate, MaintenanceDate and EvaluationType (dates as en-US text).

        private const string CstrActivationColumns = "SELECT LICENSEACTIVATIONID, ACTIVATIONCODE, CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.PID)) AS PID, PRODUCTS.NAME AS PRODUCTNAME, DESCRIPTION, LICENSETYPEID," +
            " CONVERT(VARCHAR(50),DECRYPTBYKEY(TOTALNUMBEROFLICENSES)) AS TOTALNUMBEROFLICENSES, CONVERT(VARCHAR(50),DECRYPTBYKEY(AVAILABLENUMBEROFLICENSES)) AS AVAILABLENUMBEROFLICENSES," +
            " CONVERT(VARCHAR(50),DECRYPTBYKEY(EXPIRYDATE)) AS EXPIRYDATE, CONVERT(VARCHAR(50),DECRYPTBYKEY(MAINTENANCEDATE)) AS MAINTENANCEDATE, CONVERT(VARCHAR(50),DECRYPTBYKEY(EVALUATIONTYPE)) AS EVALUATIONTYPE" +
            " FROM LICENSEACTIVATION LEFT JOIN PRODUCTS ON CONVERT(VARCHAR(50),DECRYPTBYKEY(PRODUCTS.PID)) = CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.PID))" +
            " WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(SPFARMID)) = @FarmID ";

        private static DataTable GetActivations(string pstrFarmID, string pstrFilter, params SqlParameter[] parrParams)
        {
            SqlParameter[] arrParams = new SqlParameter[parrParams.Length + 1];
            parrParams.CopyTo(arrParams, 0);
            arrParams[parrParams.Length] = new SqlParameter("@FarmID", pstrFarmID);
            return SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text, CstrOpenKey + CstrActivationColumns + pstrFilter + " ORDER BY LICENSEACTIVATIONID DESC", arrParams).Tables[0];
        }

        private static bool IsExpired(object pobjExpiryDate)
        {
            // Only the date parts are compared. An expiry date equal to today is not expired;
            // yesterday's is.
            return CommonFunctions.GetCurrentCultureDateTime(Convert.ToString(pobjExpiryDate)).Date < DateTime.Now.Date;
        }

        /// <summary>Whether any product of the activation file has expired.</summary>
        public bool VerifyExpiryDate(DataTable pdtblActivation)
        {
            // An empty table gives false.
            return pdtblActivation.Rows.Cast<DataRow>().Any(r => IsExpired(r["ExpiryDate"]));
        }

        /// <summary>Whether the file's activation code is already activated (on any farm).</summary>
        public bool VerifyActivationCodeExists(DataTable pdtblActivation)
        {
            // Only the first row's ActivationCode is read, so the table must have at least one
            // row, and all its rows are taken to share one code. The count covers every farm and
            // needs no key, because ACTIVATIONCODE is a plain column.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DBConnection.SQLDBConnection, CommandType.Text, "SELECT COUNT(LICENSEACTIVATIONID) FROM LICENSEACTIVATION WHERE ACTIVATIONCODE = @code",
                new SqlParameter("@code", Convert.ToString(pdtblActivation.Rows[0]["ActivationCode"])))) > 0;
        }

        /// <summary>Whether every activation of the file's code belongs to this farm.</summary>
        public bool VerifyExistingFarmID(DataTable pdtblActivation, string pstrFarmID)
        {
            // Counts the rows of this code whose decrypted farm differs from pstrFarmID. Zero
            // means true, which also holds when the code has never been activated anywhere.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(DBConnection.SQLDBConnection, CommandType.Text, CstrOpenKey +
                "SELECT COUNT(LICENSEACTIVATIONID) FROM LICENSEACTIVATION WHERE ACTIVATIONCODE = @code AND CONVERT(VARCHAR(50),DECRYPTBYKEY(SPFARMID)) <> @FarmID",
                new SqlParameter("@code", Convert.ToString(pdtblActivation.Rows[0]["ActivationCode"])), new SqlParameter("@FarmID", pstrFarmID))) == 0;
        }

        /// <summary>Whether the file's seat count of each product covers the seats already assigned from the activation.</summary>
        public bool CheckAvailableLicenseCount(DataTable pdtblActivation)
        {
            // Each product of the file is matched to the stored activation of the same code and
            // PID on the current farm.
            foreach (DataRow drow in pdtblActivation.Rows)
            {
                DataTable dtbl = GetActivationRow(drow);
                // Seats in use are the stored total minus the stored available count. With 10
                // stored and 4 available, 6 are in use, so a file total of 5 fails and a file
                // total of 6 passes. A product not yet stored passes.
                if (dtbl.Rows.Count > 0 && Convert.ToInt32(drow["TotalNumberOfLicenses"]) < Convert.ToInt32(dtbl.Rows[0]["TOTALNUMBEROFLICENSES"]) - Convert.ToInt32(dtbl.Rows[0]["AVAILABLENUMBEROFLICENSES"]))
                    return false;
            }
            // An empty file table has no rows to check and passes.
            return true;
        }

        /// <summary>
        /// The farm comes from SPCommonFunctions.GetSPFarmID, not from the file row's SPFarmID.
        /// </summary>
        private DataTable GetActivationRow(DataRow pdrowFile)
        {
            return GetActivations(SPCommonFunctions.GetSPFarmID(), "AND ACTIVATIONCODE = @code AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.PID)) = @pid",
                new SqlParameter("@code", Convert.ToString(pdrowFile["ActivationCode"])), new SqlParameter("@pid", Convert.ToString(pdrowFile["PId"])));
        }

        /// <summary>Renews the activation from the file: dates and seat counts (seats in use stay taken), and its description.</summary>
        public bool UpdateExistingActivationCode(DataTable pdtblActivation, string pstrDescription)
        {
            // Every row is processed even after a failure. The &= operator only makes the result
            // false if any row fails.
            bool blnUpdated = true;
            foreach (DataRow drow in pdtblActivation.Rows)
            {
                DataTable dtbl = GetActivationRow(drow);
                // A product that is in the file but not yet stored on this farm is inserted with a
                // null activator, so ACTIVATEDBY is stored as NULL.
                if (dtbl.Rows.Count == 0)
                {
                    blnUpdated &= AddActivation(drow, pstrDescription, null);
                    continue;
                }
                // In-use seats are carried over. With 10 stored and 4 available, 6 are in use, so
                // a new file total of 15 leaves 15 - 6 = 9 available. A file total below the
                // in-use count gives a negative available count; CheckAvailableLicenseCount tests
                // for that case.
                int intInUse = Convert.ToInt32(dtbl.Rows[0]["TOTALNUMBEROFLICENSES"]) - Convert.ToInt32(dtbl.Rows[0]["AVAILABLENUMBEROFLICENSES"]);
                // The values are sent as VarChar, so the encrypted bytes are single-byte text and
                // CONVERT(VARCHAR(50), DECRYPTBYKEY(...)) on read gives back the same string.
                // Nvarchar bytes would not decode that way.
                blnUpdated &= SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, CstrOpenKey +
                    "UPDATE LICENSEACTIVATION SET TOTALNUMBEROFLICENSES = ENCRYPTBYKEY(KEY_GUID('ProductKey'), @total), AVAILABLENUMBEROFLICENSES = ENCRYPTBYKEY(KEY_GUID('ProductKey'), @available)," +
                    " EXPIRYDATE = ENCRYPTBYKEY(KEY_GUID('ProductKey'), @expiry), MAINTENANCEDATE = ENCRYPTBYKEY(KEY_GUID('ProductKey'), @maintenance)," +
                    " EVALUATIONTYPE = ENCRYPTBYKEY(KEY_GUID('ProductKey'), @evaluation), DESCRIPTION = @description WHERE LICENSEACTIVATIONID = @id",
                    new SqlParameter("@total", SqlDbType.VarChar) { Value = Convert.ToString(drow["TotalNumberOfLicenses"]) },
                    new SqlParameter("@available", SqlDbType.VarChar) { Value = (Convert.ToInt32(drow["TotalNumberOfLicenses"]) - intInUse).ToString() },
                    new SqlParameter("@expiry", SqlDbType.VarChar) { Value = Convert.ToString(drow["ExpiryDate"]) },
                    new SqlParameter("@maintenance", SqlDbType.VarChar) { Value = Convert.ToString(drow["MaintenanceDate"]) },
                    new SqlParameter("@evaluation", SqlDbType.VarChar) { Value = Convert.ToString(drow["EvaluationType"]) },
                    new SqlParameter("@description", pstrDescription ?? string.Empty), new SqlParameter("@id", dtbl.Rows[0]["LICENSEACTIVATIONID"])) > 0;
            }
            // An empty file table gives true.
            return blnUpdated;
        }

        /// <summary>Stores each product of the activation file for this farm, all seats available.</summary>
        public bool AddNewActivationCode(DataTable pdtblActivation, string pstrDescription, string pstrActivatedBy)
        {
            // Starts at true, so an empty table reports success, and every row is attempted even
            // after a failure.
            bool blnAdded = true;
            foreach (DataRow drow in pdtblActivation.Rows)
                blnAdded &= AddActivation(drow, pstrDescription, pstrActivatedBy);
            return blnAdded;
        }

        /// <summary>
        /// SPFarmID is taken from the file row, while the reads use the current farm from
        /// SPCommonFunctions. A row stored for another farm id is not seen by those reads.
        /// </summary>
        private bool AddActivation(DataRow pdrowFile, string pstrDescription, string pstrActivatedBy)
        {
            Logger.Debug("Parameters: ActivationCode: " + pdrowFile["ActivationCode"] + ",PId: " + pdrowFile["PId"] + ",pstrActivatedBy: " + pstrActivatedBy);
            // Builds a VarChar parameter named "@" plus the column name, holding the row's value
            // as text. This ties each parameter name to a column name of the file table.
            Func<string, SqlParameter> enc = c => new SqlParameter("@" + c, SqlDbType.VarChar) { Value = Convert.ToString(pdrowFile[c]) };
            // @TotalNumberOfLicenses fills both the total and the available columns, so a new
            // activation starts with every seat free. ACTIVATEDON is stored in UTC. ACTIVATIONCODE
            // and LICENSETYPEID are stored unencrypted.
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, CstrOpenKey +
                "INSERT INTO LICENSEACTIVATION (ACTIVATIONCODE, PID, SPFARMID, LICENSETYPEID, TOTALNUMBEROFLICENSES, AVAILABLENUMBEROFLICENSES, EXPIRYDATE, MAINTENANCEDATE, EVALUATIONTYPE, DESCRIPTION, ACTIVATEDBY, ACTIVATEDON)" +
                " VALUES (@ActivationCode, ENCRYPTBYKEY(KEY_GUID('ProductKey'), @PId), ENCRYPTBYKEY(KEY_GUID('ProductKey'), @SPFarmID), @LicenseTypeId," +
                " ENCRYPTBYKEY(KEY_GUID('ProductKey'), @TotalNumberOfLicenses), ENCRYPTBYKEY(KEY_GUID('ProductKey'), @TotalNumberOfLicenses), ENCRYPTBYKEY(KEY_GUID('ProductKey'), @ExpiryDate)," +
                " ENCRYPTBYKEY(KEY_GUID('ProductKey'), @MaintenanceDate), ENCRYPTBYKEY(KEY_GUID('ProductKey'), @EvaluationType), @description, @activatedBy, GETUTCDATE())",
                enc("ActivationCode"), enc("PId"), enc("SPFarmID"), enc("LicenseTypeId"), enc("TotalNumberOfLicenses"), enc("ExpiryDate"), enc("MaintenanceDate"), enc("EvaluationType"),
                new SqlParameter("@description", pstrDescription ?? string.Empty), new SqlParameter("@activatedBy", (object)pstrActivatedBy ?? DBNull.Value)) > 0;
        }

        /// <summary>This farm's activations, newest first (PId of each).</summary>
        public DataTable GetLicenseInfoList()
        {
            // An empty filter returns every activation of the current farm.
            return GetActivations(SPCommonFunctions.GetSPFarmID(), string.Empty);
        }

        /// <summary>This farm's activations; unless pblnShowAll, only those with a free seat.</summary>
        public DataTable GetActivatedLicenseList(string pstrFarmID, bool pblnShowAll)
        {
            // The farm is the caller's pstrFarmID, not the current farm. The free-seat test
            // decrypts and converts the count on the server.
            return GetActivations(pstrFarmID, pblnShowAll ? string.Empty : "AND CONVERT(INT, CONVERT(VARCHAR(50),DECRYPTBYKEY(AVAILABLENUMBEROFLICENSES))) > 0");
        }

        public DataTable GetActivatedLicenseDetailsByActivatedLicenseId(string pstrLicenseActivationID)
        {
            // An id that belongs to another farm gives an empty table.
            return GetActivations(SPCommonFunctions.GetSPFarmID(), "AND LICENSEACTIVATIONID = @id", new SqlParameter("@id", pstrLicenseActivationID));
        }

        /// <summary>Id of this farm's activation of the code for the product; 0 when none.</summary>
        public int GetActivationIDByActivationCode(string pstrActivationCode, string pstrPID, string pstrFarmID)
        {
            DataTable dtbl = GetActivations(pstrFarmID, "AND ACTIVATIONCODE = @code AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.PID)) = @pid",
                new SqlParameter("@code", pstrActivationCode), new SqlParameter("@pid", pstrPID));
            // Because rows come highest id first, when several rows match, the highest id is
            // returned.
            return dtbl.Rows.Count == 0 ? 0 : Convert.ToInt32(dtbl.Rows[0]["LICENSEACTIVATIONID"]);
        }

        /// <summary>A not expired activation of this farm with a free seat of the product; null when none.</summary>
        internal string GetActivationIDWithAvailableLicense(string pstrPID)
        {
            // The server filters by product and free seats. Expiry is then tested in C#, and the
            // first row that passes is the one with the highest id.
            DataRow drow = GetActivations(SPCommonFunctions.GetSPFarmID(), "AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.PID)) = @pid AND CONVERT(INT, CONVERT(VARCHAR(50),DECRYPTBYKEY(AVAILABLENUMBEROFLICENSES))) > 0",
                new SqlParameter("@pid", pstrPID)).Rows.Cast<DataRow>().FirstOrDefault(r => !IsExpired(r["EXPIRYDATE"]));
            return drow == null ? null : Convert.ToString(drow["LICENSEACTIVATIONID"]);
        }

        /// <summary>Whether the activation code has expired.</summary>
        public bool VerifyExpiryDateByActivation(string pstrActivationCode)
        {
            DataTable dtbl = GetActivations(SPCommonFunctions.GetSPFarmID(), "AND ACTIVATIONCODE = @code", new SqlParameter("@code", pstrActivationCode));
            // Only the first row, the product row with the highest id, decides. An unknown code
            // gives false.
            return dtbl.Rows.Count > 0 && IsExpired(dtbl.Rows[0]["EXPIRYDATE"]);
        }

        /// <summary>ProductName, TEXTFIELD (shown name) and PID of the products of the activation code; a regular licence shows each product's free seats.</summary>
        public DataTable GetProductsListByActivation(string pstrActivationCode, bool pblnRegular)
        {
            // Regular licences show the free count in the text field, so "Name" with 3 free seats
            // becomes "Name (3)".
            DataTable dtbl = GetActivations(SPCommonFunctions.GetSPFarmID(), "AND ACTIVATIONCODE = @code", new SqlParameter("@code", pstrActivationCode));
            DataTable dtblProducts = NewProductTable();
            foreach (DataRow drow in dtbl.Rows)
                dtblProducts.Rows.Add(drow["PRODUCTNAME"], pblnRegular ? drow["PRODUCTNAME"] + " (" + drow["AVAILABLENUMBEROFLICENSES"] + ")" : drow["PRODUCTNAME"], drow["PID"]);
            return dtblProducts;
        }

        /// <summary>ProductName, TEXTFIELD and PID of the product.</summary>
        public DataTable GetProductDetails(string pstrPID)
        {
            DataTable dtblProducts = NewProductTable();
            // Convert.ToInt32 throws on a PID that is not numeric. An empty or null name leaves
            // the table without rows.
            string strName = new Products().GetProductNameById(Convert.ToInt32(pstrPID));
            if (!string.IsNullOrEmpty(strName))
                dtblProducts.Rows.Add(strName, strName, pstrPID);
            return dtblProducts;
        }

        private static DataTable NewProductTable()
        {
            // Columns added by name alone are string columns, so the ids and counts are kept as
            // text.
            DataTable dtbl = new DataTable();
            dtbl.Columns.Add("ProductName");
            dtbl.Columns.Add("TEXTFIELD");
            dtbl.Columns.Add("PID");
            return dtbl;
        }

        /// <summary>TOTALNUMBEROFLICENSES and AVAILABLENUMBEROFLICENSES of the product over this farm's not expired activations (empty when none).</summary>
        public DataTable GetTotalAndAvailableCountByPID(string pstrPID)
        {
            DataTable dtbl = new DataTable();
            dtbl.Columns.Add("TOTALNUMBEROFLICENSES");
            dtbl.Columns.Add("AVAILABLENUMBEROFLICENSES");
            // Sums only the activations that have not expired. Activations of 10/4 and 5/5 give
            // "15" and "9".
            DataRow[] arrRows = GetActivations(SPCommonFunctions.GetSPFarmID(), "AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.PID)) = @pid", new SqlParameter("@pid", pstrPID))
                .Rows.Cast<DataRow>().Where(r => !IsExpired(r["EXPIRYDATE"])).ToArray();
            // With no such activation, the table still has one row, holding two empty strings, so
            // callers always find Rows[0].
            if (arrRows.Length == 0)
                dtbl.Rows.Add(string.Empty, string.Empty);
            else
                dtbl.Rows.Add(arrRows.Sum(r => Convert.ToInt32(r["TOTALNUMBEROFLICENSES"])).ToString(), arrRows.Sum(r => Convert.ToInt32(r["AVAILABLENUMBEROFLICENSES"])).ToString());
            return dtbl;
        }

        /// <summary>LICENSEACTIVATIONID, DESCRIPTION and AVAILABLENUMBEROFLICENSES of this farm's activations of the product, oldest first.</summary>
        public DataTable GetActivationByProduct(string pstrPID)
        {
            DataTable dtbl = GetActivations(SPCommonFunctions.GetSPFarmID(), "AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.PID)) = @pid", new SqlParameter("@pid", pstrPID));
            // Reverses the newest-first order of GetActivations. The sort uses the column's
            // database type, so ids compare as numbers.
            DataView dv = dtbl.DefaultView;
            dv.Sort = "LICENSEACTIVATIONID ASC";
            return dv.ToTable();
        }

        /// <summary>USERNAME, UID and LICENSEACTIVATIONID of the product's assignments on this farm.</summary>
        public DataTable GetAssignedUsersList(string pstrPID)
        {
            // LICENSEASSIGNMENT keeps its UID, PID and activation id encrypted, so both joins and
            // the product filter compare decrypted text. An assignment is listed only when its
            // activation belongs to the current farm.
            string strSQL = CstrOpenKey + "SELECT SHUTTLEUSERS.USERNAME, SHUTTLEUSERS.UID, LICENSEACTIVATION.LICENSEACTIVATIONID FROM LICENSEASSIGNMENT" +
                            " INNER JOIN SHUTTLEUSERS ON CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.UID)) = SHUTTLEUSERS.UID" +
                            " INNER JOIN LICENSEACTIVATION ON LICENSEACTIVATION.LICENSEACTIVATIONID = CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.LICENSEACTIVATIONID))" +
                            " WHERE CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEASSIGNMENT.PID)) = @pid AND CONVERT(VARCHAR(50),DECRYPTBYKEY(LICENSEACTIVATION.SPFARMID)) = @FarmID ORDER BY SHUTTLEUSERS.USERNAME";
            return SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text, strSQL, new SqlParameter("@pid", pstrPID), new SqlParameter("@FarmID", SPCommonFunctions.GetSPFarmID())).Tables[0];
        }

        /// <summary>Per product (PID, PRODUCTNAME): seats of this farm's not expired activations.</summary>
        public DataTable GetActivatedLicenseListForProduct(string pstrFarmID)
        {
            // Rows are filtered by IsExpired in C# before the per-product sums are taken.
            return SumByProduct(GetActivations(pstrFarmID, string.Empty).Rows.Cast<DataRow>().Where(r => !IsExpired(r["EXPIRYDATE"])));
        }

        /// <summary>Per product (PID, PRODUCTNAME): seats of all this farm's activations.</summary>
        public DataTable GetAllActivatedLicenseListForProduct(string pstrFarmID)
        {
            return SumByProduct(GetActivations(pstrFarmID, string.Empty).Rows.Cast<DataRow>());
        }

        /// <summary>
        /// Rows are grouped by the PID text, and groups are ordered as strings, so "10" sorts
        /// before "2". The name comes from the group's first row, and sums are returned as text. No
        /// input rows give a table with columns and no rows.
        /// </summary>
        private static DataTable SumByProduct(System.Collections.Generic.IEnumerable<DataRow> penuRows)
        {
            DataTable dtbl = new DataTable();
            foreach (string strColumn in new[] { "PID", "PRODUCTNAME", "TOTALNUMBEROFLICENSES", "AVAILABLENUMBEROFLICENSES" })
                dtbl.Columns.Add(strColumn);
            foreach (var grp in penuRows.GroupBy(r => Convert.ToString(r["PID"])).OrderBy(g => g.Key))
                dtbl.Rows.Add(grp.Key, grp.First()["PRODUCTNAME"], grp.Sum(r => Convert.ToInt32(r["TOTALNUMBEROFLICENSES"])).ToString(), grp.Sum(r => Convert.ToInt32(r["AVAILABLENUMBEROFLICENSES"])).ToString());
            return dtbl;
        }

        /// <summary>The product lists above are computed in one query each; no work table is left to drop.</summary>
        public void DeleteTempTable()
        {
        }

        public bool UpdateDescription(string pstrActivationCode, string pstrDescription)
        {
            // This needs no key, because DESCRIPTION and ACTIVATIONCODE are plain. Every product
            // row of the code is changed, on any farm.
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, "UPDATE LICENSEACTIVATION SET DESCRIPTION = @description WHERE ACTIVATIONCODE = @code",
                new SqlParameter("@description", pstrDescription ?? string.Empty), new SqlParameter("@code", pstrActivationCode)) > 0;
        }

        /// <summary>Deletes the activation code (all its products).</summary>
        public bool DeleteActivation(string pstrActivationCode)
        {
            // Every product row of the code is removed, whatever its farm. Gives false when the
            // code had no rows.
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, "DELETE FROM LICENSEACTIVATION WHERE ACTIVATIONCODE = @code",
                new SqlParameter("@code", pstrActivationCode)) > 0;
        }

        /// <summary>
        /// After the database was restored on another server, has the service master key of this
        /// server protect the database master key again (the key the licence data is encrypted under).
        /// </summary>
        public void RestoreDBMasterKey()
        {
            // Once the service master key protects the database master key again, OPEN SYMMETRIC
            // KEY in CstrOpenKey can use the certificate without a password.
            SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, "ALTER MASTER KEY ADD ENCRYPTION BY SERVICE MASTER KEY");
        }
    }
}
