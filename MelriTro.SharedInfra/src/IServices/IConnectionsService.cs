/*
 * Declares management of named database connections: listing at global and teamspace level, add,
 * update, delete, connection testing, and browsing of tables and columns.
 */
#region
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public interface IConnectionsService
    {
        /// <summary>
        /// The listing members are synchronous and return IQueryable, so the caller can compose
        /// further queries on them.
        /// </summary>
        ServiceResponse<IQueryable<DatabaseModel>> GetDatabases();

        ServiceResponse<IQueryable<DatabaseModel>> GetDatabasesTeamspace();

        Task<ServiceResponse<DatabaseModel>> AddDatabase(DatabaseModel data);
        Task<ServiceResponse<DatabaseModel>> UpdateDatabase(DatabaseModel data);

        /// <summary>
        /// Connections are deleted by an array of names, and a separate member handles the
        /// teamspace level.
        /// </summary>
        Task<ServiceResponse<bool>> DeleteDatabases(string[] conNames);

        Task<ServiceResponse<bool>> DeleteDatabasesAtTeamspace(string[] conName);


        ServiceResponse<bool> TestConnection(DatabaseModel data);

        Task<ServiceResponse<List<string>>> GetDatabaseTableList(string connectionName);
        Task<ServiceResponse<List<string>>> GetColumnList(string connectionName, string table);
       /// <summary>
       /// Unlike the other members, this returns the Databases type from MelriTro.DAL directly,
       /// with no ServiceResponse wrapper.
       /// </summary>
       Task<Databases> GetConnectionDetails(string connectionName);
    }
}
