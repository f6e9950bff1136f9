using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using MelriTro.DAL;
using MelriTro.SharedInfra.Scheduler;
using Unity;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// Workflow (WF) calls and jobs: a task completed through the WF service without a sign-in, and the jobs
    /// of the ExecutePowershell and deferred SetFormData actions and of the data archive.
    /// </summary>
    public partial class RepositoryWorkflowJobsTests
    {
        [Fact]
        public void WFServiceCompletesNoAssignmentWithoutASignIn()
        {
            using (var finx = WithUser())
                Assert.Equal(HttpStatusCode.Unauthorized, finx.Send(HttpMethod.Post, "api/wf/WFService/Assignment/" + Guid.NewGuid() + "/true/ok").StatusCode);
        }

        /// <summary>The PowerShell stand-in runs no script: the job ends in Error, and the action's task stays open.</summary>
        [Fact]
        public void ExecutePowershellJobWhoseScriptDoesNotRunEndsInError()
        {
            using (var finx = WithUser())
            {
                LaunchedAction(finx, Guid.NewGuid(), "ExecutePowershell", "ExecutePowershellPlugin", "command=Get-Date", "Invoice 1");
                Assert.Equal((byte)DBJobStatus.Error, ActionJobRun(finx));
            }
        }

        /// <summary>The action is Sync, so its process has gone on when the job runs: the job sets the form data once and completes.</summary>
        [Fact]
        public void DeferredSetFormDataJobOfAnEndedProcessCompletes()
        {
            using (var finx = WithUser())
            {
                Call(finx, HttpMethod.Post, "api/v1/wf/Plugins", "{\"Name\":\"Set Form Data\",\"MetaData\":\"<Plugin Name='Set Form Data' Assembly='MelriTro.Plugins' Class='MelriTro.Plugins.Impl.SetFormDataPlugin' />\"}");
                LaunchedAction(finx, Guid.NewGuid(), "DeferredSetFormData", "DeferredSetFormDataPlugin", "xpath=/my:myFields,value=Checked", "Invoice 1");
                Assert.Equal((byte)DBJobStatus.Completed, ActionJobRun(finx));
            }
        }

        /// <summary>With no library of the teamspace there is nothing to archive: the job completes.</summary>
        [Fact]
        public void ArchiveDataJobWithNothingToArchiveCompletes()
        {
            using (var finx = WithUser())
            {
                var jobs = ((IUnityContainer)finx.Server.Configuration.DependencyResolver.GetService(typeof(IUnityContainer))).Resolve<IJobManager>();
                Assert.True(jobs.AddJob(new JobModel { JobId = Guid.NewGuid(), JobName = "Archive", Type = "ArchiveData", ClassName = "ArchiveData", StartDate = DateTime.UtcNow, TenantId = Tenant,
                    TeamspaceId = Teamspace, CreatedBy = User, RunnerUserName = "", Comments = "", CronExpression = "", MoreInfo = "",
                    JobData = new Dictionary<object, object> { ["ArchiveDataBeforeDate"] = DateTime.UtcNow.ToString("o") } }, true).Result);
                Assert.Equal((byte)DBJobStatus.Completed, ActionJobRun(finx));
            }
        }
    }
}
