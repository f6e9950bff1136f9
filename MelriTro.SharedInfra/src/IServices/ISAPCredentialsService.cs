using System;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.IServices
{
    /// <summary>
    /// Interface: SAP credential service
    /// </summary>
    public interface ISAPCredentialsService
    {

        /// <summary>
        /// Get SAP credential with global accessibility based checking the current requestor
        /// </summary>
        /// <returns>List of credentials which have global accessibility</returns>
        ServiceResponse<IQueryable<SapCredsGet>> GetAllSapCred();

        /// <summary>
        /// Create new credential
        /// </summary>
        /// <param name="sapServerConfig_Model">Credential details</param>
        /// <returns>Created credential id</returns>
        Task<ServiceResponse<Guid>> Create(SapCredsPost sapServerConfig_Model);

        /// <summary>
        /// Delete credentials
        /// </summary>
        /// <param name="name">Credentials id</param>
        /// <returns>Processing result</returns>
        Task<ServiceResponse<bool>> DeleteBulkCreds(Guid[] name);

        /// <summary>
        /// Delete credentials
        /// </summary>
        /// <param name="names">Credentials name</param>
        /// <returns>Processing result</returns>
        Task<ServiceResponse<bool>> DeleteByConnectionName(string[] names);

        /// <summary>
        /// Get credentials by id
        /// group user return logic have been refined and now the below values will be returned from this method aligning the other service methods
        /// Returns the details of the connection names for the requested logged in user and the one have the credentials for that connection
        /// if group user credentials are not available for the connection then the service method will return the connections with empty userid and credentials
        /// Whoever is viewing the ctreds will have it is own credentials or else the entry would be with empty user id and password 
        /// </summary>
        /// <param name="userID">Credential user id</param>
        /// <param name="connectionName">Name of the connection</param>
        /// <returns>Credential details</returns>
        Task<ServiceResponse<SapCredsGet>> GetCredsByUserID(Guid userID, string connectionName);
        /// <summary>
        /// Projects connections with their credential fields left out, so they can be listed
        /// without exposing secrets.
        /// </summary>
        ServiceResponse<IQueryable<SAPProjection>> GetConnectionWithoutCreds();

        /// <summary>
        /// Update credentials
        /// </summary>
        /// <param name="userCredsId">Creadential ID</param>
        /// <param name="sapServerPut">Changed credential</param>
        /// <returns>Processing result</returns>
        Task<ServiceResponse<bool>> UpdateUserCreds(Guid userCredsId, SapCredsPut sapServerPut);

        /// <summary>
        /// Get SAP credential with global accessibility based checking the current requestor
        /// </summary>
        /// <returns>List of credentials which have team space accessibility</returns>
        ServiceResponse<IQueryable<SapCredsGet>> GetAllSapCredTeamspaces();


    }
}
