namespace Talberen.ralneDor.ApplicationPages.Common
{
	/// <summary>
	/// The SharePoint list job account setting of a site: which account, and whether its own
	/// credentials are stored.
	/// </summary>
	public class SpListAccountSettingReturn
	{
		public SplistAccountType accountType;
		public bool CredentialExist;
	}
}
