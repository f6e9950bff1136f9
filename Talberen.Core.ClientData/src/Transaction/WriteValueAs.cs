namespace Talberen.Core.ClientData.Transaction
{
    /// <summary>
    /// Enumeration type defines log ouput write option
    /// </summary>
    public enum WriteValueAs
    {
        /// <summary>
        /// Write log as Text
        /// </summary>
        AsText,

        /// <summary>
        /// Write log as Comment
        /// </summary>
        AsComment
    }
}
