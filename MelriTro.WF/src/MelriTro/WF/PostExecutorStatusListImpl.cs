/*
 * Records which process or assignment started or completed, to run after workflow execution. Each
 * constructor fills only one of process and assignment and leaves the other null.
 */
using Microsoft.Extensions.Logging;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;

namespace MelriTro.WF
{
    public class PostExecutorStatusListImpl : IWFPostExecutor
    {
        private static readonly ILogger<PostExecutorStatusListImpl> logger = null;
        private WFProcessModel process;
        private WFAssignmentModel assignment;
        private bool started;
        private bool processed = false;

        public PostExecutorStatusListImpl(WFAssignmentModel theAssignment, bool theStarted)
        {
            this.assignment = theAssignment;
            this.started = theStarted;
        }

        public PostExecutorStatusListImpl(WFProcessModel theProcess, bool theStarted)
        {
            this.process = theProcess;
            this.started = theStarted;

        }

        /// <summary>
        /// Ignores the context and only marks this executor as processed.
        /// </summary>
        public void Execute(WFContext theContext)
        {
            processed = true;
        }
    }
}
