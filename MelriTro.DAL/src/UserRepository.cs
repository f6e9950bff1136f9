/*
 * Reads users and their access data, combining LINQ over the shared FinxDbContext with stored
 * procedures run through Database.SqlQuery. The LINQ methods filter by caller-supplied expressions
 * or by user and SSID, eager-loading related collections where needed, and most of them
 * materialize their results right away. The procedure wrappers map result columns onto model
 * properties by name. Procedure parameters are bound by the names in each EXEC text, so method
 * argument order need not match the procedure's order.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    /// <summary>
    /// DB all methods related to Users.
    /// </summary>
    public class UserRepository : Repository<User>, IUserRepository
    {
        /// <summary>
        /// DI via base class
        /// </summary>
        /// <param name="finxDbContext"></param>
        public UserRepository(FinxDbContext finxDbContext)
            : base(finxDbContext)
        {
        }

        /// <summary>
        /// Distinct runs on whole User entities before the projection, so duplicates are removed
        /// per user, not per projected value: two different users whose projections are equal both
        /// yield a row.
        /// </summary>
        public async Task<IEnumerable<ManagerIdProjection>> GetAllUsersWithProjection(Expression<Func<User, bool>> condition, Expression<Func<User, ManagerIdProjection>> projection)
        {
            return await _dbSet.Where(condition).Distinct().Select(projection).ToListAsync();
        }

        public async Task<User> GetGroupsByUser(Expression<Func<User, bool>> condition)
        {
            // Groups is eager-loaded for the first user that matches condition; the result is null
            // when none match.
            return await _dbSet.Include(u => u.Groups).Where(condition).FirstOrDefaultAsync();
        }

        public async Task<List<User>> GetGroupsAndPoliciesByUser(Expression<Func<User, bool>> condition)
        {
            // Loads every matching user with both Groups and Policies filled, in a single query.
            return await _dbSet.Include(u => u.Groups).Include(u => u.Policies).Where(condition).ToListAsync();
        }

        public async Task<List<RoleMask>> GetRolesOfUser(Guid UserId, Guid TeamspaceId, Guid TenantId)
        {
            // The method takes UserId first, but the EXEC text lists TeamspaceID, TenantID,
            // UserID. Each value still reaches the right slot because it is bound by name, and
            // rows map onto RoleMask by column name.
            List<RoleMask> result = await this._DbContext.Database.SqlQuery<RoleMask>("exec GetUserRoles  @TeamspaceID,@TenantID,@UserID",new SqlParameter("@TeamSpaceID", TeamspaceId),
                new SqlParameter("@TenantID", TenantId),
                new SqlParameter("@UserID", UserId)).ToListAsync();
            return result;
        }
        
        /// <summary>
        /// This overload returns a deferred query over RoleQueryDetails, which runs only when the
        /// caller enumerates it.
        /// </summary>
        public IQueryable<UserRoleDetails> GetRolesOfUser(Expression<Func<UserRoleDetails, bool>> condition)
        {
            return _DbContext.RoleQueryDetails.Where(condition).AsQueryable();
        }

        public async Task<User> GetUserByEmail(Expression<Func<User, bool>> condition) {
            // SingleOrDefaultAsync returns null when nothing matches and throws
            // InvalidOperationException if condition matches more than one user. The user's Tenant
            // is loaded along with it.
            return await _dbSet.Include(path => path.Tenant).SingleOrDefaultAsync(condition);
        }

        /// <summary>
        /// exec GetAllUserForRole  @TeamspaceID,@TenantID,@RoleName
        /// </summary>
        /// <param name="roleName"></param>
        /// <param name="TeamspaceId"></param>
        /// <param name="TenantId"></param>
        /// <returns></returns>
        public async Task<List<UsersForRole>> GetUsersForRole(string roleName, Guid TeamspaceId, Guid TenantId)
        {
            // Runs the same procedure with the same parameters as
            // RolesRepository.GetUsersForRoles.
            return await this._DbContext.Database.SqlQuery<UsersForRole>("EXEC GetAllUserForRole  @TeamspaceID,@TenantID,@RoleName", new SqlParameter("@TeamSpaceID", TeamspaceId), new SqlParameter("@TenantID", TenantId), new SqlParameter("@RoleName", roleName)).ToListAsync();
        }
        
        /// <summary>
        /// exec GetAllUserForRoleDesc  @TeamspaceID,@TenantID,@RoleDesc
        /// </summary>
        /// <param name="RoleDesc"></param>
        /// <param name="TeamspaceId"></param>
        /// <param name="TenantId"></param>
        /// <returns></returns>
        public async Task<List<UsersForRoleDef>> GetUsersForRoleDesc(string RoleDesc, Guid TeamspaceId, Guid TenantId)
        {
            // Variant keyed by role description instead of role name, returning UsersForRoleDef
            // rows.
            return await this._DbContext.Database.SqlQuery<UsersForRoleDef>("EXEC GetAllUserForRoleDesc  @TeamspaceID,@TenantID,@RoleDesc", new SqlParameter("@TeamSpaceID", TeamspaceId), new SqlParameter("@TenantID", TenantId), new SqlParameter("@RoleDesc", RoleDesc)).ToListAsync();
        }

        /// <summary>
        /// Check if the given user is in the group
        /// </summary>
        /// <param name="UserName"></param>
        /// <param name="GroupName"></param>
        /// <param name="TeamspaceId"></param>
        /// <returns></returns>
        public async Task<bool> IsUserIngroup(string UserName, string GroupName, Guid TeamspaceId)
        {
            // Takes the first column of the first row as a bool; when the procedure returns no
            // rows, FirstOrDefaultAsync yields false.
            bool result = await this._DbContext.Database.SqlQuery<bool>("EXEC IsUserIngroup  @UserName, @GroupName, @TeamspaceId", new SqlParameter("@UserName", UserName),
                new SqlParameter("@GroupName", GroupName),
                new SqlParameter("@TeamspaceId", TeamspaceId)
                ).FirstOrDefaultAsync();
            return result;
        }

        /// <summary>
        /// Get user for permission
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="TeamspaceId"></param>
        /// <param name="TenantId"></param>
        /// <returns></returns>
        public async Task<List<UsersForPermission>> GetUsersForPermission(string permission, Guid TenantId,Guid teamspaceId=default(Guid))
        {
            // When teamspaceId is omitted, Guid.Empty is sent as a real value rather than NULL.
            return await this._DbContext.Database.SqlQuery<UsersForPermission>("EXEC GetUsersForPermission  @TenantID,@InputPermission,@TeamspaceId", new SqlParameter("@TenantID", TenantId), new SqlParameter("@InputPermission", permission), new SqlParameter("@TeamspaceId", teamspaceId)).ToListAsync();
        }



        public async Task<List<LicensesAppsSummary>> GetUserLicensesAppsSummaries(string userIds)
        {
            // Null is replaced by an empty string so the parameter always carries a value, since a
            // SqlParameter whose Value is null is not sent to the server. The string is passed
            // whole, with no splitting here.
            var concatenatedUserIds = string.Empty;
            if (userIds != null) {
                concatenatedUserIds = userIds;
            }
            return await _DbContext.Database.SqlQuery<LicensesAppsSummary>("EXEC GetUserLicensesAppsSummary  @UserIds", new SqlParameter("@UserIds", concatenatedUserIds)).ToListAsync();
        }

        public async Task<List<TeamspaceAndgroupModel>> GetGroupsOfAUserOnBasisOfApps(Guid TenantId, Guid userId)
        {
            return await this._DbContext.Database.SqlQuery<TeamspaceAndgroupModel>("EXEC GetGroupsOfAUserOnBasisOfApps  @TenantID,@UserId", new SqlParameter("@TenantID", TenantId), new SqlParameter("@UserId", userId)).ToListAsync();
        }

        public async Task<List<UserPermissionMaskDetails>> GetUserTenantAndTeamspacePermissions(List<Guid> SSIDs, Guid UserId)
        {
            // An empty SSIDs list gives an IN test that matches nothing, so the result is empty.
            return await _DbContext.UserPermissionMaskDetails.Where(x => SSIDs.Contains(x.SSID) && x.UserId == UserId).ToListAsync();
        }

        public async Task<List<UserPermissionMaskDetails>> GetUserPermissions(Guid UserId)
        {
            // Returns every permission row of the user across all SSIDs.
            return await _DbContext.UserPermissionMaskDetails.Where(x => x.UserId == UserId).ToListAsync();
        }

        public async Task<List<GetUserRoleMaskDetails>> GetUserRolePermissions(List<Guid> SSIDs, Guid UserId)
        {
            // Applies the same SSID and user filter as GetUserTenantAndTeamspacePermissions, but
            // to role mask rows.
            return await _DbContext.GetUserRoleMaskDetails.Where(x => SSIDs.Contains(x.SSID) && x.UserId == UserId).ToListAsync();
        }

        public async Task<bool> CheckUserPermission(Guid SSID, Guid UserId, long Mask)
        {
            // Counts rows whose Mask equals the requested value exactly. For example, two matching
            // rows give 2, which is above 0, so the user is reported as having the permission.
            var result = await _DbContext.UserPermissionMaskDetails.Where(x => x.SSID == SSID && x.UserId == UserId && x.Mask == Mask).CountAsync();
            if (result > 0)
            {
                return true;
            }
            return false;
        }

        public async Task<List<long>> GetPermissionMasksOfDataItemByUser(Guid TenantId, Guid TeamspaceId,Guid UserId,Guid libraryid, Guid DataItemId)
        {
                // The EXEC text lists library, item, user, tenant and teamspace, an order
                // different from the method's arguments, but binding is by name. Each row's single
                // column is read as a long.
                List<long> result = await this._DbContext.Database.SqlQuery<long>("exec GetPermissionMasksOfDataItemByUser @LibraryID, @DataItemId, @UserID, @TenantId, @TeamspaceId",
                    new SqlParameter("@LibraryID", libraryid),
                    new SqlParameter("@DataItemID", DataItemId),
                    new SqlParameter("@UserID", UserId),
                    new SqlParameter("@TenantId", TenantId),
                    new SqlParameter("@TeamspaceId", TeamspaceId)
                    ).ToListAsync();
            return result;
        }
    }
}
