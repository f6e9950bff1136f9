namespace Talberen.ralneDor.ApplicationPages.Common
{
	/// <summary>
	/// This enumeration represents the days of the week of a timer job trigger.
	/// </summary>
	public enum TriggerDaysOfWeek
	{
		/// <summary>
		/// Monday is 0, unlike DayOfWeek where Sunday is 0, so convert before mixing them.
		/// </summary>
		Monday = 0,
		Tuesday = 1,
		Wednesday = 2,
		Thursday = 3,
		Friday = 4,
		Saturday = 5,
		Sunday = 6
	}
}
