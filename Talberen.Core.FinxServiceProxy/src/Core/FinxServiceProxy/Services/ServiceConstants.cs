/*
 * Holds dictionary key names as constants and session state, such as user, credentials, tenant,
 * teamspace, auth type, token and expiry values, as static properties. Being static, each value is
 * one per process and shared by every service instance; BackupCreds starts with its three keys
 * mapped to null.
 */
#region Using

using System.Collections.Generic;
using Talberen.Core.FinxServiceProxy.Data.Enums;

#endregion

namespace Talberen.Core.FinxServiceProxy.Services
{
    /// <summary>
    ///     Service constants
    /// </summary>
    public class ServiceConstants
    {
        #region Constant Declaration

        /// <summary>
        /// These strings match the keys FileGetPostService.GetbyName looks up for library, type and
        /// name.
        /// </summary>
        public const string LibraryName = "LibraryName";
        public const string SubFolderPath = "SubFolderPath";
        public const string LibraryID = "LibraryID";
        public const string FileName = "FileName";
        public const string FileID = "FileID";
        public const string FileType = "FileType";

        public static string UserId { get; set; }
        public static System.Net.NetworkCredential Creds { get; set; }
        public static string TenantId { get; set; }
        public static string FinxBaseUrl { get; set; }
        public static string TeamSpaceId { get; set; }
        public static string DefaultTeamspaceId { get; set; }
        public static string SamlExpiryTicks { get; set; }
        public static AuthType FinxAuthType { get; set; }
        /// <summary>
        /// TokenEndOfLife and ExpiryTicks are longs while SamlExpiryTicks is a string, so comparing
        /// them requires parsing.
        /// </summary>
        public static long TokenEndOfLife { get; set; }
        public static string AuthToken { get; set; }
        public static long ExpiryTicks { get; set; }
        public static string PublicXmlIdentifier { get; set; }
        public static string IdentifierId { get; set; }
        public static string TeamSpaceName { get; set; }

        #endregion

        /// <summary>
        /// Backup Values
        /// </summary>
        public static Dictionary<string, dynamic> BackupCreds = new Dictionary<string, dynamic>()
        {
            {"TeamspaceID", null },
            {"UserID", null },
            {"Creds", null }
        };
    }
}
