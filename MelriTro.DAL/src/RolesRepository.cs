using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    /// <summary>
    ///  Methods handling Role related DB access    
    ///  Inherits base repository class with CRUD methods operating on RoleMask table
    /// </summary>
    public class RolesRepository : Repository<RoleMask>, IRolesRepository
    {
        /// <summary>
        /// DI via base class
        /// </summary>
        /// <param name="finxDbContext">Entfx DB context</param>
        public RolesRepository(FinxDbContext finxDbContext)
            : base(finxDbContext)
        {

        }

        /// <summary>
        /// Both the role code name and the SSID must match exactly; it runs synchronously and
        /// builds a list of user details only.
        /// </summary>
        public List<UsersForRole> GetUserbyRolesOnResource(string name, Guid SSID)
        {
            // The projection keeps id, names, user name and email, so the rest of each view row is
            // dropped before the data leaves the database.
            return _DbContext.GetUserByRoleOnResource.Where(x => x.RoleCodeName == name && x.SSID == SSID).Select(x => new UsersForRole { UserId = x.UserId, FirstName = x.FirstName, UserName = x.UserName, Email = x.Email, LastName = x.LastName }).ToList();
        }

        public async Task<List<UsersForRole>> GetUsersForRoles(string roleName, Guid TeamspaceId, Guid TenantId)
        {
            // Positional order must stay teamspace, tenant, role name.
            return await this._DbContext.Database.SqlQuery<UsersForRole>("EXEC GetAllUserForRole  @TeamspaceID,@TenantID,@RoleName", new SqlParameter("@TeamSpaceID", TeamspaceId), new SqlParameter("@TenantID", TenantId), new SqlParameter("@RoleName", roleName)).ToListAsync();
        }
    }
}
