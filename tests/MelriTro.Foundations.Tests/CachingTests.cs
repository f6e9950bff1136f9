/*
 * Checks the caching services through a Unity container set up the way the registrations expect.
 * The desktop cache stores, expires and invalidates keys. The job-based change notifier does not
 * remove a key itself: it queues a job, and running that job removes it. Each test builds its own
 * container, so one test's registrations never reach the other.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.Caching;
using MelriTro.SharedInfra.Scheduler;
using Microsoft.Extensions.Logging;
using Unity;
using Xunit;

namespace MelriTro.Foundations.Tests
{
    public class CachingTests
    {
        /// <summary>
        /// Stands in for the scheduler: AddJob only records the job and reports success, so the
        /// test can take the queued job and run it itself.
        /// </summary>
        private class JobManagerSpy : IJobManager
        {
            public List<JobModel> Added = new List<JobModel>();
            public Task<bool> AddJob(JobModel jobModel, bool ExecuteSave = false, byte jobExecutionType = 3) { Added.Add(jobModel); return Task.FromResult(true); }
        }

        internal static IUnityContainer Container()
        {
            var c = new UnityContainer();
            c.RegisterInstance<ILoggerFactory>(new LoggerFactory());
            // An open generic mapping, so any ILogger<T> a caching class asks for is built by the
            // container from the registered LoggerFactory.
            c.RegisterType(typeof(ILogger<>), typeof(Logger<>));
            return c;
        }

        [Fact]
        public void DesktopCache_StoresExpiresAndInvalidates()
        {
            var c = Container();
            CacheRegistartion.RegisterDesktopCachingServices(c);
            var cache = c.Resolve<ICacheService>();

            cache.AddOrUpdate("t^^^desk", "value");
            Assert.True(cache.GetValue("t^^^desk", out string value));
            Assert.Equal("value", value);

            // With -1 as the third argument the entry is already expired, so the read right after
            // it misses.
            cache.AddOrUpdate("t^^^old", "value", -1);
            Assert.False(cache.GetValue("t^^^old", out string _));

            cache.Invalidate("t^^^desk");
            Assert.False(cache.GetValue("t^^^desk", out string _));
        }

        [Fact]
        public async Task JobNotifier_QueuesInvalidationJob_ThatRemovesTheKey()
        {
            var c = Container();
            CacheRegistartion.RegisterWebCachingServices(c);
            // Both registrations go into one container, so the notifier and the IJob it names are
            // resolved alongside the cache the test writes to.
            CacheRegistartion.RegisterDesktopCachingServices(c); // the web service reads its settings from the database
            var jobs = new JobManagerSpy();
            c.RegisterInstance<IJobManager>(jobs);
            var cache = c.Resolve<ICacheService>();
            cache.AddOrUpdate("t^^^job", 1);

            // Notify only queues work: the spy must hold exactly one job, and the key stays until
            // that job runs.
            c.Resolve<ICacheChangeNotifier>(CacheConstants.CacheChangeNotifier_Job).Notify("t^^^job");
            var job = Assert.Single(jobs.Added);
            // The job's ClassName is resolved as a named IJob registration; running it performs
            // the removal that Notify scheduled.
            var response = await c.Resolve<IJob>(job.ClassName).Run(job);

            Assert.Equal(JobStatus.Completed, response.status);
            Assert.False(cache.GetValue("t^^^job", out int _));
        }
    }
}
