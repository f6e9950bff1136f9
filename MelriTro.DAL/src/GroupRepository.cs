using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Principal;
using MelriTro.DAL.Repositories;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq.Expressions;

namespace MelriTro.DAL
{
    public class GroupRepository : Repository<Group>, IGroupRepository
    {

        /// <summary>
        /// The shared context comes from the base repository as context, so queries here take part in
        /// the caller's unit of work.
        /// </summary>
        public GroupRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
            //Context is initilized so no need to initilize
        }

        /// <summary>
        /// Returns the set of Groups
        /// </summary>
        public async Task<List<Group>> GetUsersInGroup(Expression<Func<Group, bool>> condition)
        {
            // Users are eager-loaded so callers can read group members after the query without
            // further lazy loads.
            return await context.Group.Include(u => u.Users).Where(condition).ToListAsync();
        }

        /// <summary>
        /// Returns the set of Groups along with Policy
        /// </summary>
        public async Task<List<Group>> GetUsersAndPoliciesInGroup(Expression<Func<Group, bool>> condition)
        {
            // Loads both users and policies in one query; the condition is applied after the
            // includes.
            return await context.Group.Include(u => u.Users).Include(y => y.Policies).Where(condition).ToListAsync();
        }

        /// <summary>
        /// To Get Users in a Group based on Group Name and TeamspaceId
        /// </summary>
        public async Task<List<UsersForPermission>> GetUserinGroupByNameAndTeamspace(string GroupName, Guid TenantId,Guid teamspaceId)
        {
            var data = new List<UsersForPermission>();

            // Arguments are positional in the order teamspace, tenant, group name. The parameter
            // name @TenantID differs in case from @TenantId in the text, which SQL Server resolves
            // case-insensitively under the usual collation.
            data = await context.Database.SqlQuery<UsersForPermission>("EXEC GetUserinGroupByNameAndTeamspace  @teamspaceId,@TenantId,@GroupName",
                new SqlParameter("@teamspaceId", teamspaceId), new SqlParameter("@TenantID", TenantId), new SqlParameter("@GroupName", GroupName)).ToListAsync();
            return data;
        }
    }
}
