/*
 * Declares the user contract: creating and updating users, lookups by id or name, role and
 * permission queries, group and teamspace membership, and admin details. Most members are
 * asynchronous and wrap their results in ServiceResponse; the few synchronous ones return
 * IQueryable for further composition, or a plain bool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra.Models;
using System.Linq.Expressions;
using System.Linq;

namespace MelriTro.SharedInfra.IServices
{
    public interface IUserService
    {
        Task<ServiceResponse<UserModel>> CreateUser(CreateUserModel user);
        Task<ServiceResponse<UserModel>> UpdateUser(UpdateUserModel user, System.Guid UserId);
        Task<ServiceResponse<UserModel>> GetById(System.Guid userId);
        /// <summary>
        /// The condition is an expression tree rather than a delegate, so a LINQ provider can
        /// translate it instead of running it in memory; TenantId is passed separately.
        /// </summary>
        Task<ServiceResponse<List<dynamic>>> Get(System.Guid TenantId, Expression<Func<User, bool>> condition);
        Task<ServiceResponse<bool>> Head(string UserName);
        Task<ServiceResponse<UserModel>> GetByName(string userName);
        Task<ServiceResponse<List<System.Guid>>> GetByNames(List<string> userName);
        Task<ServiceResponse<UserAuthModel>> GetAuthDataForUserByName(string username);
        /// <summary>
        /// Overloaded by GetRolesOfUser(Guid?) below, which is synchronous and returns
        /// IQueryable&lt;AppRoleModel&gt;; its type also accepts null.
        /// </summary>
        Task<ServiceResponse<RolesList>> GetRolesOfUser();
        Task<ServiceResponse<List<UsersForRoleModel>>> GetUsersForRole(string roleName);
        Task<ServiceResponse<List<UsersForRoleDefModel>>> GetUsersForRoleDesc(string roleDesc);
        Task<ServiceResponse<List<UsersForPermissionModel>>> GetUsersForPermission(string permissionName);
        Task<ServiceResponse<UserProfileModel>> GetMySettings();
        Task<ServiceResponse<bool>> IsUserIngroup(string UserName, string GroupName, Guid TeamspaceId);
        ServiceResponse<IQueryable<OdataUserModel>> GetUsers();
        Task<ServiceResponse<List<UserLicensesAppsSummary>>> GetUserLicensesAndAppSummary(Guid[] userIds);
        /// <summary>
        /// The result maps Guid keys to strings.
        /// </summary>
        Task<ServiceResponse<Dictionary<Guid, string>>> DeleteGroupsToUser(Guid[] groupIds, Guid userId);
        Task<ServiceResponse<List<TeamspaceAndGroupList>>> GetAssignedGroupsBasedOnTeamspaceForAUser(Guid userId);
        Task<ServiceResponse<UserProfileModel>> MakeTeamspaceAsDefault(Guid teamSpaceId);
        ServiceResponse<IQueryable<AppRoleModel>> GetRolesOfUser(Guid? userId);
        Task<ServiceResponse<UserModel>> UpdatePersonalInfo(UpdatePersonalUserModel user, System.Guid UserId);
        Task<ServiceResponse<AdminPageDetails>> GetAdminUsersAndDetail();
        Task<ServiceResponse<bool>> UpdateAdminUsersAndDetail(UpdateAdminDetails updateAdminDetails);
        Task<ServiceResponse<bool>> AddUserToMultipleGroups(TeamspaceGroupsModel[] teamspaceGroupModels, Guid UserId);
        Task<ServiceResponse<bool>> DeleteAllUserWithGuids(Guid[] userIds);
        Task<ServiceResponse<UserPermissionModel>> GetUserPermissions();
        Task<ServiceResponse<UserPermissionModel>> GetUserAppPermissions();

        Task<ServiceResponse<UserPermissionModelForTenant>> GetUserPermissionsForTenant();
        Task<ServiceResponse<UserRoleModelForTenant>> GetUserRolesForTenantTeamspace();

        Task<ServiceResponse<List<LibraryRoleModel>>> GetLibraryRolesForTeamspace(Guid teamspaceID);

        Task<ServiceResponse<List<SolutionRoleModel>>> GetSolutionRolesForLibrary(Guid libraryID);
        Task<ServiceResponse<SolutionPermissionModel>> GetLibraryAppPermissions(Guid libraryId);

        /// <summary>
        /// Takes nullable user, teamspace and tenant ids along with the user name, and returns
        /// synchronously.
        /// </summary>
        ServiceResponse<bool> CheckPermissionOnParameter(string UserName, Guid? UserId, Guid? TeamspaceId, Guid? TenantId, int solutionAuthLevel, string ParamValue, string permissionToCheck);
        Task<ServiceResponse<List<UsersForPermission>>> GetUsersOfTeamSpace(Guid tenantId, Guid teamspceid);

        /// <summary>
        /// A synchronous check over a whole array of user ids that returns one bool for all of
        /// them.
        /// </summary>
        bool ValidateUsers(Guid[] userIds);
        Task<bool> IsValidTeamspaceUser(Guid userId, Guid ssIdOfTeamspace);
    }
}
