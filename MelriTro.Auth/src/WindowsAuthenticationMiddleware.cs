/*
 * Publishes tenant, teamspace and user ids as request headers for callers already authenticated by
 * an earlier component or presenting a valid service token. Any incoming copies of the three id
 * headers are removed first. The Finx header is then read and decrypted with an RSA-unwrapped AES
 * key when header encryption is on or the caller is not authenticated. The embedded request time
 * is checked, and the ids are added, using the empty Guid for any missing one. No principal is
 * set, and the request is then passed on.
 */
using Microsoft.Owin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MelriTro.DAL;

namespace MelriTro.Auth
{
    /// <summary>
    /// OWIN class to validate windows authenticated request
    /// </summary>
    public class WindowsAuthenticationMiddleware : OwinMiddleware
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="next"></param>
        public WindowsAuthenticationMiddleware(OwinMiddleware next) : base(next) { }

        /// <summary>
        /// Invoke on every request
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override async System.Threading.Tasks.Task Invoke(IOwinContext context)
        {
            try
            {
                // Remove the extra headers if exists
                HttpContext.Current.Request.Headers.Remove(AuthConstants.HeaderTenantIdIdentifier);
                HttpContext.Current.Request.Headers.Remove(AuthConstants.HeaderTeamspaceIdIdentifier);
                HttpContext.Current.Request.Headers.Remove(AuthConstants.HeaderUserIdIdentifier);

                IHeaderDictionary header = context.Request.Headers;
                // Captured once because it decides both who gets through and whether decryption is
                // required.
                bool isAuthenticated = context.Request.User.Identity.IsAuthenticated;
                if (isAuthenticated || (!string.IsNullOrEmpty(header[AuthConstants.ServiceHeaderTokenComponent]) && AuthCommonFunc.ValidateServiceToken(header[AuthConstants.ServiceHeaderTokenComponent], header[AuthConstants.ServiceHeader])))
                {
                    if (!string.IsNullOrEmpty(header[AuthConstants.FinxHeaderIdentifier]))
                    {
                        string decryptedHeader = HttpUtility.UrlDecode(header[AuthConstants.FinxHeaderIdentifier]);
                        // Set only after an actual decryption. The final check needs it so that an
                        // unauthenticated service call with an empty key id cannot be accepted on
                        // merely URL-decoded text.
                        bool headerDecrypted = false;
                        // Service calls without an authenticated user always carry encrypted headers
                        if (AuthCommonFunc.EncryptHeaders.Value || !isAuthenticated)
                        {
                            string keyHeader = HttpUtility.UrlDecode(header[AuthConstants.KeyHeaderIdnetifier]);
                            // The parts are encrypted AES key, IV and key id; None keeps an empty
                            // key id at index 2, which then skips decryption.
                            var keyHeaderComponents = keyHeader.Split(new string[] { AuthConstants.KeyHeaderSeparator }, StringSplitOptions.None);
                            string enccryptedSymmetricKey = keyHeaderComponents[0]; //RSA encrpyted symmetric key
                            string iv = keyHeaderComponents[1];  //Symmetric key is not encrypted its just shared
                            string pubId = keyHeaderComponents[2];

                            if (!string.IsNullOrEmpty(pubId))
                            {
                                string privKey = AuthCommonFunc.AssemtricKeys.Where(x => x.Id.ToString() == pubId).FirstOrDefault().PrivateIdentifier;

                                //AES 256 decryption is used to decrypt the encrypted headers 
                                string symmetricKey = AuthCommonFunc.RSADecrypt(enccryptedSymmetricKey, privKey); //RAS decrpytion of symmetric key
                                decryptedHeader = AuthCommonFunc.AesDecrypt(HttpUtility.UrlDecode(header[AuthConstants.FinxHeaderIdentifier]), symmetricKey, iv); //Aes descryption of the actual value
                                headerDecrypted = true;
                            }
                        }
                        // Decrypt the headers and validate tenantId, Teamspace etc with url
                        ExtractedHeader ExtractedHeader = AuthCommonFunc.ExtractHeaderValues(decryptedHeader);
                        
                        // Needs an authenticated user or a decrypted header, plus a request time
                        // within RequestDurationAllowed ticks of now. For example, an
                        // authenticated caller with encryption off is accepted on plain text,
                        // while a service caller with an empty key id is not.
                        if ((isAuthenticated || headerDecrypted) && ExtractedHeader != null && !string.IsNullOrEmpty(ExtractedHeader.RequestTimeTicks) && (Convert.ToInt64(ExtractedHeader.RequestTimeTicks) + AuthCommonFunc.RequestDurationAllowed.Value) > DateTime.UtcNow.Ticks)
                        {
                            string tenandId = !string.IsNullOrEmpty(ExtractedHeader.TenantId) ? ExtractedHeader.TenantId : Guid.Empty.ToString();
                            string teamspaceId = !string.IsNullOrEmpty(ExtractedHeader.TeamspaceId) ? ExtractedHeader.TeamspaceId : Guid.Empty.ToString();
                            string userId = !string.IsNullOrEmpty(ExtractedHeader.UserId) ? ExtractedHeader.UserId : Guid.Empty.ToString();

                            // All three headers are added together on success; none are added when
                            // any check fails.
                            HttpContext.Current.Request.Headers.Add(AuthConstants.HeaderTenantIdIdentifier, tenandId);
                            HttpContext.Current.Request.Headers.Add(AuthConstants.HeaderTeamspaceIdIdentifier, teamspaceId);
                            HttpContext.Current.Request.Headers.Add(AuthConstants.HeaderUserIdIdentifier, userId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Next runs whether or not headers were added; refusing the request is left to later
            // components.
            await Next.Invoke(context);
        }

    }
}
