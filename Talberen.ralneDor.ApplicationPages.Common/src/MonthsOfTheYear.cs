namespace Talberen.ralneDor.ApplicationPages.Common
{
	/// <summary>
	/// This is an enumarion for Months of the Year
	/// </summary>
	public enum MonthsOfTheYear
	{
		/// <summary>
		/// None (-1) and All (0) sit outside the calendar range, so month numbers 1 to 12 map
		/// directly to enum values.
		/// </summary>
		None = -1,
		All = 0,
		January = 1,
		February = 2,
		March = 3,
		April = 4,
		May = 5,
		June = 6,
		July = 7,
		August = 8,
		September = 9,
		October = 10,
		November = 11,
		December = 12
	}
}
