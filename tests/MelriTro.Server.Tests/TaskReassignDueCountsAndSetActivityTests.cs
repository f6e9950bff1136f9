/*
 * Three workflow tests share the partial class's helpers: one reassigns a task away from the
 * caller, one reads the task counts of the operations view, and one runs a process with a Set
 * activity. Each builds its rows in a fresh FinxDB, through the API or straight through a
 * FinxDbContext, then checks an HTTP answer or the stored rows.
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
    /// <summary>A task taken over by another user, the operations task counts and a Set activity.</summary>
    public partial class RepositoryWorkflowJobsTests
    {
        [Fact]
        public void ATaskReassignedToAnotherUserOffersItsFormerAssigneeNoDecision()
        {
            using (var finx = WithUser())
            {
                Guid bob = AddBob(finx);
                FrLibrary library = AddLibrary(finx, "Invoices", 102);
                finx.Grant(Tenant, User, library.SSID, "Owner");
                Guid item = StoredItem(finx, library.id, Guid.NewGuid(), "Invoice 1");
                // Single fails the test unless launching the item yields exactly one task.
                var task = Launched(finx, library.id, item).Single();
                var reassigned = Call(finx, HttpMethod.Post, "api/v1/wf/Task/reassignTask", "{\"AssignmentId\":\"" + task.Id + "\",\"ActorId\":\"" + bob + "\",\"Note\":\"Bob takes it\"}");
                Assert.Equal(HttpStatusCode.OK, reassigned.StatusCode);
                WF_Process process;
                Guid package;
                using (var db = finx.Db())
                {
                    // The former assignment row must still exist, since a null from Find would
                    // fail here, and it must carry status 9.
                    Assert.Equal(9, db.WFAssignment.Find(task.Id).Status);
                    // The process gives the solution library and definition ids that the form
                    // route below needs, and the single package row gives its package id.
                    process = db.WFProcess.Find(task.Process);
                    package = db.FR_FileInfo_ComposerPkg.Single().ComposerPkgID;
                }
                // Alice opens her former task (an Approval, assignmentType 4): no buttons, so no Approve (ButtonType 12).
                var controls = Call(finx, HttpMethod.Get, "api/v1/wf/form/" + process.SolutionId_LibraryId + "/" + package + "/" + process.DefId + "/controls/markup?viewName=Main&assignmentType=4&assignmentId=" + task.Id + "&processId=" + task.Process);
                Assert.Equal(HttpStatusCode.OK, controls.StatusCode);
                Assert.DoesNotContain("ButtonType", controls.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void OperationsCountATaskDueWithinTheWarningThresholdAsCloseToDue()
        {
            using (var finx = WithUser())
            {
                using (var db = finx.Db())
                {
                    db.TeamSpace.Add(new TeamSpace { TeamSpaceId = Teamspace, Name = "Finance", Description = "Finance", CreatedBy = User, ModifiedBy = User, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow, TenantId = Tenant, SSID = Teamspace, LanguageId = 1033, Type = 2 });
                    var process = new WF_Process { ID = Guid.NewGuid(), DefId = Guid.NewGuid(), TenantId = Tenant, TeamspaceId = Teamspace, Name = "Review", CreationDate = DateTime.UtcNow, Status = 2 };
                    db.WFProcess.Add(process);
                    // Open tasks due in 2 hours, 30 days and 31 days; the warning threshold is 7 days unless set.
                    foreach (int due in new[] { 2, 24 * 30, 24 * 31 })
                        db.WFAssignment.Add(new WF_Assignment { ID = Guid.NewGuid(), ProcessId = process.ID, ActorUserId = User, Actor = "CORP\\alice", AssignedDate = DateTime.UtcNow, DueDate = DateTime.UtcNow.AddHours(due), Status = 1 });
                    db.SaveChanges();
                }
                string counts = Call(finx, HttpMethod.Get, "odata/v1/OdataWF/GetTasksForOperations()").Content.ReadAsStringAsync().Result;
                // With the 7-day threshold, the task due in 2 hours counts as close to due, and
                // those due in 30 and 31 days count as normal; none is past its due date, so
                // OverDue is 0.
                Assert.Contains("\"OverDue\":0,\"Normal\":2,\"CloseToDue\":1", counts);
            }
        }

        [Fact]
        public void ASetActivityWithSetParametersIsPassedAndTheProcessCompletes()
        {
            using (var finx = WithUser())
            {
                Guid library = Guid.NewGuid(), solution = Guid.NewGuid();
                // The shared solution markup's Rename action activity becomes a Set activity whose
                // SetParms assigns Total the expression 1 + 2; the attributes that follow
                // PlugInName stay as they were.
                string procDef = Deployed(finx, library, solution, Solution.Replace("<Activity Name='Rename' Tag='2' Type='Action' PlugInName='Rename' ", "<Activity Name='Stamp' Tag='2' Type='Set' SetParms='Total=1 + 2' "));
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + Guid.NewGuid() + "\",\"ItemTitle\":\"Invoice\"}").Content.ReadAsStringAsync().Result);
                // Status 3 is the value the test expects once the Set activity has run and the
                // process has gone past it; Single also requires that the launch made exactly one
                // process.
                using (var db = finx.Db())
                    Assert.Equal(3, db.WFProcess.Single().Status);
            }
        }
    }
}
