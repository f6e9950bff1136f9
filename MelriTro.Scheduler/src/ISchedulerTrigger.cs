namespace MelriTro.Scheduler
{
    /// <summary>
    /// Interface for Cron Trigger. Used to start jobs scheduled using cron
    /// </summary>
    interface ISchedulerTrigger
    {
        /// <summary>
        /// Starts the trigger; returns true once started.
        /// </summary>
        bool Initialise();
    }
}
