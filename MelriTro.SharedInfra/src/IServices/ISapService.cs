using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.IServices
{
    /// <summary>
    /// Interface: SAP service
    /// </summary>
    public interface ISAPService
    {
        /// <summary>
        /// Create SAP connection
        /// </summary>
        /// <param name="sapServerConfig_Model">SAP connection details</param>
        /// <returns>Processing result</returns>
        Task<ServiceResponse<string>> Create(SAPServerConfigurationPost sapServerConfig_Model);

        /// <summary>
        /// Update SAP connection
        /// </summary>
        /// <param name="sapServerConfig_Model">SAP connection details</param>
        /// <returns>Processing result</returns>
        Task<ServiceResponse<bool>> UpdateSAPAdmin(SAPServerConfigurationPut sapServerConfig_Model);

        /// <summary>
        /// Get SAP connection by name
        /// </summary>
        /// <param name="connectionName"></param>
        /// <returns>SAP connection details</returns>
        Task<ServiceResponse<SAPServerConfigurationGet>> GetByConnectionNameSAPAdmin(string connectionName);

        /// <summary>
        /// Remove  SAP connection
        /// </summary>
        /// <param name="name">Connection name</param>
        /// <returns>Processing result</returns>
        Task<ServiceResponse<bool>> Delete(string[] name);

        

        /// <summary>
        /// Removes connection details for the containing team space
        /// The force cascade delete is removed for in further updates
        /// </summary>
        /// <param name="teamspaceId">Team space id</param>
        /// <param name="name">connection names</param>
        Task<ServiceResponse<bool>> DeleteAtteamSpace(Guid teamspaceId, string[] name);

        /// <summary>
        /// Get SAP connection by name
        /// </summary>
        /// <param name="connectionName"></param>
        /// <returns>SAP connection details</returns>
        Task<ServiceResponse<SAPServerConfigurationGet>> GetByConnectionNameSAPRunner(string connectionName, Guid teamSpaceId);

        /// <summary>
        /// Update SAP connection
        /// </summary>
        /// <param name="sapServerConfig_Model">SAP connection details</param>
        /// <returns>Processing result</returns>
        Task<ServiceResponse<bool>> UpdateSAPRunner(Guid teamspaceid, SAPServerConfigurationPut sapServerConfig_Model);

        /// <summary>
        /// The same untyped OData pattern as the other services, scoped to one teamspace.
        /// </summary>
        Task<ServiceResponse<List<Object>>> GetSAPTeamSpaceRunner(Object  odataQueryOptions, Guid teamSpaceId);

        /// <summary>
        /// GetSAPServers and GetSAPTeamSpace below return the same model type as composable
        /// queries, but the second takes no teamspace argument.
        /// </summary>
        ServiceResponse<IQueryable<SAPServerConfigurationGetAll>> GetSAPServers();

        ServiceResponse<IQueryable<SAPServerConfigurationGetAll>> GetSAPTeamSpace();
    }
}
