/*
 * Binds group-role mappings to the generic repository and adds removal of a given list of
 * mappings.
 */
using MelriTro.DAL.Repositories;

using System.Collections.Generic;
using System.Data.Entity;
namespace MelriTro.DAL
{
    public class GroupRoleMapRepository : Repository<GroupRoleMap>, IGroupRoleMapRepository
    {
        public GroupRoleMapRepository(FinxDbContext dbContext) : base(dbContext)          
        {
        }

        public bool DeleteGroupRoleMappingBySSID(List<GroupRoleMap> groupRole) {

            // RemoveRange only marks these rows deleted in the context; nothing reaches the
            // database until the context saves, and the method returns true regardless.
            this.finxDbContext.GroupRoleMap.RemoveRange(groupRole);
            return true;
        }
    }
}
