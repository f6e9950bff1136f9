/*
 * Manages user groups inside the current tenant and teamspace: creating, renaming, looking up and
 * deleting groups, adding and removing members, and listing a group's roles. Almost every method
 * first loads the teamspace whose TeamSpaceId matches finxContext.TeamspaceId and uses its SSID,
 * together with finxContext.TenantId, to limit which groups it can see. Changes are staged on
 * repository entities and committed with SaveChangesAsync, and audit JSON is built from the
 * private serializer helpers when auditing is enabled. Most results come back wrapped in a
 * ServiceResponse carrying a status and error codes rather than as exceptions. The delete helper
 * stages removals without saving, so the caller must commit them.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.UG.Services
{
    /// <summary>
    /// Each public method reads tenant, teamspace and user identity from the shared finxContext, so
    /// one instance is only meaningful within the context it was built with.
    /// </summary>
    public class GroupService : IGroupService
    {
        private readonly IGroupRepository groupRepository = null;
        private readonly IUserRepository userRepository = null;
        private readonly ILogger<GroupService> Logger;
        /// <summary>
        /// Supplies TenantId, TeamspaceId and LoggedInUserId; the nullable ids are read with a cast
        /// or .Value, so a missing value throws rather than widening a filter.
        /// </summary>
        private readonly FinxContext finxContext = null;
        private readonly ITenantRepository tenantDal = null;
        private readonly ITeamSpaceRepository iTeamSpaceDal = null;
        private readonly IRolesService rolesService = null;
        private readonly IGroupRoleMapRepository groupRoleMapRepository = null;
        private readonly IAuditLog AuditLogger = null;

        /// <summary>
        /// The ITenantRepository parameter is stored under the name tenantDal, and the GetAllRoles
        /// results from rolesService are used by CreateGroup and GetGroupRolesById.
        /// </summary>
        public GroupService(IGroupRepository groupRepository, IUserRepository userRepository, FinxContext finxContext, ILogger<GroupService> Logger, ITenantRepository tenantRepository, ITeamSpaceRepository iTeamSpaceDal, IRolesService rolesService, IGroupRoleMapRepository groupRoleMapRepository, IAuditLog auditLogger)
        {
            this.groupRepository = groupRepository;
            this.userRepository = userRepository;
            this.Logger = Logger;
            this.finxContext = finxContext;
            this.iTeamSpaceDal = iTeamSpaceDal;
            this.tenantDal = tenantRepository;
            this.rolesService = rolesService;
            this.groupRoleMapRepository = groupRoleMapRepository;
            this.AuditLogger = auditLogger;
        }

        /// <summary>
        /// Create User Group
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<GetGroupModel>> CreateGroup(CreateGroupModel group)
        {
            // Every failure inside the try, including a null teamspace reaching teamspace.SSID, is
            // logged at error level and then rethrown to the caller.
            try
            {
                Logger.LogDebug("Entering");

                var serviceResponse = new ServiceResponse<GetGroupModel>();
                // Resolves the current teamspace, whose SSID is both part of the duplicate-name
                // filter and the value stamped on the new group.
                var teamspace = await iTeamSpaceDal.GetSingle(y => y.TeamSpaceId == finxContext.TeamspaceId);
                //Check for the name duplication 
                var isExitsGroupName = groupRepository.Get(x => x.Name == group.Name.Trim() && x.State == (short)FinxState.Active && x.SSID == teamspace.SSID).FirstOrDefault();
                // The duplicate check matches the trimmed name against active groups in this
                // teamspace SSID only, so the same name may exist in another teamspace; a match
                // returns platformError with nothing written.
                if (isExitsGroupName != null)
                {
                    Logger.LogDebug("GroupName {0} already exists", group.Name);

                    serviceResponse.ResponseStatus = ResponseStatus.platformError;
                    serviceResponse.AddError("Group_Name_Duplicate", string.Format("Group Name {0} already exists", group.Name));
                    return serviceResponse;
                }

                // AutoMapper copies the caller's fields, and the lines below then overwrite every
                // identity, audit and scope field, so those can never come from the request.
                var group_Dal = UGMap.mapper.Map<CreateGroupModel, Group>(group);

                // New groups are always active, visible, non-system and teamspace-scoped;
                // GetGroups and GetGroupsList list only groups with exactly these flags.
                group_Dal.GroupId = Guid.NewGuid();
                group_Dal.CreatedDate = DateTime.UtcNow;
                group_Dal.TenantId = (Guid)finxContext.TenantId;
                group_Dal.ModifiedBy = group_Dal.CreatedBy = finxContext.LoggedInUserId;
                group_Dal.ModifiedDate = DateTime.UtcNow;
                group_Dal.State = (short)FinxState.Active;
                group_Dal.IsSystemGroup = false;
                group_Dal.IsHidden = false;
                group_Dal.Scope = (short)EnumGroupScope.Teamspace;
                group_Dal.SSID = teamspace.SSID;

                // Add only stages the group here; nothing reaches the database until the
                // SaveChangesAsync below.
                group_Dal = groupRepository.Add(group_Dal);

                // Every new group is linked to the role named RoleNames.TeamspaceUser; if no role
                // has that name, FirstOrDefault leaves RoleID as Guid.Empty.
                var groupRoleMap = new GroupRoleMap
                {
                    GroupID = group_Dal.GroupId,
                    SSID = teamspace.SSID,
                    RoleID = (await rolesService.GetAllRoles()).Result.Where(x => x.RoleName == RoleNames.TeamspaceUser).Select(x => x.RoleId).FirstOrDefault(),
                };
                // The role map is staged beside the group so that the single SaveChangesAsync call
                // on groupRepository commits both.
                groupRoleMapRepository.Add(groupRoleMap);

                // Saving happens before auditing and mapping, so the audit entry and the returned
                // GroupId describe a row that has already been written.
                await groupRepository.SaveChangesAsync();

                // A create audit has no old values; the new values are the JSON from
                // GetAuditGroupValues(Group).
                if (AuditLogger.IsAuditEnabled())
                {
                    var newValues = GetAuditGroupValues(group_Dal);
                    AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Group, group_Dal.GroupId, "", newValues, "", EnumActivity.Create);
                }

                var groupModel = UGMap.mapper.Map<Group, GetGroupModel>(group_Dal);
                serviceResponse.ResponseStatus = ResponseStatus.Created;
                serviceResponse.Result = groupModel;
                serviceResponse.Identifier = groupModel.GroupId.ToString();

                Logger.LogDebug("Newly created GroupId: {0}", serviceResponse.Identifier);
                Logger.LogDebug("Exiting");

                return serviceResponse;
            }
            catch (Exception e)
            {
                // Runs only for exceptions thrown inside the try; the error responses above return
                // normally and never reach here.
                Logger.LogError("Following exception occurred : {0}", e);
                throw e;
            }
        }

        /// <summary>
        /// Update User Group
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<GetGroupModel>> UpdateGroup(UpdateGroupModel group, Guid GroupId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<GetGroupModel>();

            // UpdateGroup has no try/catch, so exceptions from this lookup or from the save
            // propagate to the caller unlogged.
            var teamspace = await iTeamSpaceDal.GetSingle(y => y.TeamSpaceId == finxContext.TeamspaceId);
            //getting the group from database whose details needs to be updated.
            var group_Dal = await groupRepository.GetSingle(x => x.GroupId == GroupId && x.State == (short)FinxState.Active && x.TenantId == finxContext.TenantId && (x.SSID == teamspace.SSID || x.Scope == (int)EnumGroupScope.Tenant));

            //Check for the name duplication 
            var isExitsGroupName = groupRepository.Get(x => x.Name == group.Name && x.State == (short)FinxState.Active && x.SSID == teamspace.SSID && x.GroupId != GroupId).FirstOrDefault();
            // This duplicate check runs before the existence check and excludes the group being
            // renamed, so keeping the same name passes; a name clash reports platformError even
            // when GroupId is unknown.
            if (isExitsGroupName != null)
            {
                Logger.LogDebug("GroupName {0} already exists", group.Name);

                serviceResponse.ResponseStatus = ResponseStatus.platformError;
                serviceResponse.AddError("Group_Name_Duplicate", string.Format("Group Name {0} already exists", group.Name));
                return serviceResponse;
            }

            //if the provided group doesn't exists
            if (group_Dal == null)
            {
                // The lookup above accepts an active group of this tenant that is either in the
                // current teamspace or tenant-scoped, so a tenant-scoped group can be renamed from
                // any teamspace.
                Logger.LogDebug("Group with id {0} doesn't exists", GroupId);
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("Group_NotFound", string.Format("Group : {0} doesNot exists!", group.Name));
                return serviceResponse;
            }

            // Set the group values for audit (before)
            string oldValues = string.Empty;
            // The "before" snapshot must be taken before the fields are overwritten below, because
            // group_Dal is the same tracked entity that gets modified.
            if (AuditLogger.IsAuditEnabled())
            {
                oldValues = GetAuditGroupValues(group_Dal);
            }

            // Only Name and Description change, along with the modified stamp; state, scope, SSID
            // and membership stay as they were.
            group_Dal.ModifiedBy = finxContext.LoggedInUserId;
            group_Dal.ModifiedDate = DateTime.UtcNow;
            group_Dal.Name = group.Name;
            group_Dal.Description = group.Description;

            // Saving before the "after" snapshot makes the audit pair reflect the stored values.
            await groupRepository.SaveChangesAsync();
            // Set the group values for audit (after)
            if (AuditLogger.IsAuditEnabled())
            {
                string newValues = GetAuditGroupValues(group_Dal);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Group, group_Dal.GroupId, oldValues, newValues, "", EnumActivity.Update);
            }

            // The result reports success together with the mapped group, whose id is copied into
            // Identifier just as CreateGroup does.
            var groupModel = UGMap.mapper.Map<Group, GetGroupModel>(group_Dal);
            serviceResponse.ResponseStatus = ResponseStatus.success;
            serviceResponse.Result = groupModel;
            serviceResponse.Identifier = groupModel.GroupId.ToString();
            Logger.LogDebug("Group Updated Successfully : {0} ", groupModel);
            Logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Search user group by name
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<GetGroupModel>> GetByName(string Name, bool IncludeScope = true)
        {
            Logger.LogDebug("Entering");

            var serviceResponse = new ServiceResponse<GetGroupModel>();

            //getting the group of user if exists
            var teamspace = await iTeamSpaceDal.GetSingle(y => y.TeamSpaceId == finxContext.TeamspaceId);
            // With IncludeScope true, a tenant-scoped group is also found from any teamspace; with
            // false, only groups carrying the current teamspace SSID match. Name matching is
            // exact, with no trimming.
            var groupDal = IncludeScope
                ? await groupRepository.GetSingle(x => x.Name == Name && x.State == (short)FinxState.Active && x.TenantId == finxContext.TenantId && (x.SSID == teamspace.SSID || x.Scope == (int)EnumGroupScope.Tenant))
                : await groupRepository.GetSingle(x => x.Name == Name && x.State == (short)FinxState.Active && x.TenantId == finxContext.TenantId && x.SSID == teamspace.SSID);

            // A missing group comes back as NotFound with an error, and Result stays unset.
            if (groupDal == null)
            {
                Logger.LogDebug("Group with name {0} doesn't exist.", Name);
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("Group_NotFound", string.Format("Group : {0} doesNot exists!", Name));
                return serviceResponse;
            }

            serviceResponse.Result = UGMap.mapper.Map<Group, GetGroupModel>(groupDal);
            serviceResponse.ResponseStatus = ResponseStatus.success;
            Logger.LogDebug("Exiting");

            return serviceResponse;
        }
        /// <summary>
        /// Get Users in the specific Group
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<List<UserModel>>> GetUsersInGroup(Guid groupId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<List<UserModel>>();


            //verifies if the group id is valid
            var serviceResponseGroup = await CheckIfGroupIsValid(groupId);
            // CheckIfGroupIsValid applies the same tenant, active and teamspace-or-tenant-scope
            // rules as UpdateGroup, so a group from another teamspace is reported as not found.
            if (!serviceResponseGroup)
            {
                Logger.LogDebug("Group with Id {0} doesnot exist", groupId);
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("Group_NotFound", string.Format("One or More Groups Does not exists"));
                return serviceResponse;
            }

            var lstUsersOfGroup = new List<UserModel>();
            // GetUsersInGroup returns groups with their Users loaded; FirstOrDefault is used on
            // the assumption that the validity check above has already found the group.
            var group = (await groupRepository.GetUsersInGroup(x => x.GroupId == groupId && x.State == (short)FinxState.Active && x.TenantId == finxContext.TenantId)).FirstOrDefault();

            // If at least one non-null active user is present, every entry in Users is mapped,
            // inactive ones included; otherwise the list stays empty and Result is an empty list.
            if ((group.Users != null) && (group.Users.Any(u => u != null && u.State == (short)FinxState.Active)))
            {
                group.Users.ToList().ForEach(x => lstUsersOfGroup.Add(UGMap.mapper.Map<User, UserModel>(x)));
            }

            serviceResponse.Result = lstUsersOfGroup;
            Logger.LogDebug("Users Available in Group : {0}", lstUsersOfGroup);
            Logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Get users according to group with the specified name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<List<UsersForPermission>>> GetUserInGroupByNameAndTeamspace(string name, Guid teamspaceId)
        {
            Logger.LogDebug("Entering");

            var serviceResponse = new ServiceResponse<List<UsersForPermission>>();

            // groupRepository.Get yields a query, and only a null query takes the NotFound branch;
            // the user lookup itself is done by the repository call below.
            var groupDal = groupRepository.Get(x => x.Name == name && x.State == (short)FinxState.Active && x.TenantId == finxContext.TenantId);

            if (groupDal == null)
            {
                Logger.LogDebug("Group with name {0} doesn't exists", name);
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("Group_NotFound", string.Format("Group : {0} doesNot exists!", name));
                return serviceResponse;
            }
            // The repository resolves the group by name within the tenant and the given teamspace
            // id and returns UsersForPermission rows directly.
            var result = await groupRepository.GetUserinGroupByNameAndTeamspace(name, (Guid)finxContext.TenantId, teamspaceId);
            serviceResponse.Result = result;
            Logger.LogDebug("Users Fetched : {0}", result);
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// AddUser to group
        /// </summary>
        /// <param name="userIds"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<Dictionary<Guid, string>>> AddUsersToGroup(Guid[] userIds, Guid groupId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<Dictionary<Guid, string>>();

            // verifies if the group id is valid
            var serviceResponseGroup = await CheckIfGroupIsValid(groupId);
            // Reaching the steps below requires an active group of this tenant, in the current
            // teamspace or tenant-scoped.
            if (!serviceResponseGroup)
            {
                Logger.LogDebug("Group with Id {0} doesnot exist", groupId);
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("Group_NotFound", string.Format("One or More Groups Does not exists"));
                return serviceResponse;
            }

            // The group is loaded with its Users collection, which is extended below and then
            // saved.
            var group = (await groupRepository.GetUsersInGroup(x => x.GroupId == groupId && x.State == (short)FinxState.Active && x.TenantId == finxContext.TenantId)).FirstOrDefault();

            // Keeps only the requested ids that are already members. If the group has no Users
            // collection, an empty list is attached so the adds below have a target.
            IEnumerable<User> existingUsers = group.Users?.Where(x => userIds.Contains(x.UserId));

            if (existingUsers == null)
            {
                existingUsers = group.Users = new List<User>();
            }

            IEnumerable<Guid> existingUsersId = existingUsers.Select(x => x.UserId);
            // The snapshot must be taken now, because existingUsersId is a deferred query over
            // group.Users and would also pick up the users appended below.
            var existingUserIDList = existingUsersId.ToList();

            // Still deferred; it is evaluated inside the repository query below, before any user
            // is added, so it yields only ids not already in the group.
            IEnumerable<Guid> newUsersIds = userIds.Where(u => !existingUsersId.Contains(u));

            //getting the list of 'new unique list of users for the group
            var users = userRepository.Get(x => newUsersIds.Contains(x.UserId) && x.State != (short)FinxState.Deleted).ToList();

            //adding users to group
            users.ForEach(x => group.Users.Add(x));
            // Example: userIds [A,B,C], where A is already a member, B is a non-deleted user and C
            // does not exist; users becomes [B], so only B is appended here.
            group.ModifiedBy = finxContext.LoggedInUserId;
            group.ModifiedDate = DateTimeOffset.UtcNow.DateTime;

            // Membership changes and the modified stamp are committed together; the audit and the
            // response are built afterwards from in-memory lists.
            await groupRepository.SaveChangesAsync();

            // Set the group values for audit (before)
            if (AuditLogger.IsAuditEnabled())
            {
                // The audit records only the newly added users, under the Create activity and
                // keyed by groupId.
                var newValues = GetAuditGroupValues(users);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Group, groupId, "", newValues, "", EnumActivity.Create);
            }

            // Ids of the users actually appended, taken from the repository result rather than
            // from the request.
            List<Guid> updatedIds = users.Select(x => x.UserId).ToList();

            Dictionary<Guid, string> response = new Dictionary<Guid, string>();
            // Keys come from three disjoint sets: added, already present, and neither. A repeated
            // id in userIds would reach Dictionary.Add twice and throw ArgumentException.
            updatedIds.ForEach(x => response.Add(x, APIResponse.Newly_Added.ToString()));
            existingUserIDList.ForEach(x => response.Add(x, APIResponse.Exists.ToString()));

            // calculate the not updated ids by comparing the 2 lists
            var unUpdatedIds = userIds.Where(x => !updatedIds.Contains(x) && !existingUserIDList.Contains(x)).ToList();

            // Continuing the example, the response is B Newly_Added, A Exists and C Not_Exists;
            // deleted or unknown users end up as Not_Exists.
            unUpdatedIds.ForEach(x => response.Add(x, APIResponse.Not_Exists.ToString()));

            serviceResponse.Result = response;

            Logger.LogDebug("Users added to the group  {0}", updatedIds);
            Logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Gets roles assigned to a group
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns>Returns data as per ServiceResponse</returns>
        public async Task<ServiceResponse<GetGroupRoleModel>> GetGroupRolesById(Guid groupId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<GetGroupRoleModel>();
            // Starts as InternalServerError, so every early return must overwrite the status
            // before it returns.
            serviceResponse.ResponseStatus = ResponseStatus.InternalServerError;

            Logger.LogDebug("Getting all roles");
            var roles = await rolesService.GetAllRoles();

            // Role fetch failures pass on the roles service's own status instead of a fixed one.
            if (roles.ResponseStatus != ResponseStatus.success)
            {
                Logger.LogDebug("Failed to fetched roles");
                serviceResponse.ResponseStatus = roles.ResponseStatus;
                serviceResponse.AddError("ERROR_FETCHING_ROLES", "Cannot Fetch Roles");
                return serviceResponse;
            }
            Logger.LogDebug("All roles fetched");

            // This lookup has no tenant or state filter; instead, the SSID comparison below limits
            // the result to groups in the current teamspace.
            var group = await groupRepository.GetSingle(x => x.GroupId == groupId);

            if (group == null)
            {
                Logger.LogDebug("Group not Found");
                serviceResponse.ResponseStatus = ResponseStatus.Unprocessable;
                serviceResponse.AddError("Group_NotFound", "Group : {0} doesNot exists!");
                return serviceResponse;
            }

            // TeamspaceId.Value throws if the context has no teamspace, before any NotFound path
            // can run.
            var teamSpace = await iTeamSpaceDal.GetSingle(x => x.TeamSpaceId == finxContext.TeamspaceId.Value);

            if (teamSpace == null)
            {
                Logger.LogDebug("TeamSpace Not Found");
                serviceResponse.ResponseStatus = ResponseStatus.Unprocessable;
                serviceResponse.AddError("TeamSpace_NotFound", "Unable to find TeamSpace");
                return serviceResponse;
            }

            // Tenant-scoped groups are rejected here unless their SSID equals the current
            // teamspace SSID, which is stricter than CheckIfGroupIsValid.
            if (group.SSID != teamSpace.SSID)
            {
                Logger.LogDebug("Group SSID = {0} and TeamSpace SSID = {1}, did not match", group.SSID, teamSpace.SSID);
                serviceResponse.ResponseStatus = ResponseStatus.Unprocessable;
                serviceResponse.AddError("INVALID_GROUP_AND_TEAMSPACE", "TeamSpace Name Or Group Name is Invalid ");
                return serviceResponse;
            }
            GetGroupRoleModel rolesModel = new GetGroupRoleModel();
            Dictionary<Guid, RoleModel> roleIdWithRoleMap = new Dictionary<Guid, RoleModel>();
            Dictionary<Guid, bool> assignedRoleIdMap = new Dictionary<Guid, bool>();
            List<Guid> assignedRoleIds = new List<Guid>();

            // Only mappings recorded under the group's own SSID count as assigned roles.
            var groupRoles = (await groupRoleMapRepository.GetAllAsync(x => x.GroupID == group.GroupId && x.SSID == group.SSID)).ToList();

            Logger.LogDebug("Preapring Dictionary as well as a list of Role Ids already present in the Group");
            // assignedRoleIdMap.Add throws ArgumentException if the same role is mapped to this
            // group twice.
            foreach (var groupRole in groupRoles)
            {
                assignedRoleIds.Add(groupRole.RoleID);
                assignedRoleIdMap.Add(groupRole.RoleID, true);
            }

            rolesModel.AvailableRoles = new List<RoleModel>();
            rolesModel.GroupRoles = new List<RoleModel>();
            Logger.LogDebug("Iterating over all roles and preparing a dictioanry to be used ahead");
            // Example: roles [R1,R2,R3] with the group mapped to R2 gives AvailableRoles [R1,R3];
            // duplicate role ids in roles.Result are indexed once but may be listed twice as
            // available.
            foreach (var roleModel in roles.Result)
            {
                if (!roleIdWithRoleMap.ContainsKey(roleModel.RoleId))
                {
                    roleIdWithRoleMap.Add(roleModel.RoleId, roleModel);
                }
                if (!assignedRoleIdMap.ContainsKey(roleModel.RoleId))
                {
                    rolesModel.AvailableRoles.Add(roleModel);
                }
            }

            // GroupRoles follows the order of the mapping rows; a mapped id missing from
            // roles.Result is silently dropped.
            foreach (var assignedRoleId in assignedRoleIds)
            {
                if (roleIdWithRoleMap.ContainsKey(assignedRoleId))
                {
                    rolesModel.GroupRoles.Add(roleIdWithRoleMap[assignedRoleId]);
                }
            }

            // The status changes to success only after both lists are complete.
            serviceResponse.ResponseStatus = ResponseStatus.success;
            serviceResponse.Result = rolesModel;
            Logger.LogDebug("Fetched Roles from Group: {0}", rolesModel);
            Logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Deletes users from group
        /// </summary>
        /// <param name="userIds"></param>
        /// <param name="groupId"></param>
        /// <returns>Dictionary of userId and its status for deletion</returns>
        public async Task<ServiceResponse<Dictionary<Guid, string>>> DeleteUsersFromGroup(Guid[] userIds, Guid groupId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<Dictionary<Guid, string>>();

            //verifies if the group id is valid
            var serviceResponseGroup = await CheckIfGroupIsValid(groupId);
            // Applies the same tenant, state and scope rules as AddUsersToGroup before any
            // membership is touched.
            if (!serviceResponseGroup)
            {
                Logger.LogDebug("Group with Id {0} doesnot exist", groupId);
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("Group_NotFound", string.Format("One or More Groups Does not exists"));
                return serviceResponse;
            }

            // The group is loaded with Users so members can be removed from the tracked
            // collection.
            var group = (await groupRepository.GetUsersInGroup(x => x.GroupId == groupId && x.State == (short)FinxState.Active && x.TenantId == finxContext.TenantId)).FirstOrDefault();

            var existingUsers = group.Users;

            // A group with no members returns NotFound with Group_No_User, even when userIds is
            // null.
            if (existingUsers == null || group.Users.Count == 0)
            {
                Logger.LogDebug("Group with Id {0} does not have any user", groupId);
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("Group_No_User", string.Format("Group Does not contain any user"));
                return serviceResponse;
            }

            // Set the user values for audit (before)
            string oldValues = string.Empty;

            // Snapshot of current member ids, used to narrow the requested ids to real members.
            List<Guid> existingUsersId = existingUsers.Select(x => x.UserId).ToList();
            Dictionary<Guid, string> response = new Dictionary<Guid, string>();

            List<Guid> deletedUserIds = new List<Guid>();
            // A null userIds means remove every member: the collection is replaced with null, and
            // every prior member id is reported as Deleted.
            if (userIds == null)
            {
                group.Users = null;
                deletedUserIds = existingUsers.Select(x => x.UserId).ToList();
            }
            else
            {
                // Requested ids that are not members are dropped here and reported later as
                // Not_Exists_In_Group or Not_Exists.
                var userIdsToDelete = userIds.Where(x => existingUsersId.Contains(x)).ToList();
                var users = userRepository.Get(x => userIdsToDelete.Contains(x.UserId) && x.State != (short)FinxState.Deleted).ToList();

                // Removes the entities returned by userRepository from the tracked collection; a
                // member whose user row is in Deleted state is not in users, so it stays.
                users.ForEach(x => group.Users.Remove(x));
                deletedUserIds = users.Select(x => x.UserId).ToList();

                if (AuditLogger.IsAuditEnabled())
                {
                    oldValues = GetAuditGroupDeleteValues(users);
                }
            }


            group.ModifiedBy = finxContext.LoggedInUserId;
            group.ModifiedDate = DateTimeOffset.UtcNow.DateTime;

            await groupRepository.SaveChangesAsync();

            // Set the group values for audit (after)
            if (AuditLogger.IsAuditEnabled())
            {
                // Recorded under default(Guid) rather than groupId; the old values hold only the
                // removed users' display names and stay empty when userIds was null.
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Group, default(Guid), oldValues, "", "it soft deletes", EnumActivity.Delete);
            }

            // Example: userIds [A,B,C] where A is a member, B a non-member user and C unknown
            // gives A Deleted, B Not_Exists_In_Group and C Not_Exists.
            deletedUserIds.ForEach(x => response.Add(x, APIResponse.Deleted.ToString()));

            if (userIds != null)
            {
                // Loads every non-deleted user, not filtered by tenant, to tell unknown ids apart
                // from ids that simply are not members.
                var usersPresent = userRepository.Get(x => x.State != (short)FinxState.Deleted).ToList();
                var userPresentIds = usersPresent.Select(x => x.UserId).ToList();
                var invalidUserID = userIds.Where(x => !userPresentIds.Contains(x)).ToList();

                // A repeated id in userIds would be added to the response twice and make
                // Dictionary.Add throw.
                var nonDeletedUserIds = userIds.Where(x => !deletedUserIds.Contains(x) && !invalidUserID.Contains(x)).ToList();
                nonDeletedUserIds.ForEach(x => response.Add(x, APIResponse.Not_Exists_In_Group.ToString()));
                invalidUserID.ForEach(x => response.Add(x, APIResponse.Not_Exists.ToString()));
            }

            serviceResponse.Result = response;
            serviceResponse.ResponseStatus = ResponseStatus.success;

            Logger.LogDebug("Deleted users from group : {0}", serviceResponse.Result);
            Logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// To get all group in the Datasource format which is used for creating views in the query
        /// </summary>
        /// <returns>returns all groups</returns>
        public ServiceResponse<IQueryable<ODataGroupModel>> GetGroups()
        {

            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<IQueryable<ODataGroupModel>>();

            // Blocks synchronously on the teamspace lookup because this method returns an
            // IQueryable rather than a Task.
            var tenantTask = Task.Run(async () => await iTeamSpaceDal.GetSingle(y => y.TeamSpaceId == finxContext.TeamspaceId.Value));
            var teamspace = tenantTask.Result;
            // Builds a deferred query of visible, non-system, teamspace-scoped, non-deleted groups
            // in this tenant and teamspace; UserCount counts every linked user, whatever its
            // state.
            serviceResponse.Result = groupRepository.Get(x => x.State != (int)FinxState.Deleted && x.TenantId == finxContext.TenantId && x.SSID == teamspace.SSID && !x.IsHidden && !x.IsSystemGroup && x.Scope == (int)EnumGroupScope.Teamspace).Select(x => new ODataGroupModel
            {
                GroupId = x.GroupId,
                Name = x.Name,
                Description = x.Description,
                State = x.State,
                ModifiedDate = x.ModifiedDate,
                TenantId = x.TenantId,
                Scope = x.Scope,
                SSID = x.SSID,
                UserCount = x.Users.Count,
                TeamspaceId = teamspace.TeamSpaceId

            }).AsQueryable();
            // Success is reported before the query has run, so database errors surface only when
            // the caller enumerates Result.
            serviceResponse.ResponseStatus = ResponseStatus.success;
            Logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Delete a Group
        /// </summary>
        /// <param name="GroupIds"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<bool>> DeleteGroups(Guid[] GroupIds)
        {
            Logger.LogDebug("Entering");

            // The helper validates and stages the deletes of groups and role mappings but saves
            // nothing.
            var serviceResponseOnCallingDeleteMethod = await deletegroupsWithoutSavingChangesInDB(GroupIds);

            // Result is false on empty input or when any id is missing, and in that case nothing
            // is committed.
            if (!serviceResponseOnCallingDeleteMethod.Result)
            {
                Logger.LogDebug("Exiting");
                return serviceResponseOnCallingDeleteMethod;
            }

            // The staged group and role-map deletions are committed through
            // groupRoleMapRepository's save.
            await groupRoleMapRepository.SaveChangesAsync();
            Logger.LogDebug("Exiting");

            return serviceResponseOnCallingDeleteMethod;
        }

        /// <summary>
        /// Deletes the groups belong to a team space
        /// </summary>
        /// <param name="SSID"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<bool>> DeletegroupsOfATeamspace(Guid SSID)
        {
            Logger.LogDebug("Entering");
            // Selects every group in the tenant with this SSID, whatever its state, scope or
            // flags.
            var group = groupRepository.Get(x => x.TenantId == finxContext.TenantId.Value && x.SSID == SSID);

            var serviceResponse = new ServiceResponse<bool>();
            // Get returns a query, so this branch is taken whenever the query is not null. An
            // empty teamspace then reaches the helper with zero ids and gets its NotFound
            // response, and nothing is saved here, so the caller must commit.
            if (group != null)
            {
                Logger.LogDebug("Exiting");
                return await deletegroupsWithoutSavingChangesInDB(group.Select(x => x.GroupId).ToArray());
            }

            Logger.LogDebug("TeamSpace with SSID : {0} does not contain any group", SSID);
            serviceResponse.Result = false;
            serviceResponse.AddError("Group_NotFound", string.Format("One or More Groups Does not exists"));
            serviceResponse.ResponseStatus = ResponseStatus.Unprocessable;
            Logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// /Getting the list of grouup in FinxGroup in Datasource
        /// </summary>
        /// <returns></returns>
        public ServiceResponse<IQueryable<ODataGroupListModel>> GetGroupsList()
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<IQueryable<ODataGroupListModel>>();

            // Same synchronous teamspace lookup and filter as GetGroups, but projects only the id,
            // name, tenant and teamspace.
            var tenantTask = Task.Run(async () => await iTeamSpaceDal.GetSingle(y => y.TeamSpaceId == finxContext.TeamspaceId.Value));
            var teamspace = tenantTask.Result;
            // The query stays deferred and is executed by whoever enumerates Result.
            serviceResponse.Result = groupRepository.Get(x => x.State != (int)FinxState.Deleted && x.TenantId == finxContext.TenantId && x.SSID == teamspace.SSID && !x.IsHidden && !x.IsSystemGroup && x.Scope == (int)EnumGroupScope.Teamspace).Select(x => new ODataGroupListModel
            {
                GroupId = x.GroupId,
                Name = x.Name,
                TenantId = x.TenantId,
                TeamspaceId = teamspace.TeamSpaceId
            }).AsQueryable();

            serviceResponse.ResponseStatus = ResponseStatus.success;
            Logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Getting Group and users for multiple groups by name. 
        /// Mainly used for Fetch admin and post runner information
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="SSID"></param>
        /// <returns></returns>
        public async Task<List<Group>> GroupAndUsersForMultipleGroupsByName(string[] groupName, Guid[] SSID)
        {
            // Returns raw Group entities with Users loaded for active groups whose name is in
            // groupName and whose SSID is in SSID, limited to the current tenant; an empty array
            // on either side matches nothing.
            Logger.LogDebug("Entering");

            //gets the group and users having the provided groupNames along with Tenant From where the query is called
            var groupsOfAdmin = await groupRepository.GetUsersInGroup(x => x.TenantId == finxContext.TenantId.Value && groupName.Contains(x.Name) && x.State == (short)FinxState.Active && SSID.Contains(x.SSID));

            Logger.LogDebug("Group and Users for Multiple Groups by Name: {0}", groupsOfAdmin);
            Logger.LogDebug("Exiting");

            return groupsOfAdmin;
        }

        /// <summary>
        /// Saves all the updates of group
        /// </summary>
        /// <param name="groupsToUpdate"></param>
        public void UpdateGroupsWithGroupDetails(Group[] groupsToUpdate)
        {
            Logger.LogDebug("Entering");
            // Only marks each group as updated in the repository; persisting requires a later
            // SaveChangesAsync by the caller.
            foreach (Group group in groupsToUpdate)
            {
                groupRepository.Update(group);
            }
            Logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Gets all the post runner present in the TeamSpace
        /// </summary>
        public async Task<ServiceResponse<List<UsersForPermission>>> GetSystemPostRunners()
        {
            Logger.LogDebug("Entering and Exiting");

            // Shortcut for the SystemPostRunner group in the current teamspace; TeamspaceId.Value
            // throws if the context has none.
            return await GetUserInGroupByNameAndTeamspace(GroupNames.SystemPostRunner, finxContext.TeamspaceId.Value);
        }

        /// <summary>
        /// Get users according to group with the specified name And TeamspaceName
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<List<UsersForRoleModel>>> GetUserInGroupByNameAndTeamspaceName(string name, string teamspaceName)
        {
            Logger.LogDebug("Entering");

            var serviceResponse = new ServiceResponse<List<UsersForRoleModel>>();

            // The teamspace is found by name within the current tenant, and GetSingle is expected
            // to yield one match or null.
            var teamspace = await iTeamSpaceDal.GetSingle(y => y.Name == teamspaceName && y.TenantId == finxContext.TenantId);

            if (teamspace == null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("TeamSpace_NotFound", string.Format("TeamSpace : {0} doesNot exists!", teamspaceName));
                return serviceResponse;
            }

            // As in GetUserInGroupByNameAndTeamspace, only a null query leads to NotFound; the
            // repository call does the real lookup.
            var groupDal = groupRepository.Get(x => x.Name == name && x.State == (short)FinxState.Active && x.TenantId == finxContext.TenantId);

            if (groupDal == null)
            {
                Logger.LogDebug("Group with name {0} doesn't exists", name);
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("Group_NotFound", string.Format("Group : {0} doesNot exists!", name));
                return serviceResponse;
            }
            // Uses the resolved teamspace's id, so callers can pass a name instead of an id.
            var result = await groupRepository.GetUserinGroupByNameAndTeamspace(name, (Guid)finxContext.TenantId, teamspace.TeamSpaceId);
            // Converts the repository's UsersForPermission rows into UsersForRoleModel through
            // AutoMapper.
            var returnUsers = UGMap.mapper.Map<List<UsersForPermission>,List<UsersForRoleModel>>(result);

            serviceResponse.ResponseStatus = ResponseStatus.success;
            serviceResponse.Result = returnUsers;

            Logger.LogDebug("Users Fetched : {0}", result);
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }






        //Private methods


        private string GetAuditGroupValues(Group group)
        {
            // Builds the audit JSON for a group: its members mapped to UsersForPermission, plus
            // Name and Description; a null Users collection yields an empty array.
            List<UsersForPermission> usersForPermission = new List<UsersForPermission>();
            if (group.Users != null)
            {
                group.Users.ToList().ForEach(x => usersForPermission.Add(UGMap.mapper.Map<User, UsersForPermission>(x)));
            }
            // The anonymous type's property names become the JSON keys, so renaming them changes
            // the stored audit format.
            var groupValuesForAudit = new { userForPermission = usersForPermission, Name = group.Name, Description = group.Description };
            return Newtonsoft.Json.JsonConvert.SerializeObject(groupValuesForAudit);
        }

        /// <summary>
        /// Serializes the listed profile fields of each user into a JSON array; used for the users
        /// added in AddUsersToGroup.
        /// </summary>
        private string GetAuditGroupValues(List<User> user_Dal)
        {
            // An empty list serializes as "[]".
            var users = user_Dal
                .Select(user => new
                {
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    DisplayName = user.DisplayName,
                    Department = user.Department,
                    Designation = user.Designation,
                    Email = user.Email,
                    Suffix = user.Suffix,
                    Prefix = user.Prefix,
                    UserName = user.UserName,
                });

            return Newtonsoft.Json.JsonConvert.SerializeObject(users);
        }

        /// <summary>
        /// Produces a JSON array of objects each holding one DisplayName under the key "Users";
        /// used as the old values when members are removed.
        /// </summary>
        private string GetAuditGroupDeleteValues(List<User> users)
        {
            var user_Dal = users
                .Select(user => new
                {
                    Users = user.DisplayName
                });

            return Newtonsoft.Json.JsonConvert.SerializeObject(user_Dal);
        }

        /// <summary>
        /// Wraps each whole Group entity under a "Groups" key, so the output includes whatever
        /// navigation properties are loaded.
        /// </summary>
        private string GetAuditGroupDeleteValues(List<Group> group)
        {
            var group_Dal = group
                .Select(groups => new
                {
                    Groups = groups
                });

            return Newtonsoft.Json.JsonConvert.SerializeObject(group_Dal);
        }

        /// <summary>
        /// Check if the provided groupId is valid
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        private async Task<bool> CheckIfGroupIsValid(Guid groupId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<Group>();

            // This variant compares against the nullable TeamspaceId without .Value, so it does
            // not throw when the context has no teamspace; the lookup simply finds no match.
            var teamspace = await iTeamSpaceDal.GetSingle(y => y.TeamSpaceId == finxContext.TeamspaceId);
            //getting the group of user if exists
            var group = await groupRepository.GetSingle(x => x.GroupId == groupId && x.State == (short)FinxState.Active && x.TenantId == finxContext.TenantId && (x.SSID == teamspace.SSID || x.Scope == (int)EnumGroupScope.Tenant));

            // True only for an active group of the current tenant that is in the current teamspace
            // or tenant-scoped.
            if (group != null)
            {
                Logger.LogDebug("Exiting");
                return true;
            }
            Logger.LogDebug("The groupId is invalid : {0},No Group found", groupId);
            Logger.LogDebug("Exiting");
            return false;
        }

        /// <summary>
        /// common method for delete only, This method is meant for both bulk delete and delete
        /// </summary>
        /// <param name="GroupIds"></param>
        /// <returns></returns>
        private async Task<ServiceResponse<bool>> deletegroupsWithoutSavingChangesInDB(Guid[] GroupIds)
        {
            // Result starts false, so every early return reports failure without further
            // assignment.
            Logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;

            // Null or empty input returns NotFound before any query is run.
            if (GroupIds == null || GroupIds.Count() == 0)
            {
                Logger.LogDebug("No Group Available to delete");
                serviceResponse.AddError("Groups_To_Delete_Is_Empty", string.Format("One or More Groups Does not exists"));
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                return serviceResponse;
            }


            // Groups are limited to the current tenant and loaded with Users and Policies so those
            // links can be cleared before deletion.
            List<Group> groups = await groupRepository.GetUsersAndPoliciesInGroup(x => x.TenantId == finxContext.TenantId.Value && GroupIds.Contains(x.GroupId));

            // Role mappings are matched on GroupID alone, with no SSID or tenant filter.
            var groupRoles =  groupRoleMapRepository.Get(x => GroupIds.Contains(x.GroupID));


            var groupdIdsNotDeleted = new List<Guid>();
            // All-or-nothing: a single unknown id aborts the whole batch. A repeated id also
            // fails, because [G1,G1] gives a count of 2 against 1 loaded group.
            if (groups == null || GroupIds.Count() != groups.Count)
            {
                Logger.LogDebug("No Group Found to delete or There is some invalid group Id which you are trying to delete");
                // Example: GroupIds [G1,G2] with only G1 found gives [G2]; these ids are only
                // logged, and the response carries the generic error.
                groupdIdsNotDeleted = GroupIds.Where(x => !(groups.Select(y => y.GroupId).Contains(x))).ToList();
                Logger.LogDebug("GroupId/GroupIds with id/ids {0} Not Found", string.Join(";", groupdIdsNotDeleted));

                serviceResponse.AddError("Group_NotFound", string.Format("One or More Groups Does not exists"));
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                return serviceResponse;
            }


            // Each group's user and policy links are emptied before the groups are removed, so
            // memberships go with the delete.
            foreach (var group in groups)
            {
                group.Users = new List<User>();
                group.Policies = new List<Policy>();
            }
            // Both DeleteRange calls only stage removals; DeleteGroups commits them, while
            // DeletegroupsOfATeamspace leaves that to its caller.
            var groupDeleted = groupRepository.DeleteRange(groups);

            // Removes every role mapping found for the requested group ids.
            groupRoleMapRepository.DeleteRange(groupRoles);


            serviceResponse.ResponseStatus = ResponseStatus.success;
            serviceResponse.Result = true;
            Logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Serializes each role id as an object with a single "role" key.
        /// </summary>
        private string GetAuditRoleValues(List<Guid> allRoleId)
        {
            var roles = allRoleId
                .Select(role => new
                {
                    role = role,

                });

            return Newtonsoft.Json.JsonConvert.SerializeObject(roles);
        }

    }
}
