/*
 * Serves HTTP endpoints under api/v1/ug/title to create a title, delete several titles and edit
 * one title. Each action logs on entry, awaits one call on the injected title service, logs on
 * exit, and passes the service's ServiceResponse to the base controller's GetResponse to build the
 * HTTP result. Every action carries the model-validation, account-and-user-validation and
 * user-level authorization attributes.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Extensions.Logging;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Validators;


namespace MelriTro.UG.Controllers
{
    /// <summary>
    /// Routes below are relative to this prefix, so the edit action answers POST
    /// api/v1/ug/title/{id}/update.
    /// </summary>
    [RoutePrefix("api/v1/ug/title")]
    public class TitleController : FinxApiController
    {
        private readonly ITitleService TitleService = null;
        private readonly FinxContext finxContext = null;
        private readonly ILogger<TitleController> logger = null;
        /// <summary>
        /// The context goes to the base controller as well as into the local field.
        /// </summary>
        public TitleController(ITitleService TitleService, FinxContext finxContext, ILogger<TitleController> logger)
            : base(finxContext)
        {
            this.TitleService = TitleService;
            this.finxContext = finxContext;
            this.logger = logger;
        }

        /// <param name="title">Deserialized entity</param>
        /// <returns>
        /// IHttpActionResult
        /// </returns>
        [HttpPost]
        [Route("")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorizationAttribute(EnumAuthorization.User)]
        public async Task<IHttpActionResult> Post([FromBody] TitlePost title)
        {
            this.logger.LogDebug("Entering");
            // The created title comes back wrapped in a ServiceResponse rather than being returned
            // directly.
            ServiceResponse<Title_Model> response = await TitleService.CreateTitle(title, true);
            this.logger.LogDebug("Exiting");
            return GetResponse<Title_Model>(response);
        }

        /// <param name="titleids">Deserialized entity</param>
        /// <returns>
        /// IHttpActionResult
        /// </returns>
        [HttpPost]
        [Route("delete")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorizationAttribute(EnumAuthorization.User)]
        public async Task<IHttpActionResult> DeleteMultipleTitles([FromBody] Guid[] titleids)
        {
            this.logger.LogDebug("Entering");
            // The whole array goes to the service in one call without any checks here.
            ServiceResponse<bool> response = await TitleService.DeleteMultipleTitles(titleids);
            this.logger.LogDebug("Exiting");
            return GetResponse<bool>(response);
        }

        /// <param name="title">Deserialized title to be updated</param>
        /// <param name="id">title id to be updated</param>
        /// <returns>
        /// IHttpActionResult
        /// </returns>
        [HttpPost]
        [Route("{id}/update")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorizationAttribute(EnumAuthorization.User)]
        public async Task<IHttpActionResult> EditTitle([FromBody] TitlePost title, [FromUri] Guid id)
        {
            this.logger.LogDebug("Entering");
            // The target id comes from the route segment and the new values from the body, and
            // both go to the service together.
            ServiceResponse<bool> response = await TitleService.EditTitle(title, id);
            this.logger.LogDebug("Exiting");
            return GetResponse<bool>(response);
        }
    }
}
