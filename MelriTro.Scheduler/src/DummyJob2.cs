/*
 * Implements IJob with a Run that waits ten seconds, writes "DummyJob2" at error level, and
 * returns an Error response for the given JobId; JobCallBack returns that same Error response
 * without waiting.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.Scheduler
{
    class DummyJob2 : IJob
    {
        private readonly ILogger<DummyJob2> Logger;

        public DummyJob2(ILogger<DummyJob2> Logger)
        {
            this.Logger = Logger;
        }

        public async Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            return new JobResponse()
            {
                JobId = jobModel.JobId,
                status = JobStatus.Error
            };

        }

        public async Task<JobResponse> Run(JobModel jobModel)
        {
            // Thread.Sleep of 10 * 1000 ms holds the calling thread, so this async method finishes
            // synchronously before it returns its task.
            Thread.Sleep(10 * 1000);
            Logger.LogError("DummyJob2");

            return new JobResponse()
            {
                JobId = jobModel.JobId,
                status = JobStatus.Error
            };
        }
    }
}
