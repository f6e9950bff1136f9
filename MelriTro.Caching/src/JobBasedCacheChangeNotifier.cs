/*
 * Turns a cache invalidation into a one-time scheduler job. Notify resolves the job manager from
 * the container on each call. It puts the key in the job data under "Cachekeys" and sets the job
 * class to "CacheInvalidationJob". These are the same data key and registration name that
 * CacheInvalidationJob and CacheRegistartion use, so the job can find the key it must remove.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Unity;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.Caching
{
    public class JobBasedCacheChangeNotifier:ICacheChangeNotifier
    {
        private IUnityContainer container;
        private ILogger<JobBasedCacheChangeNotifier> logger;

        public JobBasedCacheChangeNotifier(IUnityContainer container,ILogger<JobBasedCacheChangeNotifier> logger)
        {
            this.container = container;
            this.logger = logger;
        }

        public void Notify(string key)
        {
            logger.LogInformation("Notifier fired for key {0}",key);
            var jobManager = container.Resolve<IJobManager>();

            var jobdata = new Dictionary<object, object>();
            // This key must match exactly, including case, the one CacheInvalidationJob reads.
            jobdata.Add("Cachekeys", key);


            var job = new JobModel
            {
                ClassName = "CacheInvalidationJob",
                JobId = Guid.NewGuid(),
                Type = "CacheInvalidator",
                JobData = jobdata,
                CreatedBy = Guid.NewGuid(),
                StartDate = DateTime.UtcNow,
                JobName = "CacheInvalidation",
                Comments = "Cache will be invalidated.",
                ScheduleType = SchedulerJobType.OneTime
            };

            jobManager.AddJob(job, true);

            logger.LogInformation("Added job for cahce invalidate");

        }
    }
}
