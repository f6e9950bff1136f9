/*
 * Exercises the scheduler, ROI, master-data, branding, infra, integration-server and settings
 * routes through signed calls to a FinxTestServer seeded by Start. Tests that need a scheduled
 * job's effect don't wait for the server's timer. Instead, RunScheduler resolves the server's own
 * SchedulerManager from its Unity container and runs passes until the job's row is finished. The
 * same container gives the cache and the e-mail settings store that the server itself uses, so a
 * test can seed the cache, trigger an update, run the job and then see what the job changed.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.Scheduler;
using MelriTro.SharedInfra.Scheduler;
using Unity;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>Scheduled jobs and ROI, master data and infra, the integration server, and the jobs behind e-mail, caching and logging.</summary>
    public class InfraJobsTests
    {
        /// <summary>
        /// These ids are fixed for the whole class, while each test gets its own fresh FinxDB file,
        /// so reusing them across tests does not make rows collide.
        /// </summary>
        private static readonly Guid Tenant = Guid.NewGuid(), Teamspace = Guid.NewGuid(), User = Guid.NewGuid();

        /// <summary>A started server with the user alice of Contoso.</summary>
        private static FinxTestServer Start()
        {
            var finx = new FinxTestServer();
            using (var db = finx.Db())
            {
                // CRMTenantId is the value the ROI test later expects to be copied into
                // TransactionRoi.CRMCustomerId.
                db.Tenant.Add(new Tenant { TenantId = Tenant, Name = "Contoso", CRMTenantId = "CRM-7", CRMTenantName = "Contoso Ltd", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                db.User.Add(new User { UserId = User, TenantId = Tenant, UserName = "CORP\\alice", DisplayName = "Alice", Email = "alice@corp.example", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                // A UserProfile row is added next to the user, alongside the Tenant and User rows.
                db.UserProfile.Add(new UserProfile { UserProfileId = Guid.NewGuid(), UserId = User, TenantId = Tenant });
                db.SaveChanges();
            }
            return finx;
        }

        /// <summary>
        /// Tests reach the server's own registrations through this container, such as the scheduler
        /// manager, the cache and the e-mail settings store, rather than building new instances.
        /// </summary>
        private static IUnityContainer Container(FinxTestServer finx) => (IUnityContainer)finx.Server.Configuration.DependencyResolver.GetService(typeof(IUnityContainer));

        /// <summary>
        /// Every call signs in as the same user, tenant and teamspace of this class, and json, when
        /// given, becomes the body.
        /// </summary>
        private static HttpResponseMessage Call(FinxTestServer finx, HttpMethod method, string path, string json = null) => finx.SignedCall(method, path, Tenant, Teamspace, User, json);

        private static string Body(HttpResponseMessage answer) => answer.Content.ReadAsStringAsync().Result;

        /// <summary>Runs the scheduler engine (what its timer does each minute) until the job has left Created and InProgress.</summary>
        private static SchedulerJobDetails RunScheduler(FinxTestServer finx, Func<SchedulerJobDetails, bool> job)
        {
            // The loop has no end condition of its own and only leaves through the return below.
            for (int i = 0; ; i++)
            {
                ((SchedulerManager)Container(finx).Resolve<ISchedulerManager>()).PickAndExecuteJobs().Wait();
                using (var db = finx.Db())
                {
                    // AsEnumerable makes the Func predicate run in memory over all rows.
                    // SingleOrDefault throws if more than one job row matches, so each predicate
                    // must pick out one job.
                    var row = db.SchedulerJobDetails.AsEnumerable().SingleOrDefault(job);
                    // The && binds before ||, so the method returns either once a matching row has
                    // left Created and InProgress, or on pass 60 with whatever it found, even
                    // null. With 60 half-second sleeps, that is about 30 seconds plus the time the
                    // passes take.
                    if (row != null && (row.Status != (byte)DBJobStatus.Created && row.Status != (byte)DBJobStatus.InProgress) || i == 60) return row;
                }
                Thread.Sleep(500);
            }
        }

        [Fact]
        public void ScheduledJobIsListedAndRoiIsStored()
        {
            using (var finx = Start())
            {
                // A single daily job is posted, and its ScriptFileName later appears as the job's
                // Title in the list.
                var added = Call(finx, HttpMethod.Post, "api/v1/ug/scheduler/autorun",
                    "[{\"ScriptId\":\"" + Guid.NewGuid() + "\",\"ScriptStoreId\":\"" + Guid.NewGuid() + "\",\"ScriptVersion\":1,\"ScriptFileName\":\"Vendors.xlsx\",\"AutoRunTime\":\"2030-01-07T09:30:00Z\",\"RecurranceExpression\":\"FREQ=Daily;WKST=SU;\",\"ProductType\":6,\"JobType\":2}]");
                Assert.Equal(HttpStatusCode.OK, added.StatusCode);
                // The route answers the bare JSON literal true.
                Assert.Equal("true", Body(added));
                var jobs = Call(finx, HttpMethod.Get, "api/v1/ug/scheduler/getjobs");
                Assert.Contains("\"Title\":\"Vendors.xlsx\"", Body(jobs));
                Assert.Contains("FREQ=Daily", Body(jobs));

                // The ROI body carries no tenant or customer id; the stored row takes its
                // CRMCustomerId from the tenant of the signed call.
                var roi = Call(finx, HttpMethod.Post, "api/v1/ug/roi/transaction",
                    "[{\"LogId\":\"" + Guid.NewGuid() + "\",\"ScriptName\":\"Vendors\",\"TotalProcessedSuccess\":12,\"DateTimeofRun\":\"2030-01-07T09:30:00Z\",\"TimeToExecute\":\"2030-01-07T09:31:00Z\"}]");
                Assert.Equal(HttpStatusCode.OK, roi.StatusCode);
                using (var db = finx.Db())
                    Assert.Equal("CRM-7", db.TransactionRoi.Select(x => x.CRMCustomerId).Single());
                // The sync call marks the stored transaction with IsLogSync, which the read below
                // checks.
                Assert.Equal(HttpStatusCode.OK, Call(finx, HttpMethod.Post, "api/v1/ug/roi/sync").StatusCode);
                using (var db = finx.Db())
                    Assert.True(db.TransactionRoi.Single().IsLogSync);

                // An unknown job id answers 404 rather than an empty list.
                Assert.Equal(HttpStatusCode.NotFound, Call(finx, HttpMethod.Get, "api/v1/ug/scheduler/" + Guid.NewGuid() + "/getTransactionPostingJobs").StatusCode);
            }
        }

        [Fact]
        public void MasterDataBrandingInfraUGServiceAndTheClientsODataFunctionsAnswer()
        {
            using (var finx = Start())
            {
                Guid node = Guid.NewGuid(), service = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    // The offset 60 is in minutes, matching the "(UTC+01:00)" label.
                    db.TimeZones.Add(new MelriTro.DAL.TimeZone { TimeZoneId = 1, TimeZoneValue = "(UTC+01:00) Berlin", UtcTimeOffset = 60 });
                    // This is the tenant-level branding row (ResourceType 2, KeyCategory 7) that
                    // the branding read at the route's rt/2/7 answers before any update.
                    db.ApplicationDefaults.Add(new ApplicationDefaults { ApplicationDefaultsId = Guid.NewGuid(), TenantId = Tenant, ResourceType = 2, Scope = 0, KeyCategory = 7, Key = "CompanyBranding", KeyValue = "{\"Theme\":\"Blue\"}", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.InfraNodeDetails.Add(new MelriTro.DAL.Entities.UG.InfraNodeDetails { Id = node, NodeName = "web1", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow, NodeParamUpdatedOn = DateTime.UtcNow });
                    db.InfraServiceDetails.Add(new MelriTro.DAL.Entities.UG.InfraServiceDetails { Id = service, NodeId = node, ServiceName = "Web Server", ServiceAccount = "CORP\\finx", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow, LastUpTime = DateTime.UtcNow, LastPingReceivedDateTime = DateTime.UtcNow });
                    db.SaveChanges();
                }
                Assert.Contains("\"TimeZoneValue\":\"(UTC+01:00) Berlin\"", Body(Call(finx, HttpMethod.Get, "api/v1/masterdata/timezones")));
                // The KeyValue is itself JSON, so the answer returns it as a string with its
                // quotes escaped; that is why the backslashes appear here.
                Assert.Contains("{\\\"Theme\\\":\\\"Blue\\\"}", Body(Call(finx, HttpMethod.Get, "api/v1/ug/tenant/defaults/rt/2/7/Authorize/Key/CompanyBranding")));
                // The tenant's branding as the administrator updates it (the global defaults) is what the branding read answers.
                Assert.Equal(HttpStatusCode.OK, Call(finx, HttpMethod.Post, "api/v1/ug/defaults/rt/sys/7/key/CompanyBranding/update", "{\"KeyValue\":\"{\\\"Theme\\\":\\\"Green\\\"}\"}").StatusCode);
                Assert.Contains("{\\\"Theme\\\":\\\"Green\\\"}", Body(Call(finx, HttpMethod.Get, "api/v1/ug/tenant/defaults/rt/2/7/Authorize/Key/CompanyBranding")));
                // No defaults row has the key Logo, so the read answers 400.
                Assert.Equal(HttpStatusCode.BadRequest, Call(finx, HttpMethod.Get, "api/v1/ug/tenant/defaults/rt/2/7/Authorize/Key/Logo").StatusCode);
                Assert.Equal("\"Policy: Tax created successfull\"", Body(Call(finx, HttpMethod.Post, "api/ug/UGService", "\"Tax\"")));

                Assert.Contains("\"NodeName\":\"web1\"", Body(Call(finx, HttpMethod.Get, "api/v1/common/infra/getActiveNodes")));
                // A known service id answers true; the same call with an unknown id just below
                // answers 400.
                Assert.Equal("true", Body(Call(finx, HttpMethod.Post, "api/v1/common/infra/service/" + service + "/updatestatus", "{\"SubState\":1,\"Note\":\"stopped\"}")));
                Assert.Equal(HttpStatusCode.BadRequest, Call(finx, HttpMethod.Post, "api/v1/common/infra/service/" + Guid.NewGuid() + "/updatestatus", "{\"SubState\":1}").StatusCode);
                // Posting SubState 1 above is read back through OData as the name "Close",
                // filtered to the node web1.
                Assert.Contains("\"SubState\":\"Close\"", Body(Call(finx, HttpMethod.Get, "odata/v1/OdataUG/getAllServices()?$filter=NodeName eq 'web1'")));

                // The OData functions the client (008) calls, in its own form (SapCredentialsGetURL, SqlConnectionUrl).
                Assert.Contains("\"value\":[]", Body(Call(finx, HttpMethod.Get, "odata/v1/OdataUG/getCreds()")));
                // No connections or credentials are stored, so both OData functions answer an
                // empty value array.
                Assert.Contains("\"value\":[]", Body(Call(finx, HttpMethod.Get, "odata/v1/OdataUG/GetDatabasesTeamspace()?$filter=ConnectionType eq 1 and  AppliesToSQL eq true")));
            }
        }

        [Fact]
        public void IntegrationServerFindsAServiceByNameAndUpdatesAJob()
        {
            using (var finx = Start())
            {
                Guid job = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    // The service name is what the Validate route looks up, and the job starts at
                    // CurrentState 1.
                    db.IS_ServiceData.Add(new MelriTro.DAL.Entities.IS.IS_ServiceData { Id = Guid.NewGuid(), ServiceId = Guid.NewGuid(), SolutionId = Guid.NewGuid(), ServiceName = "VendorLookup", TeamSpaceId = Teamspace, TenantId = Tenant, Version = 1, IsLatest = true, CreatedBy = User, ModifiedBy = User, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.IS_JobDetails.Add(new MelriTro.DAL.Entities.IS.IS_JobDetail { Id = job, TenantID = Tenant, UserID = User, TeamspaceID = Teamspace, CurrentState = 1 });
                    db.SaveChanges();
                }
                // HEAD answers 200 for a stored service name and 404 for a name with no row.
                Assert.Equal(HttpStatusCode.OK, Call(finx, HttpMethod.Head, "api/v1/is/Validate/VendorLookup").StatusCode);
                Assert.Equal(HttpStatusCode.NotFound, Call(finx, HttpMethod.Head, "api/v1/is/Validate/Nothing").StatusCode);
                // The update writes JobStatus into the job's CurrentState, turning 1 into 2, as
                // the read below checks.
                Assert.Equal("true", Body(Call(finx, HttpMethod.Post, "api/v1/is/job/update", "{\"JobID\":\"" + job + "\",\"JobStatus\":2}")));
                using (var db = finx.Db())
                    Assert.Equal(2, db.IS_JobDetails.Single().CurrentState);
                // An unknown job id answers 404.
                Assert.Equal(HttpStatusCode.NotFound, Call(finx, HttpMethod.Post, "api/v1/is/job/update", "{\"JobID\":\"" + Guid.NewGuid() + "\",\"JobStatus\":2}").StatusCode);
            }
        }

        [Fact]
        public void SettingsUpdatesRunTheLoggingAndCacheJobsThroughTheScheduler()
        {
            // The logging job rewrites this nlog.config, so its text is kept and restored in the
            // finally block, which leaves the file as it was for later tests even if an assertion
            // fails.
            string nlog = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin", "nlog.config");
            string given = System.IO.File.ReadAllText(nlog);
            try
            {
                using (var finx = Start())
                {
                    Guid logging = Guid.NewGuid(), from = Guid.NewGuid();
                    using (var db = finx.Db())
                    {
                        // The LoggingAuditing and FromAddress rows must exist before their update
                        // routes are called; the ids are kept so the list update can name the
                        // FromAddress row.
                        db.ApplicationDefaults.Add(new ApplicationDefaults { ApplicationDefaultsId = logging, TenantId = Tenant, ResourceType = 2, KeyCategory = 7, Key = "LoggingAuditing", KeyValue = "{}", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                        db.ApplicationDefaults.Add(new ApplicationDefaults { ApplicationDefaultsId = from, TenantId = Tenant, ResourceType = 2, Scope = 0, KeyCategory = 6, Key = "FromAddress", KeyValue = "finx@corp.example", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                        db.SaveChanges();
                    }
                    // The outgoing mail settings that e-mail (018) reads are cached (015) under this key until the update invalidates them.
                    var cache = Container(finx).Resolve<MelriTro.Caching.ICacheService>();
                    // The key is the tenant id followed by "^^^OutgoingEmailSettings".
                    string mailKey = Tenant + "^^^OutgoingEmailSettings";
                    // Seeding a value lets the test see that the invalidation job removed it.
                    cache.AddOrUpdate(mailKey, "cached");

                    // EnableLogging "Warning" is what the logging job later writes into
                    // nlog.config as minlevel="Warn".
                    Assert.Equal(HttpStatusCode.OK, Call(finx, HttpMethod.Post, "api/v1/ug/defaults/rt/sys/7/key/LoggingAuditing/update",
                        "{\"KeyValue\":\"{\\\"EnableLogging\\\":\\\"Warning\\\",\\\"DestinationPathForLogFiles\\\":\\\"\\\",\\\"FileSize\\\":\\\"10\\\",\\\"MaxRollingFileCount\\\":\\\"5\\\"}\"}").StatusCode);
                    // The list update matches rows by ApplicationDefaultsId, and its answer holds
                    // the new value.
                    Assert.Contains("noreply@corp.example", Body(Call(finx, HttpMethod.Post, "api/v1/ug/defaults/rt/sys/update",
                        "[{\"ApplicationDefaultsId\":\"" + from + "\",\"Category\":6,\"KeyName\":\"FromAddress\",\"KeyValue\":\"noreply@corp.example\"}]")));
                    // An id with no row answers 400.
                    Assert.Equal(HttpStatusCode.BadRequest, Call(finx, HttpMethod.Post, "api/v1/ug/defaults/rt/sys/update",
                        "[{\"ApplicationDefaultsId\":\"" + Guid.NewGuid() + "\",\"Category\":6,\"KeyName\":\"FromAddress\",\"KeyValue\":\"x\"}]").StatusCode);

                    // The settings updates above queue these jobs as scheduler rows, which
                    // RunScheduler picks out by ClassName.
                    Assert.Equal((byte)DBJobStatus.Completed, RunScheduler(finx, x => x.ClassName == "LoggingAuditingJob").Status);
                    Assert.Contains("minlevel=\"Warn\"", System.IO.File.ReadAllText(nlog));
                    Assert.Equal((byte)DBJobStatus.Completed, RunScheduler(finx, x => x.ClassName == "CacheInvalidationJob").Status);
                    // GetValue returns false once the invalidation job has removed the seeded
                    // entry.
                    Assert.False(cache.GetValue<string>(mailKey, out _));
                    // With the cache entry gone, the store returns the FromAddress written by the
                    // update; the first Result waits for the task and the second unwraps the
                    // store's own result.
                    Assert.Equal("noreply@corp.example", Container(finx).Resolve<MelriTro.SharedInfra.IServices.IEmailSettingStore>().GetOutgoingEmailSettings(Tenant).Result.Result.fromAddress);
                }
            }
            finally
            {
                // The saved text is written back whether the test passed or not.
                System.IO.File.WriteAllText(nlog, given);
            }
        }
    }
}
