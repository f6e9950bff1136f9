/*
 * Extends the group repository with three async queries: two filter groups by an expression and
 * return lists of Group, and one returns UsersForPermission by group name, tenant and teamspace.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using MelriTro.DAL.Entities;


namespace MelriTro.DAL
{
    public interface IGroupRepository : IRepository<Group>
    {
        Task<List<Group>> GetUsersInGroup(Expression<Func<Group, bool>> condition);
        Task<List<Group>> GetUsersAndPoliciesInGroup(Expression<Func<Group, bool>> condition);
        Task<List<UsersForPermission>> GetUserinGroupByNameAndTeamspace(string GroupName, Guid TenantId, Guid teamspaceId);
    }
}
