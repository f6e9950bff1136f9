/*
 * Scheduler job that takes a cache key from its job data under "Cachekeys" and removes it through
 * the cache service it was built with. JobBasedCacheChangeNotifier puts the key there. Run reports
 * Completed or Error to the scheduler as a finished task instead of throwing.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.Caching
{
    public class CacheInvalidationJob : IJob
    {
        private ICacheService cacheService = null;
        private ILogger<CacheInvalidationJob> logger = null;
        public CacheInvalidationJob(ILogger<CacheInvalidationJob> logger, ICacheService cacheService)
        {
            this.cacheService = cacheService;
            this.logger = logger;
        }

        public Task<JobResponse> JobCallBack(JobModel jobModel)
        {
            throw new NotImplementedException();
        }

        public Task<JobResponse> Run(JobModel jobModel)
        {
            try
            {
                logger.LogInformation("Running CacheInvalidationJob..");
                var key = jobModel.JobData["Cachekeys"].ToString();
                // It calls Remove rather than Invalidate, so running the job does not notify again
                // and schedule another job for the same key.
                cacheService.Remove(key);
                logger.LogDebug("Key removed from cache .{0}", key);
                var jobReponse = new JobResponse { JobId = jobModel.JobId, status = JobStatus.Completed, JobData = jobModel.JobData, JobMessage = "" };
                return Task.FromResult(jobReponse);
            }
            catch(Exception ex)
            {
                // A missing "Cachekeys" entry or null job data ends up here, and the failure is
                // returned as an Error response rather than a faulted task.
                logger.LogError(ex, "Error while executing cacheinvalidation job");
                var jobReponse = new JobResponse { JobId = jobModel.JobId, status = JobStatus.Error, JobData = jobModel.JobData, JobMessage = "Caching_Job_Errored_Out" };
                return Task.FromResult(jobReponse);
            }
        }
    }
}
