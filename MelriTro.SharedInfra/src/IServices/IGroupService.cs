/*
 * Declares group management: create and update, lookups by id or name, adding and removing
 * members, queryable listings, and deletion of groups. It also reads the users of a group for
 * permission and role purposes.
 */
#region
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra.Models;
#endregion

namespace MelriTro.SharedInfra.IServices
{
    public interface IGroupService
    {
        Task<ServiceResponse<GetGroupModel>> CreateGroup(CreateGroupModel group);

        Task<ServiceResponse<GetGroupModel>> UpdateGroup(UpdateGroupModel group, Guid groupId);

        Task<ServiceResponse<GetGroupRoleModel>> GetGroupRolesById(Guid groupId);

        /// <summary>
        /// IncludeScope is optional and defaults to true.
        /// </summary>
        Task<ServiceResponse<GetGroupModel>> GetByName(string Name, bool IncludeScope = true);

        Task<ServiceResponse<List<UserModel>>> GetUsersInGroup(Guid groupId);

        /// <summary>
        /// Membership changes take several user Guids at once and return a dictionary keyed by user
        /// Guid with string values.
        /// </summary>
        Task<ServiceResponse<Dictionary<Guid, string>>> AddUsersToGroup(Guid[] userIds, Guid groupId);

        Task<ServiceResponse<Dictionary<Guid, string>>> DeleteUsersFromGroup(Guid[] userIds, Guid groupId);

        Task<ServiceResponse<List<UsersForPermission>>> GetUserInGroupByNameAndTeamspace(string name,Guid teamspaceId);

        ServiceResponse<IQueryable<ODataGroupModel>> GetGroups();

        Task<ServiceResponse<bool>> DeleteGroups(Guid[] GroupIds);

        /// <summary>
        /// Takes a single SSID Guid rather than a list of group ids.
        /// </summary>
        Task<ServiceResponse<bool>> DeletegroupsOfATeamspace(Guid SSID);

        /// <summary>
        /// Returns DAL.Group entities directly, without ServiceResponse, for arrays of group names
        /// and SSIDs.
        /// </summary>
        Task<List<DAL.Group>> GroupAndUsersForMultipleGroupsByName(string[] groupName, Guid[] SSID);

        /// <summary>
        /// Synchronous and void, so the caller gets no result back from the update.
        /// </summary>
        void UpdateGroupsWithGroupDetails(DAL.Group[] groupsToUpdate);

        ServiceResponse<IQueryable<ODataGroupListModel>> GetGroupsList();

        Task<ServiceResponse<List<UsersForPermission>>> GetSystemPostRunners();

        /// <summary>
        /// Here the teamspace is given by name, while GetUserInGroupByNameAndTeamspace takes its
        /// Guid.
        /// </summary>
        Task<ServiceResponse<List<UsersForRoleModel>>> GetUserInGroupByNameAndTeamspaceName(string name,string teamspaceName);
    }
}
