/*
 * Grants, widens and removes per-user permission masks on a data item by editing its access rows
 * through the data item access repository. It also passes mask lookups, service tokens and
 * permission checks on to the user repository, an auth helper and the authorization repository.
 * The list-based UpdateDataItemPermission cleans its user list and calls the task-returning
 * overload. That overload does all its work synchronously and returns a completed task. It
 * resolves which users to touch, loads their existing rows in one query, then edits, adds or
 * deletes rows per user before an optional save.
 */
using AutoMapper;
using System.Data.Entity;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.Auth;
using MelriTro.DAL;
using MelriTro.DAL.Entities.UG;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Shared.Exceptions;

namespace MelriTro.UG.Services
{
    public class AuthorizationService : IAuthorizationService
    {
        readonly ILogger<AuthorizationService> logger;
        readonly IDataItemAccessRepository dataItemAccessRepository = null;
        readonly IUserRepository userRepository = null;
        readonly IGroupService groupService = null;
        private readonly FinxContext finxContext = null;
        private readonly IAuthorizationRepository authorizationRepository;

        public AuthorizationService(FinxContext finxContext,ILogger<AuthorizationService> Logger, IDataItemAccessRepository dataItemAccessRepository, IUserRepository userRepository, IGroupService groupService, IAuthorizationRepository authorizationRepository)
        {
            this.finxContext = finxContext;
            this.logger = Logger;
            this.userRepository = userRepository;
            this.dataItemAccessRepository = dataItemAccessRepository;
            this.groupService = groupService;
            this.authorizationRepository = authorizationRepository;
        }
        
        /// <summary>
        /// Duplicate ids are dropped, and a null or empty list becomes null so the overload
        /// resolves users itself. With no originator name, only permissionUpdate 2 goes on,
        /// targeting every user who already has a row; any other value throws WorkflowException.
        /// This call always saves and blocks on the completed task to return its bool.
        /// </summary>
        public bool UpdateDataItemPermission(List<Guid> userlist, Guid dataitemId, long mask, int permissionUpdate)
        {
            bool IsResult = false;
            List<Guid> UserId = new List<Guid>();
            if (userlist != null)
            {
                UserId = userlist.Distinct().ToList();
            }
            if (!UserId.Any())
            {
                UserId = null;
            }
            IsResult = UpdateDataItemPermission(dataitemId, mask, permissionUpdate, UserId, true).Result.Result;
            return IsResult;
        }
        /// <summary>
        /// permissionUpdate 0 replaces a user's mask, 1 ORs the new bits into it, and any other
        /// value deletes the user's row. Modes 0 and 1 also create a row with the given mask for
        /// users who have none. Result is false only when no user is left to process. With
        /// ExecuteSaveChanges false, the edits stay pending in the repository for the caller to
        /// save.
        /// </summary>
        public Task<ServiceResponse<bool>> UpdateDataItemPermission(Guid dataitemId, long mask, int permissionUpdate, List<Guid> UserId = null, bool ExecuteSaveChanges = true, string originatorName = null)
        {
            logger.LogDebug("Authorization Service UpdateDataItemPermission Method Started");
            ServiceResponse<bool> response = new ServiceResponse<bool> ();
            response.Result = true;
            if (UserId == null)
            {
                UserId = new List<Guid>();
                if (!string.IsNullOrEmpty(originatorName))
                {
                    // The originator's name is used to look up one user id, which becomes the only
                    // target.
                    var UGetUserId = userRepository.Get(x => x.UserName == originatorName).Select(x => x.UserId).SingleOrDefault();
                    UserId.Add(UGetUserId);
                }
                else
                {
                    if (permissionUpdate == 2)
                    {
                        // Mode 2 with no users given targets every user that currently has a row
                        // for this data item, so all of them lose access.
                        var TempUser = dataItemAccessRepository.Get(x => x.DataitemId == dataitemId).Select(x => x.UserId).ToList();
                        UserId.AddRange(TempUser);
                    }
                    else
                    {
                        throw new WorkflowException("Invalid_User", "Invalid_User");
                    }
                }
            }
            if (UserId.Any())
            {
                logger.LogDebug("Authorization Service UpdateDataItemPermission User is not Null");
                // One query fetches the existing rows for all target users, and the loop then
                // matches them in memory.
                var dataItemUsers = dataItemAccessRepository.Get(x => x.DataitemId == dataitemId && UserId.Contains(x.UserId)).ToList();
                foreach (Guid id in UserId)
                {
                    DataItemAccessUsers dataItemUser = null;
                    if (dataItemUsers.Any())
                    {
                        // SingleOrDefault expects at most one row per user for this data item.
                        dataItemUser = dataItemUsers.Where(x => x.UserId == id).SingleOrDefault();
                    }
                    if (dataItemUser != null)
                    {
                        if (permissionUpdate == 0)
                        {
                            logger.LogDebug("Authorization Service UpdateDataItemPermission User is not Null and Overwriting Permission");
                            dataItemUser.Mask = mask;
                        }
                        else if (permissionUpdate == 1)
                        {
                            logger.LogDebug("Authorization Service UpdateDataItemPermission User is not Null and Adding Permission");
                            // Example: an existing mask of 5 (0101) ORed with 2 (0010) becomes 7
                            // (0111), and bits already set stay set.
                            dataItemUser.Mask = dataItemUser.Mask | mask;
                        }
                        else
                        {
                            logger.LogDebug("Authorization Service UpdateDataItemPermission User is not Null and Deleting Permission");
                            dataItemAccessRepository.Delete(dataItemUser);
                        }
                    }
                    else
                    {
                        // A missing row is only created for overwrite or add; a delete for a user
                        // with no row is skipped.
                        if (permissionUpdate == 1 || permissionUpdate == 0)
                        {
                            var dataitemAccess = new DataItemAccessUsers()
                            {
                                UserId = id,
                                DataitemId = dataitemId,
                                Mask = mask
                            };
                            dataItemAccessRepository.Add(dataitemAccess);
                        }
                    }
                }
                logger.LogDebug("Authorization Service Save Changes");
                // Without this save, the added, changed and deleted rows stay unsaved until the
                // caller saves the repository.
                if (ExecuteSaveChanges)
                    dataItemAccessRepository.SaveChanges();
            }
            else
            {
                logger.LogDebug("Authorization Service User is NULL ");
                response.Result = false;
            }
            logger.LogDebug("Authorization Service UpdateDataItemPermission Method Completed");

            return Task.FromResult(response);

        }
        /// <summary>
        /// Getting Permission Masks of given data item for given user
        /// </summary>
        public async Task<List<long>> GetPermissionMasksOfDataItemByUser(
                                                                    Guid TenantId,
                                                                    Guid TeamspaceId,
                                                                    Guid UserId,
                                                                    Guid libraryid,
                                                                    Guid DataItemId)
        {
            // Delegates to the user repository and awaits its list of masks.
            return await userRepository.GetPermissionMasksOfDataItemByUser(TenantId, TeamspaceId, UserId, libraryid, DataItemId);
        }

        public string GetServiceToken(Guid ServiceId, string Username, string MachineName, string ServiceName, string ExpiryTicks, Identifiers Identifier)
        {
            // The helper takes the expiry before the user name, so the arguments are reordered
            // here.
            return AuthCommonFunc.CreateServiceToken(ServiceId, ExpiryTicks, Username, MachineName, ServiceName, Identifier);
        }


        public bool CheckPermission(string Username, Guid TenantId, Guid TeamspaceId, Guid UserId, int AuthorizationToCheck)
        {
            // The numeric authorization is turned into its EnumAuthorization member name, and
            // Enum.GetName yields null for a value with no member. The ids go on in user,
            // teamspace, tenant order, and -1 is passed as the final argument.
            return authorizationRepository.CheckPermission(Username,UserId, TeamspaceId, TenantId, Enum.GetName(typeof(EnumAuthorization), AuthorizationToCheck), -1);
        }
     }
}
