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
        private static void AddAuditLog(string pstrUserName, int pintSiteConfigID, string pstrConfigurationType, string pstrAction, string pstrOldValue, string pstrNewValue)
        {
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
            AddAuditLog(pstrLoggedInUserName, pintSiteConfigID, "System Post Designers", "Update", pstrUserName + ": " + !pblnValue, pstrUserName + ": " + pblnValue);
        }

        public static void UpdateQsDeveloperProfSettingsAuditLogByUserName(string pstrLoggedInUserName, int pintSiteConfigID, string pstrUserName, string pstrNewValue, string pstrOldValue)
        {
            AddAuditLog(pstrLoggedInUserName, pintSiteConfigID, "Query Developer Proficiency", "Update", pstrUserName + ": " + pstrOldValue, pstrUserName + ": " + pstrNewValue);
        }
    }
}
