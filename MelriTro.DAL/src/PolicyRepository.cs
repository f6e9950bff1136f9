using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using MelriTro.DAL.Repositories;
using System.Data.Entity;
using System.Linq.Expressions;

namespace MelriTro.DAL
{
    public class PolicyRepository : Repository<Policy>, IPolicyRepository
    {

        public PolicyRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
            //Context is initilized so no need to initilize
        }
        /// <summary>
        /// Returns the set of policies which matched the condition with their PolicySchedule details
        /// </summary>
        public  List<Policy> GetPolicyWithSchedule(Expression<Func<Policy, bool>> condition)
        {
            // Schedules, users and groups are eager-loaded so the returned list can be used after
            // the context's tracking scope.
            return  context.Policy.Include(path => path.PolicySchedules).Include(path => path.Users).Include(path => path.Groups).Where(condition).ToList();
        }

         /// <summary>
        /// For deleting the policy schedules
        /// </summary>
        public Policy DeleteSchedules(Policy policy)
        {
            // ToList takes a copy first, because removing items from the set while walking the
            // live collection would change it during the loop. The removals are only marked here
            // and take effect on the caller's SaveChanges.
            policy.PolicySchedules.ToList().ForEach(x => context.Set<PolicySchedule>().Remove(x));
            return policy;
        }

        
        /// <summary>
        /// Get the policy with the user and group
        /// </summary>
        public IQueryable<Policy> GetPolicyWithUserAndGroup(Expression<Func<Policy, bool>> condition)
        {
            // The query is deferred and runs when the caller enumerates it, so the context must
            // still be alive at that point.
            return context.Policy.Include(path => path.Users).Include(path => path.Groups).Where(condition);
        }

        /// <summary>
        /// Get the policies matching the condition along with their site
        /// </summary>
        public IQueryable<Policy> GetPolicyOfAllSite(Expression<Func<Policy, bool>> condition)
        {
            // This is deferred like the method above, with only TeamSpace eager-loaded.
            return context.Policy.Include(path => path.TeamSpace).Where(condition);
        }
    }
}
