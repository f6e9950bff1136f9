/*
 * XML element names for the unattended log. They use ID and Message where the table columns are
 * named differently.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct QS_UnAttendedLogColumnsLocalXML
	{
		public const string ID = "ID"; 
		public const string Message = "Message";
		public const string TimeOfOccurence = "TimeOfOccurence";
		public const string UnattendedLogMessage = "UnattendedLogMessage";
	}
}
