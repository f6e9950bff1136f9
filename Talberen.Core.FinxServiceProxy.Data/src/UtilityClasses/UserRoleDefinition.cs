/*
 * Holds role-name strings for matching user roles; as consts, each value is compiled into calling
 * code, so changing one requires rebuilding those callers.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    public struct UserRoleDefinition
    {
        /// <summary>
        /// AccessDevelopers, ScriptDevelopers and SystemWebServiceDeveloper hold the identical
        /// string, so checking a role against any one of them matches all three.
        /// </summary>
        public const string AccessDevelopers = "RoleDefinationName_Developers";
        public const string DataReviewers = "RoleDefinationName_DataReviewers";
        public const string DDAdministrator = "RoleDefinationName_QsDDA";
        /// <summary>
        /// Unlike every other value here, this one lacks the RoleDefinationName_ prefix.
        /// </summary>
        public const string RALNEDORLicenseAdministrators = "CENTRAL License Administrator";
        public const string RALNEDORSiteAdministrators = "RoleDefinationName_CentralApplicationAdministrators";
        public const string ScriptDevelopers = "RoleDefinationName_Developers";
        public const string JEScriptDevelopers = "RoleDefinationName_JEMScriptDeveloper";
        public const string JEScriptRunners = "RoleDefinationName_JEMRunner";
        public const string JEScriptReviewers = "RoleDefinationName_JEMScriptReviewer";
        public const string JEDataReviewers = "RoleDefinationName_JEMDataReviewer";
        public const string ScriptReviewers = "RoleDefinationName_Reviewers";
        public const string ScriptRunners = "RoleDefinationName_Runners";
        public const string SystemPostDesigner = "RoleDefinationName_SystemWebServiceRunner";
        public const string SystemWebServiceDeveloper = "RoleDefinationName_Developers";
    }
}
