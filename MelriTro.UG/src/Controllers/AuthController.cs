using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Microsoft.Extensions.Logging;
using MelriTro.Auth;
using MelriTro.DAL;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Extensions;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.UG.Controllers
{
    /// <summary>
    /// All routes below are relative to api/v1/ug/auth. The SAML redirect targets built below
    /// assume the API is hosted under /svr.
    /// </summary>
    [RoutePrefix("api/v1/ug/auth")]
    public class AuthController : FinxApiController
    {
        private readonly FinxContext finxContext;
        private readonly ILogger<AuthController> logger;
        private readonly IUserService userService;
        private readonly IAuthorizationRepository authorizationRepository;
        
        /// <summary>
        /// Constructor for AuthController to initialize FinxApiController class
        /// </summary>
        public AuthController(IUserService userService, FinxContext finxContext
            , ILogger<AuthController> logger, IAuthorizationRepository authorizationRepository) : base(finxContext)
        {
            this.userService = userService;
            this.finxContext = finxContext;
            this.logger = logger;
            this.authorizationRepository = authorizationRepository;
        }

        /// <summary>
        /// Logs the specified user in as per log in request model
        /// </summary>
        /// <param name="loginRequest"></param>
        /// <returns>First name , IdentifierId , PublicIdentifier , PublicXmlIdentifier and Provider type of the user</returns>
        [HttpPost, Route("login"), ValidateModel, Authorize]
        public async Task<IHttpActionResult> Post([FromBody] LoginRequestModel loginRequest)
        {
            logger.LogDebug(loginRequest.ToString());
            if (RequestContext.Principal.Identity != null
                && !string.IsNullOrEmpty(RequestContext.Principal.Identity.Name) && RequestContext.Principal.Identity.IsAuthenticated)
            {
                var username = RequestContext.Principal.Identity.Name;
                var result = await userService.GetAuthDataForUserByName(username);
                if (result.ResponseStatus == ResponseStatus.Success)
                {
                    // Each successful login draws a fresh identifier, so its Id and public values
                    // differ from one login to the next.
                    var Identifier = authorizationRepository.GetRandomIdentifier();
                    ServiceResponse<UserAuthModelExtended> serviceResponse = new ServiceResponse<UserAuthModelExtended>();
                    var authMode = UtilityFunctions.GetAuthMode();
                    UserAuthModelExtended userAuthModel = new UserAuthModelExtended
                    {
                        UserId = result.Result.UserId,
                        UserName = result.Result.UserName,
                        DeveloperProficiency = result.Result.DeveloperProficiency,
                        Email = result.Result.Email,
                        FirstName = result.Result.FirstName,
                        LastName = result.Result.LastName,
                        DisplayName = result.Result.DisplayName,
                        TenantId = result.Result.TenantId,
                        ExpiryTicks = DateTime.UtcNow.AddMinutes(AuthCommonFunc.ExpiryForWindowsLoginInMinutes.Value).Ticks.ToString(),
                        PublicIdentifier = Identifier.PublicIdentifier,
                        IdentifierId = Identifier.Id.ToString(),
                        PublicXmlIdentifier = Identifier.PublicXmlIdentifier,
                        EncryptHeaders = AuthCommonFunc.EncryptHeaders.Value,
                        RandomizeHeaders = AuthCommonFunc.RandomizeHeaders.Value,
                        Provider = string.IsNullOrEmpty(authMode) ? "Windows" : authMode 
                    };
                    serviceResponse.ResponseStatus = ResponseStatus.Success;
                    serviceResponse.Result = userAuthModel;
                    return GetResponse(serviceResponse);
                }
                // A failed user lookup returns the service's own status and data rather than an
                // exception.
                return GetResponse(result);
            }
            // This is reached when the principal has no name or is not authenticated.
            throw new FinxException("UNAUTHORIZED_ACCESS", "User is not Authorized");
        }

        /// <summary>
        /// Logout a user from the system
        /// </summary>
        /// <param name="logoutRequest"></param>
        /// <returns>
        /// Response indicating that the logout succeeded
        /// </returns>
        [HttpPost, Route("logout"), Authorize, ValidateModel]
        public IHttpActionResult logout([FromBody] LogoutRequestModel logoutRequest)
        {
            logger.LogDebug(logoutRequest.ToString());
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            // Logout always reports success and changes nothing on the server side shown here.
            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.Success;

            logger.LogDebug("User has successfully logged out");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Used to switch a user between custom LDAP / Active Directory user accounts
        /// </summary>
        /// <returns>
        /// Response of the success of the request indicating API call working or not
        /// </returns>
        [HttpGet, Route("switchUser"), SwitchUserAuthorization, ValidateModel]
        public IHttpActionResult switchUser()
        {
            logger.LogDebug("entering switchUser");           
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            // Access is decided by SwitchUserAuthorization before this runs. Reaching the body
            // always yields success.
            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("exiting switchUser");
          
            return GetResponse(serviceResponse);

        }


        /// <summary>
        /// Call wcap logon for a different user from the same environment.
        /// </summary>
        /// <param name="reloginRequest"></param>
        /// <returns>
        /// Response of the success of the request indicating API call working or not
        /// </returns>
        [HttpPost, Route("relogin"), ValidateModel]
        public IHttpActionResult SignInAsDifferentUser([FromBody] LoginRequestModel reloginRequest)
        {
            logger.LogDebug(reloginRequest.ToString());
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = true;
            // Success here reflects only whether the current principal is authenticated. The
            // result value is always true.
            if (RequestContext.Principal != null && RequestContext.Principal.Identity != null && RequestContext.Principal.Identity.IsAuthenticated)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.RemoteServerUnauthorized;
            }
            logger.LogDebug("Recieved request for signing as different user");
            return GetResponse(serviceResponse);
        }
        /// <summary>
        /// Get permissions mapped to the current user name
        /// </summary>
        /// <returns>Response of the lists of permissions 
        /// for the specified user along with the 
        /// tenant Id and user Id
        /// </returns>
        [HttpGet, Route("Permissions"), FinxAuthorization(EnumAuthorization.Authenticated, -1)]
        public async Task<IHttpActionResult> GetUserPermissions()
        {
            var result = await userService.GetUserPermissions();
            return GetResponse(result);
        }

        /// <summary>
        /// Get Application level permissions mapped to the current user name
        /// </summary>
        /// <returns>Response of the lists of permissions 
        /// for the specified user
        /// </returns>
        [HttpGet, Route("AppPermissions"), FinxAuthorization(EnumAuthorization.Authenticated, -1)]
        public async Task<IHttpActionResult> GetUserAppPermissions()
        {
            var result = await userService.GetUserAppPermissions();
            return GetResponse(result);
        }

        /// <summary>
        /// Get Permissions To a Library
        /// </summary>
        /// <returns>Response of the lists of permissions</returns>
        [HttpGet, Route("LibraryPermissions/{libraryId}"), FinxAuthorization(EnumAuthorization.Authenticated, -1)]
        public async Task<IHttpActionResult> GetUserLibraryPermissions(Guid libraryId)
        {
            var result = await userService.GetLibraryAppPermissions(libraryId);
            return GetResponse(result);
        }

        /// <summary>
        /// Get permissions mapped to the current user based on the tenant Id and user Id
        /// </summary>
        /// <returns>Response of the lists of permissions 
        /// for the specified user along with the 
        /// tenant Id and user Id
        /// </returns>
        [HttpGet, Route("PermissionsForTenant"), Authorize]
        public async Task<IHttpActionResult> GetUserPermissionsForTenant()
        {
            var result = await userService.GetUserPermissionsForTenant();
            return GetResponse(result);
        }

        /// <summary>
        /// Get roles mapped to current user at tenant and current teamspace level 
        /// </summary>
        /// <returns>Response of the lists of roles</returns>
        [HttpGet, Route("RolesForTenantTeamspace"), Authorize]
        public async Task<IHttpActionResult> GetUserRolesForTenantTeamspace()
        {
            var result = await userService.GetUserRolesForTenantTeamspace();
            return GetResponse(result);
        }

        /// <summary>
        /// Get Roles for Libraries
        /// </summary>
        /// <returns>Response of the roles per teamspace</returns>
        [HttpPost, Route("RolesForLibrary"), Authorize]
        public async Task<IHttpActionResult> GetUserRolesForLibrary([FromBody] TeamSpaceModel teamspaceId)
        {
            // The body must be present, because TeamspaceId is read from it directly.
            var result = await userService.GetLibraryRolesForTeamspace(teamspaceId.TeamspaceId);
            return GetResponse(result);
        }

        /// <summary>
        /// Get roles for the solutions
        /// </summary>
        /// <returns>Response of the lists of roles</returns>
        [HttpPost, Route("RolesForSolutions"), Authorize]
        public async Task<IHttpActionResult> GetUserRolesForSolution([FromBody] LibraryRoleModel libraryId)
        {
            // The body must be present, because LibraryId is read from it directly.
            var result = await userService.GetSolutionRolesForLibrary(libraryId.LibraryId);
            return GetResponse(result);
        }

        /// <summary>
        /// Handles the ACS (Assertion Consumer Service) called by IDP once user logs in - if login is successfull.
        /// Example: http://localhost/svr/api/v1/ug/auth/SamlReturn
        /// </summary>
        /// <param name="samlResponse"></param>
        [HttpPost, Route("SamlReturn")]
        public async Task<IHttpActionResult> SamlReturn
        ([FromBody] SamlResponse samlResponse)
        {
            //Wrapper Function
            return await HandleSamlReturn(samlResponse, "/#/saml/");
        }

        /// <summary>
        /// Wrapper Function to handle ACS
        /// </summary>
        /// <param name="samlResponse"></param>
        /// <param name="ReturnRoute"></param>
        private async Task<IHttpActionResult> HandleSamlReturn
        (SamlResponse samlResponse, string ReturnRoute)
        {
            logger.LogDebug(samlResponse.ToString());
            // An empty or missing SAMLResponse throws "No Token Recieved". No redirect is issued.
            if (!string.IsNullOrEmpty(samlResponse.SAMLResponse))
            {
                //Get XmlDocument from SAML Token
                var SamlXdoc = AuthCommonFunc.SamlTokenToXdoc(samlResponse.SAMLResponse);

                //Certificates Validation
                var signingKeys = authorizationRepository.GetSigningKey("SamlCertKey");
                byte[] certificateByteArray = signingKeys.KeyValue;
                X509Certificate2 cert = new X509Certificate2();
                // The certificate used to verify the SAML signature is built from the key bytes
                // stored under "SamlCertKey", not from anything carried in the response.
                cert.Import(certificateByteArray);
                var identityConfigs = authorizationRepository.GetIdentityConfig();
            
                //Perform cert and token validation
                var SamlTokenStatus = AuthCommonFunc.ValidateSamlToken
                (SamlXdoc, identityConfigs.Where(x => x.Key == "#TenantId").FirstOrDefault().Value, cert, identityConfigs.Where(x => x.Key == "#Issuer").FirstOrDefault().Value);

                // The user is looked up only after the token passes validation. A failed
                // validation throws an exception instead of redirecting.
                if (SamlTokenStatus)
                {
                    //Get User Data From ADFS Token
                    var username = AuthCommonFunc.GetUserEmailFromToken(SamlXdoc);
                    // The email read from the token is used as the user name for the lookup.
                    var UserDetails = await userService.GetAuthDataForUserByName(username);
                    if (UserDetails.ResponseStatus != ResponseStatus.Success)
                    {
                        return Redirect(new Uri(Request.RequestUri.AbsoluteUri.Replace(
                            Request.RequestUri.AbsolutePath, "") + "/#/access-denied", UriKind.Absolute));
                    }
                    
                    //Creation of Finx WCAP Token using AD FS Token Details
                    var SamlExpiry = AuthCommonFunc.GetSamlExpiryFromToken(SamlXdoc);
                    var Identifier = authorizationRepository.GetRandomIdentifier();
                    var EncodedToken = AuthCommonFunc.CreateToken(UserDetails.Result.TenantId, UserDetails.Result.UserId, SamlExpiry, username, Identifier);

                    //Redirection
                    return Redirect(new Uri(Request.RequestUri.AbsoluteUri.Replace(
                        Request.RequestUri.AbsolutePath, "") + ReturnRoute + EncodedToken, UriKind.Absolute));
                }
                throw new FinxException("UNAUTHORIZED_ACCESS", "User is not Authorized");
            }
            throw new FinxException("UNAUTHORIZED_ACCESS", "No Token Recieved");
        }

        /// <summary>
        /// Handles the ACS (Assertion Consumer Service) called by IDP if login attempt is silent - when user has already signed in
        /// Example: http://localhost/svr/api/v1/ug/auth/SamlPassiveReturn
        /// </summary>
        /// <param name="samlResponse"></param>
        [HttpPost, Route("SamlPassiveReturn")]
        public async Task<IHttpActionResult> SamlPassiveReturn
        ([FromBody] SamlResponse samlResponse)
        {
            //Wrapper Function
            return await HandleSamlReturn(samlResponse, "/svr/api/v1/ug/auth/SamlLoginSuccess/");
        }

        /// <summary>
        /// Login for the SAML authentication
        /// </summary>
        /// <param name="loginRequest"></param>
        [HttpPost, Route("samlLogin"),ValidateModel]
        public IHttpActionResult samlLogin([FromBody] LoginRequestModel loginRequest)
        {
            logger.LogDebug(loginRequest.ToString());
            var identityConfigs = authorizationRepository.GetIdentityConfig();

            //AD FS URL with username, AppName, SAMLRequest encoded
            string SamlRequest = AuthCommonFunc.GenerateAuthnRequest
                (identityConfigs, 
                Request.RequestUri.AbsoluteUri.Replace(Request.RequestUri.AbsolutePath, ""),loginRequest.ApplicationName);
            var memoryStream = new MemoryStream();
            // The DeflateStream is created with leaveOpen set to true, so closing the writer
            // flushes the compressed bytes without disposing memoryStream. UTF8Encoding(false)
            // writes no byte-order mark, so the deflated data begins with the request XML itself.
            // This raw deflate, followed by base64 and then URL encoding, is the form the SAML
            // HTTP-Redirect binding expects for SAMLRequest.
            var writer = new StreamWriter(new DeflateStream(memoryStream, CompressionMode.Compress, true), new UTF8Encoding(false));
            writer.Write(SamlRequest);
            writer.Close();
            // GetBuffer returns the whole internal buffer, which can be longer than the written
            // data, so only the first Length bytes are encoded.
            var connStr = Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length, Base64FormattingOptions.None);

            //Redirection
            Uri SamlUri = new Uri(identityConfigs.Where(x => x.Key == "#Destination").FirstOrDefault().Value + "?SAMLRequest=" + HttpUtility.UrlEncode(connStr));
                // samlLogin returns the IdP URL in the response body for the client to navigate
                // to, while samlRefresh redirects there itself.
                return Ok(SamlUri);
        }

        /// <summary>
        /// Silent Login for the SAML authentication
        /// </summary>
        /// <param name="loginRequest"></param>
        [HttpPost, Route("samlRefresh"), ValidateModel]
        public IHttpActionResult samlRefresh([FromBody] LoginRequestModel loginRequest)
        {
            logger.LogDebug(loginRequest.ToString());
            //Check if user already logged in or not
            if (!(RequestContext.Principal.Identity != null
                && !string.IsNullOrEmpty(RequestContext.Principal.Identity.Name)) || !RequestContext.Principal.Identity.IsAuthenticated)
            {
                var identityConfigs = authorizationRepository.GetIdentityConfig();

                //AD FS URL with username, AppName, SAMLRequest encoded
                string SamlRequest = AuthCommonFunc.GenerateAuthnRequest
                    (identityConfigs,
                    Request.RequestUri.AbsoluteUri.Replace(Request.RequestUri.AbsolutePath, ""), loginRequest.ApplicationName);
                var memoryStream = new MemoryStream();
                // Same encoding as in samlLogin: leaveOpen keeps memoryStream usable after Close,
                // and no byte-order mark is written.
                var writer = new StreamWriter(new DeflateStream(memoryStream, CompressionMode.Compress, true), new UTF8Encoding(false));
                writer.Write(SamlRequest);
                writer.Close();
                // Only the first Length bytes of the internal buffer hold deflated data.
                var connStr = Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length, Base64FormattingOptions.None);

                //Redirection
                Uri SamlUri = new Uri(identityConfigs.Where(x => x.Key == "#Destination").FirstOrDefault().Value + "?SAMLRequest=" + HttpUtility.UrlEncode(connStr));
                // The #Destination config entry must exist, because its value is the base of the
                // redirect URL.
                return Redirect(SamlUri);
            }
            else
                return Unauthorized();
        }

        /// <summary>
        /// Redirect Endpoint for Silent Login requests, AccessToken contains successfully generated WCAP token
        /// <param name="Token">Access Token</param>
        /// </summary>
        [HttpGet, Route("SamlLoginSuccess/{Token}")]
        public IHttpActionResult SamlLoginSuccess(string Token)
        {
            // This endpoint only confirms arrival. The token is carried in the URL, and this
            // method does nothing with it.
            return Ok();
        }
        
        /// <summary>
        /// API to get Refreshed JWT Token
        /// </summary>
        [HttpPost, Route("JwtRefresh")]
        public IHttpActionResult JwtRefresh()
        {
            try
            {
                //Get Access Token From Auth Headers (Set by JavaScript running on client)
                var JWTToken = Request.Headers.Where(x => x.Key == "Authorization").FirstOrDefault().Value.FirstOrDefault().ToString();

                //Validate JWT Token
                JwtParams LmsParams = AuthCommonFunc.ValidateToken(JWTToken);

                //Generate New JWT Token
                var Identifier = authorizationRepository.GetRandomIdentifier();
                // The original SAML expiry ticks are carried over into the new token rather than
                // being recomputed. Only the identifier is new on each refresh.
                var EncodedToken = AuthCommonFunc.CreateToken(new Guid(LmsParams.TenantId), new Guid(LmsParams.UserId),
                    LmsParams.SamlExpiryTicks, LmsParams.Username, Identifier);

                return Ok(EncodedToken);
            }
            catch(Exception)
            {
                //if any error occurs while getting Token, return blank token
                return Ok(String.Empty);
            }
        }
    }
}
