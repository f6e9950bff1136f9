/*
 * Column names for the unattended QUERY log: an id, an error message and when it occurred.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct QS_UnAttendedLogColumns
	{
		public const string UnAttendedLogID = "UnAttendedLogID";
		public const string ErrorMessage = "ErrorMessage";
		public const string TimeOfOccurence = "TimeOfOccurence";
	}
}
