/*
 * Runs SQL against one SQLite database file through a single connection held per instance. Every
 * operation locks one static object shared by all instances, opens the connection, does its work
 * and closes it in a finally block, so calls are serialized process-wide and no connection stays
 * open between calls. Most statements run inside a transaction that is committed before closing. A
 * SQLiteException is logged and replaced by a plain Exception carrying a localized message, while
 * any other exception is logged and rethrown unchanged. Dispose or CloseSQLLiteConnection releases
 * the connection, after which the instance can't run queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Talberen.Core.ClientData.Resources;
using Talberen.Common.Logging;

namespace Talberen.Core.ClientUtility
{
    /// <summary>
    /// Using class must take care of exception handling
    /// </summary>
    public class SQLiteEngine : IDisposable
    {
        /// <summary>
        /// Static, so engines on different database files still wait for each other.
        /// </summary>
        private static readonly object PADLOCK = new object();
        private bool disposed = false;

        /// <summary>
        /// Stays null when the constructor gets a null or empty path; every query method then fails
        /// when it calls Open.
        /// </summary>
        private SQLiteConnection mobjSQLiteConn = null;

        public SQLiteEngine(string pstrDBFilePath)
        {
            if (!string.IsNullOrEmpty(pstrDBFilePath))
            {
                // Creates the folder first so SQLite can create the database file there on the
                // first Open.
                if (!Directory.Exists(Path.GetDirectoryName(pstrDBFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(pstrDBFilePath));
                }
                //Set database Compression to true for smaller DB size.
                mobjSQLiteConn = new SQLiteConnection(string.Format("Data Source={0};Compress=True;", pstrDBFilePath), true);
            }
        }

        /// <summary>
        /// Passes false, so the finalizer only marks the object disposed and leaves the managed
        /// connection alone.
        /// </summary>
        ~SQLiteEngine()
        {
            Dispose(false);
        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any quote inside, so my"tab becomes "my""tab"
        /// and cannot end the identifier early; null gives the empty identifier "".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Returns whether the table exists and, when it does, adds each element name under
        /// tableElement that the table lacks as a TEXT column. For table t with columns A and B and
        /// descendants A, B and C, it runs ALTER TABLE "t" ADD COLUMN "C" TEXT and returns true; a
        /// missing table returns false and nothing is created.
        /// </summary>
        public bool CheckTableExistAndAddMissingColumns(string tableName, XElement tableElement)
        {
            lock (PADLOCK)
            {
                List<string> lstColumnList = new List<string>();
                bool isTableExist = false;
                // Opened outside the try, so a failing Open is neither logged nor followed by the
                // Close in finally.
                mobjSQLiteConn.Open();

                try
                {
                    using (SQLiteCommand mobjSQLiteCMD = mobjSQLiteConn.CreateCommand())
                    {
                        mobjSQLiteCMD.CommandText = "PRAGMA table_info(" + QuoteIdentifier(tableName) + ");";
                        DataTable dtbl = new DataTable();
                        SQLiteDataAdapter adptmobions = null;
                        try
                        {
                            adptmobions = new SQLiteDataAdapter(mobjSQLiteCMD);
                            adptmobions.Fill(dtbl);
                        }
                        catch
                        {
                            // A failed fill is logged and swallowed, leaving dtbl empty, so the
                            // table is treated as missing and false is returned.
                            TalberenLogger.Instance.LogError("Exception in filling datatable from adapter.");
                        }

                        if (dtbl.Rows != null && dtbl.Rows.Count > 0)
                        {
                            isTableExist = true;

                            if (tableElement != null)
                            {
                                // Descendants walks all levels, so nested elements count as
                                // columns too; the name is the full XName, which includes any
                                // namespace in braces.
                                foreach (var column in tableElement.Descendants())
                                {
                                    var columnName = column.Name.ToString();
                                    // DataTable.Select compares case-insensitively by default, so
                                    // an element "name" matches an existing column "NAME"; single
                                    // quotes are doubled for the filter literal.
                                    DataRow[] dr = dtbl.Select(string.Format("Name = '{0}'", columnName.Replace("'", "''")));
                                    if (dr == null || dr.Length == 0)
                                    {
                                        lstColumnList.Add(columnName);
                                    }
                                }
                            }
                        }
                    }

                    if (isTableExist && lstColumnList.Count > 0)
                    {
                        foreach (string columnName in lstColumnList)
                        {
                            // Each column gets its own transaction, so if one ALTER fails the
                            // columns added before it remain.
                            using (SQLiteTransaction mobjSQLtransanction = mobjSQLiteConn.BeginTransaction())
                            {
                                using (SQLiteCommand mobjSQLiteCMD = mobjSQLiteConn.CreateCommand())
                                {
                                    StringBuilder sqlCommand = new StringBuilder();
                                    sqlCommand.Append("ALTER TABLE ");
                                    sqlCommand.Append(QuoteIdentifier(tableName));
                                    sqlCommand.Append(" ADD COLUMN ");
                                    sqlCommand.Append(QuoteIdentifier(columnName));
                                    sqlCommand.Append(" TEXT");
                                    string query = sqlCommand.ToString();

                                    mobjSQLiteCMD.Transaction = mobjSQLtransanction;
                                    mobjSQLiteCMD.CommandText = query;
                                    mobjSQLiteCMD.ExecuteNonQuery();
                                    mobjSQLtransanction.Commit();
                                }
                            }
                        }
                    }
                }
                catch (SQLiteException vObjSQLiteExp)
                {
                    TalberenLogger.Instance.LogError(vObjSQLiteExp.Message, vObjSQLiteExp);
                    // The SQLite message survives only in the log; callers see the localized
                    // generic text.
                    throw new Exception(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SQLiteDBError"));
                }
                catch (Exception vObjExp)
                {
                    TalberenLogger.Instance.LogError(vObjExp.Message, vObjExp);
                    throw;
                }
                finally
                {
                    mobjSQLiteConn.Close();
                }

                return isTableExist;
            }
        }

        /// <summary>
        /// Closes and disposes the connection without setting the disposed flag; the field keeps
        /// the disposed connection, so this instance cannot run further queries.
        /// </summary>
        public void CloseSQLLiteConnection()
        {
            if (mobjSQLiteConn != null)
            {
                if (mobjSQLiteConn.State == ConnectionState.Open)
                {
                    mobjSQLiteConn.Close();
                }
                mobjSQLiteConn.Dispose();
            }
        }

        /// <summary>
        /// Runs any single non-query statement in a transaction; the result is true whenever the
        /// method returns, since every failure throws instead.
        /// </summary>
        public bool CreateTable(string pstrQueryString)
        {
            bool isCommandSuccess = false;
            lock (PADLOCK)
            {
                try
                {
                    mobjSQLiteConn.Open();
                    using (SQLiteTransaction mobjSQLtransanction = mobjSQLiteConn.BeginTransaction())
                    {
                        using (SQLiteDataAdapter adptmobions = (SQLiteDataAdapter)SQLiteFactory.Instance.CreateDataAdapter())
                        {
                            using (SQLiteCommand mobjSQLiteCMD = mobjSQLiteConn.CreateCommand())
                            {
                                mobjSQLiteCMD.CommandText = pstrQueryString;
                                mobjSQLiteCMD.Transaction = mobjSQLtransanction;
                                mobjSQLiteCMD.ExecuteNonQuery();
                                // Commit comes only after the statement succeeds; if
                                // ExecuteNonQuery throws, disposing the uncommitted transaction
                                // rolls it back.
                                mobjSQLtransanction.Commit();
                                isCommandSuccess = true;
                            }
                        }
                    }
                }
                catch (SQLiteException vObjSQLiteExp)
                {
                    TalberenLogger.Instance.LogError(vObjSQLiteExp.Message, vObjSQLiteExp);
                    throw new Exception(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SQLiteDBError"));
                }
                catch (Exception vObjExp)
                {
                    TalberenLogger.Instance.LogError(vObjExp.Message, vObjExp);
                    throw;
                }
                finally
                {
                    mobjSQLiteConn.Close();
                }
            }
            return isCommandSuccess;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Same open, transaction, commit and close sequence as CreateTable, with no result.
        /// </summary>
        public void ExecuteQuery(string mainQuery)
        {
            lock (PADLOCK)
            {
                try
                {
                    mobjSQLiteConn.Open();
                    using (SQLiteTransaction mobjSQLtransanction = mobjSQLiteConn.BeginTransaction())
                    {
                        using (SQLiteCommand mobjSQLiteCMD = mobjSQLiteConn.CreateCommand())
                        {
                            mobjSQLiteCMD.Transaction = mobjSQLtransanction;
                            mobjSQLiteCMD.CommandText = mainQuery;
                            mobjSQLiteCMD.ExecuteNonQuery();
                            mobjSQLtransanction.Commit();
                        }
                    }
                }
                catch (SQLiteException vObjSQLiteExp)
                {
                    TalberenLogger.Instance.LogError(vObjSQLiteExp.Message, vObjSQLiteExp);
                    throw new Exception(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SQLiteDBError"));
                }
                catch (Exception vObjExp)
                {
                    TalberenLogger.Instance.LogError(vObjExp.Message, vObjExp);
                    throw;
                }
                finally
                {
                    mobjSQLiteConn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query yields no rows; the
        /// transaction is committed, so a statement that writes keeps its changes.
        /// </summary>
        public object ExecuteScalar(string pstrQueryString)
        {
            object oReturnObject = null;
            lock (PADLOCK)
            {
                try
                {
                    mobjSQLiteConn.Open();
                    using (SQLiteTransaction mobjSQLtransanction = mobjSQLiteConn.BeginTransaction())
                    {
                        using (SQLiteCommand mobjSQLiteCMD = mobjSQLiteConn.CreateCommand())
                        {
                            mobjSQLiteCMD.CommandText = pstrQueryString;
                            mobjSQLiteCMD.Transaction = mobjSQLtransanction;
                            oReturnObject = mobjSQLiteCMD.ExecuteScalar();
                            mobjSQLtransanction.Commit();
                        }
                    }
                }
                catch (SQLiteException vObjSQLiteExp)
                {
                    TalberenLogger.Instance.LogError(vObjSQLiteExp.Message, vObjSQLiteExp);
                    throw new Exception(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SQLiteDBError"));
                }
                catch (Exception vObjExp)
                {
                    TalberenLogger.Instance.LogError(vObjExp.Message, vObjExp);
                    throw;
                }
                finally
                {
                    mobjSQLiteConn.Close();
                }
            }
            return oReturnObject;
        }

        public DataTable GetColumnsSchema()
        {
            DataTable table = null;

            lock (PADLOCK)
            {
                try
                {
                    mobjSQLiteConn.Open();
                    // Column metadata comes from the provider's "Columns" schema collection; this
                    // read runs without a transaction.
                    table = mobjSQLiteConn.GetSchema("Columns");

                }
                catch (SQLiteException vObjSQLiteExp)
                {
                    TalberenLogger.Instance.LogError(vObjSQLiteExp.Message, vObjSQLiteExp);
                    throw new Exception(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SQLiteDBError"));
                }
                catch (Exception vObjExp)
                {
                    TalberenLogger.Instance.LogError(vObjExp.Message, vObjExp);
                    throw;
                }
                finally
                {
                    mobjSQLiteConn.Close();
                }
            }
            return table;
        }

        /// <summary>
        /// Fills a new table named "Dummy" set to the invariant culture, so sorting and filtering
        /// on it do not depend on the machine's culture. The select runs through the adapter
        /// without a transaction.
        /// </summary>
        public DataTable GetQueryResult(string pstrQueryString)
        {
            lock (PADLOCK)
            {
                DataTable outputTable = null;

                try
                {
                    mobjSQLiteConn.Open();
                    using (SQLiteDataAdapter adptmobions = (SQLiteDataAdapter)SQLiteFactory.Instance.CreateDataAdapter())
                    {
                        using (SQLiteCommand mobjSQLiteCMD = mobjSQLiteConn.CreateCommand())
                        {
                            mobjSQLiteCMD.CommandText = pstrQueryString;
                            adptmobions.SelectCommand = mobjSQLiteCMD;
                            outputTable = new DataTable("Dummy");
                            outputTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
                            adptmobions.Fill(outputTable);
                        }
                    }
                }
                catch (SQLiteException vObjSQLiteExp)
                {
                    TalberenLogger.Instance.LogError(vObjSQLiteExp.Message, vObjSQLiteExp);
                    throw new Exception(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SQLiteDBError"));
                }
                catch (Exception vObjExp)
                {
                    TalberenLogger.Instance.LogError(vObjExp.Message, vObjExp);
                    throw;
                }
                finally
                {
                    mobjSQLiteConn.Close();
                }

                return outputTable;
            }
        }

        /// <summary>
        /// Expects a query whose first value is a number, such as SELECT COUNT(*), where a long 42
        /// becomes 42. No row gives 0, while a NULL value or a count beyond the int range throws
        /// from Convert.ToInt32.
        /// </summary>
        public int GetQueryResultNoOfRecords(string pstrQueryString)
        {
            lock (PADLOCK)
            {
                int iNoOfRecords = 0;
                try
                {
                    mobjSQLiteConn.Open();
                    using (SQLiteTransaction mobjSQLtransanction = mobjSQLiteConn.BeginTransaction())
                    {
                        using (SQLiteCommand mobjSQLiteCMD = mobjSQLiteConn.CreateCommand())
                        {
                            mobjSQLiteCMD.Transaction = mobjSQLtransanction;
                            mobjSQLiteCMD.CommandText = pstrQueryString;
                            // The transaction is never committed, so disposing it rolls back
                            // anything the query changed.
                            iNoOfRecords = Convert.ToInt32(mobjSQLiteCMD.ExecuteScalar());
                        }
                    }
                }
                catch (SQLiteException vObjSQLiteExp)
                {
                    TalberenLogger.Instance.LogError(vObjSQLiteExp.Message, vObjSQLiteExp);
                    throw new Exception(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SQLiteDBError"));
                }
                catch (Exception vObjExp)
                {
                    TalberenLogger.Instance.LogError(vObjExp.Message, vObjExp);
                    throw;
                }
                finally
                {
                    mobjSQLiteConn.Close();
                }
                return iNoOfRecords;
            }
        }

        /// <summary>
        /// Writes the rows of a DataTable into the database table named by its TableName; the
        /// DataTable's columns must match those the SELECT below returns.
        /// </summary>
        public void InsertDataFromDataTable(DataTable mdtbCategories)
        {
            lock (PADLOCK)
            {
                try
                {
                    mobjSQLiteConn.Open();

                    SQLiteCommand cmd = mobjSQLiteConn.CreateCommand();
                    cmd.CommandText = "SELECT * FROM " + QuoteIdentifier(mdtbCategories.TableName);
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    // The command builder derives INSERT, UPDATE and DELETE commands from the
                    // schema of that SELECT.
                    SQLiteCommandBuilder builder = new SQLiteCommandBuilder(adapter);
                    SQLiteTransaction tran = mobjSQLiteConn.BeginTransaction();
                    // The transaction is attached to the generated insert command, which Update
                    // uses for rows in Added state; Unchanged rows are skipped.
                    builder.GetInsertCommand().Transaction = tran;
                    // Select() with no filter returns the current rows, leaving out deleted ones;
                    // after a successful Update the rows are accepted and become Unchanged, so a
                    // second call inserts nothing.
                    adapter.Update(mdtbCategories.Select());
                    tran.Commit();
                }
                catch (SQLiteException vObjSQLiteExp)
                {
                    TalberenLogger.Instance.LogError(vObjSQLiteExp.Message, vObjSQLiteExp);
                    throw new Exception(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SQLiteDBError"));
                }
                catch (Exception vObjExp)
                {
                    TalberenLogger.Instance.LogError(vObjExp.Message, vObjExp);
                    throw;
                }
                finally
                {
                    mobjSQLiteConn.Close();
                }
            }
        }

        /// <summary>
        /// The flag makes repeated calls harmless; the connection is disposed only on the explicit
        /// path, never from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (mobjSQLiteConn != null)
                    {
                        mobjSQLiteConn.Dispose();
                    }
                }
                disposed = true;
            }
        }
    }
}
