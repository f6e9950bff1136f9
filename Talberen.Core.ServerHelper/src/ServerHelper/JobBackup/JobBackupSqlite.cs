/*
 * Stores job progress rows in the ExchangeData table of a SQLite file. Each instance holds one
 * connection object, which every write opens and then closes in a finally block. One static lock
 * makes all inserts, updates and deletes take turns across every instance in the process. Each
 * write logs and rethrows on failure, and otherwise returns true.
 */
using System.Data.SQLite;
using Talberen.Core.ServerHelper.Interfaces;
using System;
using System.Data;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;

namespace Talberen.Core.ServerHelper.JobBackup
{
    public class JobBackupSqlite : IJobBackup
    {

        /// <summary>
        /// Created in the constructor but not opened there. Because each write closes it in
        /// finally, it is not left open between calls, even when a command throws.
        /// </summary>
        private SQLiteConnection mobjSQLiteConn = null;
        /// <summary>
        /// Static, so the lock covers every instance, including instances that point at different
        /// files.
        /// </summary>
        private static readonly object PADLOCK = new Object();


        /// <summary>
        /// Only builds the connection string. The file is not opened or checked until the first
        /// write.
        /// </summary>
        public JobBackupSqlite(string pstrDBFilePath)
        {
            mobjSQLiteConn = new SQLiteConnection("Data Source=" + pstrDBFilePath);
        }

        public bool IsIDExist(Guid id)
        {
            
            return false;
        }
        /// <summary>
        /// Parameter binding carries the values, so their text never becomes part of the SQL. On
        /// any failure the exception is logged and rethrown, and the method does not return false.
        /// </summary>
        public bool CreateEntry(JobBackupData jobData)
        {
            lock(PADLOCK)
            {
                try { 
                mobjSQLiteConn.Open();
                using (SQLiteCommand CMD = mobjSQLiteConn.CreateCommand())
                {
                    // VALUES has no column list, so the table must have exactly ten columns in
                    // this order: Id, CurrentState, UpdatedStatus, UpdatedDateTime, DataFileId,
                    // four columns filled with null, then UserId. A duplicate Id fails only if the
                    // table has a key or unique rule on Id.
                    CMD.CommandText = "INSERT INTO ExchangeData VALUES($id,$currentState,$upstatus,$uptime,$DataFileId,null,null,null,null,$userId)";
                        string temp = jobData.Id+ ","+jobData.CurrentState + ",";
                        CMD.Parameters.Add(new SQLiteParameter("id",jobData.Id));
                        CMD.Parameters.Add(new SQLiteParameter("currentState", jobData.CurrentState));
                        CMD.Parameters.Add(new SQLiteParameter("upstatus", jobData.UpdatedStatus));
                        CMD.Parameters.Add(new SQLiteParameter("uptime", DateTime.UtcNow));
                    CMD.Parameters.Add(new SQLiteParameter("DataFileId", jobData.DataFileId));
                    CMD.Parameters.Add(new SQLiteParameter("userId",jobData.UserId));
                    CMD.ExecuteNonQuery();
                    CMD.Dispose();
                }
                }
                catch (Exception ex)
                {
                    TalberenLogger.Instance.LogError("Error occured while creating the entry in Db" + ex.Message);
                    throw;
                }
                finally
                {
                    mobjSQLiteConn.Close();
                }
            }

            return true;
        }

        public JobBackupData GetDataById(Guid id)
        {

            return new JobBackupData();
        }


        /// <summary>
        /// Writes all seven columns of the row with the given Id, so any property left unset on
        /// jobData becomes null in the row instead of keeping its old value. AutoRunJobExecutor's
        /// progress handler sets only Id, CurrentState and UpdatedStatus. When no row matches,
        /// nothing changes and the method still returns true.
        /// </summary>
        public bool UpdateStatus(JobBackupData jobData)
        {
            lock (PADLOCK)
            {
                try
                {
                    mobjSQLiteConn.Open();
                    using (SQLiteCommand CMD = mobjSQLiteConn.CreateCommand())
                    {
                        CMD.CommandText = "Update ExchangeData Set CurrentState=$currentState,UpdatedStatus=$upstatus,UpdatedDateTime=$uptime, LicenseStatus=$LicStatus, ROIData=$ROI,DataSource=$dataSource,DateFileId=$dataFileId  WHERE Id=$id";
                        string temp = jobData.Id + "," + jobData.CurrentState + ",";
                        CMD.Parameters.Add(new SQLiteParameter("id", jobData.Id));
                        CMD.Parameters.Add(new SQLiteParameter("currentState", jobData.CurrentState));
                        CMD.Parameters.Add(new SQLiteParameter("upstatus", jobData.UpdatedStatus));
                        CMD.Parameters.Add(new SQLiteParameter("uptime", DateTime.UtcNow));
                        CMD.Parameters.Add(new SQLiteParameter("LicStatus", jobData.LicenseStatus));
                        CMD.Parameters.Add(new SQLiteParameter("ROI", jobData.ROIData));
                        // A byte array, bound as a blob; null binds as NULL.
                        CMD.Parameters.Add(new SQLiteParameter("dataSource", jobData.DataSource));
                        CMD.Parameters.Add(new SQLiteParameter("dataFileId", jobData.DataFileId));
                        CMD.ExecuteNonQuery();
                        CMD.Dispose();

                    }
                }
                catch (Exception ex)
                {
                    TalberenLogger.Instance.LogError("Error occured while updating the entry in Db" + ex.Message);
                    throw;
                }
                finally
                {
                    mobjSQLiteConn.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// An id with no row deletes nothing and still returns true.
        /// </summary>
        public bool DeleteByID(Guid id)
        {
            lock (PADLOCK)
            {
                try
                {
                    mobjSQLiteConn.Open();
                    using (SQLiteCommand CMD = mobjSQLiteConn.CreateCommand())
                    {
                        CMD.CommandText = "DELETE From ExchangeData WHERE Id=$id";
                        CMD.Parameters.Add(new SQLiteParameter("id", id));
                        CMD.ExecuteNonQuery();
                        CMD.Dispose();

                    }
                }
                catch (Exception ex)
                {
                    TalberenLogger.Instance.LogError("Error occured while deleting the entry in Db" + ex.Message);
                    throw;
                }
                finally
                {
                    mobjSQLiteConn.Close();
                }
            }

            return true;
        }
    }
}
