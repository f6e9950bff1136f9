namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Indicates the Type of Loop to be encountered
    /// </summary>
    public enum LoopType : byte
    {
        /// <summary>
        /// Backward compatibility. same as WhileCond
        /// </summary>
        While_Cond = 1,

        /// <summary>
        /// While cond loop type
        /// </summary>
        WhileCond = 1,

        /// <summary>
        /// Backward compatibility. same as RepeatUntilCond
        /// </summary>
        Repeat_Until_Cond = 2,

        /// <summary>
        /// Repeat until cond loop type
        /// </summary>
        RepeatUntilCond = 2,

        /// <summary>
        /// Same as WhileCond
        /// </summary>
        While = 1,

        /// <summary>
        /// No termination condition other than specified count
        /// </summary>
        None = 3

    }
}
