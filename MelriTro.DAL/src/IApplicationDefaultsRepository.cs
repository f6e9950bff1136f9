/*
 * Repository contract for application defaults that adds a deferred workflow-options query
 * filtered by the caller's expression.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using MelriTro.DAL;

namespace MelriTro.DAL
{
    public interface IApplicationDefaultsRepository : IRepository<ApplicationDefaults>
    {
        IQueryable<ApplicationDefaultsForWorkflow> GetWorkflowConfigOptions(Expression<Func<ApplicationDefaults, bool>> condition);
    }
}
