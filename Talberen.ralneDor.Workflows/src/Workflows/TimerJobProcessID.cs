namespace Talberen.ralneDor.Workflows
{
    /// <summary>
    /// Process id (PID) written with a run-log row; an auto-posted data run logs as 1002, as the
    /// server-runner callback does.
    /// </summary>
    public enum TimerJobProcessID
    {
        AutoPost = 1002
    }
}
