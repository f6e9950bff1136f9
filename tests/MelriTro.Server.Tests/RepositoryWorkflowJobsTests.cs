/*
 * Tests the repository and workflow API of a started server, each test on its own FinxTestServer
 * and on rows it adds. WithUser starts a server and stores one tenant, user and profile under the
 * shared ids. Call signs every request with those ids, so a test only makes its libraries, scripts
 * or assignments, then checks the HTTP answers or the rows left behind. The Activity and Solution
 * constants describe a three-step form solution, which tests deploy as it stands or edit by string
 * replacement first.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// The Repository (FR) and Workflow jobs of the started server (groups 7 and 8), on rows each test makes.
    /// </summary>
    public partial class RepositoryWorkflowJobsTests
    {
        /// <summary>
        /// Made once and shared by every test in every part of this partial class; the rows a test
        /// adds and the signed calls it makes all carry these same ids.
        /// </summary>
        private static readonly Guid Tenant = Guid.NewGuid(), Teamspace = Guid.NewGuid(), User = Guid.NewGuid();

        /// <summary>
        /// Signs each call as the shared user in the shared teamspace, with json left null when
        /// there is no body. Tests that need another teamspace or a multipart body call SignedCall
        /// themselves; unsigned calls go through Send.
        /// </summary>
        private static HttpResponseMessage Call(FinxTestServer finx, HttpMethod method, string path, string json = null) => finx.SignedCall(method, path, Tenant, Teamspace, User, json);

        /// <summary>
        /// Starts a new server and stores the tenant, the user and the user's profile under the
        /// shared ids in one SaveChanges. The caller owns the returned server and disposes of it
        /// through using.
        /// </summary>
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

        /// <summary>A library of the teamspace, stored as its row.</summary>
        private static FrLibrary AddLibrary(FinxTestServer finx, string name, byte type)
        {
            // Roles are granted on the library's SSID, not its id, so tests pass library.SSID to
            // Grant; SSID and ChildSSID are new for each library.
            var library = new FrLibrary { id = Guid.NewGuid(), TeamspaceId = Teamspace, TenantId = Tenant, Name = name, Description = name, Type = type, State = 0, Versioning = true, WorkflowType = 0,
                CreatedBy = User, CreatedDate = DateTime.UtcNow, ModifiedBy = User, ModifiedDate = DateTime.UtcNow, SSID = Guid.NewGuid(), ChildSSID = Guid.NewGuid() };
            using (var db = finx.Db())
            {
                db.FrLibraries.Add(library);
                db.SaveChanges();
            }
            // The whole row is returned, so callers can use its id in paths and its SSID in
            // grants.
            return library;
        }

        [Fact]
        public void RepositoryLibraryIsReadFromItsRowAndAnUnknownLibraryIsNotFound()
        {
            using (var finx = WithUser())
            {
                Guid library = AddLibrary(finx, "Invoices", 1).id;
                var answer = Call(finx, HttpMethod.Get, "api/v1/fr/library/" + library);
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                Assert.Contains("\"Name\":\"Invoices\"", answer.Content.ReadAsStringAsync().Result);
                // A random id must answer 404, with Library_NOT_FOUND in the body.
                var unknown = Call(finx, HttpMethod.Get, "api/v1/fr/library/" + Guid.NewGuid());
                Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
                Assert.Contains("Library_NOT_FOUND", unknown.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void LibrariesAreListedThroughTheirViewWithTheCountOfTheirSolutions()
        {
            using (var finx = WithUser())
            {
                Guid library = AddLibrary(finx, "Forms", 1).id;
                // The Solution constant quotes its attributes with single quotes, so it goes into
                // a JSON string without escaping; the library is then expected to count one
                // solution.
                Assert.Equal(HttpStatusCode.Created, Call(finx, HttpMethod.Post, "api/v1/fr/solutions", "{\"FileName\":\"Review\",\"Status\":0,\"WorkflowType\":10,\"LibraryID\":\"" + library + "\",\"ExcelSolutionID\":\"" + Guid.NewGuid() + "\",\"FileContent\":\"" + Solution + "\"}").StatusCode);
                string listed = Call(finx, HttpMethod.Get, "odata/v1/LibraryOdata/getlibrariesWithSolutionCount()").Content.ReadAsStringAsync().Result;
                // The regex only needs the name to come before its count, with anything between.
                Assert.Matches("\"Name\":\"Forms\".*\"SolutionsCount\":1", listed);
            }
        }

        [Fact]
        public void WorkflowNameTemplateIsSavedAndListedAndAnUnsignedCallIsRefused()
        {
            using (var finx = WithUser())
            {
                // The library in the path is a new id with no row behind it; the template is saved
                // with Type 2 and listed under that type.
                string solutions = "api/v1/wf/library/" + Guid.NewGuid() + "/solutions/";
                var saved = Call(finx, HttpMethod.Post, solutions + "NameTemplate/save", "{\"Name\":\"Invoice number\",\"Template\":\"INV-{0000}\",\"Type\":2,\"LastValue\":\"0\"}");
                // The save answers with the JSON string Success, quotes included.
                Assert.Equal("\"Success\"", saved.Content.ReadAsStringAsync().Result);
                var listed = Call(finx, HttpMethod.Get, solutions + "NameTemplate/2");
                Assert.Equal(HttpStatusCode.OK, listed.StatusCode);
                Assert.Contains("\"Name\":\"Invoice number\"", listed.Content.ReadAsStringAsync().Result);
                // The same listing, sent unsigned through Send, must be refused with 401.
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
                    // Three open assignments of Alice's in a process of the teamspace (FinxDB's view UserTaskDetails lists them).
                    var process = new WF_Process { ID = Guid.NewGuid(), DefId = Guid.NewGuid(), TenantId = Tenant, TeamspaceId = Teamspace, Name = "Review", CreationDate = DateTime.UtcNow };
                    db.WFProcess.Add(process);
                    // Due dates are one hour past, two hours ahead and thirty days ahead. Ordered
                    // by DueDate, the answer must show OverDue, ClosedtoDue and Normal in that
                    // order.
                    foreach (int due in new[] { -1, 2, 24 * 30 })
                        db.WFAssignment.Add(new WF_Assignment { ID = Guid.NewGuid(), ProcessId = process.ID, ActorUserId = User, Actor = "CORP\\alice", AssignedDate = DateTime.UtcNow, DueDate = DateTime.UtcNow.AddHours(due) });
                    db.SaveChanges();
                }
                // As the 008 client asks for them; the due states rest on DiffSeconds and DiffHours, the count on BigCount.
                string tasks = Call(finx, HttpMethod.Get, "odata/v1/OdataWF/GetMyAppTasks?$skip=0&$top=10&$count=true&$orderby=DueDate").Content.ReadAsStringAsync().Result;
                Assert.Contains("\"@odata.count\":3", tasks);
                Assert.Matches("\"TaskDueStatus\":\"OverDue\".*\"TaskDueStatus\":\"ClosedtoDue\".*\"TaskDueStatus\":\"Normal\"", tasks);
            }
        }

        // A form solution: a process Start -> action "Rename" -> End, its form, the deployment profile "Prod" and a name template.
        private const string Activity = "Duration='0' Owner='-1' Reminder='0' VoteCount='0' LoopType='None' ApprovalType='Unanimous' Team='false' DispositionType='Completed' PlugInArgs='' Sync='true'";
        /// <summary>
        /// Three activities tagged 1, 2 and 3, joined by two transitions with empty conditions,
        /// each carrying the same Activity attributes. Tests swap the action by replacing
        /// "PlugInName='Rename' " followed by Activity, text found only on the action activity.
        /// </summary>
        private const string Solution = "<SolutionModel><HomeNet><Process Name='Review' Duration='0' LastCount='3' Version='1' AssignmentStyle='Interactive'><Participant Name='Originator' Type='Person'/>"
            + "<Activity Name='Start' Tag='1' Type='Start' " + Activity + "/><Activity Name='Rename' Tag='2' Type='Action' PlugInName='Rename' " + Activity + "/><Activity Name='End' Tag='3' Type='End' " + Activity + "/>"
            + "<Transition FromTag='1' ToTag='2' Condition=''/><Transition FromTag='2' ToTag='3' Condition=''/></Process></HomeNet><Form_JSON>{'View':[{'name':'Main','Elements':[]}],'Schema':[{'Form_Data':[]}]}</Form_JSON>"
            + "<FormSchemaXml>&lt;my:myFields xmlns:my='urn:my'/&gt;</FormSchemaXml><DeploymentProfile>{'Name':'Prod','DeploymentVariants':{}}</DeploymentProfile>"
            + "<NameTemplate>{'Name':'Review number','Template':'REV-{0000}','LastValue':'0'}</NameTemplate></SolutionModel>";

        [Fact]
        public void FormProcessRunsItsPluginActionAndTheFormValidatorPluginJudgesTheForm()
        {
            using (var finx = WithUser())
            {
                Guid library = Guid.NewGuid(), solution = Guid.NewGuid();
                string solutions = "api/v1/wf/library/" + library + "/solutions/" + solution;
                // The first deployment stores the content; the second passes null content, and its
                // returned id is the one launched.
                Deployed(finx, library, solution, Solution);
                // Deployed, the solution file is in Production; deployed again, it gives the process definition's next version.
                string procDef = Deployed(finx, library, solution, null);
                using (var db = finx.Db())
                {
                    Assert.Equal((short)1, db.FR_FileInfo_ComposerPkg.Single().Status);
                    Assert.Equal(2, db.ProcDef.Find(Guid.Parse(procDef)).Version);
                }
                // The plug-in "Rename" (021's RenameProcessPlugin), stored under the key the store generates.
                var plugin = Call(finx, HttpMethod.Post, "api/v1/wf/Plugins", "{\"Name\":\"Rename\",\"MetaData\":\"<Plugin Name='Rename' Assembly='MelriTro.Plugins' Class='MelriTro.Plugins.RenameProcessPlugin' />\"}");
                Assert.Equal(HttpStatusCode.Created, plugin.StatusCode);
                // The launch posts a new item id and title, and the answer must be the bare text
                // true.
                var launched = Call(finx, HttpMethod.Post, solutions + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + Guid.NewGuid() + "\",\"ItemTitle\":\"Form 1\"}");
                Assert.Equal("true", launched.Content.ReadAsStringAsync().Result);
                // The launch must leave exactly one scheduler job row, whose class is the Rename
                // executor.
                using (var db = finx.Db())
                    Assert.Equal("RenameProcessExecutor", db.SchedulerJobDetails.Single().ClassName);

                // 001's validator, named by assembly and class, passes a form with its token and refuses one without.
                string validate = "api/v1/wf/form/" + solution + "/validate";
                // The two calls differ only in the text put in place of {0}, so the verdict turns
                // on that token.
                string form = "{\"FormXml\":\"<my:myFields xmlns:my='urn:x'><my:mytoken>{0}</my:mytoken></my:myFields>\",\"AssemblyNames\":[\"ClassLibrary1\"],\"ClassNames\":[\"ClassLibrary1.ValidateFormTest\"]}";
                Assert.Contains("\"Status\":0", Call(finx, HttpMethod.Post, validate, form.Replace("{0}", "$abcd1234")).Content.ReadAsStringAsync().Result);
                Assert.Contains("Something terrible happened.", Call(finx, HttpMethod.Post, validate, form.Replace("{0}", "guess")).Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>The import: a multipart upload to <c>api/v1/wf/import/importfile</c>, read through HttpContext.Current.Request.</summary>
        private static string Upload(FinxTestServer finx, string fileName)
        {
            // The body holds an action field set to uploadFile and a file part with a small XML
            // body under the given file name; only the name changes between calls.
            var form = new MultipartFormDataContent { { new StringContent("uploadFile"), "action" }, { new ByteArrayContent(Encoding.UTF8.GetBytes("<transaction/>")), "file", fileName } };
            var answer = finx.SignedCall(HttpMethod.Post, "api/v1/wf/import/importfile", Tenant, Teamspace, User, null, form);
            // Both known and other extensions answer 200, so callers tell them apart by the body
            // alone.
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            return answer.Content.ReadAsStringAsync().Result;
        }

        [Fact]
        public void UploadedTransactionIsAnsweredAsItsItemAndAnotherExtensionAsNone()
        {
            using (var finx = WithUser())
            {
                // A .txr upload is echoed back with its name, status OK and one wstransaction item
                // of the same name.
                Assert.Equal("{\"name\":\"Vendors.txr\",\"status\":\"OK\",\"items\":[{\"type\":\"wstransaction\",\"name\":\"Vendors.txr\"}]}", Upload(finx, "Vendors.txr"));
                // Only .txr and .qsq files are items.
                Assert.Equal("null", Upload(finx, "Vendors.txt"));
            }
        }

        // The repository's jobs on FinxDB's procedures.
        [Fact]
        public void LibraryIsMadeAndListedToItsCreator()
        {
            using (var finx = WithUser())
            {
                using (var db = finx.Db())
                {
                    // The teamspace row uses its own id as its SSID, which is the id the grant
                    // below passes.
                    db.TeamSpace.Add(new TeamSpace { TeamSpaceId = Teamspace, Name = "Finance", Description = "Finance", CreatedBy = User, ModifiedBy = User, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow, TenantId = Tenant, SSID = Teamspace, LanguageId = 1033 });
                    db.SaveChanges();
                }
                finx.Grant(Tenant, User, Teamspace, "TeamSpaceUser");
                // The test gives the library no id and finds it afterwards only by name in the
                // listing.
                Assert.Equal(HttpStatusCode.Created, Call(finx, HttpMethod.Post, "api/v1/fr/library", "{\"Name\":\"Vendors\",\"Description\":\"Vendor solutions\",\"Type\":102}").StatusCode);
                // CreateLibrary gave the creator's teamspace group the Owner role on the library, which lets her view it.
                Assert.Contains("\"Name\":\"Vendors\"", Call(finx, HttpMethod.Get, "odata/v1/LibraryOdata/getlibraries()").Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void StoredSolutionIsReadBackByIdAndByNameWithItsContent()
        {
            using (var finx = WithUser())
            {
                Guid library = AddLibrary(finx, "Vendors", 102).id, solution = Guid.NewGuid(), file = Guid.NewGuid();
                // The FileContents entry shares the script file's FileId, which links the base64
                // blob to the Main file.
                string content = Convert.ToBase64String(Encoding.UTF8.GetBytes("Vendor;Name"));
                // Stored before the script review's preferences are read, which fails here (FinxDB holds no App defaults).
                Call(finx, HttpMethod.Post, "api/v1/fr/library/" + library + "/solutions/syncsubmit", "{\"ScriptInfo\":[{\"ScriptType\":\"Solution\",\"Title\":\"Vendor upload\",\"Version\":1,\"FileId\":\"" + solution
                    + "\",\"StoreRefId\":\"" + library + "\",\"MultipleScriptType\":\"Single\",\"PublishAsWebService\":false,\"ReviewerId\":\"" + User + "\"}],\"ScriptFiles\":[{\"Title\":\"Main\",\"FileId\":\"" + file
                    + "\",\"Description\":\"Upload\",\"SAPObject\":\"BAPI_VENDOR_CREATE\",\"DataSource\":\"Excel\"}],\"FileContents\":[{\"FileId\":\"" + file + "\",\"FileBlob\":\"" + content + "\"}]}");
                // Each of the three reads must return the solution, its Main script and the same
                // base64 content under a blob with a GUID id: by id, by id with version 1, and by
                // solution and library names.
                foreach (string path in new[] { "api/v1/fr/library/" + library + "/solutions/" + solution + "/content", "api/v1/fr/library/" + library + "/solutions/" + solution + "/ver/1/content", "api/v1/fr/library/solutions/content?solutionname=Vendor%20upload&libraryname=Vendors" })
                    Assert.Matches("\"Title\":\"Vendor upload\".*\"Title\":\"Main\".*\"ScriptFileBlob\":\\{\"Id\":\"[-0-9a-f]+\",\"FileContent\":\"" + content + "\"", Call(finx, HttpMethod.Get, path).Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void FormDataItemIsStoredAndItsContentReadBack()
        {
            using (var finx = WithUser())
            {
                // A form item is stored under its form solution (FormExcelId), which the read names.
                Guid form = Guid.NewGuid();
                // The library id in the path is new and has no row; the form id appears both in
                // the path and as FormExcelId.
                string solution = "api/v1/fr/library/" + Guid.NewGuid() + "/solutions/" + form;
                Assert.Equal("true", Call(finx, HttpMethod.Post, solution + "/syncsubmit", "{\"FormExcelId\":\"" + form + "\",\"FormXML\":\"<my:myFields xmlns:my='urn:my'><my:Vendor>1000</my:Vendor></my:myFields>\","
                    + "\"FormDescription\":\"Acme\",\"SolutionName\":\"Vendor upload\",\"isNewDataItem\":true,\"Title\":\"Vendor 1000\",\"SupportingFiles\":[]}").Content.ReadAsStringAsync().Result);
                Guid item;
                using (var db = finx.Db())
                    item = db.FR_FileInfo_DataFiles.Single().DataFileID;
                // The content read must return the form XML exactly as submitted.
                Assert.Contains("\"FormXml\":\"<my:myFields xmlns:my='urn:my'><my:Vendor>1000</my:Vendor></my:myFields>\"", Call(finx, HttpMethod.Get, solution + "/dataitem/" + item + "/content").Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void DeleteCheckRefusesALibraryThatHoldsASolutionAndAllowsAnEmptyOne()
        {
            using (var finx = WithUser())
            {
                Guid full = AddLibrary(finx, "Vendors", 102).id, empty = AddLibrary(finx, "Empty", 102).id;
                using (var db = finx.Db())
                {
                    // Only the first library gets a script row; the second stays empty.
                    db.FR_FileInfo_ScriptFiles.Add(new FR_FileInfo_ScriptFiles { ScriptId = Guid.NewGuid(), Version = 1, TeamspaceId = Teamspace, TenantId = Tenant, StoreId = full, FileName = "Vendor upload", ScriptType = 102, IsLatest = true, SSID = Guid.NewGuid() });
                    db.SaveChanges();
                }
                // The check takes a JSON array of library ids and answers with the bare text false
                // or true; here each call names one library.
                Assert.Equal("false", Call(finx, HttpMethod.Post, "api/v1/fr/library/delete/validate", "[\"" + full + "\"]").Content.ReadAsStringAsync().Result);
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/fr/library/delete/validate", "[\"" + empty + "\"]").Content.ReadAsStringAsync().Result);
            }
        }

        // The life cycle of a route run three times (100, 200 and 300 seconds) holds their mean and a spread within theirs.
        [Fact]
        public void ARouteRunThreeTimesHoldsTheMeanOfItsRuns()
        {
            // No tenant or user rows are made, and the repository is called directly rather than
            // through HTTP.
            using (var finx = new FinxTestServer())
            {
                Guid def = Guid.NewGuid();
                // Each run is added through its own context. The mean of 100, 200 and 300 is 200.
                // Their spread is about 81.6 as a population deviation and exactly 100 as a sample
                // one, so both pass the 0 to 100 check below.
                foreach (double seconds in new[] { 100d, 200d, 300d })
                    using (var db = finx.Db())
                        new ProcessLifeCycleRepository(db).AddUpdateprocessLifeCycle(new ProcessLifeCycle { DefId = def, ProcessId = Guid.NewGuid(), ProcessName = "Review", ProcessTime = seconds, CreationDate = DateTime.UtcNow, CompletionDate = DateTime.UtcNow });
                using (var db = finx.Db())
                {
                    // Single fails unless the three runs of the definition end in one row.
                    var route = db.ProcessLifeCycle.Single(x => x.DefId == def);
                    // The mean is compared to six decimal places.
                    Assert.Equal(200, route.ProcessTime, 6);
                    Assert.InRange(route.StandardDeviation, 0, 100);
                }
            }
        }

        [Fact]
        public void ScriptFileIsReadOnlyInItsOwnTeamspace()
        {
            using (var finx = WithUser())
            {
                Guid library = AddLibrary(finx, "Vendors", 102).id, solution = Guid.NewGuid(), file = Guid.NewGuid();
                string content = Convert.ToBase64String(Encoding.UTF8.GetBytes("Vendor;Name")), solutions = "api/v1/fr/library/" + library + "/solutions/" + solution;
                Call(finx, HttpMethod.Post, "api/v1/fr/library/" + library + "/solutions/syncsubmit", "{\"ScriptInfo\":[{\"ScriptType\":\"Solution\",\"Title\":\"Vendor upload\",\"Version\":1,\"FileId\":\"" + solution
                    + "\",\"StoreRefId\":\"" + library + "\",\"MultipleScriptType\":\"Single\",\"PublishAsWebService\":false,\"ReviewerId\":\"" + User + "\"}],\"ScriptFiles\":[{\"Title\":\"Main\",\"FileId\":\"" + file
                    + "\",\"Description\":\"Upload\",\"SAPObject\":\"BAPI_VENDOR_CREATE\",\"DataSource\":\"Excel\"}],\"FileContents\":[{\"FileId\":\"" + file + "\",\"FileBlob\":\"" + content + "\"}]}");
                // In the solution's own teamspace, the user first gets the content back both by
                // file name and by file id.
                Assert.Contains(content, Call(finx, HttpMethod.Post, solutions + "/scripts/download", "{\"FileName\":\"Main\"}").Content.ReadAsStringAsync().Result);
                Assert.Contains(content, Call(finx, HttpMethod.Get, solutions + "/scripts/" + file + "/content").Content.ReadAsStringAsync().Result);
                // The same tenant's user, signed in to another teamspace, by name and by id.
                Assert.DoesNotContain(content, finx.SignedCall(HttpMethod.Post, solutions + "/scripts/download", Tenant, Guid.NewGuid(), User, "{\"FileName\":\"Main\"}").Content.ReadAsStringAsync().Result);
                Assert.DoesNotContain(content, finx.SignedCall(HttpMethod.Get, solutions + "/scripts/" + file + "/content", Tenant, Guid.NewGuid(), User).Content.ReadAsStringAsync().Result);
            }
        }
    }
}
