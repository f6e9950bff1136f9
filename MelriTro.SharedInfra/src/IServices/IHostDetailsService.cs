/*
 * Declares one async lookup of host details by host name, wrapped in ServiceResponse.
 */
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.IServices
{
   public interface IHostDetailsService
    {
        Task<ServiceResponse<HostDetailModel>> GetByHostName(string hostname);
    }
}
