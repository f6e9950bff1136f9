/*
 * Gives the column names for SAP server connection settings for a site configuration. They cover
 * system and client identity, logon through an application server or message server, a router
 * string, portal logon, SNC options and credentials. Most values equal their constant names.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct SAPServersConfigurationColumns
	{
		/// <summary>
		/// The SAPServerConfigId constant reads the column named "ID", not a column with its own
		/// name.
		/// </summary>
		public const string SAPServerConfigId = "ID";
		public const string SiteConfigId = "SiteConfigId";
		public const string ServerTypeId = "ServerTypeId";
		public const string SAPServerConfigurationDetailsID = "SAPServerConfigurationDetailsID";
		public const string Description = "Description";		
		public const string SystemId = "SystemId";
		public const string Client = "Client";
		public const string SystemName = "SystemName";
		public const string LogonType = "LogonType";
		public const string AppServerAddress = "AppServerAddress";
		public const string SystemNumber = "SystemNumber";
		public const string MsgServerGroup = "MsgServerGroup";
		public const string MsgServerAddress = "MsgServerAddress";
		public const string RouterString = "RouterString";
		public const string EPUrl = "EPUrl";
		/// <summary>
		/// The five SNC columns go together as one group of connection settings.
		/// </summary>
		public const string SNCMode = "SNCMode";
		public const string SNCPartnerName = "SNCPartnerName";
		public const string SNCLib = "SNCLib";
		public const string SNCMyName = "SNCMyName";
		public const string SNCQop = "SNCQop";
		public const string UserName = "UserName";
		public const string Password = "Password";
		public const string Language = "Language";		
		public const string EPLogonUsing = "EPLogonUsing";
		/// <summary>
		/// ShuttleUserName and SHUTTLEUSER are two distinct column names. They differ in wording as
		/// well as in case.
		/// </summary>
		public const string ShuttleUserName = "ShuttleUserName";
		public const string SHUTTLEUSER = "SHUTTLEUSER";
	}
}
