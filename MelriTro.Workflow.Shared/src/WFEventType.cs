namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Event types
    /// </summary>
    public enum WFEventType : byte
    {
        /// <summary>
        /// Values start at 1 and are explicit, so stored event types keep meaning if members are
        /// added.
        /// </summary>
        Assignment = 1,
        Completion = 2,
        Cancellation = 3,
        PastDue = 4,
        Reminder = 5,//halfway PD
        Notify = 6,
        Blocked = 7,
        NoPerformer = 8,
        DefaultCompletion = 9,
        ForcedApproval = 10,
        ForcedRejetion = 11,
        AssignmentCancellation = 12,
        /// <summary>
        /// A completed work item of a process that was forced to complete or cancelled
        /// </summary>
        AssignmentForced = 13,
        TransitionError = 14,
        FrozenProcess = 15
    }
}
