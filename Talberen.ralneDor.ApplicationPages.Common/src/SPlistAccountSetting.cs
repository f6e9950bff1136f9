/*
 * Column names for the SharePoint list account setting: account type, value and credentials.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct SPlistAccountSetting
	{
		public const string AccountType = "AccountType";
		public const string Value = "Value";
		public const string UserName = "UserName";
		public const string Password = "Password";
	}
}
