/*
 * Resolves workflow services from a Unity container wired by WFServiceRegistration and runs the
 * copy-document job and the process history control service on in-memory processes. Container
 * registers the module's services, then registers instances answered by lambdas for the
 * database-backed interfaces; in Unity the later registration of a type is the one resolved. Job
 * builds a JobModel whose JobData holds one serialized payload under the given key. The copy test
 * runs the same job twice, before and after the process leaves Running, and the history test
 * builds a form with one history control and a process with one completed assignment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.WF.Interfaces;
using MelriTro.WF.Services;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Talberen.Composer;
using Unity;
using Xunit;

namespace MelriTro.WF.Tests
{
    /// <summary>The copy-document job and the process history control, as the container builds them.</summary>
    public partial class WFTests
    {
        /// <summary>
        /// Tenant, Teamspace and Alice fill both the container's FinxContext and every payload Job
        /// builds, so each job belongs to the context that runs it.
        /// </summary>
        private static readonly Guid Tenant = Guid.NewGuid(), Teamspace = Guid.NewGuid(), Alice = Guid.NewGuid();

        /// <summary>The WF services, with the given stand-ins in place of the database-backed ones.</summary>
        private static UnityContainer Container(IProcessService processes, IWFPluginFactory plugins = null)
        {
            var container = new UnityContainer();
            container.RegisterInstance(Fake<IFinxServiceBus>.Of());
            WFServiceRegistration.RegisterServices(container);
            container.RegisterInstance<ILoggerFactory>(NullLoggerFactory.Instance);
            // ILogger<> is mapped to Logger<> over the null logger factory, so any service asking
            // for a typed logger gets one that writes nowhere.
            container.RegisterType(typeof(ILogger<>), typeof(Logger<>));
            container.RegisterInstance(new FinxContext { TenantId = Tenant, TeamspaceId = Teamspace, LoggedInUserId = Alice });
            // This is the process service every resolved job and control uses; its answers decide
            // what they see of the process.
            container.RegisterInstance(processes);
            container.RegisterInstance(plugins ?? Fake<IWFPluginFactory>.Of());
            container.RegisterInstance(Fake<IProcDefService>.Of());
            // The process handler's answer is a task of true for every call.
            container.RegisterInstance(Fake<IProcessHandler>.Of((m, a) => Task.FromResult(true)));
            container.RegisterInstance(Fake<INewDataItemService>.Of());
            // Every user lookup answers with Alice whatever is asked, which is where the history's
            // AssigneeName comes from.
            container.RegisterInstance(Fake<IUserService>.Of((m, a) => Task.FromResult(new ServiceResponse<UserModel>
                { Result = new UserModel { UserId = Alice, UserName = "CORP\\alice", DisplayName = "Alice", Email = "alice@corp.example" } })));
            return container;
        }

        /// <summary>A job as the deferred plug-ins schedule it, its payload under the given key.</summary>
        private static JobModel Job(string key, WFProcessModel process, string arguments, LibraryType type)
        {
            // Every value but ProcessDataItemType is a string, and the whole dictionary is
            // serialized to JSON and stored under one key of JobData.
            var payload = new Dictionary<object, object>
            {
                { "TenantId", Tenant.ToString() }, { "TeamspaceId", Teamspace.ToString() }, { "HostName", "" }, { "ListId", Guid.NewGuid().ToString() },
                { "WebId", "" }, { "ListName", "Forms" }, { "ProcessId", process.ID.ToString() }, { "ProcessDefId", process.DefId.ToString() },
                { "AssignmentId", Guid.NewGuid().ToString() }, { "Tag", "3" }, { "PluginSync", "False" }, { "ItemId", Guid.NewGuid().ToString() },
                { "Arguments", arguments }, { "NodeName", "" }, { "ProcessDataItemType", type }, { "RelativeURL", "" }
            };
            return new JobModel
            {
                JobId = Guid.NewGuid(), TenantId = Tenant, TeamspaceId = Teamspace, CreatedBy = Alice, AssignmentId = Guid.NewGuid(), Comments = "",
                JobData = new Dictionary<object, object> { { key, JsonConvert.SerializeObject(payload) } }
            };
        }

        /// <summary>
        /// The transaction manager answers true for the OwnTransaction property getter and null for
        /// any other call.
        /// </summary>
        private static IFinxDBTransactionManager Transaction() => Fake<IFinxDBTransactionManager>.Of((m, a) => m == "get_OwnTransaction" ? (object)true : null);

        [Fact]
        public void ACopyThatWaitsForTheProcessEndIsRescheduledWhileTheProcessRuns()
        {
            // The process starts Running, so a copy set to wait for the process end must not
            // happen yet.
            var process = new WFProcessModel { ID = Guid.NewGuid(), DefId = Guid.NewGuid(), Status = WFProcessState.Running };
            var raised = new List<string>();
            // GetProcess returns this one process object every time, so changing its Status
            // between runs changes what the job sees.
            var processes = Fake<IProcessService>.Of((m, a) => m == "GetProcess" ? Task.FromResult(process) : m == "BeginTransaction" ? (object)Transaction() : null);
            // Each plug-in raised is recorded by its first argument, its name, and reported as
            // succeeded.
            var plugins = Fake<IWFPluginFactory>.Of((m, a) => { raised.Add((string)a[0]); return true; });
            // The job is resolved by its registration name, CopyDocumentExecutor.
            var job = Container(processes, plugins).Resolve<IJob>("CopyDocumentExecutor");

            // The arguments name a target directory and waitforprocessend=yes, and the payload
            // goes under the WFCopyDocumentData key.
            var waiting = job.Run(Job(Constants.WFCopyDocumentData, process, "directory=C:\\Copies,waitforprocessend=yes", LibraryType.FormSolution)).Result;

            // While the process runs, the job asks to be rescheduled and raises no plug-in.
            Assert.Equal(JobStatus.Reschedule, waiting.status);
            Assert.Empty(raised);

            // Once the status is Approved, the same arguments must give Completed and exactly one
            // Copy Document plug-in call.
            process.Status = WFProcessState.Approved;
            var copied = job.Run(Job(Constants.WFCopyDocumentData, process, "directory=C:\\Copies,waitforprocessend=yes", LibraryType.FormSolution)).Result;

            Assert.Equal(JobStatus.Completed, copied.status);
            Assert.Equal(new[] { "Copy Document" }, raised);
        }

        [Fact]
        public void HistoryInTooltipsListsTheCompletedActivitiesWithoutHighlighting()
        {
            // The process service gets no answers here; the history is built from the form,
            // definition and process passed in.
            var container = Container(Fake<IProcessService>.Of());
            // DefaultsConfigurationFactory is registered under the ConfigurationFactoryDefaultImpl
            // type, so a service asking for that type gets it.
            container.RegisterInstance<ConfigurationFactoryDefaultImpl>(new DefaultsConfigurationFactory());
            var history = container.Resolve<IProcessHistoryControlService>();

            // The form gets this single history control; its settings are string values, including
            // the HistoryInTooltips entry this case is named for.
            var control = new Hashtable { { "xd:binding", "my:History" }, { "GraphicType", "0" }, { "HistoryType", "1" }, { "HistoryInTooltips", "-1" } };
            // Single requires FormZombie to have exactly one public constructor; it is invoked
            // with the history control list for theHistoryControls, default values for value-type
            // parameters and null for all others.
            var constructor = typeof(FormZombie).GetConstructors().Single();
            var form = (FormZombie)constructor.Invoke(constructor.GetParameters()
                .Select(p => p.Name == "theHistoryControls" ? new ArrayList { control } : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
            // The graphic package is an empty serialized workflow, and the single activity
            // definition, Review, has InternalTag 2.
            var procDef = new WFProcDefModel
            {
                WorkflowGraphicPackage = SVUtility.Serialize(typeof(WGWorkflow), new WGWorkflow(new WGGraph[0], new WGSwimlane[0])),
                WFActivityDef = new List<WFActivityDefModel> { new WFActivityDefModel { InternalTag = 2, Name = "Review", Performer = "Approver", Type = WFActivityType.Activity, BlockID = -1 } }
            };
            // The assignment's InternalTag 2 matches the Review activity definition; it is
            // Completed with a note.
            var process = new WFProcessModel
            {
                ID = Guid.NewGuid(), TaskItemTitle = "Invoice 42",
                _WFAssignment = new List<WFAssignmentModel> { new WFAssignmentModel { InternalTag = 2, Actor = "CORP\\alice", Status = WFAssignmentState.Completed, Note = "Looks right" } }
            };

            // The process yields exactly one history entry, holding exactly one activity.
            var info = Assert.Single(history.GetProcessHistoryInfo(form, procDef, process).Result);

            var activity = Assert.Single(info.Activites);
            Assert.Equal("Review", activity.Name);
            var assignment = Assert.Single(activity.Assignments);
            // The actor login CORP\\alice is shown by display name, which the user service answers
            // as Alice.
            Assert.Equal("Alice", assignment.AssigneeName);
            Assert.Equal("Looks right", assignment.AssignmentComment);
        }
    }
}
