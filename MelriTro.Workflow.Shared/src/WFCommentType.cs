namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Specifies the type of Comments on a Edit model of Butargess
    /// </summary>
    public enum WFCommentType : byte
    {
        /// <summary>
        /// Indicates No Comments. Comments will not be shown
        /// </summary>
        None = 1,

        /// <summary>
        /// Indicates that comments are mandatory. User will be asked to enter the comments to submit work item
        /// </summary>
        Always = 2,

        /// <summary>
        /// Indicates that comments are mandatory if user wants to reject a work item. For approval action,
        /// comments are optional
        /// </summary>
        OnReject = 3
    }
}
