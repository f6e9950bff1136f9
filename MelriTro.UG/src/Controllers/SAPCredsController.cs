/*
 * Handles per-user SAP credential records under api/v1/ug/user/UserCreds: creating one, updating
 * one by id and deleting several at once. Every action is marked with EnsureSapUserAccess and
 * awaits a single ISAPCredentialsService call between debug logs. Each returns the result through
 * GetResponse.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using Microsoft.Extensions.Logging;
using MelriTro.Shared;
namespace MelriTro.UG.Controllers
{
    [RoutePrefix("api/v1/ug/user/UserCreds")]
    [ValidateAccountAndUser]
    public class SAPCredsController : FinxApiController
    {
        private readonly ISAPCredentialsService sapCredsService = null;
        private readonly ILogger<SAPCredsController> logger = null;

        /// <summary>
        /// The FinxContext is only handed to the base class, and unlike the sibling controllers
        /// this one keeps no field for it.
        /// </summary>
        public SAPCredsController(ISAPCredentialsService sapCredsService, FinxContext finxContext,ILogger<SAPCredsController> logger)
            : base(finxContext)
        {
            this.sapCredsService = sapCredsService;
            this.logger = logger;

        }

        [HttpPost, Route("")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EnsureSapUserAccess)]
        public async Task<IHttpActionResult> POST([FromBody] SapCredsPost sapServerPost)
        {
            logger.LogDebug("Entering");
            var serviceResponse = await sapCredsService.Create(sapServerPost);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }
        /// <summary>
        /// This action shares the POST name with the create action, so the routes, not the C#
        /// overload, decide which one runs. The credential id comes from the URL and the new values
        /// from the body.
        /// </summary>
        [HttpPost, Route("{UserCredsId}/update")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.EnsureSapUserAccess)]
        public async Task<IHttpActionResult> POST([FromUri] Guid UserCredsId, [FromBody] SapCredsPut sapServerPut)
        {
            logger.LogDebug("Entering");
            var serviceResponse = await sapCredsService.UpdateUserCreds(UserCredsId, sapServerPut);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }
        /// <summary>
        /// Takes an array of credential ids in the body and, unlike create and update, carries no
        /// ValidateModel marker.
        /// </summary>
        [HttpPost, Route("delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EnsureSapUserAccess)]
        public async Task<IHttpActionResult> DeleteBulkCreds([FromBody] Guid[] UserCredsId)
        {
            logger.LogDebug("Entering");
            var serviceResponse = await sapCredsService.DeleteBulkCreds(UserCredsId);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }
    }
}
