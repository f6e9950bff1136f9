/*
 * Declares tenant creation, which returns the new Guid asynchronously, and a synchronous existence
 * check that returns a bool.
 */
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.IServices
{
    public interface ITenantService
    {
        Task<ServiceResponse<System.Guid>> CreateTenantAsync(CreateTenantParam TenantParam);
        ServiceResponse<bool> CheckTenantExist();
    }
}
