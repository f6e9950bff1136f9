/*
 * Runs the given SQL text over a new connection built from the given connection string. It returns
 * the first table of the results as a DataTable, and disposes the adapter and connection
 * afterwards.
 */
using System.Data;
using System.Data.SqlClient;
using MelriTro.DAL.IRepositories;

namespace MelriTro.DAL.Repositories.WF
{
    /// <summary>
    /// To work with custom SQL XML.
    /// </summary>
    public class WFDataConnectionSql: IWFDataConnectionSql
    {
        public DataTable GetSqlData(string connectionString, string sqlQuery)
        {
            using (SqlConnection myConnection = new SqlConnection(connectionString))
            {
                using (SqlDataAdapter SDA = new SqlDataAdapter(sqlQuery, myConnection))
                {
                    SDA.SelectCommand.CommandType = CommandType.Text;
                    DataSet dataSet = new DataSet();
                    // Fill opens the closed connection itself and closes it again after reading.
                    SDA.Fill(dataSet);
                    return dataSet.Tables[0];
                }
            }
        }
    }
}
