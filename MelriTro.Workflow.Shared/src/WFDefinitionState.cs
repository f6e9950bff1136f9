namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// The state of a process definition
    /// </summary>
    public enum WFDefinitionState : byte
    {
        /// <summary>
        /// The process is in draft state, not released and available to submit a process request
        /// </summary>
        Draft = 0,

        /// <summary>
        /// The process is released and available to submit a process request
        /// </summary>
        Released = 1,

        /// <summary>
        /// Process is not available for Process instance
        /// </summary>
        Obsolete = 2,

        /// <summary>
        /// Only for Adhoc Route Process Instance
        /// </summary>
        AdhocRoute = 3,

        // Names the process designs and callers also use for the states above.
        Published = Released,
        Installed = Released,
        Archived = Obsolete
    }
}
