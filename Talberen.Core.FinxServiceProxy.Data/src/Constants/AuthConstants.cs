/*
 * Compile-time constants for authentication: short identifier strings, HTTP header names,
 * two-letter scramble keys and one allowed request duration. Being const, each value is copied
 * into the code that uses it when that code is compiled, so changing one here needs those callers
 * rebuilt.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Constants
{
    public static class AuthConstants
    {
        public const string TenantIdentifier = "_v1";
        public const string UserIdIdentifier = "_v2";
        public const string SamlExpiryTicksIdentifier = "_v3";
        public const string PublicXmlIdentifier = "_v8";
        public const string IdentifierID = "_v7";
        public const string TokenEndOfLifeIdentifier = "_v5";
        public const string UserEmailIdentifier = "_v6";
        public const string AuthorizationHeaderIdentifier = "Authorization";
        public const string FinxHeaderIdentifier = "h1";

        public const string HeaderTenantIdIdentifier = "TenantId";
        public const string HeaderTeamspaceIdIdentifier = "TeamspaceId";
        public const string HeaderUserIdIdentifier = "UserId";
        public const string HeaderOrderComponent = "O";
        public const string HeaderValueComponent = "H";
        /// <summary>
        /// The five scramble keys are distinct two-letter strings, one each for tenant, teamspace,
        /// user, ticks and random number.
        /// </summary>
        public const string TenantIdScrambleKey = "TT";
        public const string TeamspaceIdScrambleKey = "AI";
        public const string UserIdScrambleKey = "UI";
        public const string TicksScrambleKey = "TK";
        public const string RandomNumberScrambleKey = "RN";
        public const long RequestDurationAllowed = 3000;

        public const string TeamspaceID = "TeamspaceID";
        public const string UserID = "UserID";
        public const string Creds = "Creds";
    }
}
