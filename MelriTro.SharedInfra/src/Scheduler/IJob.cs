/*
 * Declares a job that runs from a JobModel and handles its callback, each returning a JobResponse.
 */
using System.Threading.Tasks;

namespace MelriTro.SharedInfra.Scheduler
{
    public interface IJob
    {
        Task<JobResponse> Run(JobModel jobModel);
        Task<JobResponse> JobCallBack(JobModel jobModel);
       
    }
}
