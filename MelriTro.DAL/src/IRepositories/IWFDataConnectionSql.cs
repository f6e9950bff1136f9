/*
 * Takes a connection string and SQL text on each call and returns a DataTable; unlike the other
 * contracts here, it has no IRepository base.
 */
using System.Data;

namespace MelriTro.DAL.IRepositories
{
    public interface IWFDataConnectionSql
    {
        DataTable GetSqlData(string connectionString, string sqlQuery);
    }
}
