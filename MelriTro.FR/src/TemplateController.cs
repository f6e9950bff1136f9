/*
 * Web API controller for email templates that lists, reads by id or by code name, adds, updates,
 * checks name uniqueness and deletes in bulk. Every action forwards its route and body values
 * unchanged to the injected ITemplateService and passes the returned ServiceResponse to the base
 * controller's GetResponse, which builds the IHttpActionResult. Listing, updating and name lookup
 * are scoped by a locale id from the route, and the list action also passes OData query options
 * over GetAppTemplate. Reads and the uniqueness check need CanView, adds and updates need CanEdit,
 * and deletes need CanDelete.
 */
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Services;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.FR
{
#pragma warning disable 1591
    /// <summary>
    /// Routes are told apart by verb and segment count: GET .../emailtemplate/3 lists locale 3, GET
    /// .../emailtemplate/Template/{guid} reads one template, and GET
    /// .../emailtemplate/3/welcome/name looks a template up by code name.
    /// </summary>
    [RoutePrefix("api/v1/fr/emailtemplate")]
    public class TemplateController : FinxApiController
    {
        #region Private Variables
        private readonly ITemplateService TemplateService = null;
        private readonly FinxContext finxContext = null;
        #endregion

        #region Constructor
        public TemplateController(ITemplateService TemplateService, FinxContext finxContext) : base(finxContext)
        {
            this.TemplateService = TemplateService;
            this.finxContext = finxContext;
        }
        #endregion

        #region Template 
        [HttpGet]
        [Route("{localeId}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CanView)]
        public async Task<IHttpActionResult> Get(ODataQueryOptions<GetAppTemplate> odataQueryOptions, [FromUri] short localeId)
        {
            // The service result is cast explicitly to Task<ServiceResponse<List<object>>>, and if
            // the returned object is not of that type, the cast throws InvalidCastException before
            // anything is awaited.
            ServiceResponse<List<object>> serviceResponse =
                await (Task<ServiceResponse<List<object>>>)TemplateService.GetAllTemplates(odataQueryOptions, localeId);

            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Get template according to id
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("Template/{TemplateId}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CanView)]
        public async Task<IHttpActionResult> GetByTemplateId([FromUri] Guid TemplateId)
        {
            ServiceResponse<GetAppTemplate> serviceResponse = await TemplateService.GetById(TemplateId);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Update template
        /// </summary>
        /// <param name="localeId"></param>
        /// <param name="TemplateId"></param>
        /// <param name="templateToUpdate"></param>
        /// <returns></returns>
        [HttpPut]
        [Route("{localeId}/{TemplateId}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CanEdit)]
        public async Task<IHttpActionResult> Update([FromUri] short localeId, [FromUri]Guid TemplateId, [FromBody] UpdateAppTemplate templateToUpdate)
        {
            // The locale and template id come from the route and the new content from the body,
            // and all three pass to the service as received.
            ServiceResponse<GetAppTemplate> serviceResponse = await TemplateService.Update(localeId, TemplateId, templateToUpdate);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Returns template
        /// </summary>
        /// <param name="localeId"></param>
        /// <param name="codename"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("{localeId}/{codename}/name")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CanView)]
        public async Task<IHttpActionResult> GetByTemplateName([FromUri] short localeId, [FromUri]string codename)
        {
            // The trailing literal name segment gives this route three segments, so it cannot
            // match the two-segment routes.
            ServiceResponse<GetAppTemplate> serviceResponse = await TemplateService.GetByName(localeId, codename);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Adds template
        /// </summary>
        /// <param name="templateToAdd"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CanEdit)]
        public async Task<IHttpActionResult> Add([FromBody] AddAppTemplate templateToAdd)
        {
            // Posts to the bare prefix, passing the body to AddTemplate unchanged.
            ServiceResponse<GetAppTemplate> serviceResponse = await TemplateService.AddTemplate(templateToAdd);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Check for uniqueness of template name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="localeId"></param>
        /// <returns></returns>
        [Route("{name}/{localeId}")]
        [HttpHead]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CanView)]
        public async Task<IHttpActionResult> Head([FromUri] string name, [FromUri] int localeId)
        {
            // A HEAD response carries no body, so the caller reads the result from the status
            // code; localeId is an int here, while the other actions take a short.
            ServiceResponse<bool> serviceResponse = await TemplateService.head(name, localeId);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Deletes template
        /// </summary>
        /// <param name="templateId"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CanDelete)]
        public async Task<IHttpActionResult> Delete([FromBody]Guid[] templateId)
        {
            // The ids arrive as a JSON array in the body of a POST to Delete, so one call can
            // remove several templates.
            ServiceResponse<bool> serviceResponse = await TemplateService.DeleteTemplates(templateId);
            return GetResponse(serviceResponse);
        }
        #endregion
    }
}
