/*
 * Status codes for jobs and auto runs; EnumJobStatus and JobState number their members upward from
 * 1.
 */
namespace Talberen.Core.ServerHelper
{
    public enum EnumJobStatus
    {
        EnQueued = 1,
        Processing,
        Indeterminate,
        Finished,
        Deleted,
        Aborted
    }

    public enum AutoRunStatus
    { 
        Success = 1,
        Failure = 0 
    }

    public enum JobState 
    {
        Processing = 1, 
        Pending, 
        Completed, 
        Aborted, 
        Incomplete 
    }
}
