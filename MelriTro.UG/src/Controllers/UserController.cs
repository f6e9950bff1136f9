/*
 * Exposes HTTP endpoints for user accounts: username checks, personal info, creating and updating
 * users, permission and group membership, admin page details, locale lookup and directory
 * searches. Each action logs "Entering", makes one awaited service call, logs "Exiting" and hands
 * the service result to the inherited GetResponse to build the HTTP reply. Before a body runs, its
 * attributes apply: FinxAuthorization names the permission an action needs, and most actions also
 * carry ValidateAccountAndUser, with model validators on create and update. Actions that work on
 * the caller's own data read the user or tenant id from the shared FinxContext rather than from
 * the request. Directory lookups go to userDirectoryService, the locale lookup goes to
 * localeService, and everything else goes to UserService.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.Extensions.Logging;
using MelriTro.Auth;
using MelriTro.DAL;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using static System.String;

namespace MelriTro.UG.Controllers
{
    /// <summary>
    /// Every route below is appended to this prefix, so checkUsername is served at
    /// api/v1/ug/users/checkUsername. The two Post overloads are told apart only by their route
    /// templates, "" and "{id}/update", so changing either template can make them clash.
    /// </summary>
    [RoutePrefix("api/v1/ug/users")]
    public class UserController : FinxApiController
    {
        #region Constructor Injection

        /// <summary>
        /// Used only by the three directory actions near the end: GetLdapUserList,
        /// GetLdapUserDetails and CheckLdapUserDetils.
        /// </summary>
        private readonly IUserDirectoryService userDirectoryService;

        /// <summary>
        /// The null initializer is always replaced in the constructor, and readonly keeps the
        /// instance fixed for the controller's lifetime. Almost every action delegates to this
        /// service.
        /// </summary>
        private readonly IUserService UserService = null;

        /// <summary>
        /// The same instance is passed to the base constructor, so this controller and its base
        /// read one context. Here it supplies LoggedInUserId and TenantId.
        /// </summary>
        private readonly FinxContext finxContext = null;

        /// <summary>
        /// Read only by GetLocaleById.
        /// </summary>
        private readonly ILocaleService localeService = null;

        /// <summary>
        /// Each action writes a debug entry on entry and on exit, so a missing "Exiting" line shows
        /// that the awaited call or a validation check threw.
        /// </summary>
        private readonly ILogger<UserController> logger = null;

        /// <summary>
        /// Each dependency is stored once and shared by all actions handled by this controller
        /// instance.
        /// </summary>
        public UserController(IUserService UserService, FinxContext finxContext, ILogger<UserController> logger, ILocaleService localeService, IUserDirectoryService userDirectoryService)
            : base(finxContext)
        {
            // The this. qualifier is required here because the parameter has exactly the same name
            // as the field.
            this.UserService = UserService;
            this.finxContext = finxContext;
            this.localeService = localeService;
            this.logger = logger;
            this.userDirectoryService = userDirectoryService;
        }

        #endregion Constructor Injection

        #region Other user license rules

        /// <summary>
        /// Checks a username sent in the request body. It requires ViewUserDetails, unlike the
        /// other user-management actions, which require CreateUpdateUser.
        /// </summary>
        [HttpPost]
        [Route("checkUsername")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ViewUserDetails)]

        public async Task<IHttpActionResult> HeadCallForUserName([FromBody] ValidUsername validUsername)
        {
            logger.LogDebug("Entering");
            // Only the Username property of the body is forwarded. What the response reports about
            // that name is decided by the service.
            var result = await UserService.Head(validUsername.Username);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        #endregion Other user license rules

        #region Personal Info

        /// <summary>
        /// Gets information about the logged-in user. Information includes, Name, email and other information.
        /// </summary>
        [HttpGet]
        [Route("myPersonalInfo")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ModifyOwnInfo)]
        public async Task<IHttpActionResult> GetMyInfo()
        {
            logger.LogDebug("Entering");
            // LoggedInUserId is nullable, and reading .Value throws InvalidOperationException when
            // the context holds no user id. This action therefore only returns data for an
            // identified caller and never takes an id from the request.
            var result = await UserService.GetById(finxContext.LoggedInUserId.Value);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        ///  Updates the personal info of the logged-in user.
        /// </summary>
        [HttpPost]
        [Route("myPersonalInfo/update")]
        [ValidateAccountAndUser]
        [DataModelValidator("users", nameof(UpdatePersonalUserModel))]
        [FinxAuthorization(EnumAuthorization.ModifyOwnInfo)]

        public async Task<IHttpActionResult> UpdateMyPersonalInfo([FromBody] UpdatePersonalUserModel user)
        {
            logger.LogDebug("Entering");
            // The target id comes from the context, not from the body, so this route can only
            // change the caller's own record. DataModelValidator checks the body against the
            // "users" UpdatePersonalUserModel definition before this line runs.
            var serviceResponse = await UserService.UpdatePersonalInfo(user, finxContext.LoggedInUserId.Value);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Updates an existing user.
        /// </summary>
        [HttpPost]
        [Route("{id}/update")]
        [ValidateAccountAndUser]
        [DataModelValidator("users", nameof(UpdateUserModel))]

        [FinxAuthorization(EnumAuthorization.CreateUpdateUser)]
        public async Task<IHttpActionResult> Post([FromBody] UpdateUserModel user, Guid id)
        {
            logger.LogDebug("Entering");
            // Unlike UpdateMyPersonalInfo, the target user comes from the {id} URL segment. Any
            // user can therefore be updated by a caller holding CreateUpdateUser.
            var serviceResponse = await UserService.UpdateUser(user, id);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        #endregion Personal Info

        #region Admin APIs

        /// <summary>
        ///  Create a new user or service account depend upon model property.
        /// </summary>
        /// <remarks>
        ///  To create a new user, please check CreateUserModel.
        ///  To create a service account, please check ServiceAccountModel.
        /// </remarks>
        [HttpPost]
        [Route("")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.CreateUpdateUser)]

        public async Task<IHttpActionResult> Post([FromBody] CreateUserModel user)
        {
            logger.LogDebug("Entering");
            // ValidateModel runs first, so this call receives only a body that passed model
            // validation. The same model covers both ordinary users and service accounts, and the
            // service chooses between them.
            var serviceResponse = await UserService.CreateUser(user);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Get a user by user name
        /// </summary>
        [HttpGet]
        [Route("username/{userName}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CreateUpdateUser)]
        public async Task<IHttpActionResult> Get(string userName)
        {
            logger.LogDebug("Entering");
            // The user name is taken from the last URL segment, as in username/jdoe, and passed
            // unchanged to the service.
            var result = await UserService.GetByName(userName);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// Get a users on permssion
        /// </summary>
        [HttpGet]
        [Route("{permissionName}/permissions")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ViewUserDetails)]
        public async Task<IHttpActionResult> GetUsersForAPermission([FromUri] string permissionName)
        {
            logger.LogDebug("Entering");
            // Given a string, Enum.IsDefined matches member names exactly and case-sensitively.
            // "CreateUpdateUser" passes, while "createupdateuser" or "1" fails and throws
            // FinxException with code INVALID_PERMISSION_NAME. As a result, the service only ever
            // sees an exact permission name, and "Exiting" is not logged for a rejected name.
            if (!Enum.IsDefined(typeof(EnumAuthorization), permissionName))
            {
                throw new FinxException("INVALID_PERMISSION_NAME", "Permission is invalid");
            }
            var serviceResponse = await UserService.GetUsersForPermission(permissionName);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Gets the user profile of the logged in users
        /// </summary>
        /// <returns>User Profile</returns>
        [HttpGet]
        [Route("userprofile")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.AccessMyAccount)]
        public async Task<IHttpActionResult> GetMySettings()
        {
            logger.LogDebug("Entering");
            // No id is passed, so which profile is returned is decided inside the service.
            var serviceResponse = await UserService.GetMySettings();
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Gets the locale given the id supplied
        /// </summary>
        [HttpGet]
        [Route("{localeid}/locale")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.AccessMyAccount)]
        public async Task<IHttpActionResult> GetLocaleById([FromUri] int localeId)
        {
            logger.LogDebug("Entering");
            // The route segment is named {localeid} while the parameter is localeId. Web API
            // matches route values to parameters regardless of case, so the segment still binds as
            // an int.
            var serviceResponse = await localeService.GetById(localeId);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Update the flag that a particular team space is marked as default
        /// </summary>
        [HttpPost]
        [Route("teamspace/default")]
        [FinxAuthorization(EnumAuthorization.AccessMyAccount)]
        public async Task<IHttpActionResult> MarkTeamspaceAsDefault([FromBody] Guid newDefaultTeamspaceId)
        {
            logger.LogDebug("Entering");
            // The body is a single Guid rather than an object, so the client sends a bare JSON
            // string holding the teamspace id.
            var serviceResponse = await UserService.MakeTeamspaceAsDefault(newDefaultTeamspaceId);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Gets Licences Summary And Applications For Users
        /// </summary>
        [HttpPost]
        [Route("summary")]
        [ValidateAccountAndUser]

        [FinxAuthorization(EnumAuthorization.CreateUpdateUser)]
        public async Task<IHttpActionResult> GetUserLicensesAndAppSummary([FromBody] Guid[] userIds)
        {
            logger.LogDebug("Entering");
            // The whole id array from the body is passed in one call, so one request returns the
            // summary for every listed user.
            var serviceResponse = await UserService.GetUserLicensesAndAppSummary(userIds);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Removes one user, taken from the URL, from each group whose id is listed in the body.
        /// Note that the service expects the group ids first and the user id second.
        /// </summary>
        [HttpPost]
        [Route("Groups/{userId}/delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CreateUpdateUser)]

        public async Task<IHttpActionResult> DeleteUsersFromAGroup([FromUri] Guid userId, [FromBody] Guid[] groupIds)
        {
            logger.LogDebug("Entering");
            var serviceResponse = await UserService.DeleteGroupsToUser(groupIds, userId);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CreateUpdateUser)]

        public async Task<IHttpActionResult> DeleteUsers([FromBody] Guid[] userIds)
        {
            logger.LogDebug("Entering");
            // The entire array is deleted in one service call. The result is wrapped by
            // GetResponse in the same way as every other action's result.
            var dictReturn = await UserService.DeleteAllUserWithGuids(userIds);
            logger.LogDebug("Exiting");
            return GetResponse(dictReturn);
        }

        /// <summary>
        /// Assigns the user named in the URL to groups across teamspaces. The body array and the
        /// user id go to the service together in a single call.
        /// </summary>
        [HttpPost]
        [Route("{UserId}/teamspace/update")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.CreateUpdateUser)]

        public async Task<IHttpActionResult> AddUserToMultipleGroups([FromBody] TeamspaceGroupsModel[] teamspaceGroupModels, [FromUri] Guid UserId)
        {
            logger.LogDebug("Entering");
            var result = await UserService.AddUserToMultipleGroups(teamspaceGroupModels, UserId);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// Retrieves the full list of available groups per teamspace for the given user with assigned rights.
        /// </summary>
        /// <param name="UserId">User Id</param>
        /// <returns>
        ///     Success: the Group Collection with Data Source > Id, Name, Description, Enable Edit, Granted and Expiry Date
        ///     Error: Error Code
        /// </returns>
        [HttpGet]
        [Route("{UserId}/Teamspace/Groups")]
        [FinxAuthorization(EnumAuthorization.CreateUpdateUser)]
        [ValidateAccountAndUser]
        public async Task<IHttpActionResult> GetUserGroupsForTeamspace([FromUri] Guid UserId)
        {
            logger.LogDebug("Entering");
            // The service gathers the groups for the user across teamspaces, together with the
            // rights that user has been granted.
            var serviceResponse = await UserService.GetAssignedGroupsBasedOnTeamspaceForAUser(UserId);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Gets the admin users and admin page details
        /// </summary>
        /// <returns>
        ///     Success: Admin page details
        ///     Error: Error Code
        /// </returns>
        [HttpGet]
        [Route("getAdminUsersAndDetails")]
        [FinxAuthorization(EnumAuthorization.CreateUpdateUser)]
        [ValidateAccountAndUser]
        public async Task<IHttpActionResult> GetAdminUsersAndDetail()
        {
            logger.LogDebug("Entering");
            // Takes no input, so the data returned depends only on the service and the request's
            // context.
            var serviceResponse = await UserService.GetAdminUsersAndDetail();
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Updates the admin users and admin page details
        /// </summary>
        /// <param name="UpdateAdminDetails">update model</param>
        /// <returns>
        ///     Success: Success
        ///     Error: Error Code
        /// </returns>
        [HttpPost]
        [Route("updateAdminUsersAndDetails/update")]
        [FinxAuthorization(EnumAuthorization.CreateUpdateUser)]
        [ValidateAccountAndUser]
        public async Task<IHttpActionResult> UpdateAdminUsersAndDetail([FromBody] UpdateAdminDetails UpdateAdminDetails)
        {
            logger.LogDebug("Entering");
            // The body model goes to the service unchanged, and the reply reports success or an
            // error code.
            var serviceResponse = await UserService.UpdateAdminUsersAndDetail(UpdateAdminDetails);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Get the user Name and Email
        /// </summary>
        /// <returns>
        ///     Success: list of user name and Email
        ///     Error: Error Code
        /// </returns>
        [HttpPost]
        [Route("getLdapUsers")]
        [FinxAuthorization(EnumAuthorization.CreateUpdateUser)]
        [ValidateAccountAndUser]
        public async Task<IHttpActionResult> GetLdapUserList([FromBody] UserModelLdap userModel)
        {
            logger.LogDebug("Entering");
            // Only UserName is forwarded, so any Email in the body is ignored here. The same fixed
            // false flag is passed in all three directory calls in this controller.
            var serviceResponse = await userDirectoryService.GetLdapUserList(userModel.UserName, false);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Get the user details
        /// </summary>
        /// <returns>
        ///     Success: username and email, displayname, firstname, lastname, phone
        ///     Error: Error Code
        /// </returns>
        [HttpPost]
        [Route("getLdapUserDetails")]
        [FinxAuthorization(EnumAuthorization.CreateUpdateUser)]
        [ValidateAccountAndUser]
        public async Task<IHttpActionResult> GetLdapUserDetails([FromBody] UserModelLdap userModel)
        {
            logger.LogDebug("Entering");
            // Unlike GetLdapUserList, both the user name and the email from the body are passed to
            // the directory lookup.
            var serviceResponse = await userDirectoryService.FetchLdapUserDetails(userModel.UserName, userModel.Email, false);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Check the user is present
        /// </summary>
        /// <returns>
        ///     Success: true or false
        ///     Error: Error Code
        /// </returns>
        [HttpPost]
        [Route("checkLdapUserDetails")]
        [FinxAuthorization(EnumAuthorization.CreateUpdateUser)]
        [ValidateAccountAndUser]
        public async Task<IHttpActionResult> CheckLdapUserDetils([FromBody] UserModelLdap userDetails)
        {
            logger.LogDebug("Entering");
            // The whole model is passed to the service rather than selected fields, with the same
            // false flag as the other directory calls.
            var serviceResponse = await userDirectoryService.CheckLdapUserDetails(userDetails, false);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Gets all user in team space based on permission
        /// </summary>
        [HttpGet]
        [Route("Teamspace/{teampaceID}/UserOnTeamspace")]
        [FinxAuthorization(EnumAuthorization.ModifyOwnInfo)]
        [ValidateAccountAndUser]
        public async Task<IHttpActionResult> GetUsersofTeamspace([FromUri] Guid teampaceID)
        {
            logger.LogDebug("Entering");
            // The tenant comes from the context and the teamspace comes from the URL. The explicit
            // cast to Guid means a tenant id must be set on the context for this action to reach
            // the service.
            var serviceResponse = await UserService.GetUsersOfTeamSpace((Guid)finxContext.TenantId, teampaceID);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }
        #endregion Admin APIs

    }
}
