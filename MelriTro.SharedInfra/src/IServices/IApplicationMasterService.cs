/*
 * Declares a single asynchronous lookup of an application master record by string key, wrapped in
 * ServiceResponse.
 */
#region
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public interface IApplicationMasterService
    {
        Task<ServiceResponse<GetApplicationMasterModel>> GetApplicationMasterByKey(string key);
    }
}
