/*
 * Enumerates policy access kinds. The members without numbers continue from 4, so GroupMembership
 * is 5 and AlwaysValidate is 8.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public enum PolicyAccessType
	{
		FullPolicy = 1,
		PolicyHeaderItems = 2,
		PolicyAllowedDayAccess = 3,
		None = 0,
		ActivePolicyHeader = 4,
		GroupMembership,
		DailyTime,
		TimeBased,
		AlwaysValidate
	}
}
