/*
 * Gives three job executors a JobCallBack that throws NotSupportedException for any job model, so
 * a scheduler that tries a callback on these executors gets an exception rather than a
 * JobResponse.
 */
using System;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.UG.Executor
{
    // These jobs finish in Run; callbacks are not used by them.
    public partial class DeleteResourceExecutor
    {
        public Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            throw new NotSupportedException();
        }
    }

    public partial class InfraJobExecutor
    {
        public Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            throw new NotSupportedException();
        }
    }

    public partial class RoiExecutor
    {
        public Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            throw new NotSupportedException();
        }
    }
}
