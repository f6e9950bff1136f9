/*
 * Names the TRANSACTION developer metadata list and two of its columns.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct TXDeveloperMetaDataList
	{
		public const string ListName = "TRANSACTION Developer Metadata";
		public const string UserName = "User Name";
		public const string IsSystemPostDesigner = "Is System Post Designer";
	}
}
