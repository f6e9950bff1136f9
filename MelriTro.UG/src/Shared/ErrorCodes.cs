/*
 * Collects string error codes for team spaces, SAP connections and their details, Windows
 * credentials, logon and authentication options, and disabled nodes. Every value equals its
 * constant name except two, SAP_ConnectionName_Duplicate and INCORRECT_WINDOWS_DATA. ErrorMessage
 * holds text under six of the same names, which pairs those codes with a message.
 */
using System.Web;

namespace MelriTro.UG.Shared
{
    public static class ErrorCodes
    {
        public const string TeamSpace_Name_Duplicate = "TeamSpace_Name_Duplicate";
        public const string TeamSpace_NotFound = "TeamSpace_NotFound";
        public const string SAP_Cannot_Update_TeamSpaceLevel = "SAP_Cannot_Update_TeamSpaceLevel";
        public const string SAP_NotFound_At_TeamSpace = "SAP_NotFound_At_TeamSpace";
        public const string SAP_NotFound_At_Global = "SAP_NotFound_At_Global";
        /// <summary>
        /// The value differs from the constant name, so any code that compares the string must use
        /// the value, not the name.
        /// </summary>
        public const string SAP_ConnectionName_Duplicate = "SAP_ConnectionName_Under_Account_Duplicate";

        /// <summary>
        /// Codes for connection details; except Invalid, each name also appears in ErrorMessage
        /// with matching text.
        /// </summary>
        public const string SAP_ConnectionDetail_Invalid = "SAP_ConnectionDetail_Invalid";
        public const string SAP_ConnectionDetails_Inadequate = "SAP_ConnectionDetails_Inadequate";
        public const string SAP_ConnectionDetails_Duplicate = "SAP_ConnectionDetails_Duplicate";
        public const string SAP_ConnectionDetails_DoesNotExist = "SAP_ConnectionDetails_DoesNotExist";
        public const string SAP_ConnectionDetails_Mismatch = "SAP_ConnectionDetails_Mismatch";

        public const string SAP_NotFound = "SAP_NotFound";
        public const string SAPDetails_NotFound = "SAPDetails_NotFound";

        /// <summary>
        /// The value differs from the constant name here too.
        /// </summary>
        public const string INCORRECT_WINDOWS_DATA = "Incorrect_WindowsCredsData";

        /// <summary>
        /// Required-field codes for logon options and the host, instance, group and port values
        /// they involve.
        /// </summary>
        public const string Logon_Options_Are_Required = "Logon_Options_Are_Required";
        public const string ApplicationServerHost_Is_Required = "ApplicationServerHost_Is_Required";
        public const string InstanceNo_Is_Required = "InstanceNo_Is_Required";
        public const string LogonGroup_Is_required = "LogonGroup_Is_required";
        public const string MessageServerHost_Is_Required = "MessageServerHost_Is_Required";
        public const string MessageServerPort_Is_Required = "MessageServerPort_Is_Required";

        /// <summary>
        /// Required-field codes for authentication options and the names, URLs and partner settings
        /// they need.
        /// </summary>
        public const string AuthOptions_Are_Required = "AuthOptions_Are_Required";
        public const string SNCName_Is_Required = "SNCName_Is_Required";
        public const string Enterprise_Portal_URL_Is_Required = "Enterprise_Portal_URL_Is_Required";
        public const string SiteMinder_URL_Is_Required = "SiteMinder_URL_Is_Required";
        public const string X509_Partner_Is_Required = "X509_Partner_Is_Required";
        public const string SAP_SSO_Partner_Is_Required = "SAP_SSO_Partner_Is_Required";
        public const string CyberSafe_SSO_Partner_Is_Required = "CyberSafe_SSO_Partner_Is_Required";

        public const string Node_Is_Disabled = "Node_Is_Disabled";

    }
}
