namespace Talberen.ralneDor.ApplicationPages.Common
{
	/// <summary>
	/// This is enumeration for Timer Job status
	/// </summary>
	public enum TimerJobStatus
	{
		/// <summary>
		/// Numbering starts at 1; zero is not a defined status.
		/// </summary>
		NotStarted = 1,
		Called = 2,
		Completed = 3,
		Error,
		Pending,
		InQueue,
		Scheduled = InQueue + 1
	}
}
