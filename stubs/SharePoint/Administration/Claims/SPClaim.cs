// Stand-in for Microsoft SharePoint Server: not that product; only the members this code base calls.
using System;

namespace Microsoft.SharePoint.Administration.Claims
{
    public static class SPClaimTypes
    {
        public const string UserLogonName = "http://schemas.microsoft.com/sharepoint/2009/08/claims/userlogonname";
    }

    public enum SPIdentifierTypes { WindowsSamAccountName = 0, WindowsSecurityIdentifier = 1, EncodedClaim = 2 }

    public class SPClaim
    {
        public SPClaim(string claimType, string value, string valueType, string originalIssuer)
        {
            ClaimType = claimType;
            Value = value;
            ValueType = valueType;
            OriginalIssuer = originalIssuer;
        }

        public string ClaimType { get; private set; }
        public string Value { get; private set; }
        public string ValueType { get; private set; }
        public string OriginalIssuer { get; private set; }
    }

    /// <summary>Windows logons as claims, encoded in the form "i:0#.w|DOMAIN\user".</summary>
    public class SPClaimProviderManager
    {
        private const string WindowsPrefix = "i:0#.w|";

        public static SPClaimProviderManager Local { get; } = new SPClaimProviderManager();

        public static bool IsEncodedClaim(string value)
        {
            return value != null && value.StartsWith(WindowsPrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// identifierType is ignored in this stub: every identifier becomes a user logon name claim
        /// issued by Windows, while SharePoint chooses the claim type by identifierType.
        /// </summary>
        public SPClaim ConvertIdentifierToClaim(string identifier, SPIdentifierTypes identifierType)
        {
            return new SPClaim(SPClaimTypes.UserLogonName, identifier, "http://www.w3.org/2001/XMLSchema#string", "Windows");
        }

        public string EncodeClaim(SPClaim claim) { return WindowsPrefix + claim.Value; }

        public SPClaim DecodeClaim(string encodedClaim)
        {
            string value = IsEncodedClaim(encodedClaim) ? encodedClaim.Substring(WindowsPrefix.Length) : encodedClaim;
            return ConvertIdentifierToClaim(value, SPIdentifierTypes.WindowsSamAccountName);
        }
    }
}
