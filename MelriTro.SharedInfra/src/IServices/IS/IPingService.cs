/*
 * Declares asynchronous health checks: a test call and a server version read, both returning
 * strings, and a connection test returning bool.
 */
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.IServices.IS
{
    public interface IPingService
    {

        Task<ServiceResponse<string>> TestService();
        Task<ServiceResponse<string>> GetServerVersion();
        Task<ServiceResponse<bool>> TestSAPConnection(SAPServerConfigurationTestConnection logonInformation);
    }
}
