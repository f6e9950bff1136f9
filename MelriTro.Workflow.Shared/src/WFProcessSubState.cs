using System;

namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Work Flow Process Sub state
    /// </summary>
    public enum WFProcessSubState : int
    {
        /// <summary>
        /// Indicates Process is not at any assignment. It may waiting for assignment performer to 
        /// take an action or background processing is being done
        /// </summary>
        Assignment = 0,
        /// <summary>
        /// Indicates user has taken an action and transitions are being evaluated with constraints
        /// by rules engine
        /// </summary>
        Action = 1,
        /// <summary>
        /// this is the condition ( Constraint) that is in the transition as a predicate
        /// </summary>
        BackgroundProcessing = 2,
        /// <summary>
        /// Indicates that Data Posting to SAP is in Progress
        /// </summary>
        DataPosting = 3,

        /// <summary>
        /// Indicates that current assignment is in cancelling substate. 
        /// </summary>
        Cancelling = 4,

        /// <summary>
        /// Indicates that the process is in completed state. This is just a flag to get all process instances with completed state.
        /// </summary>
        Completed = 5,
        /// <summary>
        /// The process is starting the application it runs for
        /// </summary>
        StartingApp = 6,
        System = 7

    }
}
