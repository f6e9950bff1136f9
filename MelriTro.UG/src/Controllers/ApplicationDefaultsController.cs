/*
 * Exposes HTTP endpoints under api/v1/ug for reading and changing application defaults at
 * teamspace, tenant and global level. It also covers owner-level settings for authorization
 * fields, system usage, development proficiency level, run and design preferences, workflow keys
 * and manage links. Each action follows the same path: attributes check account, user and the
 * required permission (and model state on most actions) before the body runs. Some actions then
 * check that byte route values name members of EnumResource or EnumKeyCategory. Each action awaits
 * exactly one call on the injected defaults service and hands its result to the inherited
 * GetResponse. The controller keeps only its three injected dependencies, and tenant-scoped
 * actions take the tenant id from the request's FinxContext rather than from the route.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Validators;
using MelriTro.UG.Services;

namespace MelriTro.UG.Controllers
{
    /// <summary>
    /// Application Defaults
    /// </summary>
    [RoutePrefix("api/v1/ug")]
    public class ApplicationDefaultsController : FinxApiController
    {
        /// <summary>
        /// All reads and writes go through this service and no action touches storage itself, so
        /// what happens on a missing, duplicate or unknown key is decided there rather than in this
        /// controller.
        /// </summary>
        readonly MelriTro.SharedInfra.IServices.IApplicationDefaultsService applicationDefaultService = null;

        /// <summary>
        /// Kept alongside the copy passed to the base class because the tenant-level actions read
        /// TenantId from it to scope their service calls to the caller's tenant.
        /// </summary>
        readonly FinxContext finxContext = null;
        readonly ILogger<ApplicationDefaultsController> logger = null;
        /// <summary>
        /// Dependencies arrive by injection; the same context instance is handed to
        /// FinxApiController, so the base class and this controller see one request context.
        /// </summary>
        public ApplicationDefaultsController(MelriTro.SharedInfra.IServices.IApplicationDefaultsService applicationDefaultService, FinxContext finxContext, ILogger<ApplicationDefaultsController> logger) : base(finxContext)
        {
            this.applicationDefaultService = applicationDefaultService;
            this.finxContext = finxContext;
            this.logger = logger;
        }

        /// <summary>
        /// Get team space default
        /// </summary>
        /// <param name="teamspaceid"></param>
        /// <param name="resourcetype"></param>
        /// <param name="Category"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("teamspace/{teamspaceid}/defaults/rt/{resourcetype}/{Category}")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultViewer)]
        public async Task<IHttpActionResult> Get([FromUri] Guid teamspaceid, byte resourcetype, byte Category)
        {
            logger.LogDebug("Entering");
            // The byte is widened to int before Enum.IsDefined, so only numeric values matching a
            // declared EnumResource member pass; a route value of 200, for example, is rejected
            // unless some member has that value. The check runs before the service call, so an
            // invalid request never reaches it.
            if (!Enum.IsDefined(typeof(EnumResource), (int)resourcetype))
            {
                throw new FinxException("INVALID_RESOURCE_TYPE", "Resource Type is invalid");
            }
            // Category is checked the same way against EnumKeyCategory. The resource check above
            // runs first, so a request with both values wrong reports only INVALID_RESOURCE_TYPE.
            if (!Enum.IsDefined(typeof(EnumKeyCategory), (int)Category))
            {
                throw new FinxException("INVALID_CATEGORY_TYPE", "Category Type is invalid");
            }
            // The teamspace id comes from the URI, and the validated values are passed on still as
            // bytes, not as enum values.
            var result = await applicationDefaultService.GetTeamSpaceDefault(teamspaceid, resourcetype, Category);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// Get default by global key
        /// </summary>
        /// <param name="resourcetype"></param>
        /// <param name="Category"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("tenant/defaults/rt/{resourcetype}/{Category}/Key/{Key}")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultCorpViewer)]
        public async Task<IHttpActionResult> Get(byte resourcetype, byte Category, string Key)
        {
            logger.LogDebug("Entering");
            if (!Enum.IsDefined(typeof(EnumResource), (int)resourcetype))
            {
                throw new FinxException("INVALID_RESOURCE_TYPE", "Resource Type is invalid");
            }
            if (!Enum.IsDefined(typeof(EnumKeyCategory), (int)Category))
            {
                throw new FinxException("INVALID_CATEGORY_TYPE", "Category Type is invalid");
            }
            // Unlike the teamspace read, the scope here is the caller's tenant taken from the
            // request context. The route's Key picks one entry within the given resource type and
            // category.
            var result = await applicationDefaultService.GetGlobalApplicationDefaultByKey(resourcetype, Category, (Guid)finxContext.TenantId, Key);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// Delete by Key
        /// </summary>
        /// <param name="Category"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("tenant/defaults/rt/sys/{Category}/Key/{Key}/Delete")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultAdminDelete)]
        public async Task<IHttpActionResult> DeleteByKey(byte Category, string Key)
        {
            logger.LogDebug("Entering");
            // Only the category is validated. The resource type is fixed by the literal sys
            // segment in the route and is not passed to the service at all.
            if (!Enum.IsDefined(typeof(EnumKeyCategory), (int)Category))
            {
                throw new FinxException("INVALID_CATEGORY_TYPE", "Category Type is invalid");
            }
            // The key string is passed through exactly as received from the route.
            var result = await applicationDefaultService.DeleteByKey(Category, (Guid)finxContext.TenantId, Key);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// Reset to default
        /// </summary>
        /// <param name="Category"></param>
        /// <param name="Key"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("tenant/defaults/rt/sys/{Category}/Key/{Key}/Reset")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultAdminDelete)]
        public async Task<IHttpActionResult> ResetToDefault(byte Category, string Key)
        {
            logger.LogDebug("Entering");
            if (!Enum.IsDefined(typeof(EnumKeyCategory), (int)Category))
            {
                throw new FinxException("INVALID_CATEGORY_TYPE", "Category Type is invalid");
            }
            // Shares its route shape and its DefaultAdminDelete permission with DeleteByKey; the
            // two differ only in the trailing Reset segment and the service method they call.
            var result = await applicationDefaultService.ResetToDefault(Category, (Guid)finxContext.TenantId, Key);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// Updates the setting for user
        /// </summary>
        /// <param name="updateApplicationDefaults"></param>
        /// <param name="teamspaceid"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("teamspace/{teamspaceid}/defaults/rt/user/update")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultViewer)]

        public async Task<IHttpActionResult> UpdateForUser([FromBody] MelriTro.SharedInfra.Models.UpdateApplicationDefaults[] updateApplicationDefaults, [FromUri] Guid teamspaceid)
        {
            logger.LogDebug("Entering");
            // The resource type is not read from the request but fixed to EnumResource.User and
            // cast to byte to match the service signature, so this route can only target
            // user-level defaults for the given teamspace.
            var result = await applicationDefaultService.UpdateTeamSpaceDefault(updateApplicationDefaults, teamspaceid, (byte)MelriTro.SharedInfra.Enums.EnumResource.User);
            logger.LogDebug("Exiting");
            return GetResponse(result);

        }

        /// <summary>
        /// Updates the setting for system
        /// </summary>
        /// <param name="updateApplicationDefaults"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("defaults/rt/sys/update")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultAdminModify)]
        public async Task<IHttpActionResult> UpdateForGlobal([FromBody] MelriTro.SharedInfra.Models.UpdateApplicationDefaults[] updateApplicationDefaults)
        {
            logger.LogDebug("Entering");
            // Takes the same array shape as the user update, but the resource type is pinned to
            // EnumResource.Global and no teamspace or tenant id is passed to the service.
            var result = await applicationDefaultService.UpdateGlobalDefault(updateApplicationDefaults, (byte)MelriTro.SharedInfra.Enums.EnumResource.Global);
            logger.LogDebug("Exiting");
            return GetResponse(result);

        }

        /// <summary>
        /// Updates one global entry addressed by category and key, taking a single
        /// UpdateCompanyBrandingDefaults body instead of the array used by the bulk update. The
        /// route's {Key} binds to the parameter key because Web API matches route values to
        /// parameter names without regard to case.
        /// </summary>
        [HttpPost]
        [Route("defaults/rt/sys/{Category}/key/{Key}/update")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultAdminModify)]
        public async Task<IHttpActionResult> UpdateForGlobalKey([FromBody] MelriTro.SharedInfra.Models.UpdateCompanyBrandingDefaults updateApplicationDefaults, byte Category, [FromUri] string key)
        {
            logger.LogDebug("Entering");
            if (!Enum.IsDefined(typeof(EnumKeyCategory), (int)Category))
            {
                throw new FinxException("INVALID_CATEGORY_TYPE", "Category Type is invalid");
            }
            // Category is validated above, while the resource type is fixed to Global here just as
            // in the bulk global update.
            var result = await applicationDefaultService.UpdateGlobalDefaultByKey(updateApplicationDefaults, (byte)MelriTro.SharedInfra.Enums.EnumResource.Global, Category, key);
            logger.LogDebug("Exiting");
            return GetResponse(result);

        }


        /// <summary>
        /// Read endpoint paired with the POST on the same route below; both sit under the owner
        /// permissions rather than the admin permissions used by the tenant routes.
        /// </summary>
        [HttpGet]
        [Route("defaults/authorizationfields")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultOwner)]
        public async Task<IHttpActionResult> GetDefaultsOfAuthorizationFields()
        {
            logger.LogDebug("Entering");
            var Result = await applicationDefaultService.GetDefaultsOfAuthorizationFields();
            logger.LogDebug("Exiting");
            return GetResponse(Result);
        }

        /// <summary>
        /// Shares its route with the GET above, and Web API chooses between the two by HTTP verb.
        /// </summary>
        [HttpPost]
        [Route("defaults/authorizationfields")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultOwnerModify)]
        public async Task<IHttpActionResult> AddDefaultsOfAuthorizationFields([FromBody] MelriTro.SharedInfra.Models.AddAuthorizationFieldDefault addAuthorizationFieldDefault)
        {
            logger.LogDebug("Entering");
            var Result = await applicationDefaultService.AddDefaultsOfAuthorizationField(addAuthorizationFieldDefault);
            logger.LogDebug("Exiting");
            return GetResponse(Result);
        }

        /// <summary>
        /// The id of the entry to change comes from the URI and the new values from the body, and
        /// the service receives both together.
        /// </summary>
        [HttpPost]
        [Route("defaults/authorizationfields/{authorizationfieldsId}/update")]
        [ValidateAccountAndUser]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultOwnerModify)]
        public async Task<IHttpActionResult> ChangeDefaultsOfAuthorizationFields([FromBody] MelriTro.SharedInfra.Models.UpdateAuthorizationFieldDefault addAuthorizationFieldDefault, [FromUri] int authorizationfieldsId)
        {
            logger.LogDebug("Entering");
            var Result = await applicationDefaultService.UpdateDefaultsOfAuthorizationField(addAuthorizationFieldDefault, authorizationfieldsId);
            logger.LogDebug("Exiting");
            return GetResponse(Result);
        }

        /// <summary>
        /// Takes a JSON array of ids in the body, so several entries can be removed in one request;
        /// whatever array arrives, including an empty one, is handed to the service as is.
        /// </summary>
        [HttpPost]
        [Route("defaults/authorizationfields/delete")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultOwnerModify)]
        public async Task<IHttpActionResult> DeleteDefaultsOfAuthorizationFields([FromBody] int[] deleteDefaultId)
        {
            logger.LogDebug("Entering");
            var Result = await applicationDefaultService.DeleteDefaultsOfAuthorizationField(deleteDefaultId);
            logger.LogDebug("Exiting");
            return GetResponse(Result);
        }

        /// <summary>
        /// System usage is read here and written by the POST below, which takes the same
        /// GetSystemUsage model as its body.
        /// </summary>
        [HttpGet]
        [Route("defaults/systemusage")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultOwner)]
        public async Task<IHttpActionResult> GetDefaultsOfSystemUsage()
        {
            logger.LogDebug("Entering");
            var Result = await applicationDefaultService.GetDefaultsOfSystemUsage();
            logger.LogDebug("Exiting");
            return GetResponse(Result);
        }

        [HttpPost]
        [Route("defaults/systemusage/update")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultOwnerModify)]
        public async Task<IHttpActionResult> UpdateDefaultsOfSystemUsage([FromBody] MelriTro.SharedInfra.Models.GetSystemUsage updateSystemUsage)
        {
            logger.LogDebug("Entering");
            var Result = await applicationDefaultService.UpdateDefaultsOfSystemUsage(updateSystemUsage);
            logger.LogDebug("Exiting");
            return GetResponse(Result);
        }

        /// <summary>
        /// The development proficiency level follows the same pattern: this GET reads it, and the
        /// POST on the update route below writes it from a GetdevProflevel body.
        /// </summary>
        [HttpGet]
        [Route("defaults/devprof")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultOwner)]
        public async Task<IHttpActionResult> GetDefaultsOfDevProfLevel()
        {
            logger.LogDebug("Entering");
            var Result = await applicationDefaultService.GetDefaultsOfDevProfLevel();
            logger.LogDebug("Exiting");
            return GetResponse(Result);
        }

        [HttpPost]
        [Route("defaults/devprof/update")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultOwnerModify)]
        public async Task<IHttpActionResult> UpdateDefaultsOfDevProfLevel([FromBody] MelriTro.SharedInfra.Models.GetdevProflevel updatedevprof)
        {
            // The body is forwarded straight to the service and its result returned, with no
            // checks in this action.
            var Result = await applicationDefaultService.UpdateDefaultsOfDevProfLevel(updatedevprof);
            return GetResponse(Result);
        }

        /// <summary>
        /// The route is named runpreferences, and this read calls
        /// GetDefaultsOfPreferenceAndClientFeature. The matching update below sends a
        /// GetRunPreference body to UpdateDefaultsOfRunPreference instead.
        /// </summary>
        [HttpGet]
        [Route("defaults/runpreferences")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultOwner)]
        public async Task<IHttpActionResult> GetDefaultsOfPreferenceAndClientFeature()
        {
            logger.LogDebug("Entering");
            var Result = await applicationDefaultService.GetDefaultsOfPreferenceAndClientFeature();
            logger.LogDebug("Exiting");
            return GetResponse(Result);
        }

        [HttpPost]
        [Route("defaults/runpreferences/update")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultOwnerModify)]
        public async Task<IHttpActionResult> UpdateDefaultsOfPreferenceAndClientFeature([FromBody] MelriTro.SharedInfra.Models.GetRunPreference updateRunPreference)
        {
            logger.LogDebug("Entering");
            var Result = await applicationDefaultService.UpdateDefaultsOfRunPreference(updateRunPreference);
            logger.LogDebug("Exiting");
            return GetResponse(Result);
        }

        /// <summary>
        /// Design preferences use the same GET and POST-update pairing, under DefaultOwner for
        /// reading and DefaultOwnerModify for writing.
        /// </summary>
        [HttpGet]
        [Route("defaults/designpreferences")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultOwner)]
        public async Task<IHttpActionResult> GetDefaultsOfDesignPreferences()
        {
            logger.LogDebug("Entering");
            var Result = await applicationDefaultService.GetDefaultsOfDesignPreference();
            logger.LogDebug("Exiting");
            return GetResponse(Result);
        }

        [HttpPost]
        [Route("defaults/designpreferences/update")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultOwnerModify)]
        public async Task<IHttpActionResult> UpdateDefaultsOfDesignPreferences([FromBody] MelriTro.SharedInfra.Models.GetDesignPreference updateDesignPreference)
        {
            logger.LogDebug("Entering");
            var Result = await applicationDefaultService.UpdateDefaultsOfDesignPreference(updateDesignPreference);
            logger.LogDebug("Exiting");
            return GetResponse(Result);
        }

        /// <summary>
        /// Get global defaults
        /// </summary>
        /// <param name="resourcetype"></param>
        /// <param name="Category"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("tenant/defaults/rt/{resourcetype}/{Category}")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultViewer)]
        public async Task<IHttpActionResult> Get(byte resourcetype, byte Category)
        {
            // Returns every entry for one resource type and category in the caller's tenant. It
            // shares the route prefix with the keyed read above and differs from it only in having
            // no trailing Key segments.
            logger.LogDebug("Entering");
            // The route bytes are passed to the service as EnumResource and EnumKeyCategory
            // values, and the tenant comes from the request context.
            var result = await applicationDefaultService.GetGlobalDefault((EnumResource)resourcetype, (EnumKeyCategory)Category, (Guid)finxContext.TenantId);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// Although it only reads, this action is a POST because the key name travels in the
        /// request body, sent as a JSON string rather than in the URL.
        /// </summary>
        [HttpPost]
        [Route("defaults/workflow/get")]
        [ValidateAccountAndUser]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultAdminModify)]
        public async Task<IHttpActionResult> GetDefaultsOfWorkflow([FromBody] string keyName)
        {
            logger.LogDebug("Entering");
            var Result = await applicationDefaultService.GetDefaultsOfWorkflowForKey(keyName);
            logger.LogDebug("Exiting");
            return GetResponse(Result);
        }

        /// <summary>
        /// Update, delete and create of workflow keys all take an array of
        /// ModifyApplicationDefaultWorkflowKey, so a batch of keys is handled in one service call.
        /// The operation is chosen by the route, not by anything inside the items.
        /// </summary>
        [HttpPost]
        [Route("defaults/workflow/update")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultAdminModify)]
        public async Task<IHttpActionResult> UpdateWorkflowDefaults([FromBody] MelriTro.SharedInfra.Models.ModifyApplicationDefaultWorkflowKey[] updateApplicationDefaults)
        {
            logger.LogDebug("Entering");
            var result = await applicationDefaultService.ModifyWorkflowKey(updateApplicationDefaults);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        [HttpPost]
        [Route("defaults/workflow/delete")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultAdminModify)]
        public async Task<IHttpActionResult> DeleteWorkflowDefaults([FromBody] MelriTro.SharedInfra.Models.ModifyApplicationDefaultWorkflowKey[] deleteApplicationDefaults)
        {
            logger.LogDebug("Entering");
            var result = await applicationDefaultService.DeleteWorkflowKey(deleteApplicationDefaults);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// Posting to the bare defaults/workflow route creates keys, while the update and delete
        /// routes above add a suffix segment; all three require DefaultAdminModify.
        /// </summary>
        [HttpPost]
        [Route("defaults/workflow")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultAdminModify)]
        public async Task<IHttpActionResult> CreateWorkflowDefaults([FromBody] MelriTro.SharedInfra.Models.ModifyApplicationDefaultWorkflowKey[] addApplicationDefaults)
        {
            logger.LogDebug("Entering");
            var result = await applicationDefaultService.CreateWorkflowKey(addApplicationDefaults);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// Get manage links
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("defaults/{userType}/manageLinks")]
        [ValidateAccountAndUser]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultCorpViewer)]
        public async Task<IHttpActionResult> GetUserManageLinks(byte userType)
        {
            logger.LogDebug("Entering");
            // userType is bound from the route as a byte and handed to the service directly, with
            // no enum check in this action.
            var result = await applicationDefaultService.GetUserManageLinks(userType);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        [HttpGet]
        [Route("defaults/AdminmanageLinks")]
        [ValidateAccountAndUser]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultCorpViewer)]
        public async Task<IHttpActionResult> AdminmanageLinks()
        {
            logger.LogDebug("Entering");
            // Takes no parameters, since unlike GetUserManageLinks there is no user type to
            // select. Both link reads require only DefaultCorpViewer, while the update below needs
            // DefaultAdminModify.
            var result = await applicationDefaultService.AdminManageLinks();
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }

        /// <summary>
        /// Update manageLinks
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("defaults/manageLinks/update")]
        [ValidateAccountAndUser]
        [FinxAuthorization(MelriTro.Auth.EnumAuthorization.DefaultAdminModify)]        
        public async Task<IHttpActionResult> UpdateManageLinks([FromBody] MelriTro.SharedInfra.Models.ManageLinks updateLinks)
        {          
            logger.LogDebug("Entering");
            // The whole ManageLinks body is passed to the service in one call.
            var result = await applicationDefaultService.UpdateManageLinks(updateLinks);
            logger.LogDebug("Exiting");
            return GetResponse(result);
        }
    }
}
