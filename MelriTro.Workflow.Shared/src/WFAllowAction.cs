namespace MelriTro.Workflow.Shared
{
    public enum WFAllowAction
    {
        /// <summary>
        /// All is a single value of 65536, not a bitwise union of the others, so checks against
        /// Reassign or AutoApprove must treat All separately.
        /// </summary>
        None = 0,
        /// <summary>
        /// Allow Reassignment of Work item
        /// </summary>
        Reassign = 1,
        /// <summary>
        /// Allow work item to be auto approved
        /// </summary>
        AutoApprove = 2,
        /// <summary>
        /// Notify the performer of the work item
        /// </summary>
        IncludeNotification = 4,
        /// <summary>
        /// Allow all actions. This value includes other values as well
        /// </summary>
        All = 65536
    }
}
