/*
 * Tests the approval path of a workflow end to end against the test server. The shared form
 * solution is rewritten so that its second activity is an Approval, deployed through the HTTP API
 * and launched on items, and the open assignments it produces are read back from the database.
 * Deployed returns the process definition id that the launch route needs. Launched and LaunchedFor
 * then return the WF_Assignment rows with Status 1 for the tests to act on. The tests drive the
 * task API (complete, lock, reassign, history, task lists) and check the statuses the server
 * stores, sometimes signing in as a second user that AddBob creates and that is granted rights
 * first.
 */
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
    /// A person's task from launch to completion (group 8's approval example): the form solution of the form-process
    /// test with an Approval activity for the originator in place of its action, deployed and launched on an item.
    /// </summary>
    public partial class RepositoryWorkflowJobsTests
    {
        /// <summary>
        /// Only the opening of an activity element, left open after RestrictAssignee, so that the
        /// original activity's remaining attributes follow it when it replaces the Rename action's
        /// opening in Solution; LaunchedFor swaps its 'Originator' participant for 'Checkers'.
        /// </summary>
        private const string Approval = "<Activity Name='Approval' Tag='2' Type='Approval' Participant='Originator' RestrictAssignee='' ";

        /// <summary>The solution file uploaded to the repository (when given) and deployed: the process definition's id.</summary>
        private static string Deployed(FinxTestServer finx, Guid library, Guid solution, string content)
        {
            // A null content skips the upload and deploys by the two ids alone; otherwise the
            // upload has to answer 201 Created before the deploy is sent.
            if (content != null)
                Assert.Equal(HttpStatusCode.Created, Call(finx, HttpMethod.Post, "api/v1/fr/solutions", "{\"FileName\":\"Review\",\"Status\":0,\"WorkflowType\":10,\"LibraryID\":\"" + library + "\",\"ExcelSolutionID\":\"" + solution + "\",\"FileContent\":\"" + content + "\"}").StatusCode);
            // The deploy route and its body repeat the same library and solution ids that the
            // upload stored the file under.
            var deployed = Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/Deploy", "{\"SolutionName\":\"Review\",\"DeploymentProfile\":\"Prod\",\"WorkflowType\":10,\"LibraryId\":\"" + library + "\",\"SolutionId\":\"" + solution + "\"}");
            Assert.Equal(HttpStatusCode.OK, deployed.StatusCode);
            // The process definition id is read from PackageResultId in the deploy response's
            // JSON; .Result blocks until the body has been read.
            return Newtonsoft.Json.Linq.JObject.Parse(deployed.Content.ReadAsStringAsync().Result).Value<string>("PackageResultId");
        }

        /// <summary>The approval solution deployed in the library and launched on each item: Alice's open tasks (WF_Assignment Status 1), in launch order.</summary>
        private static OpenTask[] Launched(FinxTestServer finx, Guid library, params Guid[] items)
        {
            Guid solution = Guid.NewGuid();
            // Replace swaps only the Rename action's opening text for the Approval; if Solution
            // holds no such text, nothing changes and the process keeps its Rename action.
            string procDef = Deployed(finx, library, solution, Solution.Replace("<Activity Name='Rename' Tag='2' Type='Action' PlugInName='Rename' ", Approval));
            // Each launch has to answer the literal body true, and its title "Invoice " plus the
            // item id is what the task-list test looks for.
            foreach (Guid item in items)
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + item + "\",\"ItemTitle\":\"Invoice " + item + "\"}").Content.ReadAsStringAsync().Result);
            // For each item, in the order given, the open assignments are joined to the process
            // whose DataFileId is that item; Single throws unless there is exactly one, so items
            // [a, b] give [a's task, b's task].
            using (var db = finx.Db())
                return items.Select(item => db.WFAssignment.Where(a => a.Status == 1).Join(db.WFProcess.Where(p => p.DataFileId == item), a => a.ProcessId, p => p.ID, (a, p) => new OpenTask { Id = a.ID, Process = p.ID, Tag = a.InternalTag }).Single()).ToArray();
        }

        /// <summary>The approval solution with its Approval activity for the participant 'Checkers' (given), deployed and launched on an item
        /// with the launch body's further members: the open tasks (WF_Assignment Status 1) by actor.</summary>
        private static WF_Assignment[] LaunchedFor(FinxTestServer finx, string checkers, string launch = "")
        {
            Guid library = Guid.NewGuid(), solution = Guid.NewGuid();
            // The checkers XML is inserted as a second participant after Originator, and the
            // Approval's participant is renamed to Checkers, so its tasks go to whoever that
            // participant resolves to.
            string procDef = Deployed(finx, library, solution, Solution.Replace("<Participant Name='Originator' Type='Person'/>", "<Participant Name='Originator' Type='Person'/>" + checkers)
                .Replace("<Activity Name='Rename' Tag='2' Type='Action' PlugInName='Rename' ", Approval.Replace("'Originator'", "'Checkers'")));
            // The launch text is appended before the closing brace, so it has to start with a
            // comma, as in ",\"ParticipantsInfo\":[...]"; the empty default leaves the bare body.
            Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + Guid.NewGuid() + "\",\"ItemTitle\":\"Invoice\"" + launch + "}").Content.ReadAsStringAsync().Result);
            // Returns every open assignment in the database, not only this process's, ordered by
            // Actor so that the test's expected order is stable.
            using (var db = finx.Db())
                return db.WFAssignment.Where(a => a.Status == 1).OrderBy(a => a.Actor).ToArray();
        }

        /// <summary>
        /// Writes a second user of Tenant straight into the database, with the user name CORP\bob
        /// that signed calls pass as their name and an empty profile row, and returns the new user
        /// id.
        /// </summary>
        private static Guid AddBob(FinxTestServer finx)
        {
            Guid bob = Guid.NewGuid();
            using (var db = finx.Db())
            {
                db.User.Add(new User { UserId = bob, TenantId = Tenant, UserName = "CORP\\bob", DisplayName = "Bob", Email = "bob@corp.example", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                db.UserProfile.Add(new UserProfile { UserProfileId = Guid.NewGuid(), UserId = bob, TenantId = Tenant });
                // Saved before returning, so the server's own requests can see the user.
                db.SaveChanges();
            }
            return bob;
        }

        /// <summary>
        /// The assignment id, the id of its process, and the assignment's InternalTag, which the
        /// lock call has to send back.
        /// </summary>
        private class OpenTask
        {
            public Guid Id, Process;
            public int Tag;
        }

        [Fact]
        public void ApprovalLaunchedOnAnItemIsListedInTheUsersTasks()
        {
            using (var finx = WithUser())
            {
                Guid item = Guid.NewGuid();
                var task = Launched(finx, Guid.NewGuid(), item).Single();
                string tasks = Call(finx, HttpMethod.Get, "odata/v1/OdataWF/GetMyAppTasks()").Content.ReadAsStringAsync().Result;
                Assert.Contains("\"Id\":\"" + task.Id + "\"", tasks);
                Assert.Contains("\"Title\":\"Invoice " + item + "\"", tasks);
            }
        }

        [Fact]
        public void ApprovingStoresApprovedAndCompletesTheProcessAndRejectingStoresRejected()
        {
            using (var finx = WithUser())
            {
                // Two items give two tasks; Zip pairs the first with decision 1 and the second
                // with 0.
                var tasks = Launched(finx, Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
                // The 008 client's approve sends Decision 1 (Approved), its reject 0 (Rejected).
                foreach (var (task, decision) in tasks.Zip(new[] { 1, 0 }, (t, d) => (t, d)))
                    Assert.Equal("\"True\"", Call(finx, HttpMethod.Post, "api/v1/wf/Task/CompleteTask", "{\"AssignmentId\":\"" + task.Id + "\",\"Decision\":" + decision + "}").Content.ReadAsStringAsync().Result);
                using (var db = finx.Db())
                {
                    // The approved assignment is expected to end in status 4 and the rejected one
                    // in 5, while both processes end in status 3 whatever the decision.
                    Assert.Equal(new[] { 4, 5 }, tasks.Select(t => db.WFAssignment.Find(t.Id).Status));
                    Assert.All(tasks, t => Assert.Equal(3, db.WFProcess.Find(t.Process).Status));
                }
                // An assignment id that was never created is refused with 400 and an
                // InvalidAssignment message.
                var unknown = Call(finx, HttpMethod.Post, "api/v1/wf/Task/CompleteTask", "{\"AssignmentId\":\"" + Guid.NewGuid() + "\",\"Decision\":1}");
                Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
                Assert.Contains("InvalidAssignment", unknown.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void ApprovingWithTheFileAndItsMetadataCompletesTheTask()
        {
            using (var finx = WithUser())
            {
                var task = Launched(finx, Guid.NewGuid(), Guid.NewGuid()).Single();
                // Completion also accepts base64 file content and metadata properties and still
                // stores the approved status 4.
                Assert.Equal("\"True\"", Call(finx, HttpMethod.Post, "api/v1/wf/Task/CompleteTask", "{\"AssignmentId\":\"" + task.Id + "\",\"Decision\":1,\"FileContent\":\"SW52b2ljZQ==\",\"FileMetaData\":{\"Properties\":{\"Title\":\"Invoice\"}}}").Content.ReadAsStringAsync().Result);
                using (var db = finx.Db())
                    Assert.Equal(4, db.WFAssignment.Find(task.Id).Status);
            }
        }

        [Fact]
        public void LockingATaskSetsItsReleaseDate()
        {
            using (var finx = WithUser())
            {
                var task = Launched(finx, Guid.NewGuid(), Guid.NewGuid()).Single();
                // The lock body names the process, the assignment and its internal tag; the server
                // answers the literal true.
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/wf/Task/lock", "{\"ProcessId\":\"" + task.Process + "\",\"AssignmentId\":\"" + task.Id + "\",\"InternalTag\":" + task.Tag + ",\"lockForm\":true}").Content.ReadAsStringAsync().Result);
                using (var db = finx.Db())
                    Assert.True(db.WFAssignment.Find(task.Id).TaskReleaseDate > DateTime.UtcNow.AddYears(1000));
            }
        }

        [Fact]
        public void TheProcessHistoryOfAnItemListsItsProcess()
        {
            using (var finx = WithUser())
            {
                Guid library = Guid.NewGuid(), item = Guid.NewGuid();
                var task = Launched(finx, library, item).Single();
                // History is looked up with the library as StoreId and the item as FileId, so
                // these have to be the ids Launched was given.
                string history = Call(finx, HttpMethod.Get, "api/v1/wf/process/HistoryByFileId?StoreId=" + library + "&FileId=" + item).Content.ReadAsStringAsync().Result;
                Assert.Contains("\"Id\":\"" + task.Process + "\"", history);
                Assert.Contains("\"ActivityName\":\"Approval\"", history);
            }
        }

        /// <summary>CheckPermissionOnParameter's rule: another user who may manage the item's library (Owner) completes the task, and cancels the process.</summary>
        [Fact]
        public void AnotherUserWhoMayManageTheLibraryCompletesTheTaskAndCancelsTheProcess()
        {
            using (var finx = WithUser())
            {
                Guid bob = AddBob(finx);
                // The second user is granted Owner on the stored library's SSID, and the process
                // is launched in that same library, so CompleteTask and CancelAction are checked
                // against that grant.
                FrLibrary stored = AddLibrary(finx, "Invoices", 102);
                Guid library = stored.id;
                finx.Grant(Tenant, bob, stored.SSID, "Owner");
                var tasks = Launched(finx, library, Guid.NewGuid(), Guid.NewGuid());
                // Signed as the second user, who is not the task's actor, completing the first
                // task.
                Assert.Equal("\"True\"", finx.SignedCall(HttpMethod.Post, "api/v1/wf/Task/CompleteTask", Tenant, Teamspace, bob, "{\"AssignmentId\":\"" + tasks[0].Id + "\",\"Decision\":1}", name: "CORP\\bob").Content.ReadAsStringAsync().Result);
                WF_Process process;
                using (var db = finx.Db())
                    process = db.WFProcess.Find(tasks[1].Process);
                // The cancel route is built from the stored process's SolutionId_LibraryId and
                // DataFileId, read back after launch.
                string cancel = "api/v1/wf/library/" + library + "/solutions/" + process.SolutionId_LibraryId + "/dataitem/" + process.DataFileId + "/process/" + process.ID + "/CancelAction";
                Assert.Equal(HttpStatusCode.OK, finx.SignedCall(HttpMethod.Post, cancel, Tenant, Teamspace, bob, "{\"Action\":\"Cancel\"}", name: "CORP\\bob").StatusCode);
                using (var db = finx.Db())
                    Assert.Equal(new[] { 3, 4 }, tasks.Select(t => db.WFProcess.Find(t.Process).Status));
            }
        }

        /// <summary>A group participant: the launch carries the members the form's participant control chose (ParticipantsInfo); each gets
        /// a task, and the other member of the group (GetUserinGroupByNameAndTeamspace) is offered to take it over.</summary>
        [Fact]
        public void AGroupParticipantsTaskGoesToTheChosenMembersAndIsReassignableToAnotherMember()
        {
            using (var finx = WithUser())
            {
                Guid bob = AddBob(finx);
                using (var db = finx.Db())
                {
                    // The group's name, Checkers, is the one the TeamFromRole participant's Role
                    // JSON names at the launch below.
                    db.Group.Add(new Group { GroupId = Guid.NewGuid(), Name = "Checkers", TenantId = Tenant, SSID = Guid.NewGuid(), CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow,
                        Users = new[] { db.User.Find(User), db.User.Find(bob) } });
                    db.SaveChanges();
                }
                // One ParticipantsInfo entry per chosen member, each naming the participant
                // Checkers; the C# "\\\\" becomes a JSON "\\", which the server reads as a single
                // backslash, giving CORP\alice and CORP\bob.
                string chosen = string.Join(",", new[] { (User, "alice"), (bob, "bob") }.Select(u => "{\"ID\":\"" + Guid.NewGuid() + "\",\"PerformerDefName\":\"Checkers\",\"UserId\":\"" + u.Item1
                    + "\",\"Name\":\"CORP\\\\" + u.Item2 + "\",\"LookupKey\":\"CORP\\\\" + u.Item2 + "\"}"));
                var tasks = LaunchedFor(finx, "<Participant Name='Checkers' Type='TeamFromRole' Role='{&quot;name&quot;:&quot;Checkers&quot;}'/>", ",\"ParticipantsInfo\":[" + chosen + "]");
                // One task per chosen member is expected, in the Actor order LaunchedFor returns.
                Assert.Equal(new[] { User, bob }, tasks.Select(t => t.ActorUserId));
                // The reassignees offered for the first task (the signed-in user's) list the other
                // group member and not the task's own actor.
                string reassignees = Call(finx, HttpMethod.Get, "api/v1/wf/Task/GetReassignees/" + tasks[0].ID).Content.ReadAsStringAsync().Result;
                Assert.Contains("\"UserName\":\"CORP\\\\bob\"", reassignees);
                Assert.DoesNotContain("alice", reassignees);
            }
        }

        /// <summary>An application role participant: the role's user (GetAllUserForRole; the launcher is left out, IncludeSelf not set) gets
        /// the task, in his task list.</summary>
        [Fact]
        public void AnApplicationRoleParticipantsTaskIsInTheRoleUsersTaskList()
        {
            using (var finx = WithUser())
            {
                Guid bob = AddBob(finx);
                // The role on the tenant's SSID (the empty Guid of WithUser's tenant row), for Bob and for Alice, who launches.
                finx.Grant(Tenant, bob, Guid.Empty, "Reviewer");
                finx.Grant(Tenant, User, Guid.Empty, "Reviewer");
                // Single holds because only the role's other user gets a task; the launching user,
                // who holds the role too, is left out.
                var task = LaunchedFor(finx, "<Participant Name='Checkers' Type='ApplicationRole' RoleResolution='Users From Application Role' RoleResolutionArguments='applicationrole=Reviewer'/>").Single();
                // Read as the second user, whose task list has to contain the role task.
                string tasks = finx.SignedCall(HttpMethod.Get, "odata/v1/OdataWF/GetMyAppTasks()", Tenant, Teamspace, bob, name: "CORP\\bob").Content.ReadAsStringAsync().Result;
                Assert.Contains("\"Id\":\"" + task.ID + "\"", tasks);
            }
        }
    }
}
