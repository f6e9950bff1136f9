/*
 * Declares an ADO.NET helper that exposes a connection string, builds SqlParameter objects from a
 * name, value and type, optionally with size and direction, and runs commands that return a
 * DataTable, a DataSet or an int. Each command method takes a SqlConnection argument instead of
 * opening one from ConnectionString.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace MelriTro.DAL
{
    public interface ISqlManager
    {
        String ConnectionString { get; }


        SqlParameter CreateParameter(String name, Object value, System.Data.SqlDbType sqlDBType);

        SqlParameter CreateParameter(String name, Object value, System.Data.DbType dbType);

        /// <summary>
        /// Only this overload takes a ParameterDirection, so it is the one for output or
        /// return-value parameters.
        /// </summary>
        SqlParameter CreateParameter(String name, Int32 size, Object value, System.Data.DbType dbType, System.Data.ParameterDirection direction);

        /// <summary>
        /// parameters defaults to null, so commands without parameters can leave it out.
        /// </summary>
        DataTable GetDataTable(String commandText, CommandType commandType, SqlConnection connection, SqlParameter[] parameters = null);
        DataSet GetDataSet(String commandText, CommandType commandType, SqlConnection connection, SqlParameter[] parameters = null);
        int UpdateDataSet(String commandText, CommandType commandType, SqlConnection connection, SqlParameter[] parameters = null);
        int InsertDataIntoDataset(String commandText, CommandType commandType, SqlConnection connection, SqlParameter[] parameters = null);
    }
}
