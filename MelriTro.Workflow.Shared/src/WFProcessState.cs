using System;

namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Undefined is 0 so an uninitialised state is distinguishable from every real state. Obsolete
    /// members keep their values for stored data; new code pairs Completed with a
    /// WFProcessSubState.
    /// </summary>
    public enum WFProcessState : int
    {
        Undefined = 0,

        /// <summary>
        /// This value is only available to API to submit a process document as a draft which can be later submitted for approval
        /// </summary>
        Draft = 1,

        /// <summary>
        /// All processing documents are in running state. The process document is waiting for assignment performer action or running a constraint condition to move to next activity 
        /// </summary>
        Running = 2,

        /// <summary>
        /// After all transitions (including cancel, reject or approve) the process document is moved to completed state
        /// </summary>
        Completed = 3,

        /// <summary>
        /// A process document is moved to cancelled state when assignment is cancelled. 
        /// </summary>
        [Obsolete("Use parent state = Completed, sub state = Action")]
        Cancelled = 4,

        /// <summary>
        /// After a running process is approved, it is moved to Approved state
        /// </summary>
        [Obsolete("Use parent state = Completed, sub state = Action")]
        Approved = 5,

        /// <summary>
        /// After a running process is rejected, it is moved to Rejected state
        /// </summary>
        [Obsolete("Use parent state = Completed, sub state = Action")]
        Rejected = 6,

        /// <summary>
        /// This state is unused now
        /// </summary>
        [Obsolete]
        Blocked = 7,
        /// <summary>
        /// The process stopped on an error and ends as rejected
        /// </summary>
        PauseError = 8,
        deleted = 9,
        closed,
        Suspended,
        Terminated



    }
}
