/*
 * Tests the Autopost action plug-in inside a deployed process. Each test stores a script file
 * named "Vendor upload" in the library, submits a form item of that solution, registers the
 * plug-in, deploys a rewritten copy of the shared Solution with an Autopost activity, and launches
 * the process on the submitted item. The first test puts an Approval before Autopost and checks
 * the scheduler job row that completing the approval leaves. The second makes the action deferred,
 * runs the pending action job with ActionJobRun, and reads the job's final status and comment.
 */
using System;
using System.Linq;
using System.Net.Http;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra.Scheduler;
using Xunit;

namespace MelriTro.Server.Tests
{
    /// <summary>
    /// The workflow's Autopost action (group 8's Autopost example): 021's AutopostPlugin schedules the autorun of the
    /// process's data item.
    /// </summary>
    public partial class RepositoryWorkflowJobsTests
    {
        /// <summary>With <c>runnernode=Approval</c> the runner is the Approval's actor (Bob, its group's chosen member), not the
        /// action's swimlane performer (Alice, the originator).</summary>
        [Fact]
        public void AutopostWithARunnerNodeSchedulesTheAutorunForTheActivitysActor()
        {
            using (var finx = WithUser())
            {
                // item is set only after the form submit, from the single data file that the
                // submit creates.
                Guid bob = AddBob(finx), library = Guid.NewGuid(), solution = Guid.NewGuid(), item;
                // The item's solution "Vendor upload", which the plug-in finds by name in the library, and a form item of it in the process's store.
                using (var db = finx.Db())
                {
                    // The script file's FileName has to equal the SolutionName of the submit
                    // below, and its StoreId has to equal the process's library, for the plug-in's
                    // lookup by name in the library.
                    db.FR_FileInfo_ScriptFiles.Add(new FR_FileInfo_ScriptFiles { ScriptId = Guid.NewGuid(), Version = 1, TeamspaceId = Teamspace, TenantId = Tenant, StoreId = library, FileName = "Vendor upload", ScriptType = 102, IsLatest = true, SSID = Guid.NewGuid() });
                    db.SaveChanges();
                }
                // The submit creates the one FR_FileInfo_DataFiles row that Single reads next; a
                // second data file would make that read throw.
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/fr/library/" + library + "/solutions/" + solution + "/syncsubmit", "{\"FormExcelId\":\"" + solution + "\",\"FormXML\":\"<my:myFields xmlns:my='urn:my'/>\","
                    + "\"FormDescription\":\"Acme\",\"SolutionName\":\"Vendor upload\",\"isNewDataItem\":true,\"Title\":\"Vendor 1000\",\"SupportingFiles\":[]}").Content.ReadAsStringAsync().Result);
                using (var db = finx.Db())
                    item = db.FR_FileInfo_DataFiles.Single().DataFileID;
                // Registers the plug-in class under the name Autopost that the activity's
                // PlugInName refers to; the response is not checked.
                Call(finx, HttpMethod.Post, "api/v1/wf/Plugins", "{\"Name\":\"Autopost\",\"MetaData\":\"<Plugin Name='Autopost' Assembly='MelriTro.Plugins' Class='MelriTro.Plugins.AutopostPlugin' />\"}");
                // Start -> Approval (group Checkers) -> Autopost (the originator's swimlane) -> End.
                string procDef = Deployed(finx, library, solution, Solution
                    .Replace("<Participant Name='Originator' Type='Person'/>", "<Participant Name='Originator' Type='Person'/><Participant Name='Checkers' Type='TeamFromRole' Role='{&quot;name&quot;:&quot;Checkers&quot;}'/>")
                    .Replace("<Activity Name='Rename' Tag='2' Type='Action' PlugInName='Rename' " + Activity + "/>", Approval.Replace("'Originator'", "'Checkers'") + Activity + "/>"
                        + "<Activity Name='Autopost' Tag='4' Type='Action' PlugInName='Autopost' Participant='Originator' " + Activity.Replace("PlugInArgs=''", "PlugInArgs='runnernode=Approval'") + "/>")
                    .Replace("<Transition FromTag='2' ToTag='3' Condition=''/>", "<Transition FromTag='2' ToTag='4' Condition=''/><Transition FromTag='4' ToTag='3' Condition=''/>"));
                // Only the second user is chosen for Checkers, so the launch leaves exactly one
                // open assignment for the Single below.
                string chosen = "{\"ID\":\"" + Guid.NewGuid() + "\",\"PerformerDefName\":\"Checkers\",\"UserId\":\"" + bob + "\",\"Name\":\"CORP\\\\bob\",\"LookupKey\":\"CORP\\\\bob\"}";
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + item + "\",\"ItemTitle\":\"Vendor 1000\",\"ParticipantsInfo\":[" + chosen + "]}").Content.ReadAsStringAsync().Result);
                Guid task;
                using (var db = finx.Db())
                    task = db.WFAssignment.Single(a => a.Status == 1).ID;
                // The chosen member completes the approval, which moves the process on to the
                // Autopost action.
                Assert.Equal("\"True\"", finx.SignedCall(HttpMethod.Post, "api/v1/wf/Task/CompleteTask", Tenant, Teamspace, bob, "{\"AssignmentId\":\"" + task + "\",\"Decision\":1}", name: "CORP\\bob").Content.ReadAsStringAsync().Result);
                using (var db = finx.Db())
                {
                    // Exactly one scheduled job is expected: the autorun of the item, carrying the
                    // approval actor's user name and id as its runner and creator because of
                    // runnernode=Approval.
                    var job = db.SchedulerJobDetails.Single();
                    Assert.Equal(new object[] { "AutoRunJobExecutor", item, "CORP\\bob", bob }, new object[] { job.ClassName, job.FileId, job.RunnerUserName, job.CreatedBy });
                }
            }
        }

        /// <summary>The scheduled autorun (WF's Autopost job) reads the teamspace's preferences (its own defaults, resource type 0) and hands
        /// the run to the integration server, whose refusal (No_Connection_Name) ends the job in Error with the job's message; before, it threw there.</summary>
        [Fact]
        public void AutopostJobReadsTheTeamspacesPreferencesAndHandsTheRunToTheIntegrationServer()
        {
            using (var finx = WithUser())
            {
                Guid library = Guid.NewGuid(), solution = Guid.NewGuid(), item;
                using (var db = finx.Db())
                {
                    // A teamspace row whose id and SSID both equal Teamspace, for the job to read
                    // its preferences from.
                    db.TeamSpace.Add(new TeamSpace { TeamSpaceId = Teamspace, TenantId = Tenant, Name = "Finance", Description = "Finance", SSID = Teamspace, CreatedBy = User, ModifiedBy = User, CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow });
                    // The preference row is stored against that teamspace with resource type 0;
                    // its key value is the PreferenceModel XML the job parses.
                    db.ApplicationDefaults.Add(new ApplicationDefaults { ApplicationDefaultsId = Guid.NewGuid(), TenantId = Tenant, TeamspaceId = Teamspace, ResourceType = 0, Scope = 1, KeyCategory = 3, Key = "preference", CreatedDate = DateTime.UtcNow, ModifiedDate = DateTime.UtcNow,
                        KeyValue = "<PreferenceModel><MoveToRunCompletedDocLibQuery>" + Guid.Empty + "</MoveToRunCompletedDocLibQuery><MoveToRunCompletedDocLib>" + Guid.Empty + "</MoveToRunCompletedDocLib></PreferenceModel>" });
                    db.FR_FileInfo_ScriptFiles.Add(new FR_FileInfo_ScriptFiles { ScriptId = Guid.NewGuid(), Version = 1, TeamspaceId = Teamspace, TenantId = Tenant, StoreId = library, FileName = "Vendor upload", ScriptType = 102, IsLatest = true, SSID = Guid.NewGuid() });
                    db.SaveChanges();
                }
                // Same form submit as in the test above; its response is not checked here.
                Call(finx, HttpMethod.Post, "api/v1/fr/library/" + library + "/solutions/" + solution + "/syncsubmit", "{\"FormExcelId\":\"" + solution + "\",\"FormXML\":\"<my:myFields xmlns:my='urn:my'/>\","
                    + "\"FormDescription\":\"Acme\",\"SolutionName\":\"Vendor upload\",\"isNewDataItem\":true,\"Title\":\"Vendor 1000\",\"SupportingFiles\":[]}");
                using (var db = finx.Db())
                    item = db.FR_FileInfo_DataFiles.Single().DataFileID;
                // The action deferred (its plug-in allows async, the activity isn't Sync), so the process still waits for the job when it runs.
                Call(finx, HttpMethod.Post, "api/v1/wf/Plugins", "{\"Name\":\"Autopost\",\"MetaData\":\"<Plugin Name='Autopost' Assembly='MelriTro.Plugins' Class='MelriTro.Plugins.AutopostPlugin' ASyncAllowed='true' />\"}");
                // Autopost takes the Rename action's place at Tag 2, with Sync set to false, which
                // together with ASyncAllowed in the plug-in registration defers the action to a
                // job.
                string procDef = Deployed(finx, library, solution, Solution.Replace("Name='Rename' Tag='2' Type='Action' PlugInName='Rename' " + Activity, "Name='Autopost' Tag='2' Type='Action' PlugInName='Autopost' Participant='Originator' " + Activity.Replace("Sync='true'", "Sync='false'")));
                Assert.Equal("true", Call(finx, HttpMethod.Post, "api/v1/wf/library/" + library + "/solutions/" + solution + "/procdef/" + procDef + "/formprocess", "{\"ItemId\":\"" + item + "\",\"ItemTitle\":\"Vendor 1000\"}").Content.ReadAsStringAsync().Result);
                // ActionJobRun runs the deferred action job, which should then create the
                // scheduled autorun job read below.
                ActionJobRun(finx);
                SchedulerJobDetails job;
                using (var db = finx.Db())
                    job = db.SchedulerJobDetails.Single();
                // Status is stored as a byte, so the enum is cast to byte for the comparison, and
                // the Comments column is compared as text.
                Assert.Equal(new object[] { (byte)DBJobStatus.Error, "Job_Completed_Successfully" }, new object[] { job.Status, job.Comments });
            }
        }
    }
}
