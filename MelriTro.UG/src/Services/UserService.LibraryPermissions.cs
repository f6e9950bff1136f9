/*
 * Builds the current user's permissions and roles for libraries. Libraries are read from
 * libraryRepository and scoped by the tenant in finxContext. Each library's SSID is then handed to
 * userRepository, which returns permission rows carrying a Mask. Each boolean flag on the result
 * is set from those rows by exact Mask equality. Both methods wrap their result or a validation
 * error in a ServiceResponse. They read TenantId and LoggedInUserId from finxContext through
 * .Value, so these must be set, or an InvalidOperationException is thrown.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;


namespace MelriTro.UG.Services
{
    public partial class UserService : IUserService
    {
        /// <summary>
        /// Returns the Library permisions for current User, based on the permissions at Workspace and user groups
        /// </summary>
        /// <param name="libraryId"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<SolutionPermissionModel>> GetLibraryAppPermissions(Guid libraryId)
        {

            logger.LogDebug("Entering");
            ServiceResponse<SolutionPermissionModel> response = new ServiceResponse<SolutionPermissionModel>();
                        

            //1. Get library details from Library Repository
            var solutionObject = await libraryRepository.Get(x => x.TenantId == finxContext.TenantId.Value
                        && x.TeamspaceId == finxContext.TeamspaceId.Value
                        && x.State == (int)DisplayState.Visible
                        && x.id == libraryId)
                        .FirstOrDefaultAsync();
            // The query yields null when the id is unknown, when the library belongs to another
            // tenant or to a teamspace other than the context's, or when its State is not Visible;
            // all of these are reported as the same not-found validation error.
            if (solutionObject == null)
            {
                logger.LogDebug("Library doesn't exist in the system.");
                response.ResponseStatus = ResponseStatus.ErrorValidating;
                response.AddError("Library_NotFound", string.Format("Library {0} doesn't exist in the system.", libraryId));
                return response;
            }
            // The repository is queried by the library's SSID, not by its id, so the list holds
            // that single SSID.
            List<Guid> ids = new List<Guid>();
            ids.Add(solutionObject.SSID);

            //2. Get the permissions for user at the Tenant/teamspace level and library level
            var solutionPermissions = await userRepository.GetUserTenantAndTeamspacePermissions(ids, this.finxContext.LoggedInUserId.Value);

            SolutionPermissionModel permission = new SolutionPermissionModel();

            if (ids.Count() > 0)
            {

                // Each flag is true only if some returned row has exactly that Mask; a row whose
                // Mask combines several of these values sets none of them. If nothing matches, the
                // flags keep their defaults.
                permission.Create = solutionPermissions.Exists(x => x.Mask == 1024L);
                permission.Review = solutionPermissions.Exists(x => x.Mask == 2048L);
                permission.View = solutionPermissions.Exists(x => x.Mask == 4096L);
                permission.Abort = solutionPermissions.Exists(x => x.Mask == 8192L);
                permission.Manage = solutionPermissions.Exists(x => x.Mask == 16384L);
                permission.AccessContent = solutionPermissions.Exists(x => x.Mask == 32768L);
            }

            // A found library always gives Success, even when every flag is false.
            response.Result = permission;
            response.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Library permissions: {0} ", response.Result);
            logger.LogDebug("Exiting");

            return response;
        }

        /// <summary>
        /// Returns the Library roles (solution creator/reviewer/Owner) for current User, based on the permissions at Workspace and user groups
        /// </summary>
        /// <param name="teamspaceID"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<List<LibraryRoleModel>>> GetLibraryRolesForTeamspace(Guid teamspaceID)
        {
            logger.LogDebug("Entering");
            ServiceResponse<List<LibraryRoleModel>> response = new ServiceResponse<List<LibraryRoleModel>>();

            //1. Get user details
            var user = await userRepository.GetSingle(x => x.UserId == this.finxContext.LoggedInUserId.Value);

            //2. Check if user is valid
            if (user == null)
            {
                logger.LogDebug("User  doesn't exist in the system. Please login with a valid user.");
                response.ResponseStatus = ResponseStatus.ErrorValidating;
                response.AddError("User_NotAuthorized", string.Format("User {0} doesn't exist in the system. Please login with a valid user.", ""));
                return response;
            }
            else
            {
                List<Guid> ids = new List<Guid>();
                //3. Get all the librables for current user
                var libraries = await libraryRepository.Get(x => x.TenantId == finxContext.TenantId.Value
                        && x.TeamspaceId == teamspaceID
                        && x.State == (int)DisplayState.Visible).Select(x => x).ToListAsync();
                Dictionary<Guid, Guid> solutionIDs = new Dictionary<Guid, Guid>();
                Dictionary<Guid, string> librariesDictnary = new Dictionary<Guid, string>();


                // Dictionary.Add throws ArgumentException if two libraries share an SSID or an id,
                // so the method expects both to be unique within the teamspace.
                foreach (var library in libraries)
                {
                    ids.Add(library.SSID);
                    solutionIDs.Add(library.SSID, library.id);
                    librariesDictnary.Add(library.id, library.Name);
                }


                //4. Get all the permissions for current user for the libraries
                var solutionRoles = await userRepository.GetUserRolePermissions(ids, this.finxContext.LoggedInUserId.Value);

                List<LibraryRoleModel> librariesRoles = new List<LibraryRoleModel>();

                //5. Based on the permission result populate the LibraryRoleModel and return
                foreach (var library in solutionIDs)
                {
                    LibraryRoleModel libraryRole = new LibraryRoleModel();
                    libraryRole.LibraryId = library.Value;
                    // The name is always found, because both dictionaries are filled in the same
                    // loop for every library.
                    libraryRole.LibraryName = librariesDictnary.Where(x=> x.Key == library.Value).Select(x=>x.Value).FirstOrDefault();

                    // Matching again uses exact Mask equality with the row's SSID, so a row counts
                    // toward a role only when its Mask equals that role's value.
                    libraryRole.SolutionCreator = solutionRoles.Exists(x => x.Mask == 5120L && x.SSID == library.Key);
                    libraryRole.SolutionReviewer = solutionRoles.Exists(x => x.Mask == 6144L && x.SSID == library.Key);
                    libraryRole.Owner = solutionRoles.Exists(x => x.Mask == 61440L && x.SSID == library.Key);
                    librariesRoles.Add(libraryRole);
                }

                response.ResponseStatus = ResponseStatus.Success;
                response.Result = librariesRoles;
                logger.LogDebug("User roles for libraries: {0} ", response.Result);
            }
                logger.LogDebug("Exiting");



            return response;
        }

     
    }
}
