/*
 * Serves the license HTTP API under api/v1/ug/license: activating, assigning, reassigning,
 * transferring, revoking, checking licenses out and in, and listing products, counts and users.
 * Each action makes exactly one ILicenseService call and hands that result to the inherited
 * GetResponse, which builds the reply. Before an action runs, its filter attributes check the
 * request headers and its FinxAuthorization attribute demands a permission. USER_PROFILE_VIEW
 * covers the online check and activation. LICENSE_TRANSFER covers assigning, reassigning,
 * transferring, revoking, bulk assignment and the transferred-license list. LICENSE_ASSIGNMENT
 * covers checkout, check-in and the other lists.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;

using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using MelriTro.SharedInfra.IServices;
using Microsoft.Extensions.Logging;

namespace MelriTro.UG.Controllers
{
    /// <summary>
    /// Controller for License
    /// </summary>
    [RoutePrefix("api/v1/ug/license")]
    public class LicenseController : FinxApiController
    {
        /// <summary>
        /// Request context, the same instance passed to the base constructor; ActivateLicenses
        /// reads the logged-in user and tenant ids from it.
        /// </summary>
        private readonly FinxContext finxContext;
        private readonly ILogger<LicenseController> logger;

        /// <summary>
        /// Service that does all license work; the actions only bind input and forward it.
        /// </summary>
        private readonly ILicenseService licenseService;

        public LicenseController(FinxContext finxContext, ILogger<LicenseController> logger,
            ILicenseService licenseService) : base(finxContext)
        {
            // The same context object goes both to the base class and into this field, so both
            // read the same request state.
            this.finxContext = finxContext;
            this.logger = logger;
            this.licenseService = licenseService;
        }

        /// <summary>
        /// GET method to check if connect is online or offline
        /// </summary>
        /// <returns>HTTP 200 response</returns>

        [HttpGet, Route("OnlineStatus")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.USER_PROFILE_VIEW)]
        public IHttpActionResult IsOnline()
        {
            // Runs synchronously and passes no request data; this route needs only the
            // account-and-user check, not the full header validation.
            var serviceResponse = licenseService.IsConnectOnline();
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Activates Licenses
        /// </summary>
        /// <param name="activationFulfillmentModel">ActivationFulfillmentModel</param>
        /// <returns></returns>
        [HttpPost, Route("activate")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.USER_PROFILE_VIEW)]
        public async Task<IHttpActionResult> ActivateLicenses([FromBody] ActivationFulfillmentModel activationFulfillmentModel)
        {
            // Unlike the other actions, the caller's user and tenant ids come from the context,
            // not the body. If either nullable id is unset, .Value throws
            // InvalidOperationException before the service is called.
            var serviceResponse =
                await licenseService.ActivateLicenses(activationFulfillmentModel, finxContext.LoggedInUserId.Value, finxContext.TenantId.Value);

            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Assigns License
        /// </summary>
        /// <param name="assignLicenseModel">AssignLicenseModel</param>
        /// <returns></returns>
        [HttpPost, Route("assign")]
        [ValidateAllHeaderAttributes]
        [FinxAuthorization(EnumAuthorization.LICENSE_TRANSFER)]
        public async Task<IHttpActionResult> AssignLicense([FromBody] AssignLicenseModel assignLicenseModel)
        {
            // The second argument is fixed at true for this route; the reassign route takes the
            // same model but calls a different service method with no flag.
            var serviceResponse = await licenseService.AssignLicense(assignLicenseModel, true);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Assigns Licenses to a user by product and license type
        /// </summary>
        /// <param name="assignLicenseModel">array of products and license types</param>
        /// <param name="UserId">UserId</param>
        /// <returns>HTTP 200 response</returns>
        [HttpPost, Route("assign/{UserId}")]
        [ValidateAllHeaderAttributes]
        [FinxAuthorization(EnumAuthorization.LICENSE_TRANSFER)]
        public async Task<IHttpActionResult> AssignLicenseByProductandLicenseType([FromBody] GetLicenseProductAndType[] assignLicenseModel, Guid UserId)
        {

            // The target user comes from the route segment, as in POST
            // api/v1/ug/license/assign/{guid}, while the whole product and license-type array from
            // the body goes to the service in one call.
            var serviceResponse = await licenseService.AssignMutipleLicenseByProductandLicense(assignLicenseModel, UserId);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Checkout Licenses
        /// </summary>
        /// <param name="validateLicenseModel">array of ids of licences</param>
        /// <returns>license validation results</returns>
        [HttpPost, Route("checkout")]
        [ValidateAllHeaderAttributes]
        [FinxAuthorization(EnumAuthorization.LICENSE_ASSIGNMENT)]
        public async Task<IHttpActionResult> CheckoutLicense([FromBody] ValidateLicenseModel validateLicenseModel)
        {
            // The body model is forwarded unchanged. Checkout and check-in need LICENSE_ASSIGNMENT
            // rather than the transfer permission that the assigning routes use.
            var serviceResponse = await licenseService.CheckoutLicense(validateLicenseModel);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Checkin Licenses
        /// </summary>
        /// <param name="checkinLicenseModel">CheckinLicenseModel</param>
        /// <returns>HTTP 200 response</returns>
        [HttpPost, Route("checkin")]
        [ValidateAllHeaderAttributes]
        [FinxAuthorization(EnumAuthorization.LICENSE_ASSIGNMENT)]
        public async Task<IHttpActionResult> CheckInLicense([FromBody] CheckinLicenseModel checkinLicenseModel)
        {
            // Counterpart of the checkout route, with the same header check and permission; the
            // model is passed through unchanged.
            var serviceResponse = await licenseService.CheckInLicenses(checkinLicenseModel);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Transfer Licenses to User
        /// </summary>
        /// <param name="licenseId">licenseId</param>
        /// <param name="userid">userId</param>
        /// <returns> HTTP 200 response </returns>
        [HttpPost, Route("Transfer/User/{userId}")]
        [ValidateAllHeaderAttributes]
        [FinxAuthorization(EnumAuthorization.LICENSE_TRANSFER)]
        public async Task<IHttpActionResult> TransferLicense([FromBody] Guid[] licenseId, [FromUri] Guid userid)
        {
            // Web API reads at most one parameter from the body, so the license ids arrive as a
            // JSON array body and the user id comes from the URI. For example, POST
            // api/v1/ug/license/Transfer/User/{guid} with body ["id1","id2"]. Route values match
            // parameter names regardless of case, so userid binds from {userId}.
            var serviceResponse = await licenseService.TransferLicense(licenseId, userid);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Revoke Licenses
        /// </summary>
        /// <param name="licenseId">licenseId</param>
        /// <returns> HTTP 200 response </returns>
        [HttpPost, Route("Revoke")]
        [ValidateAllHeaderAttributes]
        [FinxAuthorization(EnumAuthorization.LICENSE_TRANSFER)]
        public async Task<IHttpActionResult> RevokeLicense([FromBody] Guid[] licenseId)
        {
            // Takes the same Guid array body as the transfer route but no target user.
            var serviceResponse = await licenseService.RevokeLicense(licenseId);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Get Current User License Products and Types
        /// </summary>
        /// <returns>HTTP 200 response</returns>
        [HttpGet, Route("MyLicenseInfo")]
        [ValidateAllHeaderAttributes]
        [FinxAuthorization(EnumAuthorization.LICENSE_ASSIGNMENT)]
        public async Task<IHttpActionResult> MyLicenseInfo()
        {
            // Passes no request data; the service call has no arguments, unlike ActivateLicenses,
            // which passes the user id explicitly.
            var serviceResponse = await licenseService.MyLicenseInfo();
            return GetResponse(serviceResponse);

        }

        /// <summary>
        /// controller method to get license products with license type
        /// </summary>
        /// <returns>products with license type</returns>
        [HttpGet, Route("GetLicensesAndProduct")]
        [ValidateAllHeaderAttributes]
        [FinxAuthorization(EnumAuthorization.LICENSE_ASSIGNMENT)]
        public async Task<IHttpActionResult> GetLicensesAndProduct()
        {
            // Returns products with their license types; the route below returns counts for the
            // same data through a separate service method.
            var serviceResponse = await licenseService.GetLicenseProductAndType();
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// controller method to license product count with license type
        /// </summary>
        /// <returns>product count with license type</returns>
        [HttpGet, Route("GetLicensesAndProductCount")]
        [ValidateAllHeaderAttributes]
        [FinxAuthorization(EnumAuthorization.LICENSE_ASSIGNMENT)]
        public async Task<IHttpActionResult> GetLicensesAndProductCount()
        {
            // Same checks and permission as GetLicensesAndProduct; only the service method
            // differs.
            var serviceResponse = await licenseService.GetLicenseProductAndTypeCount();
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// controller method to get unassigned users
        /// </summary>
        /// <returns>unassigned users</returns>
        [HttpGet]
        [Route("GetUnAssignedUsers/{ProductId}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.LICENSE_ASSIGNMENT)]
        public async Task<IHttpActionResult> GetUnAssignedUsers(Guid ProductId)
        {
            // The product id is bound from the route segment; both user lists need only the
            // account-and-user check.
            var serviceResponse = await licenseService.GetUnAssignedUsers(ProductId);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// controller method to get Assigned Users
        /// </summary>
        /// <returns>Assigned Users</returns>
        [HttpGet]
        [Route("GetAssignedUsers/{ProductId}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.LICENSE_ASSIGNMENT)]
        public async Task<IHttpActionResult> GetAssignedUsers(Guid ProductId)
        {
            // Same binding and checks as GetUnAssignedUsers, calling the assigned-users service
            // method instead.
            var serviceResponse = await licenseService.GetAssignedUsers(ProductId);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// The route name differs from the method name, so clients call GET
        /// api/v1/ug/license/listOfProductLicenses to reach the products available for assignment.
        /// </summary>
        [HttpGet, Route("listOfProductLicenses")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.LICENSE_ASSIGNMENT)]
        public async Task<IHttpActionResult> GetProductsForUser()
        {
            var serviceResponse = await licenseService.GetAvailableProductsForAssignment();
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Method to reassigning Licenses from one user to another User.
        /// </summary>
        /// <param name="assignLicenseModel">AssignLicenseModel</param>
        /// <returns> HTTP 200 response </returns>
        [HttpPost, Route("reassign")]
        [ValidateAllHeaderAttributes]
        [FinxAuthorization(EnumAuthorization.LICENSE_TRANSFER)]
        public async Task<IHttpActionResult> ReassignLicense([FromBody] AssignLicenseModel assignLicenseModel)
        {
            // Uses the same AssignLicenseModel body and LICENSE_TRANSFER permission as the assign
            // route.
            var serviceResponse = await licenseService.ReassignLicense(assignLicenseModel);
            return GetResponse(serviceResponse);
        }


        /// <summary>
        /// Method to bulk assign
        /// </summary>
        /// <param name="assignLicenseModel"></param>
        /// <returns></returns>
        [HttpPost, Route("bulkAssign")]
        [ValidateAllHeaderAttributes]
        [FinxAuthorization(EnumAuthorization.LICENSE_TRANSFER)]
        public async Task<IHttpActionResult> BulkassignLicenses([FromBody] BulkAssignLicenseModel assignLicenseModel)
        {
            // The whole bulk model goes to the service in a single call.
            var serviceResponse = await licenseService.BulkAssignLicense(assignLicenseModel);
            return GetResponse(serviceResponse);
        }


        /// <summary>
        /// Declared to return a Task but contains no await. Task.FromResult wraps the already built
        /// response in a completed task, so the signature matches the async actions.
        /// </summary>
        [HttpGet, Route("GetTransferedLicense")]
        [ValidateAllHeaderAttributes]
        [FinxAuthorization(EnumAuthorization.LICENSE_TRANSFER)]
        public Task<IHttpActionResult> GetTransferedLicense()
        {
            var serviceResponse = licenseService.GetTransferedLicense();
            return Task.FromResult(GetResponse(serviceResponse));

        }


    }
}
