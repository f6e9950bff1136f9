namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// A Enum Class for the Workflow Activity Type.
    /// </summary>
    public enum WFActivityType : byte
    {
        /// <summary>
        /// Values start at 1, so a zero-initialised field matches no activity type.
        /// </summary>
        Start = 1,
        End = 2,
        Activity = 3,
        Approval = 4,
        Decision = 5,
        Notification = 6,
        And = 7,
        Xor = 8,
        Loop = 9,
        Action = 10,
        Set = 11,
        SubProcess = 12,
        Finite = 13
    }
}
