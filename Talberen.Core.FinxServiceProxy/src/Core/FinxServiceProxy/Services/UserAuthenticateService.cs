/*
 * Authenticates a user against a FINX server and keeps the session data in static members of
 * BaseService. HeadCall asks the server which auth mode it uses and sets FinxAuthType. Post reads
 * that value to choose between a token path and a Windows or explicit-credential path.
 * ManipulateToken decodes the JWT held in BaseService.AuthToken into tenant, user and expiry
 * fields; RefreshJWT fetches a new token and runs it through the same decoding. GetLoginUrlForSAML
 * posts a fixed application name to the SAML login endpoint and returns the raw reply.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using Microsoft.Extensions.Logging;
using Talberen.Core.FinxServiceProxy.Data;
using Talberen.Core.FinxServiceProxy.Data.Enums;
using jwt = System.IdentityModel.Tokens.Jwt;
using Token = Microsoft.IdentityModel.Tokens;

using Logger = Talberen.Common.Logging.TalberenLogger;

namespace Talberen.Core.FinxServiceProxy.Services
{
    public class UserAuthenticateService : Talberen.Core.FinxServiceProxy.Services.BaseService
    {
        #region Constructor

        /// <summary>
        /// This constructor initializes the Base URL and Authentication token need for HTTP calls of FINX services
        /// </summary>
        /// <param name="BaseUrl">Base address</param>
        public UserAuthenticateService(string baseUrl) : base(baseUrl, string.Empty)
        {
        }

        #endregion

        #region Public Methods



        /// <summary>
        /// Posts an empty body to the JwtRefresh endpoint. Returns true only for a 200 reply whose
        /// body is non-empty after quotes are removed. Any other status, an empty body or any
        /// exception gives false, including an exception thrown while the new token is being
        /// decoded.
        /// </summary>
        public virtual bool RefreshJWT()
        {
            bool res = false;
            try
            {
                
                var request = new Dictionary<OptionKeys, string>();
                request.Add(OptionKeys.Content, "");
                request.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
                var responseMessage = Request(RequestType.POST, BaseService.FinxBaseUrl + "/svr/api/v1/ug/auth/JwtRefresh", request, false);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string result = responseMessage.Content.ReadAsStringAsync().Result;
                    // Removes every double quote, so a JSON-quoted body such as "abc.def.ghi"
                    // becomes the bare token abc.def.ghi.
                    result = result.Replace("\"", "");
                    if (string.IsNullOrEmpty(result))
                    {
                        res=false;
                    }
                    else
                    {
                        BaseService.AuthToken = result;
                        // Must run after AuthToken is assigned, because ManipulateToken reads the
                        // token from there rather than taking a parameter.
                        this.ManipulateToken();
                        res = true;
                    }
                }

            }
            catch (System.Exception)
            { res = false; }
            return res;
        }
        /// <summary>
        /// The endpoint is url and GetSamlLoginUrl joined by plain concatenation, so url must
        /// supply any separator. The reply body is returned whatever the status code.
        /// </summary>
        public virtual string GetLoginUrlForSAML(string url)
        {
            StringContent httpContent = null;
            using (var httpClient = new HttpClient())
            {
                Uri finalurl = new Uri(url + GetSamlLoginUrl);
                httpClient.BaseAddress = finalurl;
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(UserAuthenticateService.contenttype_applicationJson));
                //only request body
                httpContent =
                    new StringContent("{\"ApplicationName\":\"Studio\"}", Encoding.UTF8, UserAuthenticateService.contenttype_applicationJson);
                // .Result blocks the caller, and a failed request surfaces as an
                // AggregateException.
                HttpResponseMessage response = httpClient.PostAsync(finalurl, httpContent).Result;
                return response.Content.ReadAsStringAsync().Result;
            }
        }
        /// <summary>
        /// Parses the JWT in AuthToken without validating it and copies its claims into
        /// BaseService: _v1 to TenantId, _v2 to UserId, _v8 to PublicXmlIdentifier, _v7 to
        /// IdentifierId, _v3 to TokenEndOfLife and _v5 to ExpiryTicks.
        /// </summary>
        public virtual void ManipulateToken()
        {
            string token = BaseService.AuthToken;
            // A null or empty token leaves every field unchanged. A string that is not in JWT form
            // makes ReadToken throw.
            if (token != null && !string.IsNullOrEmpty(token))
            {
                var handler = new jwt.JwtSecurityTokenHandler();
                Token.SecurityToken readableToken = handler.ReadToken(token);
                if(readableToken is jwt.JwtSecurityToken t)
                {
                    var tkn = (jwt.JwtSecurityToken)t;
                    // Claim types are matched ignoring case. A missing claim makes FirstOrDefault
                    // return null, and .Value then throws, so fields assigned before it stay set.
                    BaseService.TenantId = tkn.Claims.Where(x => x.Type.Equals("_v1", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Value;
                    BaseService.UserId = tkn.Claims.Where(x => x.Type.Equals("_v2", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Value;
                    BaseService.PublicXmlIdentifier = tkn.Claims.Where(x => x.Type.Equals("_v8", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Value;
                    BaseService.IdentifierId = tkn.Claims.Where(x => x.Type.Equals("_v7", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Value;
                    long longresult = 100000000;
                    // TryParse sets its out value to 0 on failure, so an unparsable _v3 or _v5
                    // value is stored as 0.
                    long.TryParse(tkn.Claims.Where(x => x.Type.Equals("_v3", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Value, out longresult);
                    BaseService.TokenEndOfLife = longresult;
                    long.TryParse(tkn.Claims.Where(x => x.Type.Equals("_v5", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault().Value, out longresult);
                    BaseService.ExpiryTicks = longresult;
                    BaseService.AuthToken = token;
                }
            }
        }
        /// <summary>
        /// Authorizes User credentials with an user context
        /// </summary>
        /// <param name="Url">FINX Server URL</param>
        /// <param name="Creds">Credential object contains Username and Password(Optional)</param>
        /// <param name="applicationName">client application name(Studio,Catalyst,FileShareHost,Spider,Composer etc)</param>
        /// <returns></returns>
        public virtual Dictionary<string, string> Post(string Url, Dictionary<string, string> Creds, string applicationName)
        {
            // The login URL is Url and LoginUrl joined by concatenation. The branch taken depends
            // on FinxAuthType, which HeadCall sets. The returned dictionary is the server's reply.
            string finalUrl = Url + LoginUrl;
            var request = new HttpRequestMessage(HttpMethod.Post, finalUrl);
            Logger.Instance.LogInformation("final url for auth : " + finalUrl);
            // This request object is sent only on the Windows path; the oAuth path builds the same
            // JSON body again and passes it through Request.
            request.Content = new StringContent("{\"ApplicationName\":\"" + applicationName + "\"}", Encoding.UTF8, UserAuthenticateService.contenttype_applicationJson);
            var response = new Dictionary<string, string>();
            if (BaseService.FinxAuthType == Talberen.Core.FinxServiceProxy.Data.Enums.AuthType.oAuth)
            {
                // Decodes the current token first so UserId and TenantId seed the result. A
                // successful server reply then replaces the whole dictionary, so these two entries
                // remain only if the server returns them.
                ManipulateToken();
                response.Add("UserId", BaseService.UserId);
                response.Add("TenantId", BaseService.TenantId);
                try
                {
                    var requestdata = new Dictionary<OptionKeys, string>();
                    requestdata.Add(OptionKeys.Content, "{\"ApplicationName\":\"" + applicationName + "\"}");
                    requestdata.Add(OptionKeys.Contenttype, Contenttype.String.ToString());
                    var responseMessage = Request(RequestType.POST, finalUrl, requestdata, true);
                    response = GetResultobject<Dictionary<string, string>>(responseMessage);
                }
                catch (System.Exception ex)
                {
                    Logger.Instance.LogError("Error in getting authentication : ", ex);
                    throw ex;
                }
                
            }
            else
            {
                Logger.Instance.LogInformation("Starting Authenticate user");
                Logger.Instance.LogDebug("url : " + Url);
                Logger.Instance.LogDebug("applicationName : " + applicationName);
                HttpClient httpClient = null;
                // Explicit credentials need UserName, Password and Domain keys, and a missing key
                // throws KeyNotFoundException before any request is sent. A null Creds falls back
                // to the current Windows identity through UseDefaultCredentials.
                if (Creds != null)
                {
                    httpClient = new HttpClient(new HttpClientHandler()
                    {
                        AllowAutoRedirect = true,
                        Credentials = new System.Net.NetworkCredential(Creds["UserName"], Creds["Password"], Creds["Domain"])

                    });
                    Logger.Instance.LogDebug("UserName : " + Creds["UserName"]);
                }
                else
                {
                    httpClient = new HttpClient(new HttpClientHandler()
                    {
                        AllowAutoRedirect = true,
                        UseDefaultCredentials = true
                    });
                    Logger.Instance.LogDebug("UseDefaultCredentials : " + true.ToString());
                }
                Logger.Instance.LogDebug("Content for auth : " + request.Content);
                HttpResponseMessage httpResponse = null;
                try
                {
                    // .Result blocks; a network failure arrives as an AggregateException, which
                    // the catch below logs and rethrows.
                    using (httpResponse = httpClient.SendAsync(request).Result)
                    {
                        if (httpResponse.IsSuccessStatusCode)
                        {
                            Logger.Instance.LogInformation("Response code is Ok for auth service");
                            response = GetResultobject<Dictionary<string, string>>(httpResponse);

                            BaseService.BackupCreds(true, false, true);
                            //It means user sucessfully logged in

                            BaseService.UserId = response["UserId"];
                            BaseService.TenantId = response["TenantId"];
                            BaseService.IdentifierId = response["IdentifierId"];
                            long longresult = 100000000;
                            // An unparsable ExpiryTicks is stored as 0, because TryParse always
                            // overwrites its out value.
                            long.TryParse(response["ExpiryTicks"], out longresult);
                            BaseService.ExpiryTicks = longresult;
                            BaseService.PublicXmlIdentifier = response["PublicXmlIdentifier"];
                            Logger.Instance.LogDebug("UserID : " + BaseService.UserId);
                            Logger.Instance.LogDebug("TenantId : " + BaseService.TenantId);
                            //sucessfull authentication means credentials are correct
                            if (Creds != null)
                                BaseService.Creds = new System.Net.NetworkCredential(Creds["UserName"], Creds["Password"], Creds["Domain"]);
                        }
                        else
                        {
                            // A 401 reply gives the wrong-credentials message. Every other
                            // non-success status, for example 403 or 500, is reported as "User
                            // does not exist."
                            if (httpResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                Logger.Instance.LogError("User is not authorized.");
                                throw new System.Exception("Studio cannot start because the user name and password are incorrect or " +
                                    " because additional permissions are required.");
                            }
                            else
                            {
                                Logger.Instance.LogError("User does not exist.");
                                throw new System.Exception("User does not exist.");
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.Instance.LogError("Error in getting authentication : ", ex);
                    throw ex;
                }
            }
            return response;//returns IdentifierId , TenantId and UserId
        }
        /// <summary>
        /// Sends a GET, not a HEAD, to url combined with AuthTypeUrl and returns Windows only when
        /// a 200 reply's AuthMode equals "Windows" ignoring case; otherwise it returns oAuth.
        /// FinxAuthType changes only on a 200 reply. A 404 throws, and any other status returns
        /// oAuth without touching FinxAuthType.
        /// </summary>
        public  Data.Enums.AuthType HeadCall(string url)
        {
            Data.Enums.AuthType authType = Data.Enums.AuthType.oAuth;
            url = UtilityFunctions.CombineUrl(url, AuthTypeUrl);
            using (var httpClient = new HttpClient())
            {
                // An invalid or relative url makes the Uri constructor throw UriFormatException.
                Uri finalurl = new Uri(url);
                httpClient.BaseAddress = finalurl;
                httpClient.DefaultRequestHeaders.Accept.Clear();
                var response = httpClient.GetAsync(url).Result;
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var responsobj = this.GetResultobject<PingModel>(response);
                    // A null AuthMode compares as non-equal, so a reply without a mode is treated
                    // as oAuth.
                    if (String.Compare(responsobj.AuthMode, "Windows", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        authType = Data.Enums.AuthType.Windows;
                    }
                    FinxAuthType = authType;
                }
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    throw new System.Exception("Please check the url you have provided , it does not exist");
                }
                return authType;
            }
        }
        #endregion
    }

    public class SamlHeader
    {
        public SamlHeaderComponent H { get; set; }
        public string O { get; set; }
    }

    /// <summary>
    /// Declares only the string properties _v1 to _v5, the same names as the claim types
    /// ManipulateToken reads; it does no parsing itself.
    /// </summary>
    public class SamlHeaderComponent
    {
        public string _v1 { get; set; }
        public string _v2 { get; set; }
        public string _v3 { get; set; }
        public string _v4 { get; set; }
        public string _v5 { get; set; }
    }
}
