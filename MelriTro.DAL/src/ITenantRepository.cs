/*
 * Extends the Tenant repository with async creation from a DataTable plus a parameter object,
 * yielding a Guid.
 */
using System;
using System.Data;
using System.Threading.Tasks;

namespace MelriTro.DAL
{
    public interface ITenantRepository : IRepository<Tenant>
    {
        Task<Guid> CreateTenantAsync(DataTable dt, CreateTenantParamDal TenantParam);
    }
}
