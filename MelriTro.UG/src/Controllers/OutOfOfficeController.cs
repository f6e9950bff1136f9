/*
 * Routes out-of-office delegation requests under api/v1/ug/outofofficedelegation to
 * IOutOfOfficeDelegationService. The operations are creating a delegation, swapping delegations
 * and deleting a batch of delegations by id. Each operation has a user route and an admin route
 * that share one service method. The two routes differ only in the authorization attribute and in
 * the boolean passed as the service's second argument: false on the user route and true on the
 * admin route. Before an action body runs, its attributes validate the bound model and the calling
 * account and user, and check the required authorization level. Every action logs at debug level
 * around one awaited service call and hands the ServiceResponse to the base class's GetResponse to
 * build the HTTP result.
 */
using System;
using System.Web;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Logging;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using MelriTro.Shared;

namespace MelriTro.UG.Controllers
{
    /// <summary>
    /// All six actions are POST and their routes are appended to this prefix, so the create action
    /// answers at the bare prefix because its route is empty.
    /// </summary>
    [RoutePrefix("api/v1/ug/outofofficedelegation")]
    public class OutOfOfficeController : FinxApiController
    {
        #region Private Variables

        /// <summary>
        /// The only collaborator the actions call; the null initializer is overwritten by whatever
        /// the constructor receives.
        /// </summary>
        private readonly IOutOfOfficeDelegationService _outOfOfficeDelegationService = null;
        /// <summary>
        /// Kept alongside the copy passed to the FinxApiController base constructor; no action in
        /// this controller reads it directly.
        /// </summary>
        private readonly FinxContext finxContext;
        private readonly ILogger<OutOfOfficeController> logger;
        #endregion

        #region Constructor
        /// <summary>
        /// OutOfOfficeController
        /// </summary>
        /// <param name="outOfOfficeDelegationService"></param>
        /// <param name="finxContext"></param>
        /// <param name="logger"></param>
        public OutOfOfficeController(IOutOfOfficeDelegationService outOfOfficeDelegationService, FinxContext finxContext, ILogger<OutOfOfficeController> logger):base(finxContext)
        {
            _outOfOfficeDelegationService = outOfOfficeDelegationService;
            this.finxContext = finxContext;
            this.logger = logger;
        }
        #endregion
        #region HttpPost
        /// <summary>
        /// OutOfOfficeDelegation
        /// </summary>
        /// <param name="outOfOfficeDelegationModel"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EndUser)]
        public async Task<IHttpActionResult> POST([FromBody] OutOfOfficeDelegationModel outOfOfficeDelegationModel)
        {
            logger.LogDebug("Entering");
            // false marks an end-user request; CreateByAdmin calls the same method with true, so
            // any behaviour that differs between the two lives in the service.
            ServiceResponse<Guid> serviceResponse = await _outOfOfficeDelegationService.Create(outOfOfficeDelegationModel, false);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// OutOfOfficeDelegation
        /// </summary>
        /// <param name="outOfOfficeDelegationModel"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("adminadd")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.AdminOperations)]
        public async Task<IHttpActionResult> CreateByAdmin([FromBody] OutOfOfficeDelegationModel outOfOfficeDelegationModel)
        {
            logger.LogDebug("Entering");
            ServiceResponse<Guid> serviceResponse = await _outOfOfficeDelegationService.Create(outOfOfficeDelegationModel,true);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Swap Delegation By Admin
        /// </summary>
        /// <param name="swapDelegationModel"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("adminswap")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.UserManager)]
        public async Task<IHttpActionResult> SwapDelegationByAdmin([FromBody] SwapDelegationModel swapDelegationModel)
        {
            logger.LogDebug("Entering");
            // This admin variant requires the UserManager level, while the admin create and delete
            // routes require AdminOperations.
            ServiceResponse<bool> serviceResponse = await _outOfOfficeDelegationService.SwapDelegation(swapDelegationModel,true);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// SwapDelegation
        /// </summary>
        /// <param name="swapDelegationModel"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("swap")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EndUser)]
        public async Task<IHttpActionResult> SwapDelegation([FromBody] SwapDelegationModel swapDelegationModel)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = await _outOfOfficeDelegationService.SwapDelegation(swapDelegationModel,false);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// DeleteDelegations by multiple Id's
        /// </summary>
        /// <param name="OutOfOfficeDelegationIds"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("delete")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EndUser)]
        public async Task<IHttpActionResult> DeleteDelegations([FromBody] Guid[] OutOfOfficeDelegationIds)
        {
            logger.LogDebug("Entering");
            // The ids arrive as a bare JSON array of GUIDs in the body and are passed on without
            // any check here, including an empty array. The service's result carries an
            // OutOfOfficeDelegationModel rather than a count.
            ServiceResponse<OutOfOfficeDelegationModel> serviceResponse = await _outOfOfficeDelegationService.DeleteDelegations(OutOfOfficeDelegationIds,false);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// DeleteDelegations by multiple Id's
        /// </summary>
        /// <param name="OutOfOfficeDelegationIds"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("admindelete")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.AdminOperations)]
        public async Task<IHttpActionResult> DeleteDelegationsByAdmin([FromBody] Guid[] OutOfOfficeDelegationIds)
        {
            logger.LogDebug("Entering");
            // Same service call as DeleteDelegations but with true, gated by AdminOperations
            // instead of EndUser.
            ServiceResponse<OutOfOfficeDelegationModel> serviceResponse = await _outOfOfficeDelegationService.DeleteDelegations(OutOfOfficeDelegationIds,true);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }
        #endregion
    }
}
