using MelriTro.DAL.Repositories;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;
using System.Linq.Expressions;

namespace MelriTro.DAL
{
    /// <summary>
    /// TenantLicconfiguration repository 
    /// to handle Tenantlicconfiguration specific operation
    /// </summary>
    public class TenantLicConfigurationRepository : Repository<TenantLicConfiguration>, ITenantLicConfigurationRepository
    {
        public TenantLicConfigurationRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {

        }


        /// <summary>
        /// Get any entity for specific criteria
        /// </summary>
        /// <param name="condition">Linq condition</param>
        /// <returns>Entity with its tenant data</returns>
        public async Task<TenantLicConfiguration> GetTenantConfigurationWithTenantData(Expression<Func<TenantLicConfiguration, bool>> condition)
        {
            // SingleOrDefaultAsync returns null when nothing matches and throws when the condition
            // matches more than one configuration, so the condition must pick out a single row.
            return await context.TenantLicConfigurations.Include(x=>x.Tenant).Where(condition).SingleOrDefaultAsync();
        }
    }
}
