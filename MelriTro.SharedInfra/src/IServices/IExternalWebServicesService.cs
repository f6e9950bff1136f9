/*
 * Declares management of external web service entries in the same shape as the connections
 * contract. Listings at global and teamspace level are synchronous IQueryables, add and update are
 * async, and deletion takes arrays of names.
 */
#region
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public  interface IExternalWebServicesService
    {
        ServiceResponse<IQueryable<ExternalWebServiceModel>> GetWebServices();

        ServiceResponse<IQueryable<ExternalWebServiceModel>> GetWebServicesTeamspace();

        Task<ServiceResponse<ExternalWebServiceModel>> AddWebService(ExternalWebServiceModel data);
        Task<ServiceResponse<ExternalWebServiceModel>> UpdateWebService(ExternalWebServiceModel data);

        Task<ServiceResponse<bool>> DeleteWebServices(string[] conNames);

        /// <summary>
        /// Deletion at teamspace level is a separate member from the global DeleteWebServices.
        /// </summary>
        Task<ServiceResponse<bool>> DeleteWebServicesByTeamspace(string[] conNames);

    }
}
