/*
 * Extends the User repository with async user, group, role and permission lookups, most of them
 * scoped by tenant and teamspace Guids. Many methods take predicate expressions built by the
 * caller, and permission checks use long masks. Several methods take three Guids by position in
 * differing orders, so a swapped argument still compiles and must be checked at each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MelriTro.DAL
{
    public interface IUserRepository : IRepository<User>
    {
        Task<IEnumerable<ManagerIdProjection>> GetAllUsersWithProjection(Expression<Func<User, bool>> condition, Expression<Func<User, ManagerIdProjection>> projection);
        Task<User> GetGroupsByUser(Expression<Func<User, bool>> condition);
        Task<User> GetUserByEmail(Expression<Func<User, bool>> condition);
        Task<List<RoleMask>> GetRolesOfUser(Guid UserId, Guid TeamspaceId, Guid TenantId);
        /// <summary>
        /// Overloads the async GetRolesOfUser; passing a predicate selects this synchronous
        /// IQueryable version over UserRoleDetails.
        /// </summary>
        IQueryable<UserRoleDetails> GetRolesOfUser(Expression<Func<UserRoleDetails, bool>> condition);
        Task<List<UsersForRole>> GetUsersForRole(string roleName, Guid TeamspaceId, Guid TenantId);
        Task<List<UsersForRoleDef>> GetUsersForRoleDesc(string roleName, Guid TeamspaceId, Guid TenantId);
        /// <summary>
        /// TenantId comes before TeamspaceId here, the reverse of GetUsersForRole; omitting
        /// TeamspaceId passes Guid.Empty.
        /// </summary>
        Task<List<UsersForPermission>> GetUsersForPermission(string permission, Guid TenantId, Guid TeamspaceId = default);
        Task<bool> IsUserIngroup(string UserName, string GroupName, Guid TeamspaceId);
        Task<List<LicensesAppsSummary>> GetUserLicensesAppsSummaries(string userIds);
        Task<List<TeamspaceAndgroupModel>> GetGroupsOfAUserOnBasisOfApps(Guid TenantId, Guid userId);
        Task<List<User>> GetGroupsAndPoliciesByUser(Expression<Func<User, bool>> condition);
        Task<List<UserPermissionMaskDetails>> GetUserTenantAndTeamspacePermissions(List<Guid> SSIDs, Guid UserId);
        Task<bool> CheckUserPermission(Guid SSID, Guid UserId, long Mask);
        Task<List<UserPermissionMaskDetails>> GetUserPermissions(Guid UserId);
        Task<List<GetUserRoleMaskDetails>> GetUserRolePermissions(List<Guid> SSIDs, Guid UserId);
        /// <summary>
        /// Returns masks as long, the same type that CheckUserPermission takes.
        /// </summary>
        Task<List<long>> GetPermissionMasksOfDataItemByUser(Guid TenantId, Guid TeamspaceId, Guid UserId, Guid libraryid, Guid DataItemId);
    }
}
