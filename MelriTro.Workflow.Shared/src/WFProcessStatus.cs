namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Enum class for Process Status
    /// </summary>
    public enum WFProcessStatus : byte
    {
        /// <summary>
        /// Zero is Active, so an unset status reads as Active.
        /// </summary>
        Active = 0,
        InActive = 1
    }
}
