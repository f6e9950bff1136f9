/*
 * Establishes the caller's identity for each OWIN request from encrypted Finx headers and
 * publishes tenant, teamspace and user ids as request headers for later code. The three id headers
 * are removed first. A request that is not yet authenticated then takes one of two routes. An
 * Authorization header plus a Finx header is checked by AuthCommonFunc.ValidateTokenAndAuthorize
 * and also sets a principal. A service token plus a Finx header only adds the id headers. Both
 * routes decrypt by unwrapping an RSA-encrypted AES key picked by a key id, and the request is
 * then handed to the next middleware.
 */
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MelriTro.DAL;

namespace MelriTro.Auth
{
    /// <summary>
    /// OWIN class to validate all incoming request headers 
    /// </summary>
    public class SamlAuthenticationMiddleware : OwinMiddleware
    {
        /// <summary>
        /// Constructor of type OwinMiddleware
        /// </summary>
        /// <param name="next"></param>
        public SamlAuthenticationMiddleware(OwinMiddleware next) : base(next) { }

        /// <summary>
        /// Sends Authorized context to Next()
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override async System.Threading.Tasks.Task Invoke(IOwinContext context)
        {
            try
            {
                // Remove the extra headers if exists
                HttpContext.Current.Request.Headers.Remove(AuthConstants.HeaderTenantIdIdentifier);
                // Because these are removed before any check, the only id headers later code can
                // read are the ones added below; if no route succeeds, the request continues with
                // none.
                HttpContext.Current.Request.Headers.Remove(AuthConstants.HeaderTeamspaceIdIdentifier);
                HttpContext.Current.Request.Headers.Remove(AuthConstants.HeaderUserIdIdentifier);

                IHeaderDictionary header = context.Request.Headers;
                // Requests already authenticated by an earlier component skip both routes and get
                // no id headers from this middleware.
                if (!context.Request.User.Identity.IsAuthenticated)
                {
                    if (!string.IsNullOrEmpty(header["Authorization"]) && !string.IsNullOrEmpty(header[AuthConstants.FinxHeaderIdentifier]))
                    {
                        // Without header encryption this URL-decoded text is the value passed on;
                        // with encryption on and a key id present, it is replaced below.
                        string decryptedHeader = HttpUtility.UrlDecode(header[AuthConstants.FinxHeaderIdentifier]);
                        if (AuthCommonFunc.EncryptHeaders.Value)
                        {
                            string keyHeader = HttpUtility.UrlDecode(header[AuthConstants.KeyHeaderIdnetifier]);
                            // The key header holds three parts: encrypted AES key, IV and key id.
                            // RemoveEmptyEntries drops empty parts, so a key header whose last
                            // part is empty gives two entries and reading index 2 throws into the
                            // catch below.
                            var keyHeaderComponents = keyHeader.Split(new string[] { AuthConstants.KeyHeaderSeparator }, StringSplitOptions.RemoveEmptyEntries);
                            string enccryptedSymmetricKey = keyHeaderComponents[0]; //RSA encrpyted symmetric key
                            string iv = keyHeaderComponents[1];  //Symmetric key is not encrypted its just shared
                            string pubId = keyHeaderComponents[2];

                            if (!string.IsNullOrEmpty(pubId))
                            {
                                // The private key is the configured asymmetric key whose Id, as a
                                // string, equals the key id from the header.
                                string privKey = AuthCommonFunc.AssemtricKeys.Where(x => x.Id.ToString() == pubId).FirstOrDefault().PrivateIdentifier;

                                //AES 256 decryption is used to decrypt the encrypted headers 
                                string symmetricKey = AuthCommonFunc.RSADecrypt(enccryptedSymmetricKey, privKey); //RAS decrpytion of symmetric key
                                decryptedHeader = AuthCommonFunc.AesDecrypt(HttpUtility.UrlDecode(header[AuthConstants.FinxHeaderIdentifier]), symmetricKey, iv); //Aes descryption of the actual value
                            }
                        }
                        // Decrypt the headers and validate tenantId, Teamspace etc with url
                        ExtractedHeader ExtractedHeader = AuthCommonFunc.ValidateTokenAndAuthorize(header["Authorization"], decryptedHeader);

                        // The request time plus RequestDurationAllowed, both in ticks, must be
                        // later than now. With a request time of 1,000 and an allowance of 500,
                        // the header is accepted only while UtcNow.Ticks is below 1,500.
                        if (ExtractedHeader != null && !string.IsNullOrEmpty(ExtractedHeader.RequestTimeTicks) && (Convert.ToInt64(ExtractedHeader.RequestTimeTicks) + AuthCommonFunc.RequestDurationAllowed.Value) > DateTime.UtcNow.Ticks)
                        {

                            HttpContext.Current.Request.Headers.Add(AuthConstants.HeaderTenantIdIdentifier, ExtractedHeader.TenantId);
                            HttpContext.Current.Request.Headers.Add(AuthConstants.HeaderTeamspaceIdIdentifier, ExtractedHeader.TeamspaceId);
                            HttpContext.Current.Request.Headers.Add(AuthConstants.HeaderUserIdIdentifier, ExtractedHeader.UserId);
                            // TokenStatus is Valid only on this path; an expired token caught
                            // below sets JwtExpired instead.
                            HttpContext.Current.Request.Headers.Add("TokenStatus", "Valid");

                            // oauth request is validated here
                            System.Security.Principal.GenericIdentity MyIdentity = new System.Security.Principal.GenericIdentity(ExtractedHeader.Username);
                            // The principal has no roles; assigning it to context.Request.User
                            // marks the request authenticated under the decoded username.
                            System.Security.Principal.GenericPrincipal MyPrincipal = new System.Security.Principal.GenericPrincipal(MyIdentity, null);

                            System.Security.Principal.IPrincipal Identity = MyPrincipal;
                            context.Request.User = Identity;
                        }
                    }
                    else if (!string.IsNullOrEmpty(header[AuthConstants.ServiceHeaderTokenComponent]) && AuthCommonFunc.ValidateServiceToken(header[AuthConstants.ServiceHeaderTokenComponent], header[AuthConstants.ServiceHeader])) // parallel service call
                    {
                        // A service call sets no principal and always decrypts the Finx header,
                        // whatever EncryptHeaders says.
                        if (!string.IsNullOrEmpty(header[AuthConstants.FinxHeaderIdentifier]))
                        {
                            string keyHeader = HttpUtility.UrlDecode(header[AuthConstants.KeyHeaderIdnetifier]);
                            // StringSplitOptions.None keeps empty parts in place, so an empty key
                            // id stays at index 2 and the check below skips decryption and adds no
                            // headers.
                            var keyHeaderComponents = keyHeader.Split(new string[] { AuthConstants.KeyHeaderSeparator }, StringSplitOptions.None);
                            string enccryptedSymmetricKey = keyHeaderComponents[0];
                            string iv = keyHeaderComponents[1];
                            string pubId = keyHeaderComponents[2];

                            if (!string.IsNullOrEmpty(pubId))
                            {
                                string privKey = AuthCommonFunc.AssemtricKeys.Where(x => x.Id.ToString() == pubId).FirstOrDefault().PrivateIdentifier;

                                //AES 256 decryption is used to decrypt the encrypted headers 
                                string symmetricKey = AuthCommonFunc.RSADecrypt(enccryptedSymmetricKey, privKey); //RAS decrpytion of symmetric key
                                string decryptedHeader = AuthCommonFunc.AesDecrypt(HttpUtility.UrlDecode(header[AuthConstants.FinxHeaderIdentifier]), symmetricKey, iv); //Aes descryption of the actual value

                                // Only the values are extracted here; the service token checked
                                // above takes the place of the token validation used on the user
                                // route.
                                ExtractedHeader ExtractedHeader = AuthCommonFunc.ExtractHeaderValues(decryptedHeader);

                                if (ExtractedHeader != null && !string.IsNullOrEmpty(ExtractedHeader.RequestTimeTicks) && (Convert.ToInt64(ExtractedHeader.RequestTimeTicks) + AuthCommonFunc.RequestDurationAllowed.Value) > DateTime.UtcNow.Ticks)
                                {
                                    // A missing id becomes the empty Guid string, so all three
                                    // headers are added whenever the time check passes.
                                    string tenandId = !string.IsNullOrEmpty(ExtractedHeader.TenantId) ? ExtractedHeader.TenantId : Guid.Empty.ToString();
                                    string teamspaceId = !string.IsNullOrEmpty(ExtractedHeader.TeamspaceId) ? ExtractedHeader.TeamspaceId : Guid.Empty.ToString();
                                    string userId = !string.IsNullOrEmpty(ExtractedHeader.UserId) ? ExtractedHeader.UserId : Guid.Empty.ToString();

                                    HttpContext.Current.Request.Headers.Add(AuthConstants.HeaderTenantIdIdentifier, tenandId);
                                    HttpContext.Current.Request.Headers.Add(AuthConstants.HeaderTeamspaceIdIdentifier, teamspaceId);
                                    HttpContext.Current.Request.Headers.Add(AuthConstants.HeaderUserIdIdentifier, userId);
                                }
                            }
                        }
                    }
                }
            }
            catch (SecurityTokenExpiredException stex)
            {
                // An expired token still lets the request continue, marked JwtExpired, with no
                // principal and no id headers.
                HttpContext.Current.Request.Headers.Add("TokenStatus", "JwtExpired");
            }
            catch (Exception ex)
            {
            }
            // Next runs after success and after caught failures alike, so refusing unauthenticated
            // requests is left to later components such as the authorization attributes.
            await Next.Invoke(context);
        }

    }
}
