/*
 * Holds a posted SAML response under the form field name SAMLResponse.
 */
using System.Web;

namespace MelriTro.SharedInfra.Models
{
    public class SamlResponse
    {
        public string SAMLResponse { get; set; }
    }
}
