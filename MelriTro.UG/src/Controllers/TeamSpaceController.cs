/*
 * Exposes teamspace operations under api/v1/ug/Teamspaces: create and update, lookup by id, admins
 * for a set of teamspaces, the caller's own teamspaces, teamspaces with their groups, names, and a
 * validate and delete pair. Each action awaits one ITeamSpaceService call and passes its
 * ServiceResponse to GetResponse, and most bracket that call in debug logs. Authorization differs
 * per action through the FinxAuthorization value each one carries.
 */
using System.Security.Permissions;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Logging;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using System;
using MelriTro.Shared;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;

namespace MelriTro.UG.Controllers
{
    [RoutePrefix("api/v1/ug/Teamspaces")]
    [ValidateAccountAndUser]
    public class TeamSpaceController : FinxApiController
    {
        private readonly ILogger<TeamSpaceController> _logger;


        private readonly ITeamSpaceService _teamSpaceService = null;
        private readonly FinxContext finxContext = null;
        public TeamSpaceController(ITeamSpaceService UGTeamSpace, FinxContext finxContext, ILogger<TeamSpaceController> logger) : base(finxContext)
        {
            this._teamSpaceService = UGTeamSpace;
            this.finxContext = finxContext;
            _logger = logger;
        }

        /// <summary>
        /// Creation and update share the same model, DataModelValidator arguments and
        /// CreateTeamspace authorization value, and only update adds ValidateModel.
        /// </summary>
        [HttpPost, Route("")]
        [FinxAuthorization(EnumAuthorization.CreateTeamspace)]
        [DataModelValidator("teamspaces", "BaseTeamspace_Model")]
        public async Task<IHttpActionResult> Post([FromBody] BaseTeamspace_Model baseteamSpace_Model)
        {
            _logger.LogDebug("Entering");
            ServiceResponse<TeamSpaceModel> serviceResponse = await _teamSpaceService.Create(baseteamSpace_Model);
            _logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }


        /// <summary>
        /// The id binds from the route template and the changes from the body. The response carries
        /// TeamspaceAndAdminUserDetails rather than the TeamSpaceModel that create returns.
        /// </summary>
        [HttpPost, Route("{teamSpaceId}/update")]
        [FinxAuthorization(EnumAuthorization.CreateTeamspace)]
        [DataModelValidator("teamspaces", "BaseTeamspace_Model")]
        [ValidateModel]
        public async Task<IHttpActionResult> updateTeamspace([FromBody] BaseTeamspace_Model baseTeamSpace_Model, Guid teamSpaceId)
        {
            _logger.LogDebug("Entering");
            ServiceResponse<TeamspaceAndAdminUserDetails> serviceResponse = await _teamSpaceService.Update(baseTeamSpace_Model, teamSpaceId);
            _logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Literal routes such as names, MyTeamspaces and TeamspacesAndGroups take precedence over
        /// this {teamSpaceId} template, so they never bind here.
        /// </summary>
        [HttpGet, Route("{teamSpaceId}")]
        [FinxAuthorization(EnumAuthorization.ViewOnlyAssociatedTeamspaces)]
        public async Task<IHttpActionResult> Get([FromUri] Guid teamSpaceId)
        {
            _logger.LogDebug("Entering");
            var serviceResponse = await _teamSpaceService.GetById(teamSpaceId);
            _logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Reading admins is a POST so that many teamspace ids can be sent in the body. Its
        /// authorization also passes DataSourceType.WildCard alongside the view permission.
        /// </summary>
        [HttpPost, Route("admins")]
        [FinxAuthorization(EnumAuthorization.ViewOnlyAssociatedTeamspaces, DataSourceType.WildCard)]
        [ValidateAccountAndUser]
        public async Task<IHttpActionResult> GetAppAdmins([FromBody] Guid[] teamspaceIds)
        {
            _logger.LogDebug("Entering");
            var serviceResponse = await _teamSpaceService.GetAppAdminsForAppByAppId(teamspaceIds);
            _logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        [HttpGet, Route("MyTeamspaces")]
        [FinxAuthorization(EnumAuthorization.ViewCurrentUser)]
        [ValidateAccountAndUser]
        public async Task<IHttpActionResult> GetMyTeamspaces()
        {
            _logger.LogDebug("Entering");
            // The user comes from the request context, not from the URL, so a caller only asks for
            // their own teamspaces. Reading .Value on the nullable id throws
            // InvalidOperationException when no logged-in user is set.
            var userId = finxContext.LoggedInUserId.Value;
            var serviceResponse = await _teamSpaceService.GetTeamspacesForUser(userId);
            _logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        [HttpGet, Route("TeamspacesAndGroups")]
        [FinxAuthorization(EnumAuthorization.EditUser)]
        [ValidateAccountAndUser]
        public async Task<IHttpActionResult> GetTeamspacesAndGroups()
        {
            _logger.LogDebug("Entering");
            var serviceResponse = await _teamSpaceService.GetAllTeamspaceAndrespectiveGroups();
            _logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Validation and deletion take the same id array and the same DeleteTeamspace value, so a
        /// client can check a set of teamspaces before deleting it. Neither action writes debug
        /// logs.
        /// </summary>
        [HttpPost]
        [Route("delete/validate")]
        [FinxAuthorization(EnumAuthorization.DeleteTeamspace)]
        public async Task<IHttpActionResult> ValidateDeleteItem([FromBody] Guid[] TeamSpaceIds)
        {
            var Result = await _teamSpaceService.ValidateDeleteItemAsync(TeamSpaceIds);
            return GetResponse(Result);
        }

        [HttpPost]
        [Route("delete")]
        [FinxAuthorization(EnumAuthorization.DeleteTeamspace)]
        public async Task<IHttpActionResult> DeleteTeampsaces([FromBody] Guid[] TeamSpaceIds)
        {
            var Result = await _teamSpaceService.DeleteTeampsaces(TeamSpaceIds);
            return GetResponse(Result);
        }

        [HttpGet, Route("names")]
        [FinxAuthorization(EnumAuthorization.ViewUser)]
        [ValidateAccountAndUser]
        public async Task<IHttpActionResult> GetTeampsaceNames()
        {
            var Result = await _teamSpaceService.GetTeamspaceNames();
            return GetResponse(Result);
        }
    }
}
