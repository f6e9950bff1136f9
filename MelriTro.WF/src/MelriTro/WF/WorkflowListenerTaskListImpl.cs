using MelriTro.SharedInfra.IServices;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using Microsoft.Extensions.Logging;

namespace MelriTro.WF
{
    /// <summary>
    /// Registers post executors for processes and assignments when they start or complete.
    /// </summary>
    public class WorkflowListenerTaskListImpl : IWorkflowListener
    {
        private IAuthorizationService authorizationService;
        private readonly ILogger<WorkflowListenerTaskListImpl> logger = null;
        
        /// <summary>
        /// The authorization service is stored without a null check and is used only when a process
        /// starts.
        /// </summary>
        public WorkflowListenerTaskListImpl(IAuthorizationService authorizationService, ILogger<WorkflowListenerTaskListImpl> logger)
        {
            this.logger = logger;
            this.authorizationService = authorizationService;
        }

        /// <summary>
        /// Configures the context to alert the process when events occur in this process.
        /// </summary>
        /// <param name="theContext">Context.</param>
        /// <param name="theProcess">Process.</param>
        public void ProcessStarted(WFContext theContext, WFProcessModel theProcess)
        {
            // The context must not be null; it is dereferenced with no check.
            logger.LogDebug("Entering");
            // Post executors run in the order they are added, so the status entry is queued ahead
            // of the originator permission executor.
            theContext.PostExecutors.Add(new PostExecutorStatusListImpl(theProcess, true));
            // The originator permission executor is added only when a process starts, never when
            // it completes or for assignments.
            theContext.PostExecutors.Add(new MelriTro.WF.Impl.PostExecutorOriginatorDefaultPermission(theProcess, this.authorizationService));
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Configures the context to alert the process when events occur in this process.
        /// </summary>
        /// <param name="theContext">Context.</param>
        /// <param name="theProcess">Process.</param>
        public void ProcessCompleted(WFContext theContext, WFProcessModel theProcess)
        {
            logger.LogDebug("Entering");
            // Passing false marks this status entry as a completion rather than a start.
            theContext.PostExecutors.Add(new PostExecutorStatusListImpl(theProcess, false));
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Configures the context to alert the assignment when events occur in this assignment.
        /// </summary>
        /// <param name="theContext">Context.</param>
        /// <param name="theAssignment">Assignment.</param>
        public void AssignmentStarted(WFContext theContext, WFAssignmentModel theAssignment)
        {
            logger.LogDebug("Entering");
            // Every assignment start queues its own executor, so several assignments starting in
            // one context add several entries.
            theContext.PostExecutors.Add(new PostExecutorStatusListImpl(theAssignment, true));
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Configures the context to alert the assignment when events occur in this assignment.
        /// </summary>
        /// <param name="theContext">Context.</param>
        /// <param name="theAssignment">Assignment.</param>
        public void AssignmentCompleted(WFContext theContext, WFAssignmentModel theAssignment)
        {
            logger.LogDebug("Entering");
            theContext.PostExecutors.Add(new PostExecutorStatusListImpl(theAssignment, false));
            logger.LogDebug("Exiting");
        }
    }
}
