/*
 * Writes and reads the administration audit trail in the AUDITLOG table. Each public Update, Add
 * or Delete method fixes a configuration type and an action, builds the old and new value strings,
 * and hands them to one private insert that stamps the row with the server's UTC time. GetAuditLog
 * and GetShuttleUserNamesList read the rows of one site back, GetAuditLog with optional date, user
 * and type filters. Only the expired-activation entry catches SQL errors; the other writes let
 * them reach the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.SQL;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Administration audit trail: one AUDITLOG row per change (user, site, configuration type,
    /// action, old and new values, UTC date), the columns the admin audit report shows.
    /// </summary>
    public static class AuditLogManager
    {
        /// <summary>
        /// A null old or new value is stored as database NULL. AUDITDATE comes from GETUTCDATE() on
        /// the database server rather than the web server's clock, so all entries share one time
        /// base.
        /// </summary>
        private static void AddAuditLog(string pstrUserName, int pintSiteConfigID, string pstrConfigurationType, string pstrAction, string pstrOldValue, string pstrNewValue)
        {
            // Only the keys of the entry are logged at debug level; the old and new values are not
            // written to the log.
            Logger.Debug("Parameters: pstrUserName: " + pstrUserName + ",pintSiteConfigID: " + pintSiteConfigID + ",pstrConfigurationType: " + pstrConfigurationType + ",pstrAction: " + pstrAction);
            string strSQL = "INSERT INTO AUDITLOG (SITECONFIGID, USERNAME, CONFIGURATIONTYPE, ACTION, OLDVALUES, NEWVALUES, AUDITDATE) " +
                            "VALUES (@SiteConfigID, @UserName, @ConfigurationType, @Action, @OldValues, @NewValues, GETUTCDATE())";
            SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text, strSQL,
                new SqlParameter("@SiteConfigID", pintSiteConfigID),
                new SqlParameter("@UserName", pstrUserName),
                new SqlParameter("@ConfigurationType", pstrConfigurationType),
                new SqlParameter("@Action", pstrAction),
                new SqlParameter("@OldValues", (object)pstrOldValue ?? DBNull.Value),
                new SqlParameter("@NewValues", (object)pstrNewValue ?? DBNull.Value));
        }

        public static void UpdateQueryDeveloperAuditLog(string pstrLoggedInUserName, int pintSiteConfigID, string pstrOldValue, string pstrNewValue)
        {
            AddAuditLog(pstrLoggedInUserName, pintSiteConfigID, "Query Developers", "Update", pstrOldValue, pstrNewValue);
        }

        public static void UpdateSystemPostDesignerAuditLog(string pstrLoggedInUserName, int pintSiteConfigID, string pstrOldValue, string pstrNewValue)
        {
            AddAuditLog(pstrLoggedInUserName, pintSiteConfigID, "System Post Designers", "Update", pstrOldValue, pstrNewValue);
        }

        public static void UpdateSystemPostDesignerAuditLogByUserName(string pstrLoggedInUserName, int pintSiteConfigID, string pstrUserName, bool pblnValue)
        {
            // The old value is the negation of the new one. For example, user "u1" with true
            // stores old "u1: False" and new "u1: True", because a bool concatenates as True or
            // False.
            AddAuditLog(pstrLoggedInUserName, pintSiteConfigID, "System Post Designers", "Update", pstrUserName + ": " + !pblnValue, pstrUserName + ": " + pblnValue);
        }

        /// <summary>
        /// The new value comes before the old one in this signature, the reverse of the other
        /// methods. Callers must keep that order, or the two columns swap.
        /// </summary>
        public static void UpdateQsDeveloperProfSettingsAuditLogByUserName(string pstrLoggedInUserName, int pintSiteConfigID, string pstrUserName, string pstrNewValue, string pstrOldValue)
        {
            AddAuditLog(pstrLoggedInUserName, pintSiteConfigID, "Query Developer Proficiency", "Update", pstrUserName + ": " + pstrOldValue, pstrUserName + ": " + pstrNewValue);
        }

        public static void UpdateRemoveRestoreWorkflowsAuditLog(string pstrLoggedInUserName, int pintSiteConfigID, string pstrAction)
        {
            // The action text is whatever the caller passes, and no old or new value is stored.
            AddAuditLog(pstrLoggedInUserName, pintSiteConfigID, "CENTRAL Workflows", pstrAction, null, null);
        }

        public static void UpdateLicenseResetAuditLog(string pstrLoggedInUserName, int pintSiteConfigID, string pstrUserName, string pstrProductName, string pstrOldResetTime, string pstrNewResetTime)
        {
            // Both values share the prefix "user, product: ". For example, user "u1" and product
            // "CENTRAL" give old "u1, CENTRAL: " followed by the old reset time.
            AddAuditLog(pstrLoggedInUserName, pintSiteConfigID, "License Check Outs", "Reset", pstrUserName + ", " + pstrProductName + ": " + pstrOldResetTime, pstrUserName + ", " + pstrProductName + ": " + pstrNewResetTime);
        }

        /// <summary>Records the deletion of an expired activation (not tied to a site); false when it can't be written.</summary>
        public static bool DeleteExpiredLicenseActivationAuditLog(string pstrLoggedInUserName, string pstrActivationCode)
        {
            try
            {
                // Site id 0 marks an entry not tied to a site. Because GetAuditLog always filters
                // by site, these rows appear only in a query for site 0.
                AddAuditLog(pstrLoggedInUserName, 0, "License Activation", "Delete", pstrActivationCode, null);
                return true;
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught here; any other failure still propagates to the
                // caller.
                Logger.Error("Error occured: ", ex);
                return false;
            }
        }

        public static void AddPolicyUsersAuditLog(int pintPolicyId, string pstrUsers, string pstrLoggedInUserName, int pintSiteConfigID, Talberen.ralneDor.ApplicationPages.Common.EnuProductType penuProductType)
        {
            // For example, policy 7 with users "a;b" stores the new value "Policy 7: a;b" and no
            // old value.
            AddAuditLog(pstrLoggedInUserName, pintSiteConfigID, PolicyConfigurationType(penuProductType), "Add", null, "Policy " + pintPolicyId + ": " + pstrUsers);
        }

        public static void DeletedPolicyUsersAuditLog(int pintPolicyId, string pstrUsers, string pstrLoggedInUserName, int pintSiteConfigID, Talberen.ralneDor.ApplicationPages.Common.EnuProductType penuProductType)
        {
            AddAuditLog(pstrLoggedInUserName, pintSiteConfigID, PolicyConfigurationType(penuProductType), "Delete", "Policy " + pintPolicyId + ": " + pstrUsers, null);
        }

        private static string PolicyConfigurationType(Talberen.ralneDor.ApplicationPages.Common.EnuProductType penuProductType)
        {
            // Any product type other than queryShuttle maps to the TRANSACTION label, including
            // values outside the known ones.
            return penuProductType == Talberen.ralneDor.ApplicationPages.Common.EnuProductType.queryShuttle ? "QUERY Server Policy Users" : "TRANSACTION Server Policy Users";
        }

        /// <summary>
        /// The site's audit entries as DATE, USER NAME, CONFIGURATION TYPE, ACTION, NEW VALUES and
        /// OLD VALUES, newest first; an empty date (UTC, MM/dd/yyyy HH:mm:ss), user or type is no filter.
        /// </summary>
        public static DataTable GetAuditLog(string pstrStartDate, string pstrEndDate, string pstrUserName, string pstrConfigurationType, int pintSiteConfigID)
        {
            Logger.Debug("Parameters: pstrStartDate: " + pstrStartDate + ",pstrEndDate: " + pstrEndDate + ",pstrUserName: " + pstrUserName + ",pstrConfigurationType: " + pstrConfigurationType + ",pintSiteConfigID: " + pintSiteConfigID);
            // A date that does not match the pattern exactly (two-digit month and day, four-digit
            // year, 24-hour time) throws FormatException. The quoted separators and the invariant
            // culture make the slash and colon literal.
            Func<string, object> dateOrNull = d => string.IsNullOrEmpty(d) ? (object)DBNull.Value : DateTime.ParseExact(d, "MM'/'dd'/'yyyy HH':'mm':'ss", System.Globalization.CultureInfo.InvariantCulture);
            // Each filter switches itself off when its parameter is NULL or empty, so one
            // statement serves every combination of filters. Both date bounds are inclusive.
            string strSQL = "SELECT AUDITDATE AS [DATE], USERNAME AS [USER NAME], CONFIGURATIONTYPE AS [CONFIGURATION TYPE], ACTION AS [ACTION], " +
                            "NEWVALUES AS [NEW VALUES], OLDVALUES AS [OLD VALUES] FROM AUDITLOG WHERE SITECONFIGID = @SiteConfigID " +
                            "AND (@StartDate IS NULL OR AUDITDATE >= @StartDate) AND (@EndDate IS NULL OR AUDITDATE <= @EndDate) " +
                            "AND (@UserName = '' OR USERNAME = @UserName) AND (@ConfigurationType = '' OR CONFIGURATIONTYPE = @ConfigurationType) ORDER BY AUDITDATE DESC";
            // A null user or type is sent as an empty string, which the query treats as no filter.
            return SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text, strSQL,
                new SqlParameter("@SiteConfigID", pintSiteConfigID),
                new SqlParameter("@StartDate", SqlDbType.DateTime) { Value = dateOrNull(pstrStartDate) },
                new SqlParameter("@EndDate", SqlDbType.DateTime) { Value = dateOrNull(pstrEndDate) },
                new SqlParameter("@UserName", pstrUserName ?? string.Empty),
                new SqlParameter("@ConfigurationType", pstrConfigurationType ?? string.Empty)).Tables[0];
        }

        /// <summary>The distinct users (UserName) of the site's audit entries.</summary>
        public static DataTable GetShuttleUserNamesList(int pintSiteConfigID)
        {
            // The list is read from AUDITLOG only, so it holds the users who have recorded changes
            // at the site, not every user.
            return SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text,
                "SELECT DISTINCT USERNAME AS UserName FROM AUDITLOG WHERE SITECONFIGID = @SiteConfigID", new SqlParameter("@SiteConfigID", pintSiteConfigID)).Tables[0];
        }
    }
}
