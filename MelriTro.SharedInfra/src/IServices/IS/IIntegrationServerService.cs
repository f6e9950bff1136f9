/*
 * Declares asynchronous calls to add, update and abort integration-server tasks, each returning a
 * bool wrapped in ServiceResponse.
 */
using MelriTro.SharedInfra.Models.IS;
using System.Threading.Tasks;

namespace MelriTro.SharedInfra.IServices.IS
{
    public interface IIntegrationServerService
    {
        Task<ServiceResponse<bool>> AddTask(JobDetail serverTaskData);
        Task<ServiceResponse<bool>> UpdateTask(UpdateServerTaskData jobData);
        Task<ServiceResponse<bool>> AbortTask(System.Guid ProcessId, string Note, byte ProcessActions);
    }
}
