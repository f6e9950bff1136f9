/*
 * Serves the setup calls for an instance under api/v1/ug/Tenant. These report the configured
 * authentication type, create the tenant, check an activation code, check whether a tenant exists,
 * and look up users in an LDAP directory. The setup actions use WindowsAuthorization with
 * CheckUserInDB set to false, while the LDAP actions use the standard Authorize attribute.
 * GetAuthType and CreateTenantUser both read the AuthType app setting, so its value decides both
 * the reported type and how the creating user is recorded. Every action returns through the base
 * GetResponse.
 */
using System.Web;
using System.Web.Configuration;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Logging;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using Microsoft.Extensions.Logging;

namespace MelriTro.UG.Controllers
{
    [RoutePrefix("api/v1/ug/Tenant")]
    public class TenantController : FinxApiController
    {
        #region  Private vareable
        private readonly ILogger<TenantController> _logger;
        private readonly ITenantService tenantService = null;
        private readonly FinxContext finxContext;
        private readonly IActivationCodeService activationCodeService;
        private readonly IUserDirectoryService userDirectoryService;
        #endregion

        #region Constructor
        /// <summary>
        /// TenantController
        /// </summary>
        /// <param name="tenantService"></param>
        /// <param name="finxContext"></param>
        /// <param name="logger"></param>
        /// <param name="activationCodeService"></param>
        /// <param name="userDirectoryService"></param>
        public TenantController(ITenantService tenantService, FinxContext finxContext, ILogger<TenantController> logger, IActivationCodeService activationCodeService, IUserDirectoryService userDirectoryService) : base(finxContext)
        {
            this.tenantService = tenantService;
            this.finxContext = finxContext;
            this.activationCodeService = activationCodeService;
            _logger = logger;
            this.userDirectoryService = userDirectoryService;
        }
        #endregion

        #region HttpMethods
        /// <summary>
        /// Get authentication type of instance.
        /// </summary>
        /// <returns></returns>
        [Route("AuthenticationType")]
        [HttpGet]
        [WindowsAuthorization(CheckUserInDB: false)]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetAuthType()
        {
            // The response is built here rather than by a service, and its status is set to
            // Success on every path.
            ServiceResponse<string> response = new ServiceResponse<string>();
            _logger.LogDebug("Entering");
            // ?? only covers a missing key: with no AuthType setting the result is Windows, but a
            // key set to an empty string is returned as empty, whereas CreateTenantUser treats
            // empty as Windows.
            response.Result = WebConfigurationManager.AppSettings["AuthType"] ?? "Windows";
            response.ResponseStatus = ResponseStatus.Success;
            _logger.LogDebug("Exiting");
            return GetResponse(response);
        }

        /// <summary>
        /// Create Tenant with Default and UG App, Environment, Customer, Pattern, DefaultSetting
        /// </summary>
        /// <param name="TenantParamModel"></param>
        /// <returns></returns>
        [Route("")]
        [HttpPost]
        [WindowsAuthorization(CheckUserInDB: false)]
        public async System.Threading.Tasks.Task<IHttpActionResult> CreateTenantUser([FromBody] CreateTenantParam TenantParamModel)
        {
            _logger.LogDebug("Entering");
            var WindowsAuthType = WebConfigurationManager.AppSettings["AuthType"];
            // The comparison is case-insensitive through ToUpperInvariant. For example, windows or
            // Windows takes the first branch, and any other non-empty value, such as Azure, takes
            // the else branch.
            if (string.IsNullOrEmpty(WindowsAuthType) || WindowsAuthType.ToUpperInvariant() == "WINDOWS")
            {
                // Under Windows authentication the creator is the name of the current request's
                // authenticated identity, read from HttpContext.Current.
                TenantParamModel.LoggedinUser = HttpContext.Current.User.Identity.Name.ToString();
            }
            else
            {
                // For any other authentication type the creator is recorded as the fixed text
                // AzureAccount instead of a caller identity.
                TenantParamModel.LoggedinUser = "AzureAccount";
            }     

            // LoggedinUser is overwritten above before this call, so any value the client sent in
            // that field is ignored.
            var serviceResponse = await tenantService.CreateTenantAsync(TenantParamModel);
            _logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// CheckOnlineValidityOfActivationCode
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Route("CheckActivationCode")]
        [HttpPost]
        [WindowsAuthorization(CheckUserInDB: false)]
        public IHttpActionResult CheckOnlineValidityOfActivationCode([FromBody] string value)
        {
            _logger.LogDebug("Entering");
            // This action is synchronous and logs only on entry; the activation code string is
            // passed straight from the request body.
            var result = activationCodeService.CheckOnlineValidityOfActivationCode(value);
            return GetResponse(result);
        }

        /// <summary>
        /// GetLdapUserList
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [Route("LdapUserList")]
        [HttpPost]
        [Authorize]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetLdapUserList([FromBody] string value)
        {
            _logger.LogDebug("Entering");
            // The second argument is true on all three LDAP actions in this controller.
            var result = await userDirectoryService.GetLdapUserList(value, true);
            return GetResponse(result);
        }

        /// <summary>
        /// CheckLdapUserDetils
        /// </summary>
        /// <param name="userDetails"></param>
        /// <returns></returns>
        [Route("checkLdapUserDetails")]
        [HttpPost]
        [Authorize]
        public async System.Threading.Tasks.Task<IHttpActionResult> CheckLdapUserDetils([FromBody] UserModelLdap userDetails)
        {
            _logger.LogDebug("Entering");
            var result = await userDirectoryService.CheckLdapUserDetails(userDetails, true);
            return GetResponse(result);
        }

        /// <summary>
        /// FetchLdapUserDetails
        /// </summary>
        /// <param name="userModel"></param>
        /// <returns></returns>
        [Route("FetchLdapUserDetails")]
        [HttpPost]
        [Authorize]
        public async System.Threading.Tasks.Task<IHttpActionResult> FetchLdapUserDetails([FromBody] UserModelLdap userModel)
        {
            _logger.LogDebug("Entering");
            // Only UserName and Email are taken from the body; if the body binds to null, this
            // property access throws before the service is called.
            var result = await userDirectoryService.FetchLdapUserDetails(userModel.UserName,userModel.Email, true);
            return GetResponse(result);
        }

        /// <summary>
        /// CheckTenantExist
        /// </summary>
        /// <returns></returns>
        [Route("Exists")]
        [HttpGet]
        [WindowsAuthorization(CheckUserInDB: false)]
        public IHttpActionResult CheckTenantExist()
        {
            _logger.LogDebug("Entering");
            // Synchronous like the activation-code check, it takes no input and returns whatever
            // the service reports.
            var result = tenantService.CheckTenantExist();
            return GetResponse(result);
        }
        #endregion
    }
}
