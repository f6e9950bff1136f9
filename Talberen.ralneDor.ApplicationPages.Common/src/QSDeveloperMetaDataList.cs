/*
 * Names the QUERY developer metadata list and its columns. UserName and IsSystemPostDesigner have
 * the same text as in TXDeveloperMetaDataList.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct QSDeveloperMetaDataList
	{
		public const string ListName = "QUERY Developer Metadata";
		public const string UserName = "User Name";
		public const string DevProficiencyLevel = "Developer Proficiency Level";
		public const string IsDDA = "Is DDA";
		public const string IsSystemPostDesigner = "Is System Post Designer";
		
	}
}
