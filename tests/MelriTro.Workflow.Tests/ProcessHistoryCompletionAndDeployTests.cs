/*
 * Tests of ProcessQueryService history, ProcessService completion, WFEvaluator number parsing and
 * WorkflowService deployment errors. Each service is built with only the collaborators its call
 * uses and nulls elsewhere. Fake<T> is a RealProxy whose calls a lambda answers by member name and
 * arguments. History sets up one parent and one child process on a file, each with one assignment,
 * and returns the history with children included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Services;
using MelriTro.Workflow.Shared;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace MelriTro.Workflow.Tests
{
    /// <summary>
    /// Process history, process completion, number tokens and deployment of the workflow engine (030).
    /// </summary>
    public partial class ProcessHistoryCompletionAndDeployTests
    {
        /// <summary>An interface whose calls the given function answers by method name and arguments.</summary>
        private class Fake<T> : RealProxy
        {
            private readonly Func<string, object[], object> answer;
            private Fake(Func<string, object[], object> answer) : base(typeof(T)) { this.answer = answer; }
            /// <summary>
            /// Unlike the WF tests' version, an answer must always be given.
            /// </summary>
            public static T Of(Func<string, object[], object> answer) => (T)new Fake<T>(answer).GetTransparentProxy();
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// Used by both the service context and every assignment, so the assignments match the
        /// tenant and teamspace of the context.
        /// </summary>
        private static readonly Guid Tenant = Guid.NewGuid(), Teamspace = Guid.NewGuid();

        /// <summary>The history of a file holding a process and, with IncludeChild, its child process, each with one assignment.</summary>
        private static List<ProcessHistoryModel> History(DateTime? dueDate)
        {
            Guid parent = Guid.NewGuid(), child = Guid.NewGuid();
            var processes = new List<ProcessHistoryProjection>
            {
                new ProcessHistoryProjection { Id = parent, Name = "Review", CreationDate = DateTime.UtcNow.AddHours(-2) },
                new ProcessHistoryProjection { Id = child, Name = "Sign-off", CreationDate = DateTime.UtcNow.AddHours(-1), ParentProcessId = parent },
            };
            // Both assignments get the same due date, or none when dueDate is null.
            var assignments = new[] { parent, child }.Select(p => new AssignmentView { Id = Guid.NewGuid(), TenantId = Tenant, TeamspaceId = Teamspace, ProcessId = p,
                ActivityName = "Approval", AssignedDate = DateTime.UtcNow.AddHours(-1), DueDate = dueDate }).ToList();
            // GetAllAssignments is answered by applying its expression argument to the in-memory
            // list, so the service's own filter decides which assignments appear.
            var repository = Fake<IProcessQueryRepository>.Of((m, a) =>
                m == "GetProcessHistoryByFileId" ? processes
                : m == "GetAllAssignments" ? assignments.AsQueryable().Where((System.Linq.Expressions.Expression<Func<AssignmentView, bool>>)a[0]) : (object)null);
            var service = new ProcessQueryService(repository, new FinxContext { TenantId = Tenant, TeamspaceId = Teamspace }, NullLogger<ProcessQueryService>.Instance,
                null, null, null, null, null, null);

            // true asks for child processes; the two GUIDs are random, and the repository answers
            // the same list whatever they are.
            var response = service.GetProcessHistoryByFileId(Guid.NewGuid(), Guid.NewGuid(), true);
            // History asserts success itself, so each test only checks the content.
            Assert.Equal(ResponseStatus.Success, response.ResponseStatus);
            return response.Result;
        }

        [Fact]
        public void AChildProcessOfAFileIsListedOnlyBelowItsParent()
        {
            var history = History(DateTime.UtcNow.AddDays(1));

            // The child has ParentProcessId set, so it must appear only under Review and not as a
            // second top-level entry.
            Assert.Equal("Review", history.Single().Name);
            Assert.Equal("Sign-off", history.Single().ChildProcesses.Single().Name);
        }

        [Fact]
        public void AnAssignmentWithoutADueDateIsInTheHistoryAsNormal()
        {
            var history = History(null);

            // With a null due date, the assignment's due status must be Normal.
            Assert.Equal(ProcessDueStatus.Normal, history.Single().Assignments.Single().AssignmentDueStatus);
        }

        [Fact]
        public void ATopLevelProcessIsCompleted()
        {
            // Every collaborator except the logger is null; the test expects CompleteProcess to
            // run without them for a top-level process with no assignments.
            var service = new ProcessService(null, null, null, NullLogger<ProcessService>.Instance, null, null, null, null, null, null, null, null, null, null, null);
            var process = new WF_Process { ID = Guid.NewGuid(), Status = (int)WFProcessState.Running, WFAssignment = new List<WF_Assignment>() };

            // The Canceled disposition should leave the process with the Cancelled state code.
            service.CompleteProcess(new WFContext(), DispositionType.Canceled, process);

            Assert.Equal((int)WFProcessState.Cancelled, process.Status);
        }

        [Fact]
        public void ANumberWithAnExponentKeepsTheOperatorAfterIt()
        {
            var evaluator = new WFEvaluator(new SVDateTime(NullLoggerFactory.Instance), NullLoggerFactory.Instance);

            // 2e1 is 20, so 2e1+1 gives 21 only if the + after the exponent stays an operator;
            // (2e1)*2 gives 40.
            Assert.Equal(21d, evaluator.EvaluateExp("2e1+1"));
            Assert.Equal(40d, evaluator.EvaluateExp("(2e1)*2"));
        }

        [Fact]
        public void ADeploymentOfMalformedSolutionXmlAnswersWithItsError()
        {
            var transaction = Fake<IFinxDBTransactionManager>.Of((m, a) => m == "get_OwnTransaction" ? (object)false : null);
            var files = Fake<IFileInfoScriptRepository>.Of((m, a) => m == "BeginTransManaged" ? transaction : null);
            // FileContent stops after an open HomeNet tag, so it is not well-formed XML.
            var packages = Fake<IComposerPackageService>.Of((m, a) => m == "GetLatestSolutionFileAsync"
                ? new ServiceResponse<SolutionFile> { Result = new SolutionFile { FileContent = "<SolutionModel><HomeNet>" } } : null);
            var service = new WorkflowService(packages, null, null, null, null, NullLogger<WorkflowService>.Instance, null, null, null, null, files, null, NullLoggerFactory.Instance);

            var response = service.Deploy(new FinxContext { TenantId = Tenant, TeamspaceId = Teamspace }, new SolutionModelWithGraph { SolutionName = "Review" }).Result;

            // Deploy reports the failure as an Error response with the single code Deploy_Failure
            // instead of throwing.
            Assert.Equal(ResponseStatus.Error, response.ResponseStatus);
            Assert.Equal("Deploy_Failure", response.Errors.Single().ErrorCode);
        }
    }
}
