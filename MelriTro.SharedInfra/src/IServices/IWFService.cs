/*
 * Declares starting a process from an int definition id and a user name, and completing a task by
 * its int id.
 */
using System.Threading.Tasks;

namespace MelriTro.SharedInfra.IServices
{
    public interface IWFService
    {
        Task<int> StartProcess(int SolutionDefID, string UserName);
        Task<bool> CompleteTask(int TaskID);
    }
}
