/*
 * Engine kinds and role name string constants. EngineType starts at 1, so its default value 0 has
 * no named member.
 */
namespace Talberen.Core.ServerInfrastructure 
{
    public enum EngineType
    {
        Uploader=1,
        Downloader=2
    }
    public struct RoleDefinition
    {
        /// <summary>
        /// AccessDevelopers, ScriptDevelopers and SystemWebServiceDeveloper hold the same string,
        /// so a comparison against one of them also matches the others.
        /// RALNEDORLicenseAdministrators is the only value without the RoleDefinationName_ prefix.
        /// </summary>
        public const string AccessDevelopers = "RoleDefinationName_Developers";
        public const string DataReviewers = "RoleDefinationName_DataReviewers";
        public const string DDAdministrator = "RoleDefinationName_QsDDA";
        public const string RALNEDORLicenseAdministrators = "CENTRAL License Administrator";
        public const string RALNEDORSiteAdministrators = "RoleDefinationName_CentralApplicationAdministrators";
        public const string ScriptDevelopers = "RoleDefinationName_Developers";
        public const string ScriptReviewers = "RoleDefinationName_Reviewers";
        public const string ScriptRunners = "RoleDefinationName_Runners";
        public const string JEScriptDevelopers = "RoleDefinationName_JEMScriptDeveloper";
        public const string JEScriptRunners = "RoleDefinationName_JEMRunner";
        public const string JEScriptReviewers = "RoleDefinationName_JEMScriptReviewer";
        public const string SystemPostDesigner = "RoleDefinationName_SystemWebServiceRunner";
        public const string SystemWebServiceDeveloper = "RoleDefinationName_Developers";
    }
}
