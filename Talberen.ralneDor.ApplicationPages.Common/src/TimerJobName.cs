namespace Talberen.ralneDor.ApplicationPages.Common
{
	/// <summary>
	/// This struct holds the names assigned to the specific timer jobs.
	/// </summary>
	public struct TimerJobName
	{
		/// <summary>
		/// The old job name is kept so jobs created under it can still be found by name.
		/// </summary>
		public const string AutoPostTransactionJobOld = "Talberen Server TRANSACTION";
		public const string AutoPostTransactionJob = "Talberen CENTRAL Jobs";
		public const string TalberenServerLogJob = "Talberen Server Log Job";
		public const string TalberenCopyContentJob = "Talberen Apply Application Content To LocalServer Job";
		/// <summary>
		/// One-time copy job name differs only by suffix; matching by prefix would hit both.
		/// </summary>
		public const string TalberenCopyContentJobOneTime = "Talberen Apply Application Content To LocalServer Job one time";
	}
}
