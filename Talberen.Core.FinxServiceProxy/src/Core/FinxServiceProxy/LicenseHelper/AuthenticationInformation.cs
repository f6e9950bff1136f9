/*
 * Holds one sign-in's details: user name, password, identity provider name and provider, the
 * ACSToken and AADToken strings, and network credentials.
 */
using System.Net;

namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    public class AuthenticationInformation
    {
		public string UserName { get; set; }
		public string Password { get; set; }
		public string IdpName { get; set; }
		public AuthenticationProvider AuthProvider { get; set; }

		public string ACSToken { set; get; }
		public string AADToken { set; get; }
		public NetworkCredential Credentials { get; set; }
	}
}
