/*
 * Builds permission and role views for the logged-in user from the ambient finxContext, which
 * supplies the tenant, teamspace and user ids. The user repository returns permission mask rows,
 * and each method turns them into boolean flags by exact mask equality. The tenant-level
 * permission methods also read the tenant licensing configuration to set OnPremiseMode. The role
 * methods first collect the SSIDs to query (the tenant, shared teamspaces, or the active solutions
 * of a library), fetch all rows in one repository call, and then match each role against a fixed
 * sum of authorization values scoped to a row's SSID. The last two methods resolve user names to
 * ids and list users by the AccessTeamspace permission name.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra.IServices;
using MelriTro.Auth;
using MelriTro.DAL.Entities.Constants;

namespace MelriTro.UG.Services
{
    // <summary>
    // User service class. This class has the logic to talk to UserRepository and communicates the results back to the controllers
    // </summary>
    public partial class UserService : IUserService
    {
        #region Public Methods 

        /// <summary>
        /// Reads the user's permission rows for the current teamspace only and maps them to flags.
        /// A flag is true when some row's mask equals that single authorization value exactly.
        /// TeamspaceId, TenantId and LoggedInUserId are nullable and read with .Value, which throws
        /// InvalidOperationException when any of them is unset.
        /// </summary>
        public async Task<ServiceResponse<UserPermissionModel>> GetUserAppPermissions()
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<UserPermissionModel>();

            List<Guid> SSIDsToGet = new List<Guid>();

            // The teamspace service wraps the entity in a ServiceResponse, and its Result supplies
            // the SSID. The repository filters permission rows by SSID, not by teamspace id.
            Guid TeamspaceSSID = (await teamSpaceService.GetById(finxContext.TeamspaceId.Value)).Result.SSID;
            SSIDsToGet.Add(TeamspaceSSID);

            List<UserPermissionMaskDetails> Result = await this.userRepository.GetUserTenantAndTeamspacePermissions(SSIDsToGet, finxContext.LoggedInUserId.Value);


            // Example: rows whose masks are exactly ViewUserAndGroups and AccessTeamspace set
            // those two flags and leave the other ten false.
            UserPermissionModel userPermissionModel = new UserPermissionModel()
            {
                ManageUserAndGroups = Result.Exists(x => x.Mask == (long)EnumAuthorization.ManageUserAndGroups),
                ViewUserAndGroups = Result.Exists(x => x.Mask == (long)EnumAuthorization.ViewUserAndGroups),
                ManageTenant = Result.Exists(x => x.Mask == (long)EnumAuthorization.ManageTenant),
                AccessTenant = Result.Exists(x => x.Mask == (long)EnumAuthorization.AccessTenant),
                AccessTeamspace = Result.Exists(x => x.Mask == (long)EnumAuthorization.AccessTeamspace),
                ManageTeamspaceConfiguration = Result.Exists(x => x.Mask == (long)EnumAuthorization.ManageTeamspaceConfiguration),
                ViewTeamspaceConfiguration = Result.Exists(x => x.Mask == (long)EnumAuthorization.ViewTeamspaceConfiguration),
                ViewUsageReports = Result.Exists(x => x.Mask == (long)EnumAuthorization.ViewUsageReports),
                ViewLicenseReport = Result.Exists(x => x.Mask == (long)EnumAuthorization.ViewLicenseReport),
                ManageLicense = Result.Exists(x => x.Mask == (long)EnumAuthorization.ManageLicense),
                SystemPostDesigner = Result.Exists(x => x.Mask == (long)EnumAuthorization.SystemPostDesigner),
                QueryDDA = Result.Exists(x => x.Mask == (long)EnumAuthorization.QueryDDA),
            };


            // OnPremiseMode is false only when a licensing row exists for the tenant and its mode
            // converts to Service. Any other mode, or no row at all, yields true, so a tenant
            // without a configuration row is reported as on-premise.
            var tenantConfiguration = await tenantLicConfigurationRepository.GetSingle(x => x.TenantId == finxContext.TenantId.Value);
            if (tenantConfiguration != null)
                userPermissionModel.OnPremiseMode = ((TenantLicensingConfiguration)tenantConfiguration.OnPremiseMode == TenantLicensingConfiguration.Service) ? false : true;
            else
                userPermissionModel.OnPremiseMode = true;

            serviceResponse.Result = userPermissionModel;
            serviceResponse.ResponseStatus = ResponseStatus.Success;

            logger.LogDebug("User permission: {0} ", serviceResponse.Result);
            logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Uses the same flag mapping as GetUserAppPermissions, but without the SystemPostDesigner
        /// and QueryDDA flags. It also confirms first that the logged-in user row exists.
        /// </summary>
        public async Task<ServiceResponse<UserPermissionModelForTenant>> GetUserPermissionsForTenant()
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<UserPermissionModelForTenant>();

            var user = await this.userRepository.GetSingle(x => x.UserId == finxContext.LoggedInUserId.Value);
            // A missing user ends the call early with NotAuthorized and a User_NotAuthorized
            // error, and no permissions are read. The user-name slot in the message is filled with
            // an empty string.
            if (user == null)
            {
                logger.LogDebug("User  doesn't exist in the system. Please login with a valid user.");
                serviceResponse.ResponseStatus = ResponseStatus.NotAuthorized;
                serviceResponse.AddError("User_NotAuthorized", String.Format("User {0} doesn't exist in the system. Please login with a valid user.", ""));
                return serviceResponse;
            }

            var tenantConfiguration = await tenantLicConfigurationRepository.GetSingle(x => x.TenantId == finxContext.TenantId.Value);

            // GetUserPermissions takes only the user id, unlike the SSID-filtered call used for
            // the current teamspace.
            List<UserPermissionMaskDetails> Result = await this.userRepository.GetUserPermissions(finxContext.LoggedInUserId.Value);


            UserPermissionModelForTenant userPermissionModel = new UserPermissionModelForTenant()
            {
                ManageUserAndGroups = Result.Exists(x => x.Mask == (long)EnumAuthorization.ManageUserAndGroups),
                ViewUserAndGroups = Result.Exists(x => x.Mask == (long)EnumAuthorization.ViewUserAndGroups),
                ManageTenant = Result.Exists(x => x.Mask == (long)EnumAuthorization.ManageTenant),
                AccessTenant = Result.Exists(x => x.Mask == (long)EnumAuthorization.AccessTenant),
                AccessTeamspace = Result.Exists(x => x.Mask == (long)EnumAuthorization.AccessTeamspace),
                ManageTeamspaceConfiguration = Result.Exists(x => x.Mask == (long)EnumAuthorization.ManageTeamspaceConfiguration),
                ViewTeamspaceConfiguration = Result.Exists(x => x.Mask == (long)EnumAuthorization.ViewTeamspaceConfiguration),
                ViewUsageReports = Result.Exists(x => x.Mask == (long)EnumAuthorization.ViewUsageReports),
                ViewLicenseReport = Result.Exists(x => x.Mask == (long)EnumAuthorization.ViewLicenseReport),
                ManageLicense = Result.Exists(x => x.Mask == (long)EnumAuthorization.ManageLicense),
            };

            // Same on-premise rule as above: only a Service mode turns it off.
            if (tenantConfiguration != null)
                userPermissionModel.OnPremiseMode = ((TenantLicensingConfiguration)tenantConfiguration.OnPremiseMode == TenantLicensingConfiguration.Service) ? false : true;
            else
                userPermissionModel.OnPremiseMode = true;

            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = userPermissionModel;

            logger.LogDebug("User permission for tenant: {0} ", serviceResponse.Result);
            logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Reports which predefined roles the user holds at tenant level and in each shared
        /// teamspace. A role is recognised only when a row's mask equals the whole sum of that
        /// role's authorization values, so this is an equality test rather than a subset test. A
        /// missing user returns NotAuthorized, as in GetUserPermissionsForTenant.
        /// </summary>
        public async Task<ServiceResponse<UserRoleModelForTenant>> GetUserRolesForTenantTeamspace()
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<UserRoleModelForTenant>();

            var user = await this.userRepository.GetSingle(x => x.UserId == finxContext.LoggedInUserId.Value);
            if (user == null)
            {
                logger.LogDebug("User  doesn't exist in the system. Please login with a valid user.");
                serviceResponse.ResponseStatus = ResponseStatus.NotAuthorized;
                serviceResponse.AddError("User_NotAuthorized", String.Format("User {0} doesn't exist in the system. Please login with a valid user.", ""));
                return serviceResponse;
            }

            List<Guid> SSIDsToGet = new List<Guid>();
            // The tenant SSID goes first in the query list and later scopes the three tenant-level
            // roles.
            Guid TenantSSID = await tenantRepository.Get(x => x.TenantId == finxContext.TenantId.Value).Select(x => x.SSID).FirstOrDefaultAsync();
            SSIDsToGet.Add(TenantSSID);

            // Teamspaces of type MyTeamspace are excluded, so they get no entry in TeamspacesList.
            List<TeamSpace> Teamspaces = await this.teamspaceRepository.Get(x => x.TenantId == finxContext.TenantId.Value && x.Type != (int)TeamspaceType.MyTeamspace).Select(x => x).ToListAsync();
            // TeamspaceList maps SSID to teamspace id so permission rows can be matched, and
            // TeamspaceIds maps teamspace id to name so the output can be labelled. Dictionary.Add
            // throws ArgumentException if two teamspaces share an SSID or an id.
            Dictionary<Guid, Guid> TeamspaceList = new Dictionary<Guid, Guid>();
            Dictionary<Guid, string> TeamspaceIds = new Dictionary<Guid, string>();

            foreach (TeamSpace teamspace in Teamspaces)
            {
                SSIDsToGet.Add(teamspace.SSID);
                TeamspaceList.Add(teamspace.SSID, teamspace.TeamSpaceId);
                TeamspaceIds.Add(teamspace.TeamSpaceId, teamspace.Name);
            }
            // One repository call fetches the rows for the tenant and for every collected
            // teamspace SSID together.
            List<GetUserRoleMaskDetails> Result = await this.userRepository.GetUserRolePermissions(SSIDsToGet, finxContext.LoggedInUserId.Value);

            // Each tenant role needs a row on the tenant SSID whose mask equals the listed sum. A
            // matching mask on a teamspace SSID does not count here.
            UserRoleModelForTenant userRoleModelForTenant = new UserRoleModelForTenant()
            {
                TenantAdmin = Result.Exists(x => x.Mask == ((long)EnumAuthorization.ViewUserAndGroups +  (long)EnumAuthorization.ManageUserAndGroups + (long)EnumAuthorization.AccessTenant + (long)EnumAuthorization.ManageTenant + (long)EnumAuthorization.ViewLicenseReport + (long)EnumAuthorization.ManageLicense + (long)EnumAuthorization.ViewTeamspaceConfiguration + (long)EnumAuthorization.ManageTeamspaceConfiguration + (long)EnumAuthorization.ViewUsageReports + (long)EnumAuthorization.AccessTeamspace + (long)EnumAuthorization.SystemPostDesigner + (long)EnumAuthorization.QueryDDA) && x.SSID == TenantSSID),
                EnterpriseLicenseAdmin = Result.Exists(x => x.Mask == ((long)EnumAuthorization.ViewUserAndGroups + (long)EnumAuthorization.ManageUserAndGroups + (long)EnumAuthorization.AccessTenant + (long)EnumAuthorization.ViewLicenseReport + (long)EnumAuthorization.ManageLicense + (long)EnumAuthorization.AccessTeamspace) && x.SSID == TenantSSID),
                VisitorAuditor = Result.Exists(x => x.Mask == ((long)EnumAuthorization.ViewUserAndGroups + (long)EnumAuthorization.AccessTenant + (long)EnumAuthorization.ViewLicenseReport + (long)EnumAuthorization.ViewTeamspaceConfiguration + (long)EnumAuthorization.ViewUsageReports + (long)EnumAuthorization.AccessTeamspace) && x.SSID == TenantSSID),
                TeamspacesList = new List<UserRoleModelForTeamspace>()
            };

            foreach (var teamspace in TeamspaceList)
            {
                var teamspaceRoles = new UserRoleModelForTeamspace();
                // The name is found by scanning TeamspaceIds for the teamspace id. Every id was
                // added together with its SSID above, so each teamspace here has a name entry.
                teamspaceRoles.TeamspaceName = TeamspaceIds.Where(x => x.Key == teamspace.Value).Select(x => x.Value).FirstOrDefault();
                teamspaceRoles.TeamspaceId = teamspace.Value;
                // Teamspace roles use the same exact-sum test, scoped to this teamspace's SSID, so
                // a row on the tenant SSID never sets them.
                teamspaceRoles.CentralAppAdmin = Result.Exists(x => x.Mask == ((long)EnumAuthorization.ViewUserAndGroups + (long)EnumAuthorization.ManageUserAndGroups + (long)EnumAuthorization.AccessTenant + (long)EnumAuthorization.ManageTeamspaceConfiguration + (long)EnumAuthorization.ViewTeamspaceConfiguration + (long)EnumAuthorization.ViewUsageReports + (long)EnumAuthorization.AccessTeamspace + (long)EnumAuthorization.ViewLicenseReport + (long)EnumAuthorization.ManageLicense + (long)EnumAuthorization.SystemPostDesigner + (long)EnumAuthorization.QueryDDA) && x.SSID == teamspace.Key);
                teamspaceRoles.SystemPostDesigner = Result.Exists(x => x.Mask == ((long)EnumAuthorization.AccessTenant + (long)EnumAuthorization.SystemPostDesigner + (long)EnumAuthorization.AccessTeamspace) && x.SSID == teamspace.Key);
                teamspaceRoles.DataDictionaryAdmin = Result.Exists(x => x.Mask == ((long)EnumAuthorization.AccessTenant + (long)EnumAuthorization.QueryDDA + (long)EnumAuthorization.AccessTeamspace) && x.SSID == teamspace.Key);
                userRoleModelForTenant.TeamspacesList.Add(teamspaceRoles);
            }

            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = userRoleModelForTenant;

            logger.LogDebug("User roles for tenant and teamspaces: {0} ", serviceResponse.Result);
            logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Lists, for each active solution in the given library of the current tenant, whether the
        /// user holds the Create or Review right on it. A missing user returns NotAuthorized, as in
        /// the other methods.
        /// </summary>
        public async Task<ServiceResponse<List<SolutionRoleModel>>> GetSolutionRolesForLibrary(Guid libraryID)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<List<SolutionRoleModel>>();

            var user = await this.userRepository.GetSingle(x => x.UserId == finxContext.LoggedInUserId.Value);
            if (user == null)
            {
                logger.LogDebug("User  doesn't exist in the system. Please login with a valid user.");
                serviceResponse.ResponseStatus = ResponseStatus.NotAuthorized;
                serviceResponse.AddError("User_NotAuthorized", String.Format("User {0} doesn't exist in the system. Please login with a valid user.", ""));
                return serviceResponse;
            }

            List<Guid> SSIDsToGet = new List<Guid>();

            // Only active solutions of the current tenant stored under libraryID are considered.
            // When there are none, the SSID list is empty and the result is an empty list.
            List<FR_FileInfo_ScriptFiles> Solutions = await this.solutionRepository.Get(x => x.TenantId == finxContext.TenantId.Value && x.State == (int)State.Active && x.StoreId == libraryID).Select(x => x).ToListAsync();
            // The dictionary is keyed by file name, so Dictionary.Add throws ArgumentException if
            // two active solutions in the library share a file name.
            Dictionary<string, Guid> SolutionsList = new Dictionary<string, Guid>();

            foreach (FR_FileInfo_ScriptFiles solution in Solutions)
            {
                SSIDsToGet.Add(solution.SSID);
                SolutionsList.Add(solution.FileName, solution.SSID);
            }

            List<GetUserRoleMaskDetails> Result = await this.userRepository.GetUserRolePermissions(SSIDsToGet, finxContext.LoggedInUserId.Value);

            List<SolutionRoleModel> solutionRoleModel = new List<SolutionRoleModel>();
            foreach (var solution in SolutionsList)
            {
                var solRoles = new SolutionRoleModel();
                solRoles.SolutionName = solution.Key;
                // Creator and Reviewer each need a row on this solution's SSID whose mask equals
                // that single right exactly.
                solRoles.Creator = Result.Exists(x => x.Mask == (long)EnumAuthorization.Create && x.SSID == solution.Value);
                solRoles.Reviewer = Result.Exists(x => x.Mask == (long)EnumAuthorization.Review && x.SSID == solution.Value);
                solutionRoleModel.Add(solRoles);
            }
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = solutionRoleModel;

            logger.LogDebug("User roles for solutions: {0} ", serviceResponse.Result);
            logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Resolves user names to the ids of active users only. Names that match no active user are
        /// left out, so the result can be shorter than the input, and its order is not tied to the
        /// input order. Contains on the captured list becomes an IN filter in the Entity Framework
        /// query.
        /// </summary>
        public async Task<ServiceResponse<List<Guid>>> GetByNames(List<string> userName)
        {
            ServiceResponse<List<Guid>> serviceResponse = new ServiceResponse<List<Guid>>();
            List<Guid> userDal = await userRepository.Get(x => userName.Contains(x.UserName) && x.State == (int)MelriTro.DAL.Entities.Constants.State.Active).Select(x => x.UserId).ToListAsync();
            serviceResponse.Result = userDal;
            return serviceResponse;
        }

        public async Task<ServiceResponse<List<UsersForPermission>>> GetUsersOfTeamSpace(Guid tenantId, Guid teamspceid)
        {
            var serviceResponse = new ServiceResponse<List<UsersForPermission>>();
            // The repository receives the permission as its enum member name, the string
            // AccessTeamspace, rather than as a numeric mask, along with the tenant and teamspace
            // ids. Its list is returned unchanged with Success.
            var UsersOnTeamSpace = await userRepository.GetUsersForPermission(System.Enum.GetName(typeof(MelriTro.Auth.EnumAuthorization), EnumAuthorization.AccessTeamspace), tenantId, teamspceid);
            serviceResponse.Result = UsersOnTeamSpace;
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            return serviceResponse;
        }

        #endregion Public Methods
    }
}
