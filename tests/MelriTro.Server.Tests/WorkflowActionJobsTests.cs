/*
 * Helpers and tests that run workflow actions end to end through the server and the scheduler.
 * LaunchedAction registers a plug-in and uploads a solution built from the shared Solution text,
 * with the Rename activity replaced by that plug-in and its arguments. It then deploys the
 * solution, submits a form item and starts the form process on it, returning the item id.
 * ActionJobRun then runs scheduler passes until the single job leaves Created and InProgress. The
 * tests check the effects afterwards (a renamed title, a mail caught by SmtpListener, a started
 * child process), so anything the job reads must be stored before ActionJobRun is called.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.Scheduler;
using MelriTro.SharedInfra.Scheduler;
using Unity;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// The Rename, SendEmail and FormProcessLaunch actions: each plug-in of 021 in place of the form-process test's rename,
    /// launched on a form item of its solution, and its job run by the scheduler.
    /// </summary>
    public partial class RepositoryWorkflowJobsTests
    {
        /// <summary>
        /// The plug-in registered, the form-process test's solution with it and its arguments in place of the rename deployed in the library,
        /// and launched on a form item of the solution stored there: the item.
        /// </summary>
        private static Guid LaunchedAction(FinxTestServer finx, Guid library, string plugin, string className, string arguments, string title)
        {
            // The MetaData names the class under the MelriTro.Plugins namespace, for example
            // MelriTro.Plugins.RenameProcessPlugin for the rename test.
            Assert.Equal(HttpStatusCode.Created, Call(finx, HttpMethod.Post, "api/v1/wf/Plugins", "{\"Name\":\"" + plugin + "\",\"MetaData\":\"<Plugin Name='" + plugin
                + "' Assembly='MelriTro.Plugins' Class='MelriTro.Plugins." + className + "' />\"}").StatusCode);
            // The solution file, named after the plug-in, uploaded and deployed.
            Guid solution = Guid.NewGuid();
            // The replacements must find the exact text "PlugInName='Rename' " followed by
            // Activity, and an empty PlugInArgs inside Activity. If they match nothing, Replace
            // leaves Solution unchanged. The arguments go raw into a single-quoted attribute
            // inside a JSON string, so they cannot contain quotes or backslashes.
            string file = "{\"FileName\":\"" + plugin + "\",\"Status\":0,\"WorkflowType\":10,\"LibraryID\":\"" + library + "\",\"ExcelSolutionID\":\"" + solution + "\",\"FileContent\":\""
                + Solution.Replace("PlugInName='Rename' " + Activity, "PlugInName='" + plugin + "' " + Activity.Replace("PlugInArgs=''", "PlugInArgs='" + arguments + "'")) + "\"}";
            // The solution is uploaded under the id chosen above, which the deploy and submit
            // routes reuse.
            Assert.Equal(HttpStatusCode.Created, Call(finx, HttpMethod.Post, "api/v1/fr/solutions", file).StatusCode);
            // The deploy answer is JSON whose PackageResultId is the process definition id that
            // the formprocess route needs.
            var deployed = Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/Deploy", "{\"SolutionName\":\"" + plugin
                + "\",\"DeploymentProfile\":\"Prod\",\"WorkflowType\":10,\"LibraryId\":\"" + library + "\",\"SolutionId\":\"" + solution + "\"}");
            string procDef = Newtonsoft.Json.Linq.JObject.Parse(deployed.Content.ReadAsStringAsync().Result).Value<string>("PackageResultId");
            // Submits a new data item titled with the title argument; the answer must be exactly
            // true.
            Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/fr/library/" + library + "/solutions/" + solution + "/syncsubmit", "{\"FormExcelId\":\"" + solution
                + "\",\"FormXML\":\"<my:myFields xmlns:my='urn:my'/>\",\"FormDescription\":\"New\",\"SolutionName\":\"" + plugin + "\",\"isNewDataItem\":true,\"Title\":\"" + title
                + "\",\"SupportingFiles\":[]}").Content.ReadAsStringAsync().Result);
            // The item is found by title, so Single needs that title to be unique among the stored
            // data files.
            Guid item;
            using (var db = finx.Db())
                item = db.FR_FileInfo_DataFiles.Single(f => f.Title == title).DataFileID;
            // Starts the deployed process on the item, which is what creates the action's job.
            Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess",
                "{\"ItemId\":\"" + item + "\",\"ItemTitle\":\"" + title + "\"}").Content.ReadAsStringAsync().Result);
            return item;
        }

        /// <summary>The scheduler's pass (what its timer does each minute) until its one job has left Created and InProgress: the job's status.</summary>
        private static byte? ActionJobRun(FinxTestServer finx)
        {
            // The scheduler is resolved from the server's Unity container, so the pass runs
            // against the same database as the requests.
            var scheduler = ((IUnityContainer)finx.Server.Configuration.DependencyResolver.GetService(typeof(IUnityContainer))).Resolve<ISchedulerManager>();
            // At most 61 passes (i from 0 to 60) with 500 ms sleeps between them, about 30
            // seconds. The last status is returned even if the job is still running, so the
            // caller's status assertion reports the timeout.
            for (int i = 0; ; i++)
            {
                ((SchedulerManager)scheduler).PickAndExecuteJobs().Wait();
                using (var db = finx.Db())
                {
                    // Single requires exactly one scheduler job row; a second job would throw
                    // here.
                    byte? status = db.SchedulerJobDetails.Single().Status;
                    // && binds tighter than ||, so the loop returns once the status is neither
                    // Created nor InProgress, or on the last pass.
                    if (status != (byte)DBJobStatus.Created && status != (byte)DBJobStatus.InProgress || i == 60)
                        return status;
                }
                Thread.Sleep(500);
            }
        }

        [Fact]
        public void RenameJobRenamesTheItem()
        {
            using (var finx = WithUser())
            {
                // The name argument gives the title the job must set, "Invoice 1 (checked)" in
                // place of "Invoice 1".
                Guid item = LaunchedAction(finx, Guid.NewGuid(), "Rename", "RenameProcessPlugin", "name=Invoice 1 (checked)", "Invoice 1");
                Assert.Equal((byte)DBJobStatus.Completed, ActionJobRun(finx));
                using (var db = finx.Db())
                    Assert.Equal("Invoice 1 (checked)", db.FR_FileInfo_DataFiles.Single(f => f.DataFileID == item && f.IsLatest).Title);
            }
        }

        /// <summary>A tiny SMTP listener on a free loopback port: it takes one mail and answers its text.</summary>
        private sealed class SmtpListener : IDisposable
        {
            /// <summary>
            /// Port 0 makes the system pick a free port; Port reads it back once the listener is
            /// started.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

            public SmtpListener()
            {
                listener.Start();
                // The background task accepts exactly one client and handles one session, whose
                // collected mail text becomes the Mail result.
                Mail = Task.Run(() =>
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                    using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        var mail = new StringBuilder();
                        // The 220 greeting is sent first, since an SMTP client waits for it before
                        // sending commands.
                        writer.WriteLine("220 localhost");
                        // Every command is answered with 250 until QUIT or end of stream; commands
                        // other than DATA are not parsed.
                        for (string line; (line = reader.ReadLine()) != null && !line.StartsWith("QUIT", StringComparison.OrdinalIgnoreCase); )
                        {
                            if (line.StartsWith("DATA", StringComparison.OrdinalIgnoreCase))
                            {
                                writer.WriteLine("354 go on");
                                // Message lines are collected up to the lone "." line that ends
                                // them, without undoing dot-stuffing.
                                for (string text; (text = reader.ReadLine()) != null && text != "."; )
                                    mail.AppendLine(text);
                            }
                            // After DATA, this 250 acknowledges the whole message.
                            writer.WriteLine("250 ok");
                        }
                        writer.WriteLine("221 bye");
                        return mail.ToString();
                    }
                });
            }

            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            public Task<string> Mail { get; }

            /// <summary>
            /// Stopping the listener without a connected client makes AcceptTcpClient fail, so Mail
            /// faults instead of completing.
            /// </summary>
            public void Dispose() => listener.Stop();
        }

        [Fact]
        public void SendEmailJobDeliversTheMailWithTheItem()
        {
            using (var finx = WithUser())
            using (var smtp = new SmtpListener())
            {
                // Two tenant settings select SMTP and point it at the listener's loopback port,
                // with SSL off.
                using (var db = finx.Db())
                {
                    // The tenant's outgoing mail settings, which 018's EmailService reads (the plug-in's server is the host).
                    foreach (var setting in new[] { ("OutgoingMailServerType", "SMTP"), ("OutgoingMailServerSettings", "{\"Host\":\"127.0.0.1\",\"Port\":\"" + smtp.Port
                        + "\",\"EnableSSL\":\"false\",\"UseDefaultCredentials\":\"false\",\"Username\":\"finx\",\"Password\":\"secret\"}") })
                        db.ApplicationDefaults.Add(new ApplicationDefaults { ApplicationDefaultsId = Guid.NewGuid(), TenantId = Tenant, ResourceType = 2, Scope = 0, KeyCategory = 6,
                            Key = setting.Item1, KeyValue = setting.Item2, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    db.SaveChanges();
                }
                // The arguments give server, sender, recipient, subject and body, split on commas,
                // so none of the values may contain a comma.
                Guid item = LaunchedAction(finx, Guid.NewGuid(), "SendEmail", "SendEmailPlugin",
                    "server=127.0.0.1,from=finx@corp.example,to=bob@corp.example,subject=Invoice 1 received,body=Invoice 1 is in.", "Invoice 1");
                // The mail carries the process's item, whose file it reads (a form item has none of its own).
                using (var db = finx.Db())
                {
                    // Attaches a blob to the item; the mail's attachment is taken from it, so this
                    // must be stored before the job runs.
                    db.FR_FileInfo_DataFiles.Single(f => f.DataFileID == item).FR_FileBlob_DataFiles = new FR_FileBlob_DataFiles { FileID = Guid.NewGuid(), FileContent = Encoding.ASCII.GetBytes("Invoice 1: 120 EUR") };
                    db.SaveChanges();
                }
                // The returned status is ignored; the mail arriving is the check.
                ActionJobRun(finx);
                // Wait returns false if no mail arrives within 30 seconds, which fails the test
                // instead of hanging it.
                Assert.True(smtp.Mail.Wait(TimeSpan.FromSeconds(30)));
                Assert.Contains("Subject: Invoice 1 received", smtp.Mail.Result);
                Assert.Contains("Invoice 1 is in.", smtp.Mail.Result);
                // The attachment is named after the item's title.
                Assert.Contains("filename=\"Invoice 1\"", smtp.Mail.Result);
            }
        }

        [Fact]
        public void FormProcessLaunchJobStartsTheChildProcess()
        {
            using (var finx = WithUser())
            {
                // Type 102 is passed as given; "Vendors" is the library name that the launch
                // arguments below refer to.
                Guid library = AddLibrary(finx, "Vendors", 102).id, child = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    // The teamspace and the Checkers group containing the user are stored so that
                    // the app= and appgroup= arguments can resolve.
                    db.TeamSpace.Add(new TeamSpace { TeamSpaceId = Teamspace, Name = "Finance", Description = "Finance", CreatedBy = User, ModifiedBy = User, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow, TenantId = Tenant, SSID = Teamspace, LanguageId = 1033 });
                    db.Group.Add(new Group { GroupId = Guid.NewGuid(), Name = "Checkers", TenantId = Tenant, SSID = Guid.NewGuid(), CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow, Users = new[] { db.User.Find(User) } });
                    db.SaveChanges();
                }
                // The child: the process Sign-off, an approval for the Originator, whose form has a field (its deployed sample data is then read).
                Deployed(finx, library, child, Solution.Replace("Process Name='Review'", "Process Name='Sign-off'").Replace("<Activity Name='Rename' Tag='2' Type='Action' PlugInName='Rename' ", Approval)
                    .Replace("&lt;my:myFields xmlns:my='urn:my'/&gt;", "&lt;my:myFields xmlns:my='urn:my'&gt;&lt;my:Amount/&gt;&lt;/my:myFields&gt;"));
                // Each argument names a row or process seeded above: the Finance teamspace, the
                // Vendors library, the Checkers group, and the Sign-off process and form.
                LaunchedAction(finx, library, "FormProcessLaunch", "FormProcessLaunchPlugin", "app=Finance,library=Vendors,appgroup=Checkers,processname=Sign-off,form=Sign-off,swimlane=Originator", "Invoice 1");
                Assert.Equal((byte)DBJobStatus.Completed, ActionJobRun(finx));
                using (var db = finx.Db())
                {
                    // The parent process carries the item's title as its name.
                    var parent = db.WFProcess.Single(p => p.Name == "Invoice 1");
                    // The child is found through ParentProcessId, so exactly one process must
                    // point at the parent.
                    var started = db.WFProcess.Single(p => p.ParentProcessId == parent.ID);
                    // The child's one assignment with Status 1 must belong to the launching user,
                    // which matches swimlane=Originator.
                    Assert.Equal(User, db.WFAssignment.Single(a => a.ProcessId == started.ID && a.Status == 1).ActorUserId);
                }
            }
        }
    }
}
