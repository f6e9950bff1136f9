/*
 * Answers two questions about one workflow activity definition: what a new assignment for it
 * starts with, and whether it may run asynchronously. CreateInstance copies identifying fields
 * from the definition into a fresh WF_Assignment. isASyncAllowed asks the workflow service's
 * plugin lookup, but only for Action activities. Both methods rely on the logger and service
 * injected through the constructor.
 */
using Microsoft.Extensions.Logging;
using System;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Interfaces;
using MelriTro.DAL;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.IServices.WF;

namespace MelriTro.Workflow
{
    public class ActDefService : IActDefService
    {

        private readonly IActDefRepository iActDefRepository = null;
        private readonly ILogger<ProcDefService> Logger = null;
        /// <summary>
        /// interface for calling worflow service methods
        /// </summary>
        private readonly IWorkflowService workflowService = null;
        /// <summary>
        /// Stores the injected repository, logger and workflow service; the methods below use the
        /// logger and workflow service without null checks.
        /// </summary>
        public ActDefService(IActDefRepository actDefRep, ILogger<ProcDefService> Logger, IWorkflowService workflowService)
        {
            iActDefRepository = actDefRep;
            this.Logger = Logger;
            this.workflowService = workflowService;
        }

        /// <summary>
        /// Only the activity definition is read: its InternalTag, its ProcDefID (as ProcessId) and
        /// its BlockID seed the assignment, and every other assignment field keeps its default.
        /// </summary>
        public WF_Assignment CreateInstance(WFProcessModel processModel, WFActivityDefModel actDefModel, SVDateTime svDT)
        {
            Logger.LogDebug("Entering");

            WF_Assignment assignment = new WF_Assignment();
            
                assignment.InternalTag = actDefModel.InternalTag;
                assignment.ProcessId = actDefModel.ProcDefID;
                assignment.BlockID = actDefModel.BlockID;         
            
            Logger.LogDebug("Exiting");
            return assignment;
        }
       
        public bool isASyncAllowed(Guid tenantId, WFActivityDefModel actDefModel)
        {
            Logger.LogDebug("Entering");
            bool isAsync = false;
            Logger.LogDebug("Activity Type: {0}", actDefModel.Type);
            //isAsync is irrelevant unless this is a plugin.
            if (actDefModel.Type != WFActivityType.Action)
                return isAsync;

            Logger.LogDebug("Pluginname: {0}", actDefModel.PluginName);

            bool pluginFound = false;

            // The async plugin lookup runs on the thread pool and this method blocks on it, so the
            // method stays synchronous; an exception from the lookup surfaces wrapped in an
            // AggregateException when Result is read.
            var result = Task.Run(async () => await workflowService.GetPluginByName(actDefModel.PluginName));

            var value = result.Result.Result;


            if (value != null)
            {
                isAsync = value.ASyncAllowed;
                pluginFound = true;
            }
            // For an Action activity, a lookup that yields nothing is an error, not a false
            // answer.
            if (!pluginFound)
            {
                Logger.LogError("Plugin not found: {0}", actDefModel.PluginName);
                string errorCode = string.Format("WFActivityDef.PluginNotFound", actDefModel.Name);
                throw new Exception(errorCode);
            }
           
            Logger.LogDebug("Return: {0}", isAsync);
            Logger.LogDebug("Exiting");
            return isAsync;            
        }
    }
}
