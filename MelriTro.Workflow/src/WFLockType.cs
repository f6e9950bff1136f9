namespace MelriTro.Workflow
{
    /// <summary>
    /// The lock type
    /// </summary>
    public enum WFLockType : byte
    {
        /// <summary>
        /// Values are stored as bytes, so existing numbers must not be changed.
        /// </summary>
        None = 0,
        Manual = 1,
        Automatic = 2,
        Off = 3,
    };
}
