/*
 * Runs ADO.NET commands against SQL Server and builds SqlParameter objects for them. The
 * constructor reads the "FinxDB" connection string from application configuration, but every
 * command method uses the SqlConnection the caller passes in. The caller therefore owns that
 * connection and its lifetime. Each command method builds a SqlCommand, sets its type and attaches
 * any parameters. It then either fills a DataSet through a SqlDataAdapter or calls
 * ExecuteNonQuery, and the using block disposes the command afterward.
 */
using System.Configuration;
using System.Data.SqlClient;

namespace MelriTro.DAL
{
    public class SqlManager : ISqlManager
    {
        public string ConnectionString { get; private set; }

        public SqlManager()
        {
            // The ConnectionStrings indexer returns null for an unknown name, so a missing
            // "FinxDB" entry makes ToString throw NullReferenceException here.
            ConnectionString = ConfigurationManager.ConnectionStrings["FinxDB"].ToString();
        }

        public System.Data.SqlClient.SqlParameter CreateParameter(string name, object value, System.Data.DbType dbType)
        {
            // Size 0 lets the provider take the size from the value, and the direction is fixed to
            // Input.
            return CreateParameter(name, 0, value, dbType, System.Data.ParameterDirection.Input);
        }
        public System.Data.SqlClient.SqlParameter CreateParameter(string name, int size, object value, System.Data.DbType dbType, System.Data.ParameterDirection direction)
        {
            return new System.Data.SqlClient.SqlParameter()
            {
                DbType = dbType,
                ParameterName = name,
                Size = size,
                Direction = direction,
                Value = value
            };
        }

        public System.Data.DataTable GetDataTable(string commandText, System.Data.CommandType commandType, System.Data.SqlClient.SqlConnection connection, System.Data.SqlClient.SqlParameter[] parameters = null)
        {
            using (System.Data.SqlClient.SqlCommand SqlCommand = new System.Data.SqlClient.SqlCommand(commandText, connection))
            {
                SqlCommand.CommandType = commandType;
                // A null array means the command runs with no parameters.
                if (parameters != null)
                {
                    foreach (System.Data.SqlClient.SqlParameter param in parameters)
                    {
                        SqlCommand.Parameters.Add(param);
                    }
                }
                System.Data.DataSet dataSet = new System.Data.DataSet();
                System.Data.SqlClient.SqlDataAdapter sqlDataAdapter = new System.Data.SqlClient.SqlDataAdapter(SqlCommand);
                // Fill opens the connection if it is closed and returns it to closed afterward, so
                // these read methods also work on an unopened connection.
                sqlDataAdapter.Fill(dataSet);
                // Only the first result set is returned; a command that yields no result set makes
                // Tables[0] throw.
                return dataSet.Tables[0];
            }
        }

        public System.Data.DataSet GetDataSet(string commandText, System.Data.CommandType commandType, System.Data.SqlClient.SqlConnection connection, System.Data.SqlClient.SqlParameter[] parameters = null)
        {
            using (System.Data.SqlClient.SqlCommand SqlCommand = new System.Data.SqlClient.SqlCommand(commandText, connection))
            {
                SqlCommand.CommandType = commandType;
                if (parameters != null)
                {
                    foreach (System.Data.SqlClient.SqlParameter param in parameters)
                    {
                        SqlCommand.Parameters.Add(param);
                    }
                }
                System.Data.DataSet dataSet = new System.Data.DataSet();
                System.Data.SqlClient.SqlDataAdapter sqlDataAdapter = new System.Data.SqlClient.SqlDataAdapter(SqlCommand);
                sqlDataAdapter.Fill(dataSet);
                // Every result set becomes one table in the DataSet, in the order the command
                // returns them.
                return dataSet;
            }
        }

        public int UpdateDataSet(string commandText, System.Data.CommandType commandType, System.Data.SqlClient.SqlConnection connection, System.Data.SqlClient.SqlParameter[] parameters = null)
        {
            using (System.Data.SqlClient.SqlCommand SqlCommand = new System.Data.SqlClient.SqlCommand(commandText, connection))
            {
                SqlCommand.CommandType = commandType;
                if (parameters != null)
                {
                    foreach (System.Data.SqlClient.SqlParameter param in parameters)
                    {
                        SqlCommand.Parameters.Add(param);
                    }
                }
                // Unlike Fill, ExecuteNonQuery needs the connection already open; it returns the
                // number of rows affected by insert, update or delete, and -1 for other
                // statements.
                return SqlCommand.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Size and Direction keep their defaults here, so the parameter is an input whose size
        /// comes from the value.
        /// </summary>
        public System.Data.SqlClient.SqlParameter CreateParameter(string name, object value, System.Data.SqlDbType sqlDBType)
        {
            return new System.Data.SqlClient.SqlParameter()
            {
                SqlDbType = sqlDBType,
                ParameterName = name,
                Value = value
            };
        }
        /// <summary>
        /// Follows the same steps as UpdateDataSet and likewise returns the affected row count.
        /// </summary>
        public int InsertDataIntoDataset(string commandText, System.Data.CommandType commandType, System.Data.SqlClient.SqlConnection connection, System.Data.SqlClient.SqlParameter[] parameters = null)
        {
            using (System.Data.SqlClient.SqlCommand SqlCommand = new System.Data.SqlClient.SqlCommand(commandText, connection))
            {
                SqlCommand.CommandType = commandType;
                if (parameters != null)
                {
                    foreach (System.Data.SqlClient.SqlParameter param in parameters)
                    {
                        SqlCommand.Parameters.Add(param);
                    }
                }
                return SqlCommand.ExecuteNonQuery();
            }
        }
    }
}
