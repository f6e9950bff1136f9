/*
 * Decides whether the logged-in user may use bulk reassignment. It reads a tenant-level setting
 * that names the authorization level guarding the feature. When that setting is absent or names no
 * EnumAuthorization member, it falls back to CanUseBulkReassignment. It then asks the
 * authorization service whether the user holds that level and returns the answer as the response
 * result.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.Auth;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.UG.Services
{
    public class BulkReassignmentService : IBulkReassignmentService
    {
        private readonly ILogger<BulkReassignmentService> logger;
        private readonly IUserService userService = null;

        private readonly IApplicationDefaultsService ApplicationDefaultsService = null;
        private readonly IAuthorizationService authorizationService = null;
        #region Constructor
        public BulkReassignmentService(IUserService userService, IApplicationDefaultsService ApplicationDefaultsService, IAuthorizationService authorizationService, ILogger<BulkReassignmentService> logger)
        {
            this.logger = logger;
            this.userService = userService;
            this.ApplicationDefaultsService = ApplicationDefaultsService;
            this.authorizationService = authorizationService;

        }

        #endregion
        /// <summary>
        /// LoggedInUserId, TenantId and TeamspaceId must all have values, since reading .Value on
        /// an empty nullable throws InvalidOperationException.
        /// </summary>
        public async Task<ServiceResponse<bool>> IsBulkReassignmentAccessible(FinxContext finxContext)
        {
            var result = new ServiceResponse<bool>();
            var logedInUser = await userService.GetById(finxContext.LoggedInUserId.Value);
            var applicationDefaults = await ApplicationDefaultsService.GetGlobalApplicationDefaultByKey((byte)EnumGlobalApplicationDefaults.Admin, (byte)enumApplicationDefaultTypes.RoleSettings, finxContext.TenantId.Value, "BulkReassignmentPermissionSets");
            string keyValue = string.Empty;
            // Enum.IsDefined with a string matches member names exactly and case-sensitively, so a
            // lowercase or numeric setting falls back to the default; this check also keeps
            // Enum.Parse below from throwing.
            if (applicationDefaults.Result != null && Enum.IsDefined(typeof(EnumAuthorization), applicationDefaults.Result.KeyValue))
            {
                keyValue = applicationDefaults.Result.KeyValue;
            }
            else
            {
                keyValue = Enum.GetName(typeof(EnumAuthorization), EnumAuthorization.CanUseBulkReassignment);
            }
            var authlevel = (EnumAuthorization)Enum.Parse(typeof(EnumAuthorization), keyValue);
            // The user name comes from the record loaded above, and the chosen level is passed as
            // its integer value.
            var userAuthCheck = authorizationService.CheckPermission(logedInUser.Result.UserName, finxContext.TenantId.Value, finxContext.TeamspaceId.Value, finxContext.LoggedInUserId.Value, (int)authlevel);
            // The status is SUCCESS whether or not permission was granted, so callers must read
            // Result for the answer.
            result.ResponseStatus = ResponseStatus.SUCCESS;
            result.Result = userAuthCheck;
            return result;
        }



    }

}
