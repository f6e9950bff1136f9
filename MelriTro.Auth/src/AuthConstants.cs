/*
 * Shared string constants for the Auth code: SAML namespace URIs, prefixes and XPath expressions,
 * return-URL paths, request header names, scramble keys and configuration key names.
 * SwitchUserAuthorizationAttribute reads the tenant, teamspace and user id header names from here
 * to find GUIDs in incoming requests. Because these are const fields, their values are compiled
 * into any referencing assembly, so changing one means rebuilding those callers too.
 */
namespace MelriTro.Auth
{
    /// <summary>
    /// Class for auth constants
    /// </summary>
    public static class AuthConstants
    {
        public const string saml2pxmlFormat = @"saml2pxmlFormat";
        public const string AssertionConsumerServiceURLKey = "#AssertionConsumerServiceURL";
        public const string RequestIdKey = "#ID";
        public const string IssuerInstantKey = "#IssueInstant";
        public const string DestinationKey = "#Destination";
        public const string ActiveSamlReturnUrlRelativepath = @"/svr/api/v1/ug/auth/SamlReturn";
        public const string PassiveSamlReturnUrlRelativepath = @"/svr/api/v1/ug/auth/SamlPassiveReturn";
        public const string IssuerKey = "#Issuer";
        public const string TenantIdKey = "#TenantId";
        /// <summary>
        /// Holds the prefix "ds" rather than a URL, and it is the prefix SignatureNode uses.
        /// </summary>
        public const string SamlSigNamespaceUrl = "ds";
        /// <summary>
        /// Standard SAML 2.0 namespace URIs; XPath queries only resolve the saml and samlp prefixes
        /// once they are bound to these namespaces.
        /// </summary>
        public const string SamlAssertionNamespace = "urn:oasis:names:tc:SAML:2.0:assertion";
        public const string SamlProtocolNamespace = "urn:oasis:names:tc:SAML:2.0:protocol";
        public const string Saml = "saml";
        public const string Samlp = "samlp";
        /// <summary>
        /// The leading // matches a ds:Signature element at any depth in the document.
        /// </summary>
        public const string SignatureNode = "//ds:Signature";
        /// <summary>
        /// An absolute path, so it matches only when samlp:Response is the document root element.
        /// </summary>
        public const string AttributeStatementNode = "/samlp:Response/saml:Assertion/saml:AttributeStatement";
        public const string AudiencetNode = @"/samlp:Response/saml:Assertion/saml:Conditions/saml:AudienceRestriction/saml:Audience";
        public const string SamlTenantIdPath = @"http://schemas.microsoft.com/identity/claims/tenantid";
        public const string SamlRequestIdPrefix = "id";
        public const string SamlCertKey = @"SamlCertKey";
        /// <summary>
        /// Includes the leading ?, so appending it to a path starts a new query string.
        /// </summary>
        public const string SamlRequestQueryParamPrefix = @"?SAMLRequest=";
        public const string AuthorizationHeaderIdentifier = "Authorization";
        public const string FinxHeaderIdentifier = "h1";
        public const string KeyHeaderIdnetifier = "k";
        /// <summary>
        /// A three-character separator.
        /// </summary>
        public const string KeyHeaderSeparator = "#;#";
        public const string HeaderTenantIdIdentifier = "TenantId";
        public const string HeaderTeamspaceIdIdentifier = "TeamspaceId";
        public const string HeaderUserIdIdentifier = "UserId";
        public const string HeaderUserNameIdentifier = "UserName";
        public const string HeaderOrderComponent = "O";
        public const string HeaderValueComponent = "H";
        public const string TenantIdScrambleKey = "TT";
        public const string TeamspaceIdScrambleKey = "AI";
        public const string UserIdScrambleKey = "UI";
        public const string TicksScrambleKey = "TK";
        public const string RandomNumberScrambleKey = "RN";
        public const string ServiceHeaderTokenComponent = "ServiceAuth";
        public const string ServiceHeader = "s1";
        public const string Key_RequestDurationAllowed = "RequestDurationAllowed";
        public const string Key_ExpiryForWindowsLoginInMinutes = "ExpiryForWindowsLoginInMinutes";
        public const string Key_ExpiryForJwtTokenInMinutes = "ExpiryForJwtTokenInMinutes";
        public const string Key_RandomizeHeaders = "RandomizeHeaders";
        public const string Key_EncryptHeaders = "EncryptHeaders";
        public const string Key_SamlEmailAddressPath = "SamlEmailAddressPath";
    }
}
