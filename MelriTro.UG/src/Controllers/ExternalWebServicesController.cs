/*
 * Lets callers at the BradadorAdmin level add, update and delete external web service entries by
 * forwarding each request body to IExternalWebServicesService and returning its ServiceResponse
 * through GetResponse. Account-and-user validation is declared on the class and again on each
 * action. Only the add and update actions also declare model validation. Two delete routes each
 * take an array of names and pass the whole array to a separate service method in one call.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using MelriTro.UG.Services;
using MelriTro.Auth;
using Microsoft.Extensions.Logging;

namespace MelriTro.UG.Controllers
{
    /// <summary>
    /// Because this attribute sits on the class, it applies to every action in the controller,
    /// including any added later without their own copy.
    /// </summary>
    [RoutePrefix("api/v1/ug")]
    [ValidateAccountAndUser]
    public class ExternalWebServicesController : FinxApiController
    {
        private readonly IExternalWebServicesService _conService = null;
        private readonly FinxContext bradadorContext = null;
        private readonly ILogger<ExternalWebServicesController> logger = null;
        public ExternalWebServicesController(IExternalWebServicesService conService, FinxContext bradadorContext, ILogger<ExternalWebServicesController> logger) : base(bradadorContext)
        {
            _conService = conService;
            this.bradadorContext = bradadorContext;
            this.logger = logger;
        }
             

        [HttpPost]
        [Route("ExternalWebService")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.BradadorAdmin)]
        public async Task<IHttpActionResult> AddWebService([FromBody] ExternalWebServiceModel data)
        {
            // Add and update receive the same ExternalWebServiceModel shape, so which operation
            // happens depends only on the route and the service method called.
            var apiResult = await _conService.AddWebService(data);
            return GetResponse(apiResult);
        }

        [HttpPost]
        [Route("ExternalWebService/Update")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.BradadorAdmin)]
        public async Task<IHttpActionResult> UpdateWebService([FromBody] ExternalWebServiceModel data)
        {
            var apiResult = await _conService.UpdateWebService(data);
            return GetResponse(apiResult);
        }

        [HttpPost]
        [Route("ExternalWebService/Delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.BradadorAdmin)]
        public async Task<IHttpActionResult> DeleteWebServices([FromBody] string[] conNames)
        {
            // The names array is passed on unchanged, and this action declares no model
            // validation, so an empty array reaches the service as it is.
            var apiResult = await _conService.DeleteWebServices(conNames);
            return GetResponse(apiResult);
        }

        [HttpPost]
        [Route("ExternalWebServiceTeamspace/Delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.BradadorAdmin)]
        public async Task<IHttpActionResult> DeleteWebServicesByTeamspace([FromBody] string[] conNames)
        {
            // Takes the same kind of input as the plain delete, but it goes to the service's
            // by-teamspace deletion method.
            var apiResult = await _conService.DeleteWebServicesByTeamspace(conNames);
            return GetResponse(apiResult);
        }
    }
}
