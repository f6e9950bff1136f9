/*
 * Holds message text for six error codes, under the same constant names used in ErrorCodes.
 */
using System.Web;

namespace MelriTro.UG.Shared
{
    public static class ErrorMessage
    {
        /// <summary>
        /// The {0} placeholder takes one argument through string.Format-style formatting, as does
        /// the one in SAP_ConnectionDetails_Duplicate.
        /// </summary>
        public const string SAP_NotFound = "Credentials for Connection Name " + "{0}" + " cannot be added as the Connection does not exist or is unlinked to teamspace";
        public const string SAP_ConnectionDetails_Duplicate = "Credentials already exists for serverName : {0}";
        public const string SAP_ConnectionDetails_Inadequate = "Missing Username or password for SAP Credentials";
        public const string SAP_ConnectionDetails_Mismatch = "One Or more Credentials Does not exists";
        public const string SAP_ConnectionDetails_DoesNotExist = "SAP Connection Does not   Exist";
        public const string INCORRECT_WINDOWS_DATA = "Invalid Details for Windows Credentials";
    }
}
