/*
 * Receives workflow queue messages and routes each one by its "MessageReqType" property. A
 * "CompleteTask" message completes an assignment with an approve or reject decision. Any other
 * type starts a process for a library document, unless one is already running for it. Both paths
 * first copy the user, tenant and teamspace ids from the message into the shared FinxContext, then
 * call the injected process handler.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;

namespace MelriTro.WF.MessageHandler
{
    public class WorkflowCallbackHandler : IServiceBusEventReceiver 
    {
        private FinxContext finxContext = null;
        private IProcessHandler processHandlder = null;
        private ILogger<WorkflowCallbackHandler> logger = null;
        public WorkflowCallbackHandler(FinxContext finxContext, IProcessHandler processHandlder, ILogger<WorkflowCallbackHandler> logger)
        {
            this.processHandlder = processHandlder;
            this.finxContext = finxContext;
            this.logger = logger;
        }

        /// <summary>
        /// Reads the assignment id, approval flag, note and file metadata from the message and
        /// passes them to the handler, returning whatever the handler reports.
        /// </summary>
        private async Task<bool> PrepareProcessContextAndCompleteTask(QueueMessage message)
        {
            logger.LogDebug("Entering");
            bool response = false;

            // Each id is unboxed with a cast, so a property that holds anything other than a boxed
            // Guid throws here before any work is done.
            Guid userId = (Guid)message.MessageProperties["UserId"];
            Guid tenantId = (Guid)message.MessageProperties["TenantId"];
            Guid teamspace = (Guid)message.MessageProperties["Teamspace"];

            finxContext.LoggedInUserId = userId;
            finxContext.TenantId = tenantId;
            finxContext.TeamspaceId = teamspace;
            

            // The decision starts as Approved and becomes Rejected only when IsApproved is false.
            Decision decision = Decision.Approved;
            Guid AssignmentId = (Guid)message.MessageProperties["AssignmentId"];
            Boolean isApproved = (Boolean)message.MessageProperties["IsApproved"];
            if (!isApproved) decision = Decision.Rejected;
            String note = Convert.ToString(message.MessageProperties["Note"]);
            String FileMetaData = Convert.ToString(message.MessageProperties["FileMetaData"]);
            if (message.MessageProperties.ContainsKey("ZipId"))
            {
                Guid ZipId = (Guid)message.MessageProperties["ZipId"];
            }

            response = await processHandlder.CompleteAssignment(AssignmentId, decision, note, FileMetaData);
            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Finds a process definition for the library, builds a start context from the message
        /// properties and starts the process. It returns false when no definition is found or a
        /// process is already running.
        /// </summary>
        private async Task<bool> PrepareProcessContextAndInitiateWorkFlow(QueueMessage message)
        {
            bool result = false;
            logger.LogDebug("Entering");

            Guid referenceId = (Guid)message.MessageProperties["LibraryId"];
            Guid ItemId = (Guid)message.MessageProperties["DocumentId"];
            Guid userId = (Guid)message.MessageProperties["UserId"];
            Guid tenantId = (Guid)message.MessageProperties["TenantId"];
            Guid teamspace = (Guid)message.MessageProperties["Teamspace"];
            String FileName = Convert.ToString(message.MessageProperties["FileName"]);
            Guid SolutionLibraryId = (Guid)message.MessageProperties["SolutionLibraryId"];



            finxContext.LoggedInUserId = userId;
            finxContext.TenantId = tenantId;
            finxContext.TeamspaceId = teamspace;


            // The library type text is matched to a ProcessDataItemType member regardless of case,
            // so "form" and "Form" give the same member. Text that names no member throws.
            ProcessDataItemType ProcessDataItemType = (ProcessDataItemType)Enum.Parse(typeof(ProcessDataItemType), Convert.ToString(message.MessageProperties["LibraryType"]), true);
            string libraryName = Convert.ToString(message.MessageProperties["LibraryName"]);
            // The LibraryId is tried as an Excel solution id first. ProcDefName is read only when
            // that lookup returns null.
            Workflow.Shared.WFProcDefModel procDefModel = await this.processHandlder.GetProcessDefByExcelSolutionId(referenceId);
            if (procDefModel is null)
            {
                String ProcDefName = Convert.ToString(message.MessageProperties["ProcDefName"]);
                procDefModel = await this.processHandlder.GetProcessDefByName(ProcDefName);
            }

            // The name is the definition name, " - ", the name again, a space and the current UTC
            // time in the current culture's format. It stays null when there is no definition.
            string processName = procDefModel != null
                ? procDefModel.Name + " - " + procDefModel.Name + " " + DateTime.UtcNow.ToString()
                : null;
            Dictionary<string, string> WorkflowParams = null;

            // WorkflowParams stays null unless the property is present and non-null. Its text must
            // be a JSON object whose values are all strings.
            if (message.MessageProperties.ContainsKey("WorkflowParams"))
            {
                if(message.MessageProperties["WorkflowParams"] != null)
                {
                    WorkflowParams = JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(message.MessageProperties["WorkflowParams"]));
                }
            }

            // This check keeps a second process from starting for the same library and document
            // pair.
            if (!processHandlder.IsProcessRunning(referenceId, ItemId))
            {
                logger.LogDebug("Is Process Running is false");
                if (procDefModel != null)
                {
                    StartProcessContext processContext = new StartProcessContext
                    {
                        ProcessDefinition = procDefModel,
                        TeamspaceGuid = teamspace,
                        ReferenceId = referenceId,
                        ItemId = ItemId,
                        CurrentUserId = userId,
                        TenantId = tenantId,
                        ProcessDataItemType = ProcessDataItemType,
                        ProcessName = processName,
                        ParentProcessId = new Guid(),
                        WFSwimlaneParams = WorkflowParams,
                        TaskItemTitle = FileName,
                        SolutionLibraryId = SolutionLibraryId
                    };
                    logger.LogDebug("About to start process");
                    // The context's user and tenant come from this message, and the swimlane
                    // parameters are the ones deserialized above.
                    result = await this.processHandlder.StartProcess(processContext, null, true);
                }
                else
                {
                    logger.LogDebug("procDef is not found for requested libraryName:" + libraryName + 
                        " and referenceid:" + referenceId + ".About to exit.");
                }
            }
            else
            {
                logger.LogInformation("Process is already runing, not running the process again ofr reference: " + 
                    Convert.ToString(referenceId) + " item: " + Convert.ToString(ItemId));
            }
            logger.LogDebug("Exiting");
            return result;
        }

        /// <summary>
        /// Entry point for the service bus receiver. Its result is whatever the chosen path
        /// returns.
        /// </summary>
        public async Task<bool> ReceiveMessageAsync(QueueMessage message)
        {
            logger.LogDebug("Entering");
            string MessageReqType = Convert.ToString(message.MessageProperties["MessageReqType"]);
            
            bool result=false;
            
            // Only the exact, case-sensitive "CompleteTask" completes a task, and every other
            // value falls through to starting a workflow.
            switch (MessageReqType)
            {
                case "CompleteTask":
                    result = await PrepareProcessContextAndCompleteTask(message);
                    break;
                default:
                    result = await PrepareProcessContextAndInitiateWorkFlow(message);
                    break;
            }
            
            logger.LogDebug("Exiting");
            return result;
        }
    }
}
