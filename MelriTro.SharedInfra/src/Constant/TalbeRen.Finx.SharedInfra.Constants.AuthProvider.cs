/*
 * Names two authentication providers, Windows and SAML, as string constants.
 */
namespace MelriTro.SharedInfra.Constant
{
    public struct AuthProvider

    {
        public const string Windows = "Windows";
        public const string SAML = "SAML";
    }
}
