using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using MelriTro.Shared;
using Microsoft.Extensions.Logging;
using System;

namespace MelriTro.UG.Controllers
{
    /// <summary>
    /// All actions share this prefix; GetRoles and GetUsersForRole both find users by role name but
    /// sit behind different authorization levels, Users and READ.
    /// </summary>
    [RoutePrefix("api/v1/ug/roles")]
    public class RolesController : FinxApiController
    {
        private readonly IRolesService RoleService = null;
        private readonly FinxContext finxContext = null;
        private readonly ILogger<RolesController> logger = null;
        private readonly IUserService userService = null;
        /// <summary>
        /// The context is passed to the base controller and also kept here.
        /// </summary>
        public RolesController(IRolesService RoleService, IUserService userService, FinxContext finxContext, ILogger<RolesController> logger) : base(finxContext)
        {
            this.RoleService = RoleService;
            this.finxContext = finxContext;
            this.userService = userService;
            this.logger = logger;
        }

        /// <summary>
        /// Should return all roles relevant to the UG
        /// </summary>
        [HttpGet]
        [RouteAttribute("")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.READ)]
        public async Task<IHttpActionResult> Get()
        {
            logger.LogDebug("RolesController Get method Started.");
            // The result is passed to GetResponse without any filtering here.
            ServiceResponse<List<RoleModel>> result = await RoleService.GetAllRoles();
            logger.LogDebug("RolesController Get method completed.");
            return GetResponse(result);
        }

        /// <summary>
        /// GetRoles for role and user validation
        /// </summary>
        [HttpGet]
        [Route("{roleDesc}/users")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Users)]
        public async Task<IHttpActionResult> GetRoles(string roleDesc)
        {
            logger.LogDebug("RolesController GetRoles method Started.");
            // Pre-built so the failure branch has a response object to mark BadRequest; on success
            // it is replaced by the user service's result.
            ServiceResponse<List<UsersForRoleDefModel>> result = new ServiceResponse<List<UsersForRoleDefModel>>();
            var response = await RoleService.ValidateRole(roleDesc);
            // The role is validated before any user lookup; on any status other than Success the
            // user service is never called and the caller gets BadRequest with the empty response
            // created above.
            if (response.ResponseStatus == ResponseStatus.Success)
                result = await userService.GetUsersForRoleDesc(roleDesc);
            else
                result.ResponseStatus = ResponseStatus.BadRequest;
           
            logger.LogDebug("RolesController GetRoles method completed.");
            return GetResponse(result);
        }

        /// <summary>
        /// Get functionality to fetch users with that role using the role name
        /// </summary>
        /// <param name="name"></param>
        /// <returns>list of users having that role name</returns>
        [HttpGet]
        [Route("getusersbyrolename/{name}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.READ)]
        public async Task<IHttpActionResult> GetUsersForRole([FromUri] string name)
        {
            
            // Unlike GetRoles, this path does no role validation first, so an unknown name is left
            // to the service to handle.
            ServiceResponse<List<UsersForRoleModel>> serviceResponse =  await RoleService.GetUsersForRoles(name);
            return GetResponse(serviceResponse);

        }


        /// <summary>
        /// Get functionality to fetch users  associated with role for given library.
        /// </summary>
        /// <returns>list of users having that role in given library.</returns>
        [HttpGet]
        [Route("{name}/Library/{storeId}/users")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Users)]
        public async Task<IHttpActionResult> GetUserRolesbyNameOnLibrary([FromUri] string name, [FromUri] Guid storeId)
        {
            // The Guid parameters make Web API reject a storeId segment that does not parse as a
            // Guid before this method runs, so the service only receives parsed values.
            ServiceResponse<List<UsersForRoleModel>> serviceResponse = await RoleService.GetUserbyRolesOnLibrary(name, storeId);
            return GetResponse(serviceResponse);
        }


        /// <summary>
        /// Get functionality to fetch users  associated with role for given Solution..
        /// fetches library's owned solutions only.
        /// </summary>
        /// <returns>list of users having that role in given Solution.</returns>
        [HttpGet]
        [Route("{name}/Library/{storeid}/Solution/{id}/users")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Users)]
        public async Task<IHttpActionResult> GetUserRolesbyNameOnSolution([FromUri] string name, [FromUri] Guid storeid, [FromUri] Guid id)
        {
            // Both storeid and id are passed on; the summary above says only solutions owned by
            // that library are returned.
            ServiceResponse<List<UsersForRoleModel>> serviceResponse = await RoleService.GetUserbyRolesOnSolution(name, storeid, id);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Get functionality to fetch users  associated with role for given teamspace.
        /// </summary>
        /// <returns>list of users having that role in given teamspace.</returns>
        [HttpGet]
        [Route("{name}/Library/{storeId}/users/{teamspaceId}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Users)]
        public async Task<IHttpActionResult> GetUserbyRolesOnLibraryForSpecificTeamspace([FromUri] string name, [FromUri] Guid storeId, [FromUri] Guid teamspaceId)
        {
            // The route differs from the library-wide one only by the trailing teamspaceId
            // segment, so changing either template can make the two overlap.
            ServiceResponse<List<UsersForRoleModel>> serviceResponse = await RoleService.GetUserbyRolesOnLibraryForSpecificTeamspace(name, storeId, teamspaceId); 
            return GetResponse(serviceResponse);
        }
    }
}
