/*
 * Exposes group management over HTTP under api/v1/ug/groups: creating, updating and deleting
 * groups, reading a group's roles or users, and adding or removing members. Each action logs an
 * entry line, awaits one IGroupService call, logs an exit line and hands the ServiceResponse to
 * the inherited GetResponse to build the HTTP result. The actions keep no state of their own
 * beyond the injected service, context and logger. Attribute markers for account, authorization
 * and model checks sit on each action.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.Shared;
namespace MelriTro.UG.Controllers
{

    [RoutePrefix("api/v1/ug/groups")]
    public class GroupController : FinxApiController
    {
        private readonly IGroupService GroupService = null;
        private readonly FinxContext finxContext = null;
        private readonly ILogger<GroupController> logger = null;

        /// <summary>
        /// Dependencies arrive by constructor injection, and the same FinxContext is given to the
        /// FinxApiController base and also kept in a field.
        /// </summary>
        public GroupController(IGroupService GroupService, FinxContext finxContext,ILogger<GroupController> logger) : base(finxContext)
        {
            this.GroupService = GroupService;
            this.finxContext = finxContext;
            this.logger = logger;
        }

        [HttpGet, Route("{id}/roles")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EditUser)]
        public async Task<IHttpActionResult> GetGroupRoles(Guid id)
        {
            // The exit log follows the await, so a service call that throws leaves only the
            // Entering line in the debug log.
            logger.LogDebug("Entering");
            ServiceResponse<GetGroupRoleModel> result = await GroupService.GetGroupRolesById(id);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// The id comes from the URL and the new values from the JSON body, and both go to
        /// UpdateGroup, which returns the resulting group model.
        /// </summary>
        [HttpPost, Route("{id}/update")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.EditUser)]
        public async Task<IHttpActionResult> Update([FromBody] UpdateGroupModel group, [FromUri] Guid id)
        {
            logger.LogDebug("Entering");
            ServiceResponse<GetGroupModel> result = await GroupService.UpdateGroup(group, id);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// Deletion is a POST carrying an array of group ids in the body rather than an HTTP
        /// DELETE, so several groups go in one call. Its single literal segment keeps it apart from
        /// the two-segment {id} routes.
        /// </summary>
        [HttpPost, Route("delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EditUser)]
        public async Task<IHttpActionResult> DeleteMultipleGroups([FromBody] Guid[] id)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> result = await GroupService.DeleteGroups(id);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        [HttpPost, Route("")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.EditUser)]
        public async Task<IHttpActionResult> Post([FromBody] CreateGroupModel group)
        {
            
            logger.LogDebug("Entering");
            ServiceResponse<GetGroupModel> result = await GroupService.CreateGroup(group);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// Lookup is by name rather than id, and it is marked with ManageUser, unlike the other
        /// reads here, which use ViewUser.
        /// </summary>
        [HttpGet, Route("name/{GroupName}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ManageUser)]
        public async Task<IHttpActionResult> Get([FromUri] string GroupName)
        {
            logger.LogDebug("Entering");
            ServiceResponse<GetGroupModel> result = await GroupService.GetByName(GroupName, true);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        [HttpGet, Route("{groupId}/users")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ViewUser)]
        public async Task<IHttpActionResult> GetUsersInGroup([FromUri]Guid groupId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<List<UserModel>> result = await GroupService.GetUsersInGroup(groupId);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// The service takes the user ids first and the group id second, the reverse of this
        /// action's parameter order. The Guid-to-string dictionary it returns is passed on as
        /// built.
        /// </summary>
        [HttpPost, Route("{groupId}/users")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EditUser)]
        public async Task<IHttpActionResult> AddUsersToGroup([FromUri] Guid groupId, [FromBody] Guid[] userIds)
        {
            logger.LogDebug("Entering");
            ServiceResponse<Dictionary<Guid, string>> result = await GroupService.AddUsersToGroup(userIds, groupId);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// Removal mirrors AddUsersToGroup, with the same swapped argument order and dictionary
        /// result. The trailing delete segment keeps it from colliding with the POST that adds
        /// users.
        /// </summary>
        [HttpPost, Route("{groupId}/users/delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EditUser)]
        public async Task<IHttpActionResult> DeleteUsersFromGroup([FromUri] Guid groupId, [FromBody] Guid[] userId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<Dictionary<Guid, string>> result = await GroupService.DeleteUsersFromGroup(userId, groupId);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }
        /// <summary>
        /// Under attribute routing precedence, the literal systemrunner segment outranks the
        /// {groupId} parameter, so this GET is not taken for GetUsersInGroup.
        /// </summary>
        [HttpGet, Route("systemrunner/users")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ViewUser)]
        public async Task<IHttpActionResult> GetSystemPostRunnerUsers()
        {
            logger.LogDebug("Entering");
            ServiceResponse<List<UsersForPermission>> result = await GroupService.GetSystemPostRunners();
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }
    }
}
