namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Basic actions that can be performed on workflow
    /// </summary>
    public enum ProcessAction : byte
    {
        /// <summary>
        /// The submitted process will move to next activity
        /// </summary>
        Approve = 0,

        /// <summary>
        /// The submitted process will return to last approved or initiated activity
        /// </summary>
        Reject = 1,

        /// <summary>
        /// The current process stops at this action but will not be added to history as complete or rejected
        /// </summary>
        Cancel = 2,
        /// <summary>
        /// The Abort members carry no description; their values continue after Cancel, so new
        /// members must not reuse 0 to 6.
        /// </summary>
        AbortCancel = 3,
        AbortApprove = 4,
        AbortReject = 5,
        Abort = 6,
        ForceCompleteWithApprove = 7,
        ForceCompleteWithCancel,
        ForceTimerTrigger,
        TerminateAndRestart
    }
}
