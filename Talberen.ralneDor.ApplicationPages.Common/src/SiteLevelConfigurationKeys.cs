/*
 * Configuration keys at site level. They name the workflow admin site, package approval, two
 * document libraries and the list account setting.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct  SiteLEvelConfigurationKeys
	{
		public const string WorkflowadminsiteURL = "WorkflowadminsiteURL";
		public const string WorkflowPackageApproval = "WorkflowPackageApproval";
		public const string TxRunCompletedDocLib = "TxRunCompletedDocLib";
		public const string QsDataDocLib = "QsDataDocLib";
		public const string SpListAccountSetting = "SpListAccountSetting";
	}
}
