/*
 * Extends the policy repository with queries that include schedules, users and groups, or all
 * sites, and a DeleteSchedules call that returns a Policy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using MelriTro.DAL.Entities;


namespace MelriTro.DAL
{
    public interface IPolicyRepository : IRepository<Policy>
    {
        List<Policy> GetPolicyWithSchedule(Expression<Func<Policy, bool>> condition);
        Policy DeleteSchedules(Policy policy);

        /// <summary>
        /// The IQueryable result can still be filtered further, whereas GetPolicyWithSchedule
        /// returns an already loaded List.
        /// </summary>
        IQueryable<Policy> GetPolicyWithUserAndGroup(Expression<Func<Policy, bool>> condition);
        IQueryable<Policy> GetPolicyOfAllSite(Expression<Func<Policy, bool>> condition);

    }
}
