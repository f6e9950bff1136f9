/*
 * Log column names for TRANSACTION run errors and records uploaded.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct TX_LogColumns
	{
		public const string RunErrors = "RunErrors";
		public const string RecordsUploaded = "RecordsUploaded";
	}
}
