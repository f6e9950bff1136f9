 /*
  * Async IS_ServiceData lookups, each scoped by a teamspace id and a tenant id: two key on
  * wsdlName and two on the service id, with the Check methods yielding a bool and the Get methods
  * the entity.
  */
 using System.Threading.Tasks;
using MelriTro.DAL.Entities.IS;

namespace MelriTro.DAL.IRepositories
{
    public interface IServiceDataRepository : IRepository<IS_ServiceData>
    {
        Task<bool> CheckServiceName(string wsdlName, System.Guid teamspaceId, System.Guid tenandId);
        Task<IS_ServiceData> GetServiceDetails(string wsdlName, System.Guid teamspaceId, System.Guid tenandId);
        Task<IS_ServiceData> GetServiceDetailsById(System.Guid serviceId, System.Guid teamspaceId, System.Guid tenandId);   
        Task<bool> CheckByServiceId(System.Guid serviceId, System.Guid teamspaceId, System.Guid tenandId);   
    }
}
