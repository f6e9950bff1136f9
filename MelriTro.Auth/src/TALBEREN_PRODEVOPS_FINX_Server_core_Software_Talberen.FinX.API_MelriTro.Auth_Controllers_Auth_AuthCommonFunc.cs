/*
 * Issues and checks the credentials used by the auth controllers: signed JWTs carrying tenant,
 * user and expiry claims, RSA- and AES-wrapped service tokens, and SAML 2.0 AuthnRequests and
 * responses. Settings and RSA key rows are read once from AuthorizationRepository into static
 * fields, and every later call in the process reuses them. The SAML helpers turn a base64 response
 * into an XmlDocument, verify its signature and audience, and read the email and expiry ticks that
 * CreateToken can place in claims. ValidateTokenAndAuthorize runs ValidateToken on the JWT and
 * then ExtractHeaderValues on a separate JSON header. Timestamps travel as decimal strings of
 * DateTime ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Web;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

using Microsoft.IdentityModel.Tokens;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelriTro.DAL;
using MelriTro.DAL.Entities.UG;
using System.Text.RegularExpressions;

namespace MelriTro.Auth
{
    /// <summary>
    /// Holds static helpers only; its state lives in the lazily filled static fields below, which
    /// every caller shares.
    /// </summary>
    public static class AuthCommonFunc
    {
        /// <summary>
        /// Caches the attribute name that GetUserEmailFromToken matches; it is refilled from
        /// configuration while it is null or empty.
        /// </summary>
        private static string _SamlEmailAddressPath;
        /// <summary>
        /// Its UTF-8 bytes form the HMAC-SHA256 key in both CreateToken and ValidateToken, so
        /// changing it makes every token already issued fail validation.
        /// </summary>
        public const string secretString = "REPLACE_WITH_JWT_SIGNING_SECRET_OF_AT_LEAST_32_CHARACTERS";
        /// <summary>
        /// CreateToken writes this as the issuer and ValidateToken requires it as ValidIssuer, so
        /// both must see the same value.
        /// </summary>
        public const string JwtIssuer = "qazwsx1234wsxedsaqwed";

        /// <summary>
        /// An empty list means the rows are not loaded yet; see AssemtricKeys.
        /// </summary>
        private static List<Identifiers> _AssemtricKeys = new List<Identifiers>();
        private static List<IdentityConfiguration> _IdentityConfigurations = new List<IdentityConfiguration>();
        /// <summary>
        /// A null value means the setting has not been read from IdentityConfigurations yet; once
        /// set, it is never refreshed for the life of the process.
        /// </summary>
        private static long? _ExpiryForWindowsLoginInMinutes = null;
        private static long? _ExpiryForJwtTokenInMinutes = null;
        private static long? _RequestDurationAllowed = null;
        private static bool? _RandomizeHeaders = null;
        private static bool? _EncryptHeaders = null;

        public static long? ExpiryForWindowsLoginInMinutes
        {
            get
            {
                if (!_ExpiryForWindowsLoginInMinutes.HasValue)
                {
                    // FirstOrDefault yields null when the key is absent, so a missing setting
                    // throws NullReferenceException here instead of returning null.
                    _ExpiryForWindowsLoginInMinutes = Convert.ToInt64(IdentityConfigurations.Where(x => x.Key == "ExpiryForWindowsLoginInMinutes").FirstOrDefault().Value);
                }

                return _ExpiryForWindowsLoginInMinutes;
            }
        }

        public static string SamlEmailAddressPath
        {
            get
            {
                // Unlike the nullable settings, an empty string also counts as unloaded, so an
                // empty configured value is looked up again on every read.
                if (_SamlEmailAddressPath == null || _SamlEmailAddressPath.Length == 0 )
                {
                    _SamlEmailAddressPath = IdentityConfigurations.Where(x => x.Key == "SamlEmailAddressPath").FirstOrDefault().Value;
                }

                return _SamlEmailAddressPath;
            }
        }

        public static long? ExpiryForJwtTokenInMinutes
        {
            get
            {
                if (!_ExpiryForJwtTokenInMinutes.HasValue)
                {
                    _ExpiryForJwtTokenInMinutes = Convert.ToInt64(IdentityConfigurations.Where(x => x.Key == "ExpiryForJwtTokenInMinutes").FirstOrDefault().Value);
                }

                return _ExpiryForJwtTokenInMinutes;
            }
        }

        public static long? RequestDurationAllowed
        {
            get
            {
                if (!_RequestDurationAllowed.HasValue)
                {
                    _RequestDurationAllowed = Convert.ToInt64(IdentityConfigurations.Where(x => x.Key == "RequestDurationAllowed").FirstOrDefault().Value);
                }

                return _RequestDurationAllowed;
            }
        }

        public static bool? RandomizeHeaders
        {
            get
            {
                if (!_RandomizeHeaders.HasValue)
                {
                    // The stored text is parsed as an integer first: "0" gives false and any other
                    // integer, such as "1" or "2", gives true; text such as "true" throws
                    // FormatException.
                    _RandomizeHeaders = Convert.ToBoolean(Convert.ToInt32(IdentityConfigurations.Where(x => x.Key == "RandomizeHeaders").FirstOrDefault().Value));
                }

                return _RandomizeHeaders;
            }
        }

        public static bool? EncryptHeaders
        {
            get
            {
                if (!_EncryptHeaders.HasValue)
                {
                    _EncryptHeaders = Convert.ToBoolean(Convert.ToInt32(IdentityConfigurations.Where(x => x.Key == "EncryptHeaders").FirstOrDefault().Value));
                }

                return _EncryptHeaders;
            }
        }

        /// <summary>
        /// ValidateServiceToken picks the row whose Id matches the sender's and passes its
        /// PrivateIdentifier to FromXmlString as an RSA key.
        /// </summary>
        public static List<Identifiers> AssemtricKeys
        {
            get
            {
                // An empty repository result looks the same as not loaded, so if no rows come back
                // the repository is queried again on every read.
                if (_AssemtricKeys.Count == 0)
                {
                    AuthorizationRepository AuthDAL = new AuthorizationRepository();
                    _AssemtricKeys = AuthDAL.GetAllIdentifiers();
                }
                return _AssemtricKeys;
            }
        }

        public static List<IdentityConfiguration> IdentityConfigurations
        {
            get
            {
                // Uses the same reload rule as AssemtricKeys: an empty list triggers a new
                // repository call.
                if (_IdentityConfigurations.Count == 0)
                {
                    AuthorizationRepository AuthDAL = new AuthorizationRepository();
                    _IdentityConfigurations = AuthDAL.GetIdentityConfig();
                }
                return _IdentityConfigurations;
            }
        }

        /// <summary>
        /// Expects JSON with "O", a string of two-character codes, and "H", an object whose
        /// properties are matched to those codes by position. For example, O = "TTAIUITK" splits
        /// into TT, AI, UI and TK, so TenantId comes from the first property of H, TeamspaceId from
        /// the second, UserId from the third and RequestTimeTicks from the fourth. The property
        /// names inside H are ignored.
        /// </summary>
        public static ExtractedHeader ExtractHeaderValues(string Header)
        {
            JObject JsonFinxHeader = JObject.Parse(Header);
            JToken OrderToken = JsonFinxHeader["O"];
            JToken HashToken = JsonFinxHeader["H"];

            JToken[] HashArray = null;
            
            HashArray = ((JObject)HashToken).Children().ToArray();
            // The ".." pattern takes non-overlapping pairs from left to right, and a trailing odd
            // character is dropped.
            string[] myItemArray = Regex.Matches(OrderToken.ToString(), "..").Cast<Match>().Select(m => m.Value).ToArray();

            // A code that is absent from O makes IndexOf return -1, which throws
            // IndexOutOfRangeException; a property value that is not a JValue fails the cast.
            string TenantId = ((JValue)((JProperty)HashArray[Array.IndexOf(myItemArray, "TT")]).Value).Value.ToString();
            string TeamspaceId = ((JValue)((JProperty)HashArray[Array.IndexOf(myItemArray, "AI")]).Value).Value.ToString();
            string UserId = ((JValue)((JProperty)HashArray[Array.IndexOf(myItemArray, "UI")]).Value).Value.ToString();
            string RequestTimeTicks = ((JValue)((JProperty)HashArray[Array.IndexOf(myItemArray, "TK")]).Value).Value.ToString();

            return new ExtractedHeader()
            {
                TenantId = TenantId,
                TeamspaceId = TeamspaceId,
                UserId = UserId,
                RequestTimeTicks = RequestTimeTicks,
            };
        }

        /// <summary>
        /// FromBase64String throws FormatException on malformed input. ASCII decoding turns every
        /// byte above 127 into '?', so only 7-bit text comes back unchanged.
        /// </summary>
        public static string Base64Decode(string Input)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(Input);
            return System.Text.Encoding.ASCII.GetString(base64EncodedBytes);
        }

        public static string DecryptHeader(string Input)
        {
            return null;
        }

        /// <summary>
        /// Returns null when any of the three expiry tick values has passed. A JWT that fails
        /// validation makes ValidateToken throw, so the caller gets an exception instead of null.
        /// </summary>
        public static ExtractedHeader ValidateTokenAndAuthorize(string AuthorizationHeader, string FinxHeader)
        {
            JwtParams JP = null;

            string sToken = AuthorizationHeader;

            JP = ValidateToken(sToken);
            
            //Validate token
            if (JP.IsValid)
            {
                long NowTicks = DateTime.UtcNow.Ticks;

                // All three values must lie in the future: the SAML-derived expiry (_v3), the
                // end-of-life claim (_v5) and the JWT exp. Each is a tick string compared with the
                // current UTC ticks.
                if (Convert.ToInt64(JP.SamlExpiryTicks) > NowTicks && Convert.ToInt64(JP.TokenEndOfLife) > NowTicks && Convert.ToInt64(JP.Expiry) > NowTicks)
                {
                    ExtractedHeader EH = ExtractHeaderValues(FinxHeader);
                    // The tenant, user and username from the signed token replace whatever the
                    // client header carried; TeamspaceId and RequestTimeTicks still come from the
                    // header.
                    EH.TenantId = JP.TenantId;
                    EH.UserId = JP.UserId;
                    EH.Username = JP.Username;

                    return EH;
                }
                else
                {
                    return null;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// s1 is URL-encoded and holds four parts separated by "#;#": an RSA-encrypted AES key, the
        /// IV, the AES ciphertext and the Id of a key row. The token is RSA-decrypted with that
        /// row's private key into JSON, and the check passes only when its ServiceId text equals
        /// the AES plaintext. Any exception, such as fewer than four parts or an unknown Id, yields
        /// false.
        /// </summary>
        public static bool ValidateServiceToken(String token, string s1)
        {
            try
            {
                string unescapedSlr = HttpUtility.UrlDecode(s1);
                string[] strArrays = unescapedSlr.Split(new string[] { "#;#" }, StringSplitOptions.RemoveEmptyEntries);
                string encEncryKey = strArrays[0];
                string vector = strArrays[1];
                string encryptKey = strArrays[2];
                string pubId = strArrays[3];
                string PrivKey = AssemtricKeys.Where(x => x.Id.ToString() == pubId).FirstOrDefault().PrivateIdentifier;
                string encryptedString = RSADecrypt(HttpUtility.UrlDecode(token), PrivKey);
                string encryKey = RSADecrypt(encEncryKey, PrivKey);
                string requestJSONString = AesDecrypt(encryptKey, encryKey, vector);

                // The JObject indexer returns null for a missing ServiceId, which leaves
                // reqOptTicks null; Equals then fails and the method returns false.
                string reqOptTicks = JObject.Parse(encryptedString)["ServiceId"] != null ? JObject.Parse(encryptedString)["ServiceId"].ToString() : null;

                if (requestJSONString.Equals(reqOptTicks))
                {
                    return true;
                }

            }
            catch { }

            return false;
        }

        /// <summary>
        /// Serializes a ServiceHeader to JSON and RSA-encrypts it as one block with the
        /// identifier's public XML key; EncryptSHA sets the size limit and returns an empty string
        /// on failure.
        /// </summary>
        public static string CreateServiceToken(Guid ServiceId, string ExpiryTicks, string Username, string MachineName, string ServiceName, Identifiers Identifier)
        {

            ServiceHeader sh = new ServiceHeader();
            sh.ServiceId = ServiceId;
            sh.ExpiryTicks = ExpiryTicks;
            sh.Username = Username;
            sh.MachineName = MachineName;
            sh.ServiceName = ServiceName;
            string jsonString = JsonConvert.SerializeObject(sh);
            return EncryptSHA(jsonString, Identifier.PublicXmlIdentifier);

        }

        /// <summary>
        /// Encrypts the ASCII bytes of header with the given RSA XML key, using PKCS#1 v1.5 padding
        /// (the false argument), and returns the result as base64. The 2048 passed to the
        /// constructor is replaced by whatever key FromXmlString loads. One block holds at most the
        /// modulus size minus 11 bytes, for example 245 bytes for a 2048-bit key. Any failure,
        /// including input that is too long, returns string.Empty.
        /// </summary>
        public static string EncryptSHA(string header, string key)
        {
            string hashToken = string.Empty;
            try
            {
                byte[] encryptByteString = Encoding.ASCII.GetBytes(header);
                byte[] encryResult;
                string strKeyModXml = key;
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
                {
                    rsa.FromXmlString(strKeyModXml);
                    encryResult = rsa.Encrypt(encryptByteString, false);
                }

                hashToken = Convert.ToBase64String(encryResult);
            }
            catch
            {

            }
            return hashToken;
        }

        /// <summary>
        /// Uses the ASCII bytes of token directly as ciphertext, RSA-decrypts them with PKCS#1 v1.5
        /// padding and returns the plaintext base64-encoded; any exception yields string.Empty.
        /// </summary>
        public static string DecryptSHA(string token, string key)
        {
            string myString = string.Empty;
            try
            {
                byte[] encryptByteString = Encoding.ASCII.GetBytes(token);
                byte[] encryResult;
                string strKeyModXml = key;
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
                {
                    rsa.FromXmlString(strKeyModXml);
                    encryResult = rsa.Decrypt(encryptByteString, false);
                }
                myString = Convert.ToBase64String(encryResult);
            }
            catch (Exception e1)
            {

            }

            return myString;
        }


        /// <summary>
        /// Starts from the template stored under "saml2pxmlFormat", and a missing template entry
        /// throws NullReferenceException. Every other entry's Key is replaced in the template by
        /// its Value, so configuration keys act as placeholders. The fixed placeholders below are
        /// filled after that.
        /// </summary>
        public static string GenerateAuthnRequest(List<IdentityConfiguration> IdentityConfigurations, string AbsoluteUri, string ApplicationName)
        {
            string saml2pxml = IdentityConfigurations.Where(x => x.Key == "saml2pxmlFormat").FirstOrDefault().Value;

            foreach (IdentityConfiguration Iobj in IdentityConfigurations.Where(x => x.Key != "saml2pxmlFormat"))
            {
                saml2pxml = saml2pxml.Replace(Iobj.Key, Iobj.Value);
            }

            // ToUpper makes the match case-insensitive: "app" or "App" selects the SamlReturn
            // endpoint, and any other name selects SamlPassiveReturn.
            if (ApplicationName.ToUpper() == "APP")
            {
                saml2pxml = saml2pxml.Replace("#AssertionConsumerServiceURL", AbsoluteUri + "/svr/api/v1/ug/auth/SamlReturn");
            }
            else
            {
                saml2pxml = saml2pxml.Replace("#AssertionConsumerServiceURL", AbsoluteUri + "/svr/api/v1/ug/auth/SamlPassiveReturn");
            }
            
            // Produces "id" followed by 32 hex digits. A bare GUID can start with a digit, and an
            // XML ID value may not.
            saml2pxml = saml2pxml.Replace("#ID", "id" + Guid.NewGuid().ToString().Replace("-", ""));
            // The "o" format gives the round-trip ISO 8601 form, which ends in Z for a UTC time.
            saml2pxml = saml2pxml.Replace("#IssueInstant", DateTime.UtcNow.ToString("o"));
            // Removing CRLF pairs leaves the request on a single line; a lone LF is kept.
            saml2pxml = saml2pxml.Replace("\r\n", "");

            return saml2pxml;
        }

        /// <summary>
        /// Checks the first ds:Signature against the given certificate, then requires the
        /// assertion's Audience to be absent or equal to IssuerId. The result is false when the
        /// signature check fails. If the document has no Signature, nodeList[0] is null and LoadXml
        /// throws.
        /// </summary>
        public static bool ValidateSamlToken(XmlDocument xmlDoc, string IDPTenantId, X509Certificate2 certificate, string IssuerId)
        {
            bool isSuccess = false;

            XmlNamespaceManager xmlNs = new XmlNamespaceManager(xmlDoc.NameTable);
            xmlNs.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            xmlNs.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            xmlNs.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");

            XmlNodeList nodeList = xmlDoc.SelectNodes("//ds:Signature", xmlNs);
            SignedXml signedXml = new SignedXml(xmlDoc);
            signedXml.LoadXml((XmlElement)nodeList[0]);
            // Passing true checks the signature with the certificate's key only and does not build
            // or verify the certificate chain.
            isSuccess = signedXml.CheckSignature(certificate, true);
            

            if(isSuccess)
            {

                string AssertionAudience = string.Empty;
                if (xmlDoc.SelectSingleNode("/samlp:Response/saml:Assertion/saml:Conditions/saml:AudienceRestriction/saml:Audience", xmlNs) != null)
                {
                    AssertionAudience = xmlDoc.SelectSingleNode("/samlp:Response/saml:Assertion/saml:Conditions/saml:AudienceRestriction/saml:Audience", xmlNs).InnerText;
                }

                // Throws NullReferenceException when the assertion has no AttributeStatement.
                XmlNodeList nodes = xmlDoc.SelectSingleNode("/samlp:Response/saml:Assertion/saml:AttributeStatement", xmlNs).ChildNodes;

                string TokenTenantId = null;
                foreach (XmlElement node in nodes)
                {
                    // TenantId
                    if (node.Attributes["Name"].Value == "http://schemas.microsoft.com/identity/claims/tenantid")
                    {
                        TokenTenantId = node.InnerText;
                        break;
                    }
                }


                // Accepts an empty Audience, or one that matches IssuerId exactly, including case
                // and whitespace.
                if (AssertionAudience == string.Empty || AssertionAudience == IssuerId)
                {
                    isSuccess = true;
                } else
                {
                    isSuccess = false;
                }

            }

            return isSuccess;
        }

        /// <summary>
        /// Throws on null or empty input and FormatException on bad base64. ASCII decoding maps
        /// non-ASCII bytes to '?' before the XML is parsed.
        /// </summary>
        public static XmlDocument SamlTokenToXdoc(string SamlToken)
        {
            if(String.IsNullOrEmpty(SamlToken))
            {
                throw new Exception("Invalid token");
            }

            string DecodedString;
            var base64EncodedBytes = System.Convert.FromBase64String(SamlToken);
            DecodedString = System.Text.Encoding.ASCII.GetString(base64EncodedBytes);

            XmlDocument SamlDoc = new XmlDocument();
            // With no resolver set, external entities and DTDs that the response refers to are not
            // fetched.
            SamlDoc.XmlResolver = null;
            SamlDoc.LoadXml(DecodedString);
            return SamlDoc;
        }

        /// <summary>
        /// Returns the text of the first attribute whose Name equals SamlEmailAddressPath, or null
        /// when none matches; reading that property may query configuration.
        /// </summary>
        public static string GetUserEmailFromToken(XmlDocument SamlTokenXdoc)
        {
            XmlNamespaceManager xmlNs = new XmlNamespaceManager(SamlTokenXdoc.NameTable);
            xmlNs.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            xmlNs.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            xmlNs.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");

            XmlNodeList nodes = SamlTokenXdoc.SelectSingleNode("/samlp:Response/saml:Assertion/saml:AttributeStatement", xmlNs).ChildNodes;

            foreach (XmlElement node in nodes)
            {
                if (node.Attributes["Name"].Value == SamlEmailAddressPath)
                {
                    return node.InnerText;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Adds one day, which is 864,000,000,000 ticks, to the Response IssueInstant. The result
        /// uses the decimal tick form that ValidateTokenAndAuthorize parses from the _v3 claim.
        /// </summary>
        public static string GetSamlExpiryFromToken(XmlDocument SamlTokenXdoc)
        {
            XmlNamespaceManager xmlNs = new XmlNamespaceManager(SamlTokenXdoc.NameTable);
            xmlNs.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            xmlNs.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
            xmlNs.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");

            string IssueInstantStr = SamlTokenXdoc.SelectSingleNode("/samlp:Response", xmlNs).Attributes["IssueInstant"].Value;
            return Convert.ToDateTime(IssueInstantStr).AddDays(1).Ticks.ToString();
        }

        /// <summary>
        /// Signs with HMAC-SHA256 and carries ten short-named claims. Both _v5 and exp are set
        /// ExpiryForJwtTokenInMinutes ahead; for example, 30 minutes adds 18,000,000,000 ticks. The
        /// audience is a new GUID on each call, and ValidateToken does not check audiences.
        /// </summary>
        public static string CreateToken(Guid TenantId, Guid UserId, string SamlExpiryTicks, string Username, Identifiers Identifier)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            var key = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(secretString));

            string EncryptedToken = tokenHandler.CreateEncodedJwt(
                issuer: JwtIssuer,
                audience: Guid.NewGuid().ToString(),
                subject: new ClaimsIdentity(new[] { new Claim("_v1", TenantId.ToString()),
                    new Claim("_v2", UserId.ToString()),
                    new Claim("_v3", SamlExpiryTicks),
                    new Claim("_v4", Identifier.PublicIdentifier),
                    new Claim("_v5", DateTime.UtcNow.AddMinutes(ExpiryForJwtTokenInMinutes.Value).Ticks.ToString()),
                    new Claim("_v6", Username),
                    new Claim("_v7", Identifier.Id.ToString()),
                    new Claim("_v8", Identifier.PublicXmlIdentifier),
                    new Claim("_v9", RandomizeHeaders.Value.ToString()),
                    new Claim("_v10", EncryptHeaders.Value.ToString())
                }),
                expires: DateTime.UtcNow.AddMinutes(ExpiryForJwtTokenInMinutes.Value),
                notBefore: null,
                issuedAt: DateTime.UtcNow,
                signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256, SecurityAlgorithms.Sha512Digest));


            return EncryptedToken;
        }

        /// <summary>
        /// tokenHandler.ValidateToken throws on a bad signature, a wrong issuer or an expiry more
        /// than one minute past, so IsValid is set only on success. Claims _v1 to _v6 are copied,
        /// _v7 to _v10 are not, and a missing claim throws NullReferenceException.
        /// </summary>
        public static JwtParams ValidateToken(string Token)
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            var key = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(secretString));

            SecurityToken validatedToken;
            TokenValidationParameters validationParameters = new TokenValidationParameters
            {
                ClockSkew = TimeSpan.FromMinutes(1),
                ValidIssuer = JwtIssuer,
                ValidateAudience = false,
                IssuerSigningKey = key
            };

            ClaimsPrincipal tokenValid = tokenHandler.ValidateToken(Token, validationParameters, out validatedToken);

            JwtParams jp = new JwtParams();
            // Parses the token again to read the issuer and the UTC ValidTo, whose ticks become
            // Expiry.
            var Validtok = tokenHandler.ReadToken(Token);
            jp.Issuer = Validtok.Issuer;
            jp.Expiry = Validtok.ValidTo.Ticks.ToString();

            jp.TenantId = tokenValid.Claims.Where(x => x.Type == "_v1").FirstOrDefault().Value;
            jp.UserId = tokenValid.Claims.Where(x => x.Type == "_v2").FirstOrDefault().Value;
            jp.SamlExpiryTicks = tokenValid.Claims.Where(x => x.Type == "_v3").FirstOrDefault().Value;
            jp.PublicKey = tokenValid.Claims.Where(x => x.Type == "_v4").FirstOrDefault().Value;
            jp.TokenEndOfLife = tokenValid.Claims.Where(x => x.Type == "_v5").FirstOrDefault().Value;

            jp.IsValid = true;

            jp.Username = tokenValid.Claims.Where(x => x.Type == "_v6").FirstOrDefault().Value;

            return jp;
        }


        /// <summary>
        /// Decodes base64, RSA-decrypts with PKCS#1 v1.5 padding and the XML private key, and
        /// decodes the result as ASCII. Exceptions are rethrown unchanged for the caller to handle,
        /// as ValidateServiceToken does.
        /// </summary>
        public static string RSADecrypt(string StringToDecrypt, string PrivateKey)
        {
            try
            {
                byte[] decryptByteString = Convert.FromBase64String(StringToDecrypt);
                byte[] PlainText;
                string strPrivateKeyModXml = PrivateKey;
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
                {
                    rsa.FromXmlString(strPrivateKeyModXml);
                    PlainText = rsa.Decrypt(decryptByteString, false);
                }
                return Encoding.ASCII.GetString(PlainText);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The key and IV are the ASCII bytes of the strings. The key must be 16, 24 or 32
        /// characters and the IV 16, or setting them throws CryptographicException. The provider
        /// defaults of CBC mode and PKCS7 padding apply.
        /// </summary>
        public static string AesDecrypt(string StringToDecrypt, string SymmetricKey, string Vector)
        {
            byte[] cipherText = Convert.FromBase64String(StringToDecrypt);

            byte[] aesKey = Encoding.ASCII.GetBytes(SymmetricKey);

            byte[] aesIV = Encoding.ASCII.GetBytes(Vector);

            // These checks run after conversion, so they catch empty input; a null string has
            // already thrown in FromBase64String or GetBytes.
            if (cipherText == null || cipherText.Length == 0) throw new ArgumentNullException("cipherText");
            if (aesKey == null || aesKey.Length == 0) throw new ArgumentNullException("Key");
            if (aesIV == null || aesIV.Length == 0) throw new ArgumentNullException("IV");

            string plaintext = null;

            using (AesCryptoServiceProvider aesDecrypt = new AesCryptoServiceProvider())
            {
                aesDecrypt.Key = aesKey;
                aesDecrypt.IV = aesIV;

                ICryptoTransform decryptor = aesDecrypt.CreateDecryptor(aesDecrypt.Key, aesDecrypt.IV);
                byte[] bytesAfter = decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length);
                decryptor.Dispose();

                return Encoding.ASCII.GetString(bytesAfter);
            }


        }
    }

    /// <summary>
    /// Holds values read from a validated JWT; the tick fields are kept as decimal strings.
    /// </summary>
    public class JwtParams
    {
        public string Issuer;
        public string Expiry;
        public string TenantId;
        public string UserId;
        public string SamlExpiryTicks;
        public string PublicKey;
        public string TokenEndOfLife;
        public bool IsValid;
        public string Username;
    }

    /// <summary>
    /// ExtractHeaderValues fills this, and ValidateTokenAndAuthorize then overwrites TenantId,
    /// UserId and Username from the token.
    /// </summary>
    public class ExtractedHeader
    {
        public string TenantId;
        public string TeamspaceId;
        public string UserId;
        public string Username;
        public string RequestTimeTicks;
    }

    /// <summary>
    /// CreateServiceToken serializes this with JsonConvert, and ValidateServiceToken reads back
    /// only the ServiceId property.
    /// </summary>
    public class ServiceHeader
    {
        public Guid ServiceId;
        public string ExpiryTicks;
        public string Username;
        public string MachineName;
        public string ServiceName;

    }
}
