/*
 * Checks that SchedulerService.AddJob carries a schedule detail's EndDate through to the JobModel
 * it hands to the job manager. The job manager's answer keeps its first argument in added and
 * reports success. The user service answers with a user name, so AddJob can run without the
 * database-backed services.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.UG.Services;
using Xunit;

namespace MelriTro.UG.Tests
{
    /// <summary>A recurring auto-run job added with its end date.</summary>
    public partial class UGTests
    {
        [Fact]
        public async Task ARecurringAutoRunJobEndsOnTheGivenEndDate()
        {
            JobModel added = null;
            // The job passed to the job manager is kept here so its EndDate can be compared after
            // AddJob returns; added stays null if the job manager is never called.
            var jobManager = Fake<IJobManager>.Of((m, a) => { added = (JobModel)a[0]; return Task.FromResult(true); });
            var userService = Fake<IUserService>.Of((m, a) => Task.FromResult(new ServiceResponse<UserModel> { Result = new UserModel { UserName = "CORP\\alice" } }));
            var service = new SchedulerService(new FinxContext { TenantId = Guid.NewGuid(), TeamspaceId = Guid.NewGuid(), LoggedInUserId = Guid.NewGuid() }, NullLogger<SchedulerService>.Instance,
                jobManager, userService, null, null);
            // The end date is a year after AutoRunTime, so a job whose end date was taken from the
            // start time would fail the comparison.
            var end = new DateTime(2031, 1, 7, 9, 30, 0, DateTimeKind.Utc);

            var response = await service.AddJob(new List<ScheduleJobDetail> { new ScheduleJobDetail { ScriptId = Guid.NewGuid(), ScriptStoreId = Guid.NewGuid(), ScriptVersion = 1,
                ScriptFileName = "Vendors.xlsx", AutoRunTime = new DateTime(2030, 1, 7, 9, 30, 0, DateTimeKind.Utc), CronString = "30 9 * * *", EndDate = end, ProductType = ProductType.Finx } });

            Assert.True(response.Result);
            // The DateTime values are compared with Kind ignored, so only the ticks have to match.
            Assert.Equal(end, added.EndDate);
        }
    }
}
