/*
 * Authentication modes, each pinned to an explicit integer value.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Enums
{
    public enum AuthType
    {
        Windows = 0,
        Saml = 1,
        oAuth = 2,
        NoAuth = 3,
        SSO = 4
    }
}
