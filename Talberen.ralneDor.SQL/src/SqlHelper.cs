/*
 * Wraps ADO.NET calls: each method builds a command through CreateCommand, runs it on a new
 * SqlConnection, and disposes the connection, command and adapter before returning. The caller
 * supplies the parameters, and they are detached again after the run, so the same SqlParameter
 * objects can be reused and their output values read.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Talberen.ralneDor.Logging;

namespace Talberen.ralneDor.SQL
{
    /// <summary>
    /// Runs the callers' SQL text or stored procedures over System.Data.SqlClient; each call opens
    /// and closes its own connection.
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// Null entries in commandParameters are skipped. An input or input-output parameter with a
        /// null Value gets DBNull.Value, because SqlClient treats a null Value as not supplied
        /// rather than as SQL NULL; output parameters are left alone.
        /// </summary>
        private static SqlCommand CreateCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            SqlCommand command = new SqlCommand(commandText, connection) { CommandType = commandType };
            if (commandParameters != null)
            {
                foreach (SqlParameter p in commandParameters)
                {
                    if (p == null)
                        continue;
                    if (p.Value == null && (p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput))
                        p.Value = DBNull.Value;
                    command.Parameters.Add(p);
                }
            }
            return command;
        }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = CreateCommand(connection, commandType, commandText, commandParameters))
            using (SqlDataAdapter adapter = new SqlDataAdapter(command))
            {
                DataSet ds = new DataSet();
                // Fill opens and closes the connection itself, so no Open is needed here; each
                // result set becomes one table.
                adapter.Fill(ds);
                // Clearing detaches the parameters. A SqlParameter can belong to only one
                // collection, so without this the caller could not add it to another command.
                command.Parameters.Clear();
                return ds;
            }
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = CreateCommand(connection, commandType, commandText, commandParameters))
            {
                connection.Open();
                // Returns the number of rows affected, or -1 for statements run under SET NOCOUNT
                // ON.
                int rows = command.ExecuteNonQuery();
                command.Parameters.Clear();
                return rows;
            }
        }

        /// <summary>With writeLog the statement and its result are written to the log.</summary>
        public static int ExecuteNonQuery(string connectionString, bool writeLog, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            // Only the command text is logged, not the parameter values.
            if (writeLog)
                Logger.Debug("ExecuteNonQuery: " + commandText);
            int rows = ExecuteNonQuery(connectionString, commandType, commandText, commandParameters);
            if (writeLog)
                Logger.Debug("Rows affected: " + rows);
            return rows;
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = CreateCommand(connection, commandType, commandText, commandParameters))
            {
                connection.Open();
                // Returns the first column of the first row: null when there are no rows, and
                // DBNull.Value when that cell is NULL.
                object result = command.ExecuteScalar();
                command.Parameters.Clear();
                return result;
            }
        }
    }
}
