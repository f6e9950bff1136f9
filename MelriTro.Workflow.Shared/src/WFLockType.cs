namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Specifies behaviour of Manually Hiding/showing actions
    /// </summary>
    public enum WFLockType : byte
    {
        /// <summary>
        /// Manually show and hide actions
        /// </summary>
        Manual = 1,

        /// <summary>
        /// Automatically lock and unlock the showing of actions
        /// User won't be able to access form if locked
        /// </summary>
        Automatic = 2,

        /// <summary>
        /// There will not be any rule for accessing or locking the form
        /// </summary>
        Off = 3,
        /// <summary>
        /// None is 0 and placed last, but as the zero value it is still the default for an unset
        /// field rather than Manual.
        /// </summary>
        None = 0,

        /// <summary>
        /// No locking type of its own: the configured TaskLock setting applies
        /// </summary>
        ForProcessInstanceSettings = None,

        /// <summary>
        /// Same as Automatic: the task is locked while a performer works on it
        /// </summary>
        Task = Automatic
    }
}
