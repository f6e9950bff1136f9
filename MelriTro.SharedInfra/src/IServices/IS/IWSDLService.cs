/*
 * Declares asynchronous calls to check, generate, publish, fetch and execute services described by
 * WSDL, returning XML as an XDocument where a document comes back.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.IS;
namespace MelriTro.SharedInfra.IServices.IS
{
    public interface IWSDLService
    {
        Task<ServiceResponse<bool>> CheckServiceByName(string serviceName);
        Task<ServiceResponse<string>> GenerateWsdl(PublishRequestEntity publishEntity);
        /// <summary>
        /// A WSDL is found either by name within a teamspace and tenant, or directly by service id
        /// through the overload below.
        /// </summary>
        Task<ServiceResponse<XDocument>> GetWsdl(string wsdlName, System.Guid teamspaceId, System.Guid tenantId);
        Task<ServiceResponse<XDocument>> GetWsdl(System.Guid serviceId);
        /// <summary>
        /// payloadType selects among Object, Json, Soap and FlowT.
        /// </summary>
        Task<ServiceResponse<XDocument>> Execute(ExecutionEntity executionEntity, PayloadType payloadType);
        Task<ServiceResponse<string>> ExecuteInfoPath(ExecutionEntity executionEntity, string input, System.Guid tenant, System.Guid teamspace);
        Task<ServiceResponse<PublishResponseEntity>> Publish(PublishRequestEntity publishEntity);
        Task<ServiceResponse<bool>> CheckServiceByServiceId(System.Guid serviceId);
    }
}
