/*
 * Gives display labels for the kinds of administrative operation. Most values differ from their
 * constant names: they contain spaces, and some are longer, as with SAP Credentials. Code that
 * compares these with stored labels must use the value, not the constant name.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct OperationTypes
	{
		public const string ApplicationServers = "Application Servers";
		public const string Documents = "Documents";
		public const string LDAPConfiguration = "LDAP Configuration";
		public const string Licenses = "Licenses";
		public const string Policies = "Policies";
		public const string Roles = "Roles";
		public const string SAPCredentials = "SAP Credentials";
		public const string TalberenServerConfiguration = "Talberen Server Configuration";
		public const string SitePreferences = "Site Preferences";
		public const string ApplicationSettings = "Application Settings";		
		public const string EmailTemplates = "Email Templates";		
		public const string ClientFeatures = "Client Features";		
		/// <summary>
		/// The two developer-scenario values differ only in their product prefix, TxDeveloper or
		/// QsDeveloper.
		/// </summary>
		public const string TxDeveloperScenerios ="TxDeveloper Scenerios";		
		public const string QsDeveloperScenerios = "QsDeveloper Scenerios";
		public const string SystemUsageLevelSettings = "System Usage Level Settings";
		/// <summary>
		/// This value is the same text as QSDeveloperMetaDataList.DevProficiencyLevel.
		/// </summary>
		public const string DeveloperProficiencyLevel = "Developer Proficiency Level";
		public const string AuthorizationFieldSettings = "Authorization Field Settings";
		public const string PublishedWebServices = "Published Web Services";
	}
}
