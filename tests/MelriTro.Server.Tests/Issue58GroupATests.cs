using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>A task taken over by another user.</summary>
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
                var task = Launched(finx, library.id, item).Single();
                var reassigned = Call(finx, HttpMethod.Post, "api/v1/wf/Task/reassignTask", "{\"AssignmentId\":\"" + task.Id + "\",\"ActorId\":\"" + bob + "\",\"Note\":\"Bob takes it\"}");
                Assert.Equal(HttpStatusCode.OK, reassigned.StatusCode);
                WF_Process process;
                Guid package;
                using (var db = finx.Db())
                {
                    Assert.Equal(9, db.WFAssignment.Find(task.Id).Status);
                    process = db.WFProcess.Find(task.Process);
                    package = db.FR_FileInfo_ComposerPkg.Single().ComposerPkgID;
                }
                // Alice opens her former task (an Approval, assignmentType 4): no buttons, so no Approve (ButtonType 12).
                var controls = Call(finx, HttpMethod.Get, "api/v1/wf/form/" + process.SolutionId_LibraryId + "/" + package + "/" + process.DefId + "/controls/markup?viewName=Main&assignmentType=4&assignmentId=" + task.Id + "&processId=" + task.Process);
                Assert.Equal(HttpStatusCode.OK, controls.StatusCode);
                Assert.DoesNotContain("ButtonType", controls.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
