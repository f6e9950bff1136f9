/*
 * Adds one async query that returns a single TenantLicConfiguration matching a predicate
 * expression built by the caller.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MelriTro.DAL
{
    public interface ITenantLicConfigurationRepository : IRepository<TenantLicConfiguration>
    {
        Task<TenantLicConfiguration> GetTenantConfigurationWithTenantData(Expression<Func<TenantLicConfiguration, bool>> condition);
    }
}
