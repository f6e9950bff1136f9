/*
 * Declares adding a job; ExecuteSave defaults to false and jobExecutionType defaults to 3.
 */
using System.Threading.Tasks;
namespace MelriTro.SharedInfra.Scheduler
{
    public interface IJobManager
    {
        Task<bool> AddJob(JobModel jobModel, bool ExecuteSave=false, byte jobExecutionType=3);
    }
}
