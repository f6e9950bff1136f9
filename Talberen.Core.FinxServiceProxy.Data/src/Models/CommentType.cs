namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    /// <summary>
    /// Describes the types of comments 
    /// </summary>
    public enum CommentType
    {
        /// <summary>
        /// Numbering starts at 1, so default(CommentType), which is 0, is not a named member.
        /// </summary>
        None = 1,   // Comments should not be allowed.
        Always = 2,   // Comments can be added at any time.
        OnReject = 3,   // Comments can be added only when rejecting a file.
    }
}
