/*
 * Stores and reads the server policies of a site: a POLICY row, one POLICYSERVER row,
 * ALLOWEDACCESS rows and POLICYUSER members, all linked by POLICYID. A policy counts as a query
 * policy when its PRODUCTTYPEID equals the queryShuttle value; the transaction variants match any
 * other type. Reads that join POLICYSERVER with INNER JOIN show only policies that have a server
 * row. GetPolicyBackupData runs three site-wide queries and nests allowed access and member rows
 * under each policy element in memory. DeletePolicyByPolicyId removes the linked rows in one
 * batch, with the POLICY row last. PolicyServer inserts and updates the server row of a policy.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Talberen.ralneDor.ApplicationPages.Common;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.SQL;

namespace Talberen.ralneDor.ApplicationPages.DataAccessLayer
{
    /// <summary>
    /// Server policies (table POLICY) of a site, with their server (POLICYSERVER), allowed access
    /// (ALLOWEDACCESS) and members (POLICYUSER).
    /// </summary>
    public sealed class Policy
    {
        /// <summary>
        /// The INNER JOIN drops policies that have no POLICYSERVER row. The LEFT JOIN keeps a
        /// policy whose server configuration is missing, with NULL SystemId and Client. The
        /// trailing space lets a WHERE or JOIN clause follow.
        /// </summary>
        private const string PolicyHeaderSql =
            "SELECT POLICY.*, POLICYSERVER.SAPSERVERCONFIGID, POLICYSERVER.SERVERTYPE, " +
            "SAPSERVERSCONFIGURATION.SYSTEMID AS SystemId, SAPSERVERSCONFIGURATION.CLIENT AS Client " +
            "FROM POLICY INNER JOIN POLICYSERVER ON POLICYSERVER.POLICYID = POLICY.POLICYID " +
            "LEFT JOIN SAPSERVERSCONFIGURATION ON SAPSERVERSCONFIGURATION.SAPSERVERCONFIGID = POLICYSERVER.SAPSERVERCONFIGID ";

        /// <summary>Policies of a transaction product the user (or group) is a member of.</summary>
        public DataTable GetPolicyByUserName(string pstrUserName, int pintSiteConfigId, PolicyAccessType penuPolicyAccessType)
        {
            // "<>" selects every product type other than queryShuttle.
            return GetPolicyByUserName(pstrUserName, pintSiteConfigId, penuPolicyAccessType, "<>");
        }

        /// <summary>Policies of the query product the user (or group) is a member of.</summary>
        public DataTable GetPolicyByUserName_Qs(string pstrUserName, int pintSiteConfigId, PolicyAccessType penuPolicyAccessType)
        {
            return GetPolicyByUserName(pstrUserName, pintSiteConfigId, penuPolicyAccessType, "=");
        }

        /// <summary>
        /// pstrQsCompare is written straight into the SQL text; the two public callers pass only
        /// "=" or "&lt;&gt;". A user listed twice in POLICYUSER for a policy gives that policy
        /// twice.
        /// </summary>
        private DataTable GetPolicyByUserName(string pstrUserName, int pintSiteConfigId, PolicyAccessType penuPolicyAccessType, string pstrQsCompare)
        {
            Logger.Debug("Parameters: pstrUserName: " + pstrUserName + ",pintSiteConfigId: " + pintSiteConfigId + ",penuPolicyAccessType: " + penuPolicyAccessType);
            string strFilter = "INNER JOIN POLICYUSER ON POLICYUSER.POLICYID = POLICY.POLICYID " +
                "WHERE POLICYUSER.SHUTTLEUSERNAME = @userName AND POLICY.SITECONFIGID = @siteConfigId " +
                "AND POLICY.PRODUCTTYPEID " + pstrQsCompare + " @qsProductTypeId";
            // For PolicyAllowedDayAccess, only the ALLOWEDACCESS rows of the matching policies are
            // returned. Every other access type returns the policy header rows.
            string strSql = penuPolicyAccessType == PolicyAccessType.PolicyAllowedDayAccess
                ? "SELECT ALLOWEDACCESS.* FROM ALLOWEDACCESS INNER JOIN POLICY ON POLICY.POLICYID = ALLOWEDACCESS.POLICYID " + strFilter
                : PolicyHeaderSql + strFilter;
            return SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text, strSql,
                new SqlParameter("@userName", pstrUserName),
                new SqlParameter("@siteConfigId", pintSiteConfigId),
                new SqlParameter("@qsProductTypeId", (int)EnuProductType.queryShuttle)).Tables[0];
        }

        /// <summary>
        /// The site's policies as XML for a backup: one P element per policy (its columns as
        /// attributes) holding its A (allowed access) and U (member) elements; null when the
        /// site has no policy.
        /// </summary>
        public XmlReader GetPolicyBackupData(int pintSiteConfigId)
        {
            string strConn = DBConnection.SQLDBConnection;
            // Site-wide reads, so three queries cover every policy instead of one query set per
            // policy.
            SqlParameter[] arrParam = { new SqlParameter("@siteConfigId", pintSiteConfigId) };
            DataTable dtblPolicy = SqlHelper.ExecuteDataset(strConn, CommandType.Text, PolicyHeaderSql + "WHERE POLICY.SITECONFIGID = @siteConfigId", arrParam).Tables[0];
            if (dtblPolicy.Rows.Count == 0)
                return null;
            // A new SqlParameter is created for each command, because one parameter object cannot
            // sit in the parameter collections of two commands at once.
            arrParam = new[] { new SqlParameter("@siteConfigId", pintSiteConfigId) };
            DataTable dtblAccess = SqlHelper.ExecuteDataset(strConn, CommandType.Text, "SELECT ALLOWEDACCESS.* FROM ALLOWEDACCESS INNER JOIN POLICY ON POLICY.POLICYID = ALLOWEDACCESS.POLICYID WHERE POLICY.SITECONFIGID = @siteConfigId", arrParam).Tables[0];
            arrParam = new[] { new SqlParameter("@siteConfigId", pintSiteConfigId) };
            DataTable dtblUser = SqlHelper.ExecuteDataset(strConn, CommandType.Text, "SELECT POLICYUSER.* FROM POLICYUSER INNER JOIN POLICY ON POLICY.POLICYID = POLICYUSER.POLICYID WHERE POLICY.SITECONFIGID = @siteConfigId", arrParam).Tables[0];

            XElement root = new XElement("POLICIES");
            foreach (DataRow row in dtblPolicy.Rows)
            {
                XElement p = ToElement("P", row);
                // The POLICYID is converted to int, so the filter expression reads like "POLICYID
                // = 7" and compares numbers.
                foreach (DataRow access in dtblAccess.Select("POLICYID = " + Convert.ToInt32(row["POLICYID"])))
                    p.Add(ToElement("A", access));
                foreach (DataRow user in dtblUser.Select("POLICYID = " + Convert.ToInt32(row["POLICYID"])))
                    p.Add(ToElement("U", user));
                root.Add(p);
            }
            // The XML is built in full as a string, and the reader reads from that string; the
            // reader is not tied to the database connection.
            return XmlReader.Create(new StringReader(root.ToString()));
        }

        private static XElement ToElement(string pstrName, DataRow prow)
        {
            XElement element = new XElement(pstrName);
            foreach (DataColumn column in prow.Table.Columns)
            {
                // NULL columns are left out, so a missing attribute stands for NULL. When an
                // attribute of that name is already set, the first value is kept.
                if (prow[column] == DBNull.Value || element.Attribute(column.ColumnName) != null)
                    continue;
                object value = prow[column];
                // Booleans become 1 or 0, and dates use the sortable "s" pattern,
                // yyyy-MM-ddTHH:mm:ss. Other values are written as they are. Column names must be
                // valid XML names, or SetAttributeValue throws.
                element.SetAttributeValue(column.ColumnName, value is bool ? ((bool)value ? 1 : 0) : value is DateTime ? ((DateTime)value).ToString("s") : value);
            }
            return element;
        }

        /// <summary>Id of the site's policy of that name and product, or -1.</summary>
        public int GetPolicyIDByPolicyNameforProductForSite(string pstrPolicyName, int pintProductTypeId, int pintSiteConfigId)
        {
            object id = SqlHelper.ExecuteScalar(DBConnection.SQLDBConnection, CommandType.Text,
                "SELECT POLICYID FROM POLICY WHERE NAME = @name AND PRODUCTTYPEID = @productTypeId AND SITECONFIGID = @siteConfigId",
                new SqlParameter("@name", pstrPolicyName), new SqlParameter("@productTypeId", pintProductTypeId), new SqlParameter("@siteConfigId", pintSiteConfigId));
            // ExecuteScalar returns null when no row matches, so -1 means no such policy. When
            // several rows match, the first row's id is used.
            return id == null || id == DBNull.Value ? -1 : Convert.ToInt32(id);
        }

        public int GetMaxPolicyId()
        {
            object id = SqlHelper.ExecuteScalar(DBConnection.SQLDBConnection, CommandType.Text, "SELECT MAX(POLICYID) FROM POLICY");
            // MAX over an empty table returns NULL, which is mapped to 0.
            return id == null || id == DBNull.Value ? 0 : Convert.ToInt32(id);
        }

        /// <summary>Adds a transaction policy.</summary>
        public bool Add(string pstrName, int pintTransactionPerJob, int pintSiteConfigId, string pstrDescription, string pstrAllowTransaction, string pstrDisallowTransaction, string pstrTimeZoneId, string pstrCreatedBy)
        {
            // CREATEDON uses the database server's local time. PRODUCTTYPEID is fixed to
            // TransactionShuttle. A string argument passed as null leaves its parameter without a
            // value, and the command then fails.
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text,
                "INSERT INTO POLICY(NAME, TRANSACTIONPERJOB, SITECONFIGID, DESCRIPTION, ALLOWTRANSACTION, DISALLOWTRANSACTION, TIMEZONEID, PRODUCTTYPEID, CREATEDBY, CREATEDON) " +
                "VALUES(@name, @perJob, @siteConfigId, @description, @allow, @disallow, @timeZoneId, @productTypeId, @user, GETDATE())",
                new SqlParameter("@name", pstrName), new SqlParameter("@perJob", pintTransactionPerJob), new SqlParameter("@siteConfigId", pintSiteConfigId),
                new SqlParameter("@description", pstrDescription), new SqlParameter("@allow", pstrAllowTransaction), new SqlParameter("@disallow", pstrDisallowTransaction),
                new SqlParameter("@timeZoneId", pstrTimeZoneId), new SqlParameter("@productTypeId", (int)EnuProductType.TransactionShuttle), new SqlParameter("@user", pstrCreatedBy)) > 0;
        }

        /// <summary>Adds a query policy.</summary>
        public bool Add(string pstrName, int pintRecordsPerRun, int pintSiteConfigId, string pstrDescription, string pstrAllowTable, string pstrDisallowTable, string pstrTimeZoneId, int pintAllowedSystemUsageLevels, string pstrCreatedBy)
        {
            // Same shape as the transaction Add, but RECORDSPERRUN, table lists and usage levels
            // replace the transaction columns, and PRODUCTTYPEID is queryShuttle.
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text,
                "INSERT INTO POLICY(NAME, RECORDSPERRUN, SITECONFIGID, DESCRIPTION, ALLOWTABLE, DISALLOWTABLE, TIMEZONEID, ALLOWEDSystemUsageLEVELS, PRODUCTTYPEID, CREATEDBY, CREATEDON) " +
                "VALUES(@name, @perRun, @siteConfigId, @description, @allow, @disallow, @timeZoneId, @levels, @productTypeId, @user, GETDATE())",
                new SqlParameter("@name", pstrName), new SqlParameter("@perRun", pintRecordsPerRun), new SqlParameter("@siteConfigId", pintSiteConfigId),
                new SqlParameter("@description", pstrDescription), new SqlParameter("@allow", pstrAllowTable), new SqlParameter("@disallow", pstrDisallowTable),
                new SqlParameter("@timeZoneId", pstrTimeZoneId), new SqlParameter("@levels", pintAllowedSystemUsageLevels),
                new SqlParameter("@productTypeId", (int)EnuProductType.queryShuttle), new SqlParameter("@user", pstrCreatedBy)) > 0;
        }

        /// <summary>Updates a transaction policy.</summary>
        public bool Update(int pintPolicyId, int pintTransactionPerJob, string pstrDescription, string pstrAllowTransaction, string pstrDisallowTransaction, string pstrTimeZoneId, string pstrModifiedBy)
        {
            // Name, site and product type are not changed. An unknown id gives false.
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text,
                "UPDATE POLICY SET TRANSACTIONPERJOB = @perJob, DESCRIPTION = @description, ALLOWTRANSACTION = @allow, DISALLOWTRANSACTION = @disallow, " +
                "TIMEZONEID = @timeZoneId, MODIFIEDBY = @user, MODIFIEDON = GETDATE() WHERE POLICYID = @policyId",
                new SqlParameter("@perJob", pintTransactionPerJob), new SqlParameter("@description", pstrDescription), new SqlParameter("@allow", pstrAllowTransaction),
                new SqlParameter("@disallow", pstrDisallowTransaction), new SqlParameter("@timeZoneId", pstrTimeZoneId), new SqlParameter("@user", pstrModifiedBy),
                new SqlParameter("@policyId", pintPolicyId)) > 0;
        }

        /// <summary>Updates a query policy.</summary>
        public bool Update(int pintPolicyId, int pintRecordsPerRun, string pstrDescription, string pstrAllowTable, string pstrDisallowTable, string pstrTimeZoneId, int pintAllowedSystemUsageLevels, string pstrModifiedBy)
        {
            // Only the query columns are rewritten; the transaction columns keep their values.
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text,
                "UPDATE POLICY SET RECORDSPERRUN = @perRun, DESCRIPTION = @description, ALLOWTABLE = @allow, DISALLOWTABLE = @disallow, " +
                "TIMEZONEID = @timeZoneId, ALLOWEDSystemUsageLEVELS = @levels, MODIFIEDBY = @user, MODIFIEDON = GETDATE() WHERE POLICYID = @policyId",
                new SqlParameter("@perRun", pintRecordsPerRun), new SqlParameter("@description", pstrDescription), new SqlParameter("@allow", pstrAllowTable),
                new SqlParameter("@disallow", pstrDisallowTable), new SqlParameter("@timeZoneId", pstrTimeZoneId), new SqlParameter("@levels", pintAllowedSystemUsageLevels),
                new SqlParameter("@user", pstrModifiedBy), new SqlParameter("@policyId", pintPolicyId)) > 0;
        }

        /// <summary>The site's policies, one row per policy and member (SHUTTLEUSERNAME), ordered by policy.</summary>
        public DataTable GetAllPoliciesListWithUsersBySiteConfigId(int pintSiteConfigId)
        {
            return GetPolicyListWithUsers(pintSiteConfigId, null);
        }

        /// <summary>The site's policies of one product, one row per policy and member, ordered by policy.</summary>
        public DataTable GetPolicyListWithUsersBySiteConfigId(int pintSiteConfigId, int pintProductTypeId)
        {
            return GetPolicyListWithUsers(pintSiteConfigId, pintProductTypeId);
        }

        private DataTable GetPolicyListWithUsers(int pintSiteConfigId, int? pintProductTypeId)
        {
            Logger.Debug("Parameters: pintSiteConfigId: " + pintSiteConfigId + ",pintProductTypeId: " + pintProductTypeId);
            string strSql = "SELECT POLICY.*, POLICYSERVER.SAPSERVERCONFIGID, POLICYSERVER.SERVERTYPE, POLICYUSER.SHUTTLEUSERNAME " +
                "FROM POLICY INNER JOIN POLICYSERVER ON POLICYSERVER.POLICYID = POLICY.POLICYID " +
                "LEFT JOIN POLICYUSER ON POLICYUSER.POLICYID = POLICY.POLICYID WHERE POLICY.SITECONFIGID = @siteConfigId" +
                (pintProductTypeId == null ? string.Empty : " AND POLICY.PRODUCTTYPEID = @productTypeId") + " ORDER BY POLICY.POLICYID";
            return SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text, strSql,
                new SqlParameter("@siteConfigId", pintSiteConfigId), new SqlParameter("@productTypeId", (object)pintProductTypeId ?? DBNull.Value)).Tables[0];
        }

        /// <summary>POLICYID of each of the site's policies.</summary>
        public DataTable GetPolicyIDBySiteConfigId(int pintSiteConfigId)
        {
            // Unlike the list queries, this has no POLICYSERVER join, so policies without a server
            // row are included.
            return SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text, "SELECT POLICYID FROM POLICY WHERE SITECONFIGID = @siteConfigId",
                new SqlParameter("@siteConfigId", pintSiteConfigId)).Tables[0];
        }

        /// <summary>Whether the site has a policy of that name for the product.</summary>
        public bool IsPolicyExistInSite(string pstrPolicyName, int pintSiteConfigId, EnuProductType penuProductType)
        {
            // The -1 returned for no match is the only value treated as absent.
            return GetPolicyIDByPolicyNameforProductForSite(pstrPolicyName, (int)penuProductType, pintSiteConfigId) != -1;
        }

        /// <summary>The transaction policy with its server, one row per allowed access (ACCESSTYPE, MONTH, DAY, TIMEFROM, TIMETO).</summary>
        public DataTable GetPolicyDetailsByPolicyId(int pintPolicyId)
        {
            Logger.Debug("Parameters: pintPolicyId: " + pintPolicyId);
            // The LEFT JOIN keeps a policy without allowed access as one row, with NULL access
            // columns. An unknown id, or a policy without a server row, gives an empty table.
            return SqlHelper.ExecuteDataset(DBConnection.SQLDBConnection, CommandType.Text,
                "SELECT POLICY.*, POLICYSERVER.SAPSERVERCONFIGID, POLICYSERVER.SERVERTYPE, ALLOWEDACCESS.ACCESSTYPE, ALLOWEDACCESS.MONTH, ALLOWEDACCESS.DAY, " +
                "ALLOWEDACCESS.TIMEFROM, ALLOWEDACCESS.TIMETO FROM POLICY INNER JOIN POLICYSERVER ON POLICYSERVER.POLICYID = POLICY.POLICYID " +
                "LEFT JOIN ALLOWEDACCESS ON ALLOWEDACCESS.POLICYID = POLICY.POLICYID WHERE POLICY.POLICYID = @policyId",
                new SqlParameter("@policyId", pintPolicyId)).Tables[0];
        }

        /// <summary>The query policy with its server, one row per allowed access.</summary>
        public DataTable GetPolicyDetailsByPolicyId_QS(int pintPolicyId)
        {
            return GetPolicyDetailsByPolicyId(pintPolicyId);
        }

        /// <summary>Deletes the policy with its members, allowed access and server.</summary>
        public bool DeletePolicyByPolicyId(int pintPolicyId)
        {
            Logger.Debug("Parameters: pintPolicyId: " + pintPolicyId);
            // Linked rows are deleted before the POLICY row they refer to. ExecuteNonQuery totals
            // the affected rows of the whole batch, so true means some row of any of the four
            // tables was removed.
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text,
                "DELETE FROM POLICYUSER WHERE POLICYID = @policyId; DELETE FROM ALLOWEDACCESS WHERE POLICYID = @policyId; " +
                "DELETE FROM POLICYSERVER WHERE POLICYID = @policyId; DELETE FROM POLICY WHERE POLICYID = @policyId",
                new SqlParameter("@policyId", pintPolicyId)) > 0;
        }

        public bool DeletePolicyByPolicyId(int pintPolicyId, string pstrDeletedBy)
        {
            Logger.Debug("Parameters: pintPolicyId: " + pintPolicyId + ",pstrDeletedBy: " + pstrDeletedBy);
            // pstrDeletedBy is only logged; the delete itself is the same.
            return DeletePolicyByPolicyId(pintPolicyId);
        }

        public bool DeletePolicyByPolicyId_QS(int pintPolicyId, string pstrDeletedBy)
        {
            return DeletePolicyByPolicyId(pintPolicyId, pstrDeletedBy);
        }
    }

    /// <summary>The SAP server a policy applies to (table POLICYSERVER).</summary>
    public sealed class PolicyServer
    {
        public bool Add(int pintPolicyId, int pintSapServerConfigId, bool pblnServerType, string pstrCreatedBy)
        {
            // The bool is sent as a bit for SERVERTYPE.
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text,
                "INSERT INTO POLICYSERVER(POLICYID, SAPSERVERCONFIGID, SERVERTYPE, CREATEDBY, CREATEDON) VALUES(@policyId, @serverId, @serverType, @user, GETDATE())",
                new SqlParameter("@policyId", pintPolicyId), new SqlParameter("@serverId", pintSapServerConfigId),
                new SqlParameter("@serverType", pblnServerType), new SqlParameter("@user", pstrCreatedBy)) > 0;
        }

        public bool Update(int pintPolicyId, int pintSapServerConfigId, bool pblnServerType, string pstrModifiedBy)
        {
            // The update is keyed on POLICYID alone, so every server row of the policy is changed.
            // A policy without one gives false.
            return SqlHelper.ExecuteNonQuery(DBConnection.SQLDBConnection, CommandType.Text,
                "UPDATE POLICYSERVER SET SAPSERVERCONFIGID = @serverId, SERVERTYPE = @serverType, MODIFIEDBY = @user, MODIFIEDON = GETDATE() WHERE POLICYID = @policyId",
                new SqlParameter("@serverId", pintSapServerConfigId), new SqlParameter("@serverType", pblnServerType),
                new SqlParameter("@user", pstrModifiedBy), new SqlParameter("@policyId", pintPolicyId)) > 0;
        }
    }
}
