using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData.Query;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.UG.Controllers
{
    /// <summary>
    /// Every route below sits under api/v1/ug.
    /// </summary>
    [RoutePrefix("api/v1/ug")]
    [ValidateAccountAndUserAttribute]
    public class SAPController : FinxApiController
    {

        private readonly ISAPService _sapService = null;
        private readonly FinxContext finxContext = null;
        public SAPController(ISAPService sapService, FinxContext finxContext) : base(finxContext)
        {
            this._sapService = sapService;
            this.finxContext = finxContext;
        }

        /// <summary>
        /// Add new connection at Account Level
        /// </summary>
        /// <param name="sapServerPost"> connection details</param>
        /// <returns> returns 201 when the connection details are added and 400 when the details already exists</returns>
        [HttpPost]
        [Route("sap")]
        [ValidateModel]
        [ValidateAccountAndUserAttribute]
        [FinxAuthorization(EnumAuthorization.ManageInfra)]
        public async Task<IHttpActionResult> POST([FromBody] SAPServerConfigurationPost sapServerPost)
        {
            // Only Added maps to 201. Every other status goes through GetResponse.
            var serviceResponse = await _sapService.Create(sapServerPost);
            if (serviceResponse.ResponseStatus == SharedInfra.ResponseStatus.Added)
                return Created($"{Request.RequestUri?.ToString()}/{serviceResponse.Identifier}",
                    (SAPServerConfigurationPut)null);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Update connection details at Account Level
        /// </summary>
        /// <param name="sapServerPut"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("sap/update")]
        [ValidateAccountAndUserAttribute]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.ManageInfra)]
        public async Task<IHttpActionResult> PUT([FromBody] SAPServerConfigurationPut sapServerPut)
        {
            // Web API routes this by [HttpPost] and the route, so the method name PUT has no
            // effect.
            var serviceResponse = await _sapService.UpdateSAPAdmin(sapServerPut);
            return GetResponse(serviceResponse);
        }


        /// <summary>
        /// Update connection details for a SAP at team space level
        /// </summary>
        /// <param name="sapServerPut"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("teamspaces/{teamspaceid}/SAP/update")]
        [ValidateAccountAndUserAttribute]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.ManageInfra)]
        public async Task<IHttpActionResult> PUT([FromUri] Guid teamSpaceId,[FromBody] SAPServerConfigurationPut sapServerPut)
        {
            // Route values bind without regard to case, so {teamspaceid} fills teamSpaceId.
            var serviceResponse = await _sapService.UpdateSAPRunner(teamSpaceId, sapServerPut);
            return GetResponse(serviceResponse);
        }


        /// <summary>
        /// List of connection for a team space
        /// </summary>
        /// <param name="teamSpaceId"></param>
        /// <param name="odataQueryOptions"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("teamspaces/{teamspaceid}/sap")]
        [ValidateOdataQuery]
        [ValidateModel]
        [ValidateAccountAndUserAttribute]
        [FinxAuthorization(EnumAuthorization.ManageRunner)]
        public async Task<IHttpActionResult> GetSAPTeamSpaceRunner([FromUri]Guid teamSpaceId, ODataQueryOptions<SAPServerConfigurationGetAll> odataQueryOptions)
        {
            // Reads need ManageRunner, while create, update and delete need ManageInfra.
            var serviceResponse = await _sapService.GetSAPTeamSpaceRunner(odataQueryOptions, teamSpaceId);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Get connection details using the connection name at the team space level
        /// </summary>
        /// <param name="SAPIdentifier"></param>
        /// <param name="teamspaceid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("teamspaces/{teamspaceid}/SAP/{SAPIdentifier}")]
        [ValidateAccountAndUserAttribute]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.ManageRunner)]
        public async Task<IHttpActionResult> GetByConnectionNameSAPRunner([FromUri] Guid teamSpaceId, [FromUri] String SAPIdentifier)
        {
            var serviceResponse = await _sapService.GetByConnectionNameSAPRunner(SAPIdentifier, teamSpaceId);
            return GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("sap/delete")]
        [ValidateAccountAndUserAttribute]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.ManageInfra)]
        /// <summary>
        /// delete connections at account admin level
        /// </summary>
        /// <param name="SAPIdentifier"></param>
        /// <returns></returns>
        public async Task<IHttpActionResult> Delete([FromBody] String[] SAPIdentifier)
        {
            // The identifiers come from the request body as an array, so one POST can remove
            // several connections.
            var serviceResponse = await _sapService.Delete(SAPIdentifier);
            return GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("teamspaces/{teamspaceid}/sap/delete")]
        [ValidateAccountAndUserAttribute]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.ManageInfra)]
        /// <summary>
        /// Delete connections at a Team Space level
        /// </summary>
        /// <param name="SAPIdentifiers"></param>
        /// <param name="teamSpaceId"></param>
        /// <returns></returns>
        public async Task<IHttpActionResult> DeleteAtTeamSpace([FromUri]Guid teamSpaceId, string[] SAPIdentifiers)
        {
            // No [FromBody] is needed here because Web API binds array parameters from the body by
            // default.
            var serviceResponse = await _sapService.DeleteAtteamSpace(teamSpaceId,SAPIdentifiers);
            return GetResponse(serviceResponse);
        }
    }
}
