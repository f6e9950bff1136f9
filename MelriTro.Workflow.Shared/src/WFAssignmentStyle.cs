namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// The Assignment Styles
    /// </summary>
    public enum WFAssignmentStyle : byte
    {
        /// <summary>
        /// A work item requiring user intervention to submit and perform action
        /// </summary>
        Interactive = 1,

        /// <summary>
        /// A work item which is predefined and auto submitted on behalf of user
        /// </summary>
        Predefined = 2
    }
}
