/*
 * Declares the teamspace contract: create, read, update and delete teamspaces, list them for a
 * user or together with their groups and admins, and read or change the admin app. Async members
 * return ServiceResponse, while IsSystemApp and updateAdminDetails are synchronous.
 */
using MelriTro.DAL;
using MelriTro.SharedInfra.Models;
using System.Linq;
using System.Collections.Generic;

namespace MelriTro.SharedInfra.IServices
{
    public interface ITeamSpaceService
    {
        /// <summary>
        /// Task is fully qualified because this file does not import System.Threading.Tasks.
        /// </summary>
        System.Threading.Tasks.Task<ServiceResponse<TeamSpaceModel>> Create(BaseTeamspace_Model baseteamSpace_Model);
        System.Threading.Tasks.Task<ServiceResponse<TeamSpaceModel>> GetById(System.Guid teamSpaceId);
        System.Threading.Tasks.Task<ServiceResponse<TeamspaceAndAdminUserDetails>> Update(BaseTeamspace_Model baseteamSpace_Model, System.Guid teamSpaceId);
        /// <summary>
        /// Takes an array of teamspace ids, so admins for several apps come back in one list.
        /// </summary>
        System.Threading.Tasks.Task<ServiceResponse<List<TeamspaceAdminModel>>> GetAppAdminsForAppByAppId(System.Guid[] teamspaceIds);
        System.Threading.Tasks.Task<ServiceResponse<UsersTeamspace>> GetTeamspacesForUser(System.Guid UserId);
        ServiceResponse<IQueryable<TeamSpaceModel>> GetTeamspaces();
        bool IsSystemApp(System.Guid TeamspaceId, System.Guid TenantId);
        System.Threading.Tasks.Task<ServiceResponse<List<TeamspaceAndGroupList>>> GetAllTeamspaceAndrespectiveGroups();
        System.Threading.Tasks.Task<ServiceResponse<TeamSpace>> getAdminAppDetails();
        void updateAdminDetails(TeamSpace adminTeamspace);
        /// <summary>
        /// Validation and deletion both take the same Guid array of teamspace ids.
        /// </summary>
        System.Threading.Tasks.Task<ServiceResponse<bool>> ValidateDeleteItemAsync(System.Guid[] TeamSpaceIds);
        System.Threading.Tasks.Task<ServiceResponse<bool>> DeleteTeampsaces(System.Guid[] TeamSpaceIds);
        System.Threading.Tasks.Task<ServiceResponse<List<string>>> GetTeamspaceNames();
    }
}
