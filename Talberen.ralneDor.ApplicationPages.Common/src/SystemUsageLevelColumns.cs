/*
 * Column names for system usage levels: the id, the maximum result rows, the timeout and the audit
 * fields.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct SystemUsageLevelColumns
	{
		public const string SystemUsageMstrID = "SystemUsageMstrID";
		public const string MaxResultRows = "MaxResultRows";
		public const string TimeOut = "TimeOut";
		public const string CreatedBy = "CreatedBy";
		public const string CreatedOn = "CreatedOn";
		public const string ModifiedBy = "ModifiedBy";
		public const string ModifiedOn = "ModifiedOn";
	}
}
