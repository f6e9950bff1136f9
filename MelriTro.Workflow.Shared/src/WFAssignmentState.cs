using System;
using System.Linq;

namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Several members are marked Obsolete and point to a combination of state and sub state
    /// instead; the numeric values stay fixed so stored records keep their meaning.
    /// </summary>
    public enum WFAssignmentState : int
    {
        /// <summary>
        /// Not to be used. Not part of core process
        /// </summary>
        Draft = 0,

        /// <summary>
        /// When assignment is created
        /// </summary>
        Assigned = 1,

        /// <summary>
        /// When assignment is opened for first time 
        /// </summary>
        Active = 2,

        /// <summary>
        /// When assignment is opened and not submitted, closed without any changes
        /// </summary>
        [Obsolete("Repeating state in Workflow, Use State = Pending, SubState = Assignment ")]
        Completed = 3,

        /// <summary>
        /// When assignment is opened and submitted, closed with a choice to approve
        /// </summary>
        [Obsolete("Repeating state in Workflow, Use State = Completed, SubState = Assignment ")]
        Approved = 4,

        /// <summary>
        /// When assignment is opened and submitted, closed with a choice to reject
        /// </summary>
        [Obsolete("Repeating state in Workflow, Use State = Completed, SubState = Assignment ")]
        Rejected = 5,

        /// <summary>
        /// The work item won't be accepted by the perfomer
        /// </summary>
        [Obsolete("Repeating state in Workflow, Use State = Completed, SubState = Assignment ")]
        Cancelled = 6,

        /// <summary>
        /// Assignment is in Posting state, waiting for Just-In-Time to Assign the Actual Participant. No 
        /// action from user can take place at this point. Most likely this state is reached when the assigned
        /// person has clicked Approve action and change from Active to Pending.
        /// </summary>
        Pending = 7,

        /// <summary>
        /// Assignment is in Pending state and Condition for the process outgoing transition has gone False.
        /// </summary>
        [Obsolete("Assignent can't be in this status. Use State = Draft, substate =  Assignment for this case")]
        Blocked = 8,

        /// <summary>
        /// Assignment has been re-assigned to someone else by the current assignee
        /// </summary>
        ReAssigned = 9,

        /// <summary>
        /// Assignment is in Processing state. Initiated when user click an action from client. Completed when
        /// user has no access to assignment, due to change situation.
        /// </summary>
        InProcess = 10,

        /// <summary>
        /// The work item was passed over without being worked on
        /// </summary>
        Skipped = 11,

        /// <summary>
        /// A notification-only work item that is open
        /// </summary>
        NotificationActive = 12,

        /// <summary>
        /// None of the outgoing transitions of the completed work item could be taken
        /// </summary>
        TransitionError = 13,

        /// <summary>
        /// The work item is under review
        /// </summary>
        Review = 14,

        /// <summary>
        /// Completing the work item would have left the running process without active work
        /// </summary>
        Frozen = 15,

        Started = 16,
        Finite = 17,
        Revoked = 18,
        WFSASTATE_RETURNED = 19,
        WFSASTATE_INMANAGERQUEUE,
        AS_START,
        AS_STEP,
        AS_END,
        Delegated,
        To_be_Handled,
        Handled_Complete_Pending
    }
}
