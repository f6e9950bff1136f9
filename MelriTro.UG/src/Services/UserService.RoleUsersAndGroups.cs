/*
 * Implements the user-service operations that read users by role name, role description or
 * permission, and that read and change a user's group memberships. Each method reads the current
 * tenant, teamspace or logged-in user from finxContext, loads entities through the repositories,
 * and maps them with UGMap.mapper into a ServiceResponse whose ResponseStatus tells the caller the
 * outcome. The two membership-changing methods edit the loaded user's Groups collection in memory.
 * The edits are written only by the later groupRepository.SaveChangesAsync call. When auditing is
 * enabled, AuditLogger is told about each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using Microsoft.Extensions.Logging;
using System.Data.Entity;
using System.Linq.Expressions;

namespace MelriTro.UG.Services
{
    public partial class UserService : IUserService
    {
        /// <summary>
        /// Lists the users holding a role, narrowed to the teamspace and tenant in finxContext, so
        /// both ids must be set before the call. The status is Success whatever the repository
        /// returns, including an empty list.
        /// </summary>
        public async Task<ServiceResponse<List<UsersForRoleModel>>> GetUsersForRole(string roleName)
        {
            logger.LogDebug("Entering");

            ServiceResponse<List<UsersForRoleModel>> response = new ServiceResponse<List<UsersForRoleModel>>();
            var result = await userRepository.GetUsersForRole(roleName, finxContext.TeamspaceId.Value, finxContext.TenantId.Value);
            var returnUsers = UGMap.mapper.Map<List<UsersForRole>, List<UsersForRoleModel>>(result);
            response.ResponseStatus = ResponseStatus.Success;
            response.Result = returnUsers;
            logger.LogDebug("Get users for role successful, details {0} ", response.Result);

            logger.LogDebug("Exiting");
            return response;

        }
        /// <summary>
        /// Works like GetUsersForRole but matches on the role's description and maps to the Def
        /// model, with the same teamspace and tenant narrowing.
        /// </summary>
        public async Task<ServiceResponse<List<UsersForRoleDefModel>>> GetUsersForRoleDesc(string roleDesc)
        {
            logger.LogDebug("Entering");

            ServiceResponse<List<UsersForRoleDefModel>> response = new ServiceResponse<List<UsersForRoleDefModel>>();
            var result = await userRepository.GetUsersForRoleDesc(roleDesc, finxContext.TeamspaceId.Value, finxContext.TenantId.Value);
            var returnUsers = UGMap.mapper.Map<List<UsersForRoleDef>, List<UsersForRoleDefModel>>(result);
            response.ResponseStatus = ResponseStatus.Success;
            response.Result = returnUsers;
            logger.LogDebug("Get users for roles desc successful, details {0}", response.Result);

            logger.LogDebug("Exiting");
            return response;

        }
        public async Task<ServiceResponse<List<UsersForPermissionModel>>> GetUsersForPermission(string permission)
        {
            logger.LogDebug("Entering");

            ServiceResponse<List<UsersForPermissionModel>> response = new ServiceResponse<List<UsersForPermissionModel>>();
            // The second argument is the tenant and the third is default(Guid), not the context's
            // teamspace id as in the two lookups above.
            var result = await userRepository.GetUsersForPermission(permission, finxContext.TenantId.Value, default(Guid));
            var returnUsers = UGMap.mapper.Map<List<UsersForPermission>, List<UsersForPermissionModel>>(result);
            response.ResponseStatus = ResponseStatus.Success;
            response.Result = returnUsers;
            logger.LogInformation("Get users for permission successful, details : {0} ", response.Result);

            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Reads the profile of the logged-in user only, so finxContext.LoggedInUserId must be set.
        /// </summary>
        public async Task<ServiceResponse<UserProfileModel>> GetMySettings()
        {
            logger.LogDebug("Entering");

            var response = new ServiceResponse<UserProfileModel>();

            UserProfile userSettings = await userProfileRepository.GetSingle(x => x.UserId == finxContext.LoggedInUserId.Value);


            // A missing profile is reported as NotFound with a null Result rather than as an error
            // entry.
            if (userSettings == null)
            {
                response.Result = null;
                response.ResponseStatus = ResponseStatus.NotFound;
                logger.LogDebug("user settings not found");
                return response;
            }

            response.Result = UGMap.mapper.Map<UserProfile, UserProfileModel>(userSettings);
            response.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Get my settings successful, details {0} ", response.Result);

            logger.LogDebug("Exiting");
            return response;
        }


        /// <summary>
        /// Fetches license and app summaries for several users in one repository call, by passing
        /// their ids as a single delimited string.
        /// </summary>
        public async Task<ServiceResponse<List<UserLicensesAppsSummary>>> GetUserLicensesAndAppSummary(Guid[] userIds)
        {
            logger.LogDebug("Entering");
            var response = new ServiceResponse<List<UserLicensesAppsSummary>>();


            // An empty array returns Success with a null Result and never reaches the repository.
            // A null array throws ArgumentNullException from Count().
            if (userIds.Count() == 0)
            {
                response.Result = null;
                response.ResponseStatus = ResponseStatus.Success;
                logger.LogDebug("No user received as an input");
                return response;
            }

            // Joins the ids with no trailing separator, so two ids a and b become "a;b".
            var users = string.Join(";", userIds);
            List<LicensesAppsSummary> userSettings = await userRepository.GetUserLicensesAppsSummaries(users);

            // Only a null list from the repository counts as NotFound. An empty list is mapped and
            // returned as Success.
            if (userSettings == null)
            {
                response.Result = null;
                response.ResponseStatus = ResponseStatus.NotFound;
                logger.LogDebug("user license and app summary not Found");
                logger.LogDebug("Exiting");
                return response;
            }

            response.Result = UGMap.mapper.Map<List<LicensesAppsSummary>, List<UserLicensesAppsSummary>>(userSettings);
            response.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("user license and app summary fetched successful, details :  {0} ", response.Result);

            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Removes the given groups from an active user and returns, for each requested id, whether
        /// it was removed or was not a membership.
        /// </summary>
        public async Task<ServiceResponse<Dictionary<Guid, string>>> DeleteGroupsToUser(Guid[] groupIds, Guid userId)
        {
            logger.LogDebug("Entering");
            User isExitsUserName = await userRepository.GetGroupsByUser(x => x.UserId == userId && x.State == (byte)RecordState.Normal);
            ServiceResponse<Dictionary<Guid, string>> serviceresponse = new ServiceResponse<Dictionary<Guid, string>>();
            Dictionary<Guid, string> responseDictionary = new Dictionary<Guid, string>();
            if (isExitsUserName != null)
            {
                // Captures the user's group ids before any removal. The audit's old values below
                // are built from this full list, not only from the removed ids.
                List<Guid> groupIdList = isExitsUserName.Groups.Select(x => x.GroupId).ToList();
                // Splits the request against current membership. A user in {A,B} asked to drop
                // {B,C} gives [B] to delete and [C] reported as not present. A duplicated
                // requested id lands twice in one list, and the second dictionary Add throws
                // ArgumentException.
                var groupIdToBeDelete = groupIds.Where(x => groupIdList.Contains(x)).ToList();
                var alreadyDeletedGroupId = groupIds.Where(x => !(groupIdToBeDelete.Contains(x))).ToList();

                if (!(groupIdToBeDelete == null || groupIdToBeDelete.Count == 0))
                {
                    foreach (Guid groupId in groupIdToBeDelete)
                    {
                        // The group is re-read with State Normal. A member group in another state
                        // is skipped and gets no entry in the result dictionary at all.
                        Group group = await groupRepository.GetSingle(x => x.GroupId == groupId && x.State == (byte)RecordState.Normal);
                        if (group != null)
                        {
                            // This removes the group from the in-memory Groups collection only.
                            // Nothing reaches the database until SaveChangesAsync runs.
                            isExitsUserName.Groups.Remove(group);
                            responseDictionary.Add(groupId, "Deleted");
                        }
                    }
                    string oldValues = string.Empty;
                    //Begin Audit logging
                    if (AuditLogger.IsAuditEnabled())
                        // Get the old values for Audit logging (Before delete)
                        oldValues = GetAuditGroupValuesForDelete(groupIdList);
                    // Audit old values must be read before this save, because the save makes the
                    // removals permanent.
                    await groupRepository.SaveChangesAsync();
                    //Begin Audit logging
                    if (AuditLogger.IsAuditEnabled())
                    {
                        // Logged as a Delete on the user resource with empty new values.
                        AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.User, userId, oldValues, "", "it soft deletes", EnumActivity.Delete);
                    }
                }
                foreach (Guid id in alreadyDeletedGroupId)
                {
                    responseDictionary.Add(id, "GroupId not present in the user");
                }

                serviceresponse.Result = responseDictionary;
                serviceresponse.ResponseStatus = ResponseStatus.Success;
                logger.LogDebug("Delete groups to user successful,details {0} ", serviceresponse.Result);
            }
            else
            {
                // The Result stays at its default (null) and the caller gets a User_NotFound
                // error.
                logger.LogDebug("User with ID {0} doesn't exists", userId);
                serviceresponse.ResponseStatus = ResponseStatus.NotFound;
                serviceresponse.AddError("User_NotFound", String.Format("Username doesn't exists", ""));
            }

            logger.LogDebug("Exiting");
            return serviceresponse;
        }

        /// <summary>
        /// For each teamspace entry, replaces the user's Solution-scope groups that share that
        /// teamspace's SSID with exactly the requested groups. The method saves once after all
        /// entries are handled.
        /// </summary>
        public async Task<ServiceResponse<bool>> AddUserToMultipleGroups(TeamspaceGroupsModel[] teamspaceGroupModels,
            Guid UserId)
        {
            logger.LogDebug("Entering");
            User isExitsUserName = await userRepository.GetGroupsByUser(x => x.UserId == UserId && x.State == (byte) RecordState.Normal);
            ServiceResponse<bool> serviceresponse = new ServiceResponse<bool>();
            serviceresponse.Result = false;
            if (isExitsUserName != null)
            {
                foreach (TeamspaceGroupsModel teamspaceGroupModel in teamspaceGroupModels)
                {
                    var TeamspaceId = teamspaceGroupModel.TeamspaceId;
                    var groupIds = teamspaceGroupModel.GroupIds;
                    var teamspace = await teamSpaceService.GetById(TeamspaceId);
                    // The teamspace's SSID narrows both the user's current groups and the database
                    // lookup, so only that teamspace's Solution groups are replaced.
                    var solutionGroupsPresentForTheUser = isExitsUserName.Groups
                        .Where(y => y.SSID == teamspace.Result.SSID && y.Scope == (long) EnumGroupScope.Solution).ToList();
                    var groupsPresentInDB = await groupRepository
                        .Get(x => x.TenantId == finxContext.TenantId.Value &&
                                  x.State == (byte) RecordState.Normal &&
                                  groupIds.Contains(x.GroupId) &&
                                  x.SSID == teamspace.Result.SSID &&
                                  x.Scope == (long) EnumGroupScope.Solution)
                        .ToListAsync();
                    // Replacement needs every requested id to be found. If [A,B] is asked for and
                    // both exist, 2 == 2 and the swap happens. For [A,A], only one row comes back,
                    // so 1 != 2 and the NotFound path runs with an empty missing-id list. An empty
                    // GroupIds gives 0 == 0 and clears that SSID's Solution groups.
                    if (groupsPresentInDB.Count() == groupIds.Count())
                    {
                        // Removing before adding means groups already held and also requested end
                        // up present once.
                        solutionGroupsPresentForTheUser.ForEach(x => isExitsUserName.Groups.Remove(x));
                        groupsPresentInDB.ForEach(x => isExitsUserName.Groups.Add(x));
                    }
                    else
                    {
                        // Collects the requested ids with no matching row, for the debug log only.
                        var groupdIdsNotDeleted = groupIds.Where(x => !groupsPresentInDB
                                .Select(y => y.GroupId)
                                .Contains(x))
                            .ToList();
                        logger.LogDebug("GroupId/GroupIds with id/ids {0}  Not Found",
                            String.Join("; ", groupdIdsNotDeleted));
                        serviceresponse.ResponseStatus = ResponseStatus.NotFound;
                        serviceresponse.AddError("Group_NotFound", "One or More Groups Does not exists");
                        // Returns before SaveChangesAsync, so this method writes none of the edits
                        // from earlier entries. The loaded user object still holds them in memory.
                        return serviceresponse;
                    }

                    userRepository.Update(isExitsUserName);
                    //Begin Audit logging
                    if (AuditLogger.IsAuditEnabled())
                    {
                        // The audit is written per entry before the final save, with new values
                        // taken from the in-memory user and the activity recorded as Create.
                        string newValues = GetAuditUserValues(isExitsUserName);
                        AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.User, isExitsUserName.UserId, "", newValues, "", EnumActivity.Create);
                    }
                }

                // This single save writes the changes for all entries. Result becomes true only
                // after this point.
                await groupRepository.SaveChangesAsync();
                serviceresponse.Result = true;
                serviceresponse.ResponseStatus = ResponseStatus.Success;
            }
            else
            {
                logger.LogDebug("User with ID {0} doesn't exists", UserId);
                serviceresponse.ResponseStatus = ResponseStatus.NotFound;
                serviceresponse.AddError("User_NotFound", String.Format("Username doesn't exists", ""));
            }

            logger.LogDebug("Exiting");
            return serviceresponse;

        }

        /// <summary>
        /// Lists a user's groups grouped by teamspace. A user who is missing or not active yields
        /// ExecutionContinueForInvalidData with a null Result, not NotFound.
        /// </summary>
        public async Task<ServiceResponse<List<TeamspaceAndGroupList>>>
            GetAssignedGroupsBasedOnTeamspaceForAUser(Guid userId)
        {
            logger.LogDebug("Entering");

            var response = new ServiceResponse<List<TeamspaceAndGroupList>>();

            var getuserDetails = await userRepository.GetGroupsByUser(x =>
                x.UserId == userId && x.State == (byte) RecordState.Normal);

            if (getuserDetails == null)
            {
                response.AddError("User_NotFound", String.Format("Username doesn't exists", ""));
                response.ResponseStatus = ResponseStatus.ExecutionContinueForInvalidData;
                return response;
            }

            // The repository returns flat rows of teamspace name, teamspace id, group name and
            // group id for the tenant and user.
            var teamspaceAndgroups =
                await userRepository.GetGroupsOfAUserOnBasisOfApps(finxContext.TenantId.Value, userId);
            if (!(teamspaceAndgroups == null || teamspaceAndgroups.Count == 0))
            {
                response.Result = new List<TeamspaceAndGroupList>();
                // Groups the rows by teamspace name. For rows (T1,G1), (T1,G2) and (T2,G3), this
                // builds T1 with G1 and G2, and T2 with G3.
                var uniqueTeamspace = teamspaceAndgroups.Select(x => x.TeamspaceName).Distinct();
                foreach (string teamspace in uniqueTeamspace)
                {
                    TeamspaceAndGroupList teamspaceAndGroupList = new TeamspaceAndGroupList();
                    List<TeamspaceGroupDetails> teamspaceGroupDetails = new List<TeamspaceGroupDetails>();
                    // The id comes from the first row with that name, so two teamspaces sharing a
                    // name would merge under one id.
                    teamspaceAndGroupList.TeamspaceId = teamspaceAndgroups
                        .Where(x => x.TeamspaceName == teamspace)
                        .Select(x => x.TeamSpaceId).FirstOrDefault();
                    teamspaceAndGroupList.TeamspaceName = teamspace;
                    teamspaceGroupDetails = teamspaceAndgroups.Where(x => x.TeamspaceName == teamspace).Select(x =>
                        new TeamspaceGroupDetails()
                        {
                            GroupName = x.GroupName,
                            GroupId = x.GroupId
                        }).ToList();
                    teamspaceAndGroupList.TeamspaceGroupDetails = teamspaceGroupDetails;
                    response.Result.Add(teamspaceAndGroupList);
                }

                response.ResponseStatus = ResponseStatus.Success;
            }

            else
            {
                // No rows gives an empty list, not null, with Success status.
                response.Result = new List<TeamspaceAndGroupList>();
                response.ResponseStatus = ResponseStatus.Success;
                logger.LogDebug("Get assigned group based on team for user successful {0}", response.Result);
            }

            logger.LogDebug("Exiting");
            return response;
        }
    }
}
