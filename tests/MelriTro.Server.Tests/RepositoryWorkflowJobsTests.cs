using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// The Repository (FR) and Workflow jobs of the started server (issue 16, groups 7 and 8), on rows each test makes.
    /// </summary>
    public class RepositoryWorkflowJobsTests
    {
        private static readonly Guid Tenant = Guid.NewGuid(), Teamspace = Guid.NewGuid(), User = Guid.NewGuid();

        private static HttpResponseMessage Call(FinxTestServer finx, HttpMethod method, string path, string json = null) => finx.SignedCall(method, path, Tenant, Teamspace, User, json);

        private static FinxTestServer WithUser()
        {
            var finx = new FinxTestServer();
            using (var db = finx.Db())
            {
                db.Tenant.Add(new Tenant { TenantId = Tenant, Name = "Contoso", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                db.User.Add(new User { UserId = User, TenantId = Tenant, UserName = "CORP\\alice", DisplayName = "Alice", Email = "alice@corp.example", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                db.UserProfile.Add(new UserProfile { UserProfileId = Guid.NewGuid(), UserId = User, TenantId = Tenant });
                db.SaveChanges();
            }
            return finx;
        }

        [Fact]
        public void RepositoryLibraryIsReadFromItsRowAndAnUnknownLibraryIsNotFound()
        {
            using (var finx = WithUser())
            {
                Guid library = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    db.FrLibraries.Add(new FrLibrary { id = library, TeamspaceId = Teamspace, TenantId = Tenant, Name = "Invoices", Description = "Posted invoices", Type = 1, State = 0, Versioning = true, WorkflowType = 0,
                        CreatedBy = User, CreatedDate = DateTime.UtcNow, ModifiedBy = User, ModifiedDate = DateTime.UtcNow, SSID = Guid.NewGuid(), ChildSSID = Guid.NewGuid() });
                    db.SaveChanges();
                }
                var answer = Call(finx, HttpMethod.Get, "api/v1/fr/library/" + library);
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                Assert.Contains("\"Name\":\"Invoices\"", answer.Content.ReadAsStringAsync().Result);
                var unknown = Call(finx, HttpMethod.Get, "api/v1/fr/library/" + Guid.NewGuid());
                Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
                Assert.Contains("Library_NOT_FOUND", unknown.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void WorkflowNameTemplateIsSavedAndListedAndAnUnsignedCallIsRefused()
        {
            using (var finx = WithUser())
            {
                string solutions = "api/v1/wf/library/" + Guid.NewGuid() + "/solutions/";
                var saved = Call(finx, HttpMethod.Post, solutions + "NameTemplate/save", "{\"Name\":\"Invoice number\",\"Template\":\"INV-{0000}\",\"Type\":2,\"LastValue\":\"0\"}");
                Assert.Equal("\"Success\"", saved.Content.ReadAsStringAsync().Result);
                var listed = Call(finx, HttpMethod.Get, solutions + "NameTemplate/2");
                Assert.Equal(HttpStatusCode.OK, listed.StatusCode);
                Assert.Contains("\"Name\":\"Invoice number\"", listed.Content.ReadAsStringAsync().Result);
                Assert.Equal(HttpStatusCode.Unauthorized, finx.Send(HttpMethod.Get, solutions + "NameTemplate/2").StatusCode);
            }
        }
        [Fact]
        public void MyTasksAreCountedWithTheirDueStates()
        {
            using (var finx = WithUser())
            {
                using (var db = finx.Db())
                {
                    foreach (var (title, due) in new[] { ("Late", -1), ("Soon", 2), ("Later", 24 * 30) })
                        db.TaskQueryDetails.Add(new UserTaskDetails { Id = Guid.NewGuid(), UserId = User, TenantId = Tenant, TeamspaceId = Teamspace, Title = title, DueDate = DateTime.UtcNow.AddHours(due) });
                    db.SaveChanges();
                }
                // As the 008 client asks for them; the due states rest on DiffSeconds and DiffHours, the count on BigCount.
                string tasks = Call(finx, HttpMethod.Get, "odata/v1/OdataWF/GetMyAppTasks?$skip=0&$top=10&$count=true&$orderby=DueDate").Content.ReadAsStringAsync().Result;
                Assert.Contains("\"@odata.count\":3", tasks);
                Assert.Matches("\"TaskDueStatus\":\"OverDue\".*\"TaskDueStatus\":\"ClosedtoDue\".*\"TaskDueStatus\":\"Normal\"", tasks);
            }
        }

        [Fact]
        public void FormProcessRunsItsPluginActionAndTheFormValidatorPluginJudgesTheForm()
        {
            using (var finx = WithUser())
            {
                Guid library = Guid.NewGuid(), solution = Guid.NewGuid(), procDef = Guid.NewGuid();
                using (var db = finx.Db())
                {
                    // The plug-ins' schema, which a new plug-in's XML is validated against, and a form process Start -> Rename (action) -> End.
                    db.WFTypeLookups.Add(new WFTypeLookup { Id = Guid.NewGuid(), Name = "Plugin", ValidateSchema = "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='Plugin'><xs:complexType><xs:anyAttribute processContents='skip' /></xs:complexType></xs:element></xs:schema>" });
                    db.ProcDef.Add(new ProcDef { ID = procDef, SolutionId = solution, TenantId = Tenant, Name = "Review", Version = 1, Status = 1, CreatedBy = User, Context = Teamspace, ProcessType = 1, CreationDate = DateTime.UtcNow, LibraryId = library });
                    db.ActDef.Add(new ActDef { ID = Guid.NewGuid(), ProcDefID = procDef, InternalTag = 1, Name = "Start", Type = 1, BlockID = -1 });
                    db.ActDef.Add(new ActDef { ID = Guid.NewGuid(), ProcDefID = procDef, InternalTag = 2, Name = "Rename", Type = 10, BlockID = -1, PluginName = "Rename", PluginMode = true, PluginArgs = "" });
                    db.ActDef.Add(new ActDef { ID = Guid.NewGuid(), ProcDefID = procDef, InternalTag = 3, Name = "End", Type = 2, BlockID = -1 });
                    db.TransDef.Add(new TransDef { ID = Guid.NewGuid(), ProcDefID = procDef, Name = "t1", FromTag = 1, ToTag = 2, Condition = "" });
                    db.TransDef.Add(new TransDef { ID = Guid.NewGuid(), ProcDefID = procDef, Name = "t2", FromTag = 2, ToTag = 3, Condition = "" });
                    db.PerformerDef.Add(new PerformerDef { ID = Guid.NewGuid(), ProcDefID = procDef, Name = "Originator" });
                    db.SaveChanges();
                }
                // The plug-in "Rename" (021's RenameProcessPlugin), stored under the key the store generates.
                var plugin = Call(finx, HttpMethod.Post, "api/v1/wf/Plugins", "{\"Name\":\"Rename\",\"MetaData\":\"<Plugin Name='Rename' Assembly='MelriTro.Plugins' Class='MelriTro.Plugins.RenameProcessPlugin' />\"}");
                Assert.Equal(HttpStatusCode.Created, plugin.StatusCode);
                var launched = Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + Guid.NewGuid() + "\",\"ItemTitle\":\"Form 1\"}");
                Assert.Equal("true", launched.Content.ReadAsStringAsync().Result);
                using (var db = finx.Db())
                    Assert.Equal("RenameProcessExecutor", db.SchedulerJobDetails.Single().ClassName);

                // 001's validator, named by assembly and class, passes a form with its token and refuses one without.
                string validate = "api/v1/wf/form/" + solution + "/validate";
                string form = "{\"FormXml\":\"<my:myFields xmlns:my='urn:x'><my:mytoken>{0}</my:mytoken></my:myFields>\",\"AssemblyNames\":[\"ClassLibrary1\"],\"ClassNames\":[\"ClassLibrary1.ValidateFormTest\"]}";
                Assert.Contains("\"Status\":0", Call(finx, HttpMethod.Post, validate, form.Replace("{0}", "$abcd1234")).Content.ReadAsStringAsync().Result);
                Assert.Contains("Something terrible happened.", Call(finx, HttpMethod.Post, validate, form.Replace("{0}", "guess")).Content.ReadAsStringAsync().Result);
            }
        }
    }
}
