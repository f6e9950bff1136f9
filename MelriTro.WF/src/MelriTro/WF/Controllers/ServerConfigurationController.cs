/*
 * Manages workflow server plugin configurations through IServerConfigurationService: creating one,
 * updating one by id, deleting several by id, and checking whether a plugin name is already taken.
 * Each action awaits a single service call and returns its result through the base class's
 * GetResponse. Every action is marked HttpPost, including the ones named PUT and DELETE.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Extensions.Logging;

using MelriTro.SharedInfra;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra.Validators;
using MelriTro.Workflow.Interfaces;
using MelriTro.SharedInfra.Models;

namespace MelriTro.WF.Controllers
{
    [RoutePrefix("api/v1/wf/Plugins")]
    public class ServerConfigurationController : FinxApiController
    {
        private readonly IServerConfigurationService configService = null;
        private readonly FinxContext finxContext = null;
        private readonly ILogger<ServerConfigurationController> Logger;
        public ServerConfigurationController(IServerConfigurationService configService, ILogger<ServerConfigurationController> logger,
            FinxContext finxContext) : base(finxContext)
        {
            this.configService = configService;
            this.finxContext = finxContext;
            Logger = logger;
        }

        [HttpPost]
        [Route("")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.Edit, Scope: -1)]
        public async Task<IHttpActionResult> POST([FromBody]WFServerConfigurationModel serverConfigPost)
        {
            // The body is bound to WFServerConfigurationModel and passed to the service unchanged.
            var serviceResponse =  await configService.CreatePluginConfig(serverConfigPost);
            return GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("{PluginId}/update")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.Edit, Scope: -1)]
        public async Task<IHttpActionResult> PUT([FromUri]Guid PluginId,[FromBody]WFServerConfigurationModelPut serverConfigPut)
        {
            // The plugin id comes from the route segment and the changes from the body; both go to
            // the service together.
            var serviceResponse = await configService.UpdatePluginConfig(PluginId, serverConfigPut);
            return GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("delete")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.Edit, Scope: -1)]
        public async Task<IHttpActionResult> DELETE([FromBody]Guid[] PluginId)
        {
            // Because of [HttpPost], this action answers POST only, despite its name. The body
            // must be a JSON array of Guids, such as two ids in square brackets, and all of them
            // are sent to the service in a single call.
            var serviceResponse = await configService.DeletePluginConfig(PluginId);
            return GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("PluginName")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.Edit, Scope: -1)]
        public async Task<IHttpActionResult> CheckPluginNameExist([FromBody]string pluginName)
        {
            // With [FromBody] string, the JSON formatter expects the body to be a quoted JSON
            // string literal rather than a JSON object.
            var serviceResponse = await configService.CheckPluginNameExists(pluginName);
            return GetResponse(serviceResponse);
        }
    }
}
