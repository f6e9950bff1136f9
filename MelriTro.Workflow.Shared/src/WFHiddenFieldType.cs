namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Hidden field state while designing Butargess
    /// </summary>
    public enum WFHiddenFieldType : byte
    {
        /// <summary>
        /// Indicates that HYPERLINK type column should not be hidden
        /// </summary>
        None = 1,

        /// <summary>
        /// Indicates that HYPERLINK type column should be hidden and the value should be 
        /// automatically be passed
        /// </summary>
        Auto = 2,

        /// <summary>
        /// Indicates that a list box will be provided when a work item is created to select a 
        /// work item
        /// </summary>
        List = 3
    }
}
