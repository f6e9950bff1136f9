using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using MelriTro.Scheduler;
using MelriTro.SharedInfra.Scheduler;
using Unity;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// Jobs at the same time: deferred actions launched together are due together, and the scheduler (023) runs their jobs
    /// at once (up to 8), each completing its assignment in a transaction of its own on the one FinxDB file.
    /// </summary>
    public partial class RepositoryWorkflowJobsTests
    {
        [Fact]
        public void DeferredActionsLaunchedTogetherAllComplete()
        {
            using (var finx = WithUser())
            {
                Guid library = Guid.NewGuid(), solution = Guid.NewGuid();
                // The Rename action deferred: its plug-in allows async and the activity isn't Sync, so its job completes the assignment.
                string procDef = Deployed(finx, library, solution, Solution.Replace("PlugInName='Rename' " + Activity, "PlugInName='Rename' " + Activity.Replace("Sync='true'", "Sync='false'")));
                Call(finx, HttpMethod.Post, "api/v1/wf/Plugins", "{\"Name\":\"Rename\",\"MetaData\":\"<Plugin Name='Rename' Assembly='MelriTro.Plugins' Class='MelriTro.Plugins.RenameProcessPlugin' ASyncAllowed='true' />\"}");
                for (int i = 0; i < 8; i++)
                    Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + Guid.NewGuid() + "\",\"ItemTitle\":\"Form " + i + "\"}").Content.ReadAsStringAsync().Result);
                var scheduler = ((IUnityContainer)finx.Server.Configuration.DependencyResolver.GetService(typeof(IUnityContainer))).Resolve<ISchedulerManager>();
                using (var db = finx.Db())
                {
                    // The scheduler's pass (what its timer does each minute), until no job is due or running.
                    for (int i = 0; i < 60 && db.SchedulerJobDetails.Any(j => j.Status == (byte)DBJobStatus.Created || j.Status == (byte)DBJobStatus.InProgress); i++)
                    {
                        ((SchedulerManager)scheduler).PickAndExecuteJobs().Wait();
                        Thread.Sleep(500);
                    }
                    Assert.Equal(Enumerable.Repeat((byte?)DBJobStatus.Completed, 8), db.SchedulerJobDetails.Select(j => j.Status).ToList());
                }
            }
        }
    }
}
