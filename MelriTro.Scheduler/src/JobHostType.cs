namespace MelriTro.Scheduler
{
    /// <summary>
    /// How a job row is tied to hosts (SchedulerJobDetails.HostType). JobManager writes
    /// JobHostType and recurring jobs CroneType into the same column, so their values don't overlap.
    /// </summary>
    public enum JobHostType : byte
    {
        NotApplicable = 0,
        Cloned = 1
    }

    /// <summary>
    /// Host type of a recurring job: All makes one instance per active host, Instance is such a
    /// per-host instance.
    /// </summary>
    public enum CroneType : byte
    {
        All = 2,
        Instance = 3
    }
}
