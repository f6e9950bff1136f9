/*
 * Role names as upper-case const strings with spaces, several of which differ from their constant
 * names.
 */
namespace Talberen.Core.FinxServiceProxy.Data.UtilityClasses
{
    /// <summary>
    /// This struct should be used for RoleDefinition
    /// </summary>
    public struct RoleDefinition
    {
        public const string AccessDevelopers = "TRANSACTION ACCESS DEVELOPERS";
        public const string DataReviewers = "DATA FILE REVIEWER";
        public const string DDAdministrator = "DATA DICTIONARY ADMIN";
        /// <summary>
        /// Both this value and the next start with CENTRAL rather than with the constant's prefix.
        /// </summary>
        public const string RALNEDORLicenseAdministrators = "CENTRAL LICENSE ADMINISTRATOR";
        public const string RALNEDORSiteAdministrators = "CENTRAL APPLICATION ADMINISTRATOR";
        public const string ScriptDevelopers = "SCRIPT DEVELOPER";
        public const string ScriptReviewers = "SCRIPT REVIEWER";
        public const string ScriptRunners = "SCRIPT RUNNER";
        public const string SystemPostDesigner = "SYSTEM POST DESIGNER";
        /// <summary>
        /// SYSTEM POST DESIGNER is a prefix of this value, so only an exact comparison tells the
        /// two roles apart.
        /// </summary>
        public const string SystemPostDesignerQuery = "SYSTEM POST DESIGNER QUERY";
        public const string SystemWebServiceDeveloper = "SYSTEM WEB SERVICE DEVELOPER";
    }
}
