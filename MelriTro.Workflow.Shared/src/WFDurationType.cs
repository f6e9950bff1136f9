namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Used to support server time in Days or Hours
    /// </summary>
    public enum WFDurationType
    {
        /// <summary>
        /// Zero is Day, so an unset duration type counts in days.
        /// </summary>
        Day = 0,
        Hour = 1,

        /// <summary>
        /// The names process designs use (DurationUnit="Days").
        /// </summary>
        Days = Day,
        Hours = Hour
    }
}
