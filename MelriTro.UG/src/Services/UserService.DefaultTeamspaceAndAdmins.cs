/*
 * Handles three operations for the logged-in user of the current tenant: setting that user's
 * default teamspace, reading the admin teamspace with the members of its four admin role groups,
 * and rewriting those memberships along with the admin teamspace's name and description. Each
 * method builds a ServiceResponse, sets ResponseStatus and errors on early exits, and returns it
 * rather than throwing for expected failures. The two admin methods use the same four group names
 * and fetch groups through groupService, limited to the admin teamspace SSID, so what is read and
 * what is written have the same shape. The caller's identity and tenant come from finxContext
 * throughout.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.DirectoryServices;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using MelriTro.Auth;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using System.ServiceModel;
using MelriTro.SharedInfra.Enums;
using MelriTro.DAL.Entities.Constants;

namespace MelriTro.UG.Services
{
    public partial class UserService : SharedInfra.IServices.IUserService
    {
        /// <summary>
        /// Sets the caller's default teamspace behind three gates: the user row must exist, the
        /// permission check must pass for the given teamspace, and a profile row must exist. Only
        /// then is DefaultTeamspaceId overwritten and saved. The result is the profile mapped after
        /// the change, so it already carries the new id.
        /// </summary>
        public async Task<ServiceResponse<UserProfileModel>> MakeTeamspaceAsDefault(Guid teamSpaceId)
        {
            logger.LogDebug("Entering");
            var response = new ServiceResponse<UserProfileModel>();
            var teamspaceIdToCheck = teamSpaceId;
            // LoggedInUserId is nullable, and .Value throws if no user is in context, so this
            // method needs an authenticated caller.
            User user = await userRepository.GetSingle(x => x.UserId == finxContext.LoggedInUserId.Value);
            if (user == null)
            {
                logger.LogDebug("User with id {0} doesn't exist", finxContext.LoggedInUserId.Value);
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("User_NotFound", string.Format("Username doesn't exists", ""));
                logger.LogDebug("Exiting");
                return response;
            }
            // The permission passed is the string name of EnumAuthorization.TeamspaceCreation,
            // checked against the given teamspace in the current tenant.
            bool isTeamspaceAccessible = authorizationRepository.CheckPermission(user.UserName, finxContext.LoggedInUserId, teamspaceIdToCheck, finxContext.TenantId, Enum.GetName(typeof(EnumAuthorization), EnumAuthorization.TeamspaceCreation), -1);
            if (!isTeamspaceAccessible)
            {
                logger.LogDebug("User {0} with id {0} doesn't have access on app : {2} ", user.UserName, finxContext.LoggedInUserId.Value, teamSpaceId);
                // Denied access reports Error rather than NotFound, so callers can tell it apart
                // from a missing user or profile.
                response.ResponseStatus = ResponseStatus.Error;
                response.AddError("UNAUTHORIZED_ACCESS", "User : {0} does not have access to this app");
                return response;
            }

            //Updating user default app
            UserProfile userSettings = await userProfileRepository.GetSingle(x => x.UserId == finxContext.LoggedInUserId.Value);
            if (userSettings == null)
            {
                logger.LogDebug("User {0} with id {1} doesn't have a profile", user.UserName, finxContext.LoggedInUserId.Value);
                // A missing profile returns NotFound with a null result and no error entry.
                response.Result = null;
                response.ResponseStatus = ResponseStatus.NotFound;
                logger.LogDebug("Exiting");
                return response;
            }
            userSettings.DefaultTeamspaceId = teamSpaceId;
            // The save comes before mapping and setting Success, so an exception from it
            // propagates and no success response is built.
            userProfileRepository.SaveChanges();

            response.Result = UGMap.mapper.Map<UserProfile, UserProfileModel>(userSettings);
            response.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Get teamspace as default successful ,details : {0} ", response.Result);
            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Builds the admin page. It returns the admin teamspace's id, name and description, plus
        /// the users of the SystemAdministrator, EnterpriseLicenseAdmin, VisitorAuditor and
        /// ReportsAdmin groups, each mapped to UsersForRoleModel.
        /// </summary>
        public async Task<ServiceResponse<AdminPageDetails>> GetAdminUsersAndDetail()
        {
            logger.LogDebug("Entering");
            var response = new ServiceResponse<AdminPageDetails>();
            response.Result = new AdminPageDetails();

            List<UsersForRoleModel> AdminusersResponse = new List<UsersForRoleModel>();
            List<UsersForRoleModel> ULAusersResponse = new List<UsersForRoleModel>();
            List<UsersForRoleModel> VisitorusersResponse = new List<UsersForRoleModel>();
            List<UsersForRoleModel> ReportsAdminResponse = new List<UsersForRoleModel>();
            AdminPageDetails AdminPageDetails = new AdminPageDetails();

            ServiceResponse<TeamSpace> AdminTeamspace = await teamSpaceService.getAdminAppDetails();
            // Any status other than NotFound counts as found, and Result is read directly.
            if (AdminTeamspace.ResponseStatus != ResponseStatus.NotFound)
            {
                logger.LogInformation("details found : Admin TeamSpace id : {0}, Admin TeamSpace name : {1} ", AdminTeamspace.Result.TeamSpaceId, AdminTeamspace.Result.Name);
                AdminPageDetails.TeamspaceId = AdminTeamspace.Result.TeamSpaceId;
                AdminPageDetails.Name = AdminTeamspace.Result.Name;
                AdminPageDetails.Description = AdminTeamspace.Result.Description;
            }
            else
            {
                logger.LogDebug("Admin Teamspace Not Found ");
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("TeamSpace_NotFound", "Unable to find TeamSpace");
                logger.LogDebug("Exiting");
                return response;
            }
            var groupname = new string[] { GroupNames.SystemAdministrator, GroupNames.EnterpriseLicenseAdmin, GroupNames.VisitorAuditor, GroupNames.ReportsAdmin };
            // Groups are fetched by name and limited to the admin teamspace SSID, so groups with
            // the same name elsewhere are not mixed in.
            var AdminGroupAlongWithUser = await groupService.GroupAndUsersForMultipleGroupsByName(groupname, new[] { AdminTeamspace.Result.SSID });
            // When the lookup returns null the method still reports Success, with the teamspace
            // details filled and the four user lists left as AdminPageDetails initialises them.
            if (AdminGroupAlongWithUser != null)
            {
                // Each named group must be present and appear at most once. SingleOrDefault throws
                // on duplicates, and .Users is read straight from its result. System accounts are
                // dropped from the admin list only; the other three lists keep every member.
                List<User> AdminUsersList = AdminGroupAlongWithUser.Where(x => x.Name == GroupNames.SystemAdministrator).SingleOrDefault().Users.Where(x => !x.IsSystemAccount == true).ToList();
                List<User> ULAUsersList = AdminGroupAlongWithUser.Where(x => x.Name == GroupNames.EnterpriseLicenseAdmin).SingleOrDefault().Users.ToList();
                List<User> VisitorUsersList = AdminGroupAlongWithUser.Where(x => x.Name == GroupNames.VisitorAuditor).SingleOrDefault().Users.ToList();
                List<User> ReportsAdminList = AdminGroupAlongWithUser.Where(x => x.Name == GroupNames.ReportsAdmin).SingleOrDefault().Users.ToList();

                // Having no non-system admin is treated as an error. For example, a
                // SystemAdministrator group whose only member is the system account yields an
                // empty list here and a NotFound response, and the other three role lists are
                // never filled.
                if (AdminUsersList != null && AdminUsersList.Count != 0)
                {
                    AdminUsersList.ForEach(x => AdminusersResponse.Add(UGMap.mapper.Map<User, UsersForRoleModel>(x)));
                    AdminPageDetails.AdminUser = AdminusersResponse;
                }
                else
                {
                    response.ResponseStatus = ResponseStatus.NotFound;
                    response.AddError("User_NotFound", "Username doesn't exists");
                    logger.LogDebug("Admin User Not found");
                    return response;
                }
                
                // Empty lists for the other three roles are accepted and become empty collections
                // on the page.
                ULAUsersList.ForEach(x => ULAusersResponse.Add(UGMap.mapper.Map<User, UsersForRoleModel>(x)));
                AdminPageDetails.ULAUser = ULAusersResponse;

                VisitorUsersList.ForEach(x => VisitorusersResponse.Add(UGMap.mapper.Map<User, UsersForRoleModel>(x)));
                AdminPageDetails.VisitorUser = VisitorusersResponse;
                
                ReportsAdminList.ForEach(x => ReportsAdminResponse.Add(UGMap.mapper.Map<User, UsersForRoleModel>(x)));
                AdminPageDetails.ReportsAdmin = ReportsAdminResponse;

            }

            response.Result = AdminPageDetails;
            response.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Get admin user details successful, details {0}", response.Result);
            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Replaces the membership of the four admin groups with the ids in updateAdminDetails,
        /// then renames the admin teamspace and saves. When auditing is enabled it also writes
        /// audit entries for the group changes.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateAdminUsersAndDetail(UpdateAdminDetails updateAdminDetails)
        {
            logger.LogDebug("Entering");
            var response = new ServiceResponse<bool>();
            // Result and status start as false and NotFound, and switch to true and Success only
            // after every update step has been issued.
            response.Result = false;
            response.ResponseStatus = ResponseStatus.NotFound;
            // The caller's own id must be in the new AdminUser list. Otherwise the request would
            // drop the caller from SystemAdministrator, so it is refused before any change is
            // made.
            if (!updateAdminDetails.AdminUser.Contains(finxContext.LoggedInUserId.Value))
            {
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("Cannot_Remove_Self", "Cannot remove self");
                return response;
            }
            // One query loads every requested user across all four lists, limited to active users
            // of the current tenant; ids outside that set are skipped without error. Example:
            // AdminUser = {A, B} with B inactive yields a SystemAdministrator group holding only
            // A, plus any system account.
            List<User> UsersInDB = await userRepository
                .Get(x => x.TenantId == finxContext.TenantId && x.State == (short)State.Active
                && (updateAdminDetails.AdminUser.Contains(x.UserId) || updateAdminDetails.ULAUser.Contains(x.UserId) ||
                updateAdminDetails.VisitorUser.Contains(x.UserId) || updateAdminDetails.ReportsAdmin.Contains(x.UserId))).ToListAsync();
            // Result is read without checking ResponseStatus, so the admin teamspace must exist
            // for this method to proceed.
            ServiceResponse<TeamSpace> AdminTeamspace = await teamSpaceService.getAdminAppDetails();
            var groupname = new string[] { GroupNames.SystemAdministrator, GroupNames.EnterpriseLicenseAdmin, GroupNames.VisitorAuditor, GroupNames.ReportsAdmin };
            var AdminGroupAlongWithUser = await groupService.GroupAndUsersForMultipleGroupsByName(groupname, new[] { AdminTeamspace.Result.SSID });

            Group SystemAdminGroup = AdminGroupAlongWithUser.Where(x => x.Name == GroupNames.SystemAdministrator).SingleOrDefault();
            // The system account is captured before the member list is replaced and is then added
            // back. The read method filters it out, so a client sending back that list would never
            // include it, and it would otherwise be removed.
            User systemAccountUser = SystemAdminGroup.Users.Where(x => x.IsSystemAccount == true).FirstOrDefault();
            SystemAdminGroup.Users = UsersInDB.Where(x => updateAdminDetails.AdminUser.Contains(x.UserId)).ToList();
            if (systemAccountUser != null)
            {
                SystemAdminGroup.Users.Add(systemAccountUser);
            }

            Group EnterpriseLicenseAdminGroup = AdminGroupAlongWithUser.Where(x => x.Name == GroupNames.EnterpriseLicenseAdmin).SingleOrDefault();
            EnterpriseLicenseAdminGroup.Users = UsersInDB.Where(x => updateAdminDetails.ULAUser.Contains(x.UserId)).ToList();

            Group VisitorGroup = AdminGroupAlongWithUser.Where(x => x.Name == GroupNames.VisitorAuditor).SingleOrDefault();
            VisitorGroup.Users = UsersInDB.Where(x => updateAdminDetails.VisitorUser.Contains(x.UserId)).ToList();


            Group ReportsAdmin = AdminGroupAlongWithUser.Where(x => x.Name == GroupNames.ReportsAdmin).SingleOrDefault();
            ReportsAdmin.Users = UsersInDB.Where(x => updateAdminDetails.ReportsAdmin.Contains(x.UserId)).ToList();


            // All four groups are passed in one call after their Users collections have been
            // rebuilt.
            groupService.UpdateGroupsWithGroupDetails(new[] { SystemAdminGroup, EnterpriseLicenseAdminGroup, VisitorGroup, ReportsAdmin });
            string oldvalues_VisitorGroup = string.Empty;
            string oldvalues_EnterpriseLicenseAdminGroup = string.Empty;
            string oldvalues_SystemAdminGroup = string.Empty;
            string oldvalues_ReportsAdminGroup = string.Empty;
            // The "old" audit strings come from GetAuditGroupValue on each group's state at this
            // point; the matching "new" strings are taken after SaveChangesAsync.
            if (AuditLogger.IsAuditEnabled())
            {

                oldvalues_VisitorGroup = GetAuditGroupValue(VisitorGroup);
                oldvalues_EnterpriseLicenseAdminGroup = GetAuditGroupValue(EnterpriseLicenseAdminGroup);
                oldvalues_SystemAdminGroup = GetAuditGroupValue(SystemAdminGroup);
                oldvalues_ReportsAdminGroup = GetAuditGroupValue(ReportsAdmin);

            }
            AdminTeamspace.Result.Description = updateAdminDetails.Description;
            AdminTeamspace.Result.Name = updateAdminDetails.Name;
            // Name and Description are overwritten unconditionally, so an empty value in the
            // request replaces the existing text.
            teamSpaceService.updateAdminDetails(AdminTeamspace.Result);
            response.Result = true;
            response.ResponseStatus = ResponseStatus.Success;
            await userRepository.SaveChangesAsync();
            // Audit entries are written for the Visitor, EnterpriseLicenseAdmin and SystemAdmin
            // groups, each as an Update on UserManagement for the current tenant.
            if (AuditLogger.IsAuditEnabled())
            {

                string newvalues_VisitorGroup = GetAuditGroupValue(VisitorGroup);
                string newvalues_EnterpriseLicenseAdminGroup = GetAuditGroupValue(EnterpriseLicenseAdminGroup);
                string newvalues_SystemAdminGroup = GetAuditGroupValue(SystemAdminGroup);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.UserManagement, finxContext.TenantId.Value, oldvalues_VisitorGroup, newvalues_VisitorGroup, "", EnumActivity.Update);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.UserManagement, finxContext.TenantId.Value, oldvalues_EnterpriseLicenseAdminGroup, newvalues_EnterpriseLicenseAdminGroup, "", EnumActivity.Update);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.UserManagement, finxContext.TenantId.Value, oldvalues_SystemAdminGroup, newvalues_SystemAdminGroup, "", EnumActivity.Update);
            }
            logger.LogDebug("Exiting");
            return response;
        }
    }
}
