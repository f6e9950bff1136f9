/*
 * Stores ROI log XML documents as rows in a local SQLite file and later uploads the rows not yet
 * sent. Product "Query" goes to QueryLog, and everything else goes to TransactionLog. Each row has
 * a text IsSynced flag that starts as 'false', is matched by the unsynced query, and is set to
 * 'true' after a successful upload. Tables and columns are created from the XML element names on
 * demand, before each insert. Every operation opens its own SQLiteEngine on the stored path.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Talberen.Common.Logging;
using Talberen.Core.ClientUtility;
using Talberen.Core.FinxServiceProxy.Data.UtilityClasses;
using Talberen.Core.FinxServiceProxy.Services;
using Talberen.Core.ServerHelper.Interfaces;

namespace Talberen.Core.ServerHelper.JobBackup
{
    public class RoiLogBackupSqlite : IROIBackup
    {
        /// <summary>
        /// Path of the SQLite database file, set once by the constructor.
        /// </summary>
        private string strDBLocation = string.Empty;

        public RoiLogBackupSqlite(string pstrDBFilePath)
        {
            this.strDBLocation = pstrDBFilePath;
        }

        /// <summary>
        /// Values are compared as text, so only rows whose IsSynced holds exactly 'false' are
        /// returned. A null siteGuid is matched as an empty string, and single quotes are doubled.
        /// </summary>
        public DataTable GetUnSyncedROILogs(string tableName, string siteGuid)
        {
            TalberenLogger.Instance.LogInformation("Getting Unsynced records for table " + tableName); 

            try
            {
                var dt = new DataTable();
                string sqlQuery = "Select * from " + QuoteIdentifier(tableName) + " where SiteGUID = '" + (siteGuid ?? string.Empty).Replace("'", "''") + "' and IsSynced = 'false'";

                using (var sqlEngine = new SQLiteEngine(this.strDBLocation))
                {
                    dt = sqlEngine.GetQueryResult(sqlQuery);
                }
                TalberenLogger.Instance.LogInformation("Call Completed GetUnSyncedROILogs");
                return dt;
            }
            catch
            {
                TalberenLogger.Instance.LogError("Error in getting values for tableName " + tableName);
                throw;
            }
        }

        /// <summary>
        /// Handles TransactionLog, then QueryLog. An exception in either is logged and ends the
        /// whole pass, so the second table is skipped if the first fails.
        /// </summary>
        public void SyncUnsyncedRoiLogs(string siteGuid)
        {
            TalberenLogger.Instance.LogInformation("Entering Syncing UnsyncedRecords method.");

            try
            {
                var roiLogUploadService = new ROILogsSyncService();
                var Tables = new string[] { "TransactionLog", "QueryLog" };

                foreach (var TableName in Tables)
                {
                    var dt = GetUnSyncedROILogs(TableName, siteGuid);
                    if (dt.Rows.Count > 0)
                    {
                        var mappedLogs = ROILogsMappingUtility.Instance.MapLogsToObject(TableName, "Table", null, dt);
                        // Blocks on the upload. If the service does not return true, the rows stay
                        // 'false' and are sent again on the next call.
                        var syncResponse = roiLogUploadService.Post(mappedLogs, TableName).Result;
                        if (syncResponse == true)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                // The table name is passed as the product. "QueryLog" contains
                                // "query" and maps back to QueryLog; "TransactionLog" does not,
                                // and maps to TransactionLog.
                                UpdateRecordEntryAsSynced(dr["LogId"].ToString(), TableName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Sync Process failed:" + ex.Message);
                TalberenLogger.Instance.LogError(ex.StackTrace);
            }

            TalberenLogger.Instance.LogInformation("Exiting Syncing UnsyncedRecords method.");

        }

        /// <summary>
        /// Each string must be an XML document. The first parse or insert failure stops the loop
        /// and returns false; records inserted before it stay in the database.
        /// </summary>
        public bool InsertLog(System.Collections.Generic.List<string> logList, string product)
        {
            try
            {
                TalberenLogger.Instance.LogInformation("InsertLog method called.");

                foreach (string strJSON in logList)
                {
                    var doc = XDocument.Parse(strJSON);
                    InsertRecord(doc, product);
                }

                TalberenLogger.Instance.LogInformation("InsertLog method call completed.");
                return true;
            }
            catch (Exception)
            {

                return false;
            }

        }

        /// <summary>
        /// The document needs a Common element under its root; without one the Elements call throws
        /// and the exception goes to the caller.
        /// </summary>
        private void InsertRecord(XDocument logDoc, string product)
        {
            try
            {
                string logTable = "TransactionLog";
                if (product.Equals("Query"))
                {
                    logTable = "QueryLog";
                }

                XElement root = logDoc.Root.Element("Common");
                // Adds IsSynced=false first under Common when absent; a bool XElement writes the
                // text "false", which the unsynced query matches.
                if (!root.Elements("IsSynced").Any())
                {
                    root.AddFirst(new XElement("IsSynced", false));
                }

                string strQuery = this.CreateQuery(logDoc, logTable);

                // A document with no field elements gives an empty query and is not stored.
                // Otherwise the table and its columns are made ready before the insert.
                if (!string.IsNullOrEmpty(strQuery))
                {
                    CheckTableExist(logDoc, logTable);

                    using (var sqlEngine = new SQLiteEngine(this.strDBLocation))
                    {
                        sqlEngine.ExecuteQuery(strQuery);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads three levels of elements: the root, its sections (such as Common), and the fields
        /// in each section. Every field becomes a quoted column, and its text becomes a value with
        /// single quotes doubled. A new GUID is appended as LogID.
        /// </summary>
        private string CreateQuery(XDocument logDoc, string tableName)
        {
            string recordLogID = Guid.NewGuid().ToString();
            string strQuery = string.Empty;
            StringBuilder col = new StringBuilder();
            StringBuilder values = new StringBuilder();

            col.Append("INSERT INTO ");
            col.Append(QuoteIdentifier(tableName) + " ( ");

            foreach (XElement rootElement in logDoc.Elements())
            {
                foreach (XElement element in rootElement.Elements())
                {
                    strQuery = string.Empty;
                    foreach (XElement node in element.Elements())
                    {
                        col.Append(" " + QuoteIdentifier(node.Name.ToString()) + ", ");
                        values.Append("'" + node.Value.Replace("'", "''") + "', ");
                    }
                }
            }
            if (values.Length > 2)
            {
                // Cuts the trailing ", " from both lists. For example, fields IsSynced=false and
                // Name=a'b give ( "IsSynced", "Name", LogID) VALUES ('false', 'a''b', '<guid>').
                strQuery = col.ToString().Substring(0, col.ToString().Length - 2) + ", LogID) VALUES (" + values.ToString().Substring(0, values.ToString().Length - 2) + ", '" + recordLogID + "')";
            }
            return strQuery;
        }

        /// <summary>
        /// Errors are logged and not rethrown, so a failed update leaves the row to be uploaded
        /// again.
        /// </summary>
        public void UpdateRecordEntryAsSynced(string logID, string product)
        {
            TalberenLogger.Instance.LogInformation("UpdateRecordEntryAsSynced called.");

            string logTable = "TransactionLog";
            if (product.ToLower().Contains("query"))
            {
                logTable = "QueryLog";
            }

            try
            {
                string strQuery = "Update [" + logTable + "] set [IsSynced] = 'true' where LogID ='" + (logID ?? string.Empty).Replace("'", "''") + "'";
                using (var sqlEngine = new SQLiteEngine(this.strDBLocation))
                {
                    sqlEngine.ExecuteQuery(strQuery);
                }

                TalberenLogger.Instance.LogInformation("UpdateRecordEntryAsSynced call completed.");

            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogError("Error in updating sync value for log Id " + logID);
                TalberenLogger.Instance.LogError(ex.StackTrace);
            }
        }

        /// <summary>
        /// Each section under the root is checked in turn; a missing table is created from that
        /// section's descendant elements.
        /// </summary>
        private void CheckTableExist(XDocument logDoc, string TableName)
        {
            foreach (XElement rootElement in logDoc.Elements())
            {
                foreach (XElement element in rootElement.Elements())
                {
                    bool tableExists = IsTableExistAndAddMissingColumns(TableName, element);
                    if (tableExists != true)
                    {
                        CreateTable(TableName, element.Descendants());
                    }
                }
            }

        }

        private bool IsTableExistAndAddMissingColumns(string strTableName, XElement tableElement)
        {
            using (var sqlEngine = new SQLiteEngine(this.strDBLocation))
            {
                bool blnExist = sqlEngine.CheckTableExistAndAddMissingColumns(strTableName, tableElement);

                return blnExist;
            }
        }

        /// <summary>
        /// Every column is TEXT, with LogID as the primary key.
        /// </summary>
        private void CreateTable(string strTableName, IEnumerable<XElement> strTableColumns)
        {
            using (var sqlEngine = new SQLiteEngine(this.strDBLocation))
            {
                string strQuery = "CREATE TABLE " + QuoteIdentifier(strTableName) + " ( LogID TEXT PRIMARY KEY, ";
                foreach (var strTableColumn in strTableColumns)
                {
                    strQuery += QuoteIdentifier(strTableColumn.Name.ToString()) + " TEXT, ";
                }

                // Removes the final ", ". With no columns this leaves "( LogID TEXT PRIMARY KEY)".
                strQuery = strQuery.Substring(0, strQuery.Length - 2) + ")";

                sqlEngine.CreateTable(strQuery);

            }

        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any quote inside it, so my"col becomes
        /// "my""col"; null becomes "".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
