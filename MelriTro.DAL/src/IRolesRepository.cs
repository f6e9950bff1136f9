/*
 * Extends the role mask repository with two lookups of UsersForRole by role name: one async within
 * a teamspace and tenant, one synchronous keyed by SSID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;

namespace MelriTro.DAL
{
    public interface IRolesRepository : IRepository<RoleMask>
    {
        Task<List<UsersForRole>> GetUsersForRoles(string roleName,Guid TeamspaceId,Guid TenantId);

        List<UsersForRole> GetUserbyRolesOnResource(string name,Guid SSID);
    }
}
