namespace Talberen.ralneDor.ApplicationPages.Common
{ 
    /// <summary>
    /// This enumeration represents the recurrence of a timer job trigger.
    /// </summary>
    public enum TriggerType
    {
        /// <summary>
        /// Once is 0, so an unset trigger means a single run.
        /// </summary>
        Once = 0,
        Daily = 1,
        Weekly = 2,
        Monthly = 3,
        Yearly = 4,
        Immediate = Yearly + 1
    }
}
