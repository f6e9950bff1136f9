/*
 * Four more workflow engine tests, using the Fake<T> proxies declared in the main part of this
 * class. GetFirstField picks the first entry under a loop group. CancelProcess turns a failing
 * SaveChangesAsync into a FinxException carrying the database message. Deploy publishes to the
 * teamspace named in the deployment profile rather than the current one. Firing a Notify event
 * whose activity takes its send delay from a variable still sends the mail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Services;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Interfaces;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace MelriTro.Workflow.Tests
{
    /// <summary>
    /// The loop field of a repeating section, a cancellation whose save fails, a deployment to the
    /// profile's teamspace and a notification whose send delay names a variable.
    /// </summary>
    public partial class ProcessHistoryCompletionAndDeployTests
    {
        [Fact]
        public void AFieldBelowTheLoopIsFoundWhenTheLastItemHasNoDot()
        {
            // With the loop name Items, Items.Row.Amount is the first entry below it; the last
            // entry, Total, has no dot and must not break the search.
            Assert.Equal("Items.Row.Amount", SVCoreUtility.GetFirstField(new ArrayList { "Items.Row.Amount", "Total" }, "Items"));
        }

        [Fact]
        public void ACancellationWhoseSaveFailsEndsWithTheSaveError()
        {
            // The transaction manager reports that it owns its transaction; every other member
            // answers null.
            var transaction = Fake<IFinxDBTransactionManager>.Of((m, a) => m == "get_OwnTransaction" ? (object)true : null);
            // The repository returns a running process with empty assignment and performer lists
            // and hands back the transaction. SaveChangesAsync fails as a faulted Task with a
            // read-only error.
            var processes = Fake<IProcessRepository>.Of((m, a) =>
                m == "GetProcess" ? Task.FromResult(new WF_Process { ID = Guid.NewGuid(), Status = (int)WFProcessState.Running, WFAssignment = new List<WF_Assignment>(), WFPerformer = new List<WF_Performer>() })
                : m == "BeginTransManaged" ? transaction
                : m == "SaveChangesAsync" ? Task.FromException<int>(new InvalidOperationException("The database is read-only"))
                : (object)null);
            // GetProcDef yields a definition with no activities; every other definition member
            // answers null.
            var definitions = Fake<IProcDefService>.Of((m, a) => m == "GetProcDef" ? Task.FromResult(new WFProcDefModel { Name = "Purchase", WFActivityDef = new List<WFActivityDefModel>() }) : null);
            var service = new ProcessService(processes, definitions, null, NullLogger<ProcessService>.Instance, NullLoggerFactory.Instance, null, null, null, null, null, null, null, null, null, null);

            // GetAwaiter().GetResult() rethrows the FinxException itself instead of wrapping it in
            // an AggregateException.
            var error = Assert.Throws<FinxException>(() => service.CancelProcess(new WFContext(), new WFProcessModel { Status = WFProcessState.Running }, "Alice", "No longer needed").GetAwaiter().GetResult());

            // The message of the failed save comes through unchanged.
            Assert.Equal("The database is read-only", error.Message);
        }

        [Fact]
        public void ADeploymentPublishesToTheTeamspaceOfItsProfile()
        {
            // published starts empty and is filled only when Publish is called.
            Guid tenant = Guid.NewGuid(), current = Guid.NewGuid(), target = Guid.NewGuid(), published = Guid.Empty;
            // The Teamspace variant holds a JSON string naming the target teamspace; target
            // differs from the context's current teamspace, so the assertion can tell the two
            // apart.
            string profile = "{'Name':'Prod','DeploymentVariants':{'Teamspace':{'Signature':'Teamspace','Source':'Teamspace','Value':'{\"name\":\"Finance\",\"value\":\"" + target + "\"}'}}}";
            // FileContent carries a minimal HomeNet process followed by the profile inside
            // DeploymentProfile.
            var file = new SolutionFile { TeamspaceID = current, ComposerPkgID = Guid.NewGuid(), SolutionID = Guid.NewGuid(), FileName = "Review", Version = 1,
                FileContent = "<SolutionModel><HomeNet><Process Name='Review' Duration='0' LastCount='1' Version='1' AssignmentStyle='Interactive'/></HomeNet>"
                    + "<DeploymentProfile>" + profile + "</DeploymentProfile></SolutionModel>" };
            var transaction = Fake<IFinxDBTransactionManager>.Of((m, a) => m == "get_OwnTransaction" ? (object)false : null);
            var files = Fake<IFileInfoScriptRepository>.Of((m, a) => m == "BeginTransManaged" ? transaction : null);
            // GetLatestSolutionFileAsync is answered with a plain ServiceResponse, while the two
            // update calls get Tasks; each returns the same file.
            var packages = Fake<IComposerPackageService>.Of((m, a) =>
                m == "GetLatestSolutionFileAsync" ? new ServiceResponse<SolutionFile> { Result = file }
                : m == "UpdateSolutionFileAsync" || m == "UpdateSolutionFileStatusAsync" ? Task.FromResult(new ServiceResponse<SolutionFile> { Result = file })
                : (object)null);
            var definitions = Fake<IProcDefService>.Of((m, a) =>
            {
                // Publish records its fifth argument, the teamspace it publishes to; every other
                // member gets a completed Task of 0.
                if (m == "Publish") published = (Guid)a[4];
                return m == "Publish" ? Task.FromResult(new ServiceResponse<Guid> { Result = Guid.NewGuid() }) : (object)Task.FromResult(0);
            });
            var context = new FinxContext { TenantId = tenant, TeamspaceId = current, LoggedInUserId = Guid.NewGuid() };
            // The form packager proxy answers every call with null.
            var service = new WorkflowService(packages, definitions, null, null, null, NullLogger<WorkflowService>.Instance, context, null, null,
                Fake<IFormPackageing>.Of((m, a) => null), files, null, NullLoggerFactory.Instance);

            // Deploy is waited on synchronously, so any failure surfaces here as an
            // AggregateException.
            service.Deploy(context, new SolutionModelWithGraph { SolutionName = "Review", DeploymentProfile = "Prod", WorkflowType = LibraryType.FormSolution }).Wait();

            Assert.Equal(target, published);
        }

        [Fact]
        public void ANotificationWhoseSendDelayNamesAVariableIsSent()
        {
            var sent = new List<EmailModel>();
            var process = new WF_Process { ID = Guid.NewGuid(), Name = "PO-1" };
            // The performer's OriginalProcId is the process's own ID, and its definition name
            // Buyer matches the activity's Performer.
            process.WFPerformer = new List<WF_Performer> { new WF_Performer { PerformerDefName = "Buyer", OriginalProcId = process.ID, Email = "buyer@example.com" } };
            // InternalTag 2 ties the assignment to the activity definition with the same tag.
            var assignment = new WF_Assignment { ID = Guid.NewGuid(), InternalTag = 2, WFProcess = process };
            var definition = new WFProcDefModel { Name = "Purchase", Design = "<HomeNet><Process Name='Purchase'/></HomeNet>", WFActivityDef = new List<WFActivityDefModel>
            {
                new WFActivityDefModel { Name = "Tell buyer", InternalTag = 2, Performer = "Buyer", OverrideSendDelay = "SendAt", NotificationSubject = "Order", NotificationMessage = "Order placed" },
            } };
            // getVariable answers SendAt with a time one hour from now, the variable the
            // activity's OverrideSendDelay names; any other call gets null.
            var variables = Fake<IWFVariables>.Of((m, a) => m == "getVariable" && (string)a[0] == "SendAt" ? (object)DateTime.Now.AddHours(1) : null);
            // The e-mail wrapper records each SendEMail model and reports success.
            var context = new WFContext { emailwrapper = Fake<IWFEmail>.Of((m, a) => { if (m == "SendEMail") sent.Add((EmailModel)a[0]); return true; }) };
            // Queues one Notify event for tag 2 with HTML formatting on the context that
            // fireEvents is given next.
            context.addEvent(new WFEvent(assignment, variables, 2, WFEventType.Notify, WFEmailFormattingType.Html, null));

            new WFEvent().fireEvents(context, definition);

            // Exactly one mail goes out, addressed to the Buyer performer.
            Assert.Equal("buyer@example.com", Assert.Single(sent).ToAddresses[0]);
        }
    }
}
