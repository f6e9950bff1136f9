/*
 * Extends the TeamSpace repository with access-filtered querying, creation, admin-user updates,
 * deletion checks and marking, and listings of teamspaces per user or per tenant. Creation and
 * admin updates are synchronous, and the rest except GetByAccess are async.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
namespace MelriTro.DAL
{
    public interface ITeamSpaceRepository : IRepository<TeamSpace>
    {
        /// <summary>
        /// The predicate is paired with a user id and a long mask, and the IQueryable result can be
        /// composed further before it runs.
        /// </summary>
        IQueryable<TeamSpace> GetByAccess(Expression<Func<TeamSpace, bool>> condition, Guid UserId, long Mask);
        bool CreateTeamspace(string name, string desc, Guid UserId,Guid TenantId,string AdminUser, string SystemPostDesignerUsers, string QueryDDAUsers, Dictionary<string, string> param, int teamSpaceLanguageId);
        Task<List<UserTeamspaces>> GetUsersTeamspace(Guid UserId);
        bool UpdateTeamspaceAdminUsers(Guid TeamspaceId, string adminUserIds);
        Task<List<TeamspaceAndgroupModel>> GetTeamspaceAndGroup(Guid TenantId);
        Task<bool> ValidateDeleteItem(string ids, int ItemLevel);
        Task<bool> MarkForDeletion(List<Guid> TeamspaceIds);
    }
}
