/*
 * Contract for managing named database connections. It covers listing, adding, updating and
 * deleting stored connection models, either generally or at teamspace level, plus testing or
 * opening a connection. It also reads table names, column names, table schema and connection
 * details by connection name. Most members return a ServiceResponse wrapper, and several are
 * asynchronous.
 */
using MelriTro.DAL;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra
{
    public interface IDatabaseConnectionManager
    {

        //Get Databases
        ServiceResponse<IQueryable<DatabaseModel>> GetDatabases();
        ServiceResponse<IQueryable<DatabaseModel>> GetDatabasesTeamspace();

        //Add, Database
        Task<ServiceResponse<DatabaseModel>> AddDatabase(DatabaseModel data);

        //Update Database
        Task<ServiceResponse<DatabaseModel>> UpdateDatabase(DatabaseModel data);

        //Delete Databases

        Task<ServiceResponse<bool>> DeleteDatabases(string[] conNames);

        Task<ServiceResponse<bool>> DeleteDatabasesAtTeamspace(string[] conName);

        ServiceResponse<bool> TestConnection(DatabaseModel data);

        //Get All tables
        Task<ServiceResponse<List<string>>> GetDatabaseTableList(string connectionName);
        Task<ServiceResponse<List<string>>> GetColumnList(string connectionName, string table);
        Task<Databases> GetConnectionDetails(string connectionName);

        /// <summary>
        /// When callers omit them, connectionType defaults to 1 and impersonation to false.
        /// </summary>
        ServiceResponse<bool> OpenConnection(string connectionString, int connectionType = 1, bool impersonation = false);

        /// <summary>
        /// Takes an array of query models for one named connection and returns an untyped object
        /// result.
        /// </summary>
        Task<object> DatabaseConnectionManagerOperation(string connectionName, DatabaseQueryModel[] databaseQueryModel);
        Task<Hashtable> GetTableSchema(string tableName, string connectionName);
    }
}
