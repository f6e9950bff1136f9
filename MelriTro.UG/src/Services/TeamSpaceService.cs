/*
 * Manages the teamspaces of the tenant held in FinxContext. It creates one from a language
 * resource file, renames one and replaces the users of its three system groups, reads them under
 * the caller's access rights, chooses the teamspace a user starts in, lists group members per
 * teamspace, and marks teamspaces for deletion. Data goes through the teamspace repository, and
 * group membership goes through the group service. When auditing is enabled, Create and Update
 * send JSON snapshots built by the private helpers near the end. Update reads back the saved
 * memberships through GetAppAdminsForAppByAppId to fill its result.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using Newtonsoft.Json;
using MelriTro.DAL;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.IServices.UG;

namespace MelriTro.UG.Services
{
    public class TeamSpaceService : ITeamSpaceService
    {
        private readonly ILogger<TeamSpaceService> Logger;
        public readonly ITeamSpaceRepository _teamSpaceDal = null;
        public readonly ITenantRepository _tenantDal = null;
        private readonly FinxContext finxContext = null;
        private readonly IUserProfileRepository userProfileRepository = null;
        private readonly IUserRepository userRepository = null;
        private readonly IGroupService groupService = null;
        private readonly IAuditLog AuditLogger = null;
        private readonly SharedInfra.Scheduler.IJobManager jobManager;
        private readonly IDeletedMarkedObjectsService deletedMarkedObjectsService;
        public TeamSpaceService(ITeamSpaceRepository teamSpaceDal, ITenantRepository tenantDal, FinxContext finxContext, ILogger<TeamSpaceService> Logger, IUserProfileRepository userProfileRepository, IUserRepository userRepository, IGroupService groupService,IAuditLog auditLogger, SharedInfra.Scheduler.IJobManager jobManager, IDeletedMarkedObjectsService deletedMarkedObjectsService)
        {
            _teamSpaceDal = teamSpaceDal;
            _tenantDal = tenantDal;
            this.finxContext = finxContext;
            this.Logger = Logger;
            this.userRepository = userRepository;
            this.userProfileRepository = userProfileRepository;
            this.groupService = groupService;
            AuditLogger = auditLogger;
            this.jobManager = jobManager;
            this.deletedMarkedObjectsService = deletedMarkedObjectsService;
        }

        /// <summary>
        /// This serice=ice is used to create a Teamsapce.
        /// </summary>
        /// <param name="baseteamSpace_Model"></param>
        public async Task<ServiceResponse<TeamSpaceModel>> Create(BaseTeamspace_Model baseteamSpace_Model)
        {
            // The steps run in order: admin list check, name uniqueness, default language,
            // resource path check, file read, creation and save, then a second read by name that
            // builds the result and the audit entry.
            Logger.LogDebug("Entering");
            var oldValues = string.Empty;
            ServiceResponse<TeamSpaceModel> response = new ServiceResponse<TeamSpaceModel>();
           
            // Only a non-null empty admin list is rejected at this step.
            if (baseteamSpace_Model.AdminUsers != null && baseteamSpace_Model.AdminUsers.Count() == 0)
            {
                Logger.LogError("Atleast one Admin User should be specified");
                response.ResponseStatus = SharedInfra.ResponseStatus.ValidationFailed;
                response.AddError("Admin_User_Not_Selected", "Admin_User_Not_Selected");
                Logger.LogDebug("Exiting");
                return response;
            }
            // Names are unique among the tenant's enabled teamspaces, and the input is trimmed
            // before comparing, so " Sales " collides with an existing "Sales" and gives
            // UpdateConflict.
            var isExistTeamSpaceName = await _teamSpaceDal.GetSingle(x => x.Name == baseteamSpace_Model.Name.Trim() && x.TenantId == finxContext.TenantId && x.State == (int)EnumAppState.Enabled);
            if (isExistTeamSpaceName != null)
            {
                Logger.LogError("TeamSpace Name " + baseteamSpace_Model.Name + " already exists");
                response.ResponseStatus = SharedInfra.ResponseStatus.UpdateConflict;
                response.AddError("TeamSpace_Name_Duplicate", "App Name " + baseteamSpace_Model.Name + " already exists");
                Logger.LogDebug("Exiting");
                return response;
            }

            // With no language given, the tenant's numeric LanguageId is turned into its
            // EnumLanguage name. That name picks the resource file and is parsed back to a number
            // further down.
            if (baseteamSpace_Model.LanguageId == null)
            {
                var isExistTenant = await _tenantDal.GetSingle(x => x.TenantId == finxContext.TenantId);
                EnumLanguage teamspaceLanguage = (EnumLanguage)Enum.ToObject(typeof(EnumLanguage), isExistTenant.LanguageId);
                baseteamSpace_Model.LanguageId = teamspaceLanguage.ToString();
            }

            // User ids are joined with ";" into one string per role, so two admins give "id1;id2".
            // A null designer or DDA list becomes an empty string.
            string adminUsers = string.Join(";", (from x in baseteamSpace_Model.AdminUsers select x.UserId));
            string SystemPostDesignerUsers = baseteamSpace_Model.SystemPostDesignerUsers == null ? "" : string.Join(";", (from x in baseteamSpace_Model.SystemPostDesignerUsers select x.UserId));    
            string QueryDDAUsers = baseteamSpace_Model.QueryDDAUsers == null ? "" : string.Join(";", (from x in baseteamSpace_Model.QueryDDAUsers select x.UserId));
            
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            // The directory is resolved to an absolute path so the prefix check below compares
            // like with like.
            string resourceDirectory = Path.GetFullPath(Path.Combine(directory, @"bin\Resources\"));
            string path = Path.GetFullPath(Path.Combine(resourceDirectory, baseteamSpace_Model.LanguageId + ".json"));
            // The resolved file must lie inside the resources folder. A LanguageId of "en" maps to
            // ...\bin\Resources\en.json and passes, while "..\x" resolves to ...\bin\x.json and is
            // rejected as ValidationFailed.
            if (!path.StartsWith(resourceDirectory, StringComparison.OrdinalIgnoreCase))
            {
                Logger.LogError("Language " + baseteamSpace_Model.LanguageId + " is not valid");
                response.ResponseStatus = SharedInfra.ResponseStatus.ValidationFailed;
                response.AddError("Language_Not_Valid", "Language " + baseteamSpace_Model.LanguageId + " is not valid");
                Logger.LogDebug("Exiting");
                return response;
            }
            
            Dictionary<string, string> param;
           
                // The file is read as one flat JSON object of string keys and values and passed to
                // CreateTeamspace as param; a missing file makes StreamReader throw.
                using (StreamReader r = new StreamReader(path))
                {
                    string jsonString = r.ReadToEnd();
                    param = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);
                }
                   
            // Enum.Parse throws when LanguageId matches no EnumLanguage member, and this happens
            // after the file has already been read.
            int teamspaceLanguageId = (Convert.ToInt32((EnumLanguage)Enum.Parse(typeof(EnumLanguage), baseteamSpace_Model.LanguageId)));
            
             // CreateTeamspace is called synchronously and is followed by SaveChangesAsync, before
             // the new row is looked up.
             _teamSpaceDal.CreateTeamspace(baseteamSpace_Model.Name, baseteamSpace_Model.Description, finxContext.LoggedInUserId.Value, finxContext.TenantId.Value, adminUsers, SystemPostDesignerUsers, QueryDDAUsers, param, teamspaceLanguageId);
            await _teamSpaceDal.SaveChangesAsync();  
         
            // The new row is found again by its trimmed name among the tenant's enabled teamspaces
            // to get its id and mapped model. If nothing matches, ValidationFailed is returned
            // with no error entry.
            var createdTeamspace = await _teamSpaceDal.GetSingle(x => x.Name == baseteamSpace_Model.Name.Trim() && x.TenantId == finxContext.TenantId && x.State == (int)EnumAppState.Enabled);

            if (createdTeamspace != null)
            {

                response.Result = UGMap.mapper.Map<TeamSpace, TeamSpaceModel>(createdTeamspace);
                response.ResponseStatus = SharedInfra.ResponseStatus.OperationExecuted;
                Logger.LogDebug("Newly created TeamspaceId: " + response.Identifier + "");

                if (AuditLogger.IsAuditEnabled())
                {
                    var newValues = BaseTeamspace_ModelValues(baseteamSpace_Model);
                    // A creation has no prior state, so oldValues stays an empty string.
                    AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.TeamSpace, createdTeamspace.TeamSpaceId, oldValues, newValues, "TeamSpace Created", EnumActivity.AsIs);

                }
            }
            else
            {
                response.ResponseStatus = SharedInfra.ResponseStatus.ValidationFailed;
                Logger.LogDebug("TeamSpace not created");
            }
            Logger.LogDebug("Exiting");
            return response;

        }


        /// <summary>
        /// This servce is used to update name and description of Teamspace
        /// </summary>
        /// <param name="baseteamSpace_Model"></param>
        /// <param name="teamSpaceId"></param>
        public async Task<ServiceResponse<TeamspaceAndAdminUserDetails>> Update(BaseTeamspace_Model baseteamSpace_Model, Guid teamSpaceId)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<TeamspaceAndAdminUserDetails>();
            // Result is created up front, so even error responses carry an empty details object.
            response.Result = new TeamspaceAndAdminUserDetails();
            if (baseteamSpace_Model.AdminUsers.Count() == 0)
            {
                Logger.LogError("Atleast one Admin User should be specified");
                response.ResponseStatus = SharedInfra.ResponseStatus.ValidationFailed;
                response.AddError("Admin_User_Not_Selected", "Please select Admin User");
                Logger.LogDebug("Exiting");
                return response;
            }
            // Only an enabled teamspace of the current tenant can be updated; anything else gives
            // NotFound.
            var isExitTeamSpace = await _teamSpaceDal.GetSingle(x => x.TeamSpaceId == teamSpaceId && x.TenantId == finxContext.TenantId && x.State == (int)EnumAppState.Enabled);
            if (isExitTeamSpace == null)
            {
                Logger.LogError("TeamSpace " + baseteamSpace_Model.Name + " doesn't exists");
                response.AddError("TeamSpace_NotFound", "TeamSpace " + baseteamSpace_Model.Name + " doesn't exists");
                response.ResponseStatus = SharedInfra.ResponseStatus.NotFound;
                Logger.LogDebug("Exiting");
                return response;
            }

            var isExistTeamSpaceName = await _teamSpaceDal.GetSingle(x => x.Name == baseteamSpace_Model.Name.Trim() && x.State == (int)EnumAppState.Enabled && x.TenantId == finxContext.TenantId);
            // A name is a conflict only when another teamspace holds it, so keeping the current
            // name passes.
            if (isExistTeamSpaceName != null && isExitTeamSpace.TeamSpaceId != isExistTeamSpaceName.TeamSpaceId)
            {
                Logger.LogError("TeamSpace Name " + baseteamSpace_Model.Name + " already exists in this workspace");
                response.AddError("TeamSpace_Name_Duplicate", "TeamSpace Name " + baseteamSpace_Model.Name + " already exists in this workspace");
                response.ResponseStatus = SharedInfra.ResponseStatus.UpdateConflict;
                Logger.LogDebug("Exiting");
                return response;
            }
            var oldValues = string.Empty;
            // The old snapshot must be taken before Name and Description are overwritten below, or
            // the audit would show the new values on both sides.
            if (AuditLogger.IsAuditEnabled())
            {
               oldValues = TeamSpaceModelValues(isExitTeamSpace);
            }
            isExitTeamSpace.ModifiedBy = finxContext.LoggedInUserId.Value;
            isExitTeamSpace.ModifiedDate = DateTime.UtcNow;
            isExitTeamSpace.Name = baseteamSpace_Model.Name;
            isExitTeamSpace.Description = baseteamSpace_Model.Description;

            if (Logger.IsEnabled(LogLevel.Debug))
            {
                Logger.LogDebug("About to update TeamSpace");
                Logger.LogDebug("CreatedBy: " + isExitTeamSpace.CreatedBy + "");
                Logger.LogDebug("TenantId: " + isExitTeamSpace.TenantId + "");
                Logger.LogDebug("CreatedDate: " + isExitTeamSpace.CreatedDate + "");
                Logger.LogDebug("Description: " + isExitTeamSpace.Description + "");
                Logger.LogDebug("ModifiedBy: " + isExitTeamSpace.ModifiedBy + "");
                Logger.LogDebug("ModifiedDate: " + isExitTeamSpace.ModifiedDate + "");
                Logger.LogDebug("Name: " + isExitTeamSpace.Name + "");
                Logger.LogDebug("State: " + isExitTeamSpace.State + "");
                Logger.LogDebug("TeamspaceId: " + isExitTeamSpace.TeamSpaceId + "");
            }

            // The requested users are reduced to id arrays, and null designer or DDA lists become
            // empty arrays, so the query below can call Contains on all three.
            Guid[] AdminUsersArray = baseteamSpace_Model.AdminUsers.Select(z => z.UserId).ToArray();
            Guid[] SystemPostDesignerUsersArray = baseteamSpace_Model.SystemPostDesignerUsers == null ? new Guid[0] : baseteamSpace_Model.SystemPostDesignerUsers.Select(z => z.UserId).ToArray();
            Guid[] QueryDDAUsersArray = baseteamSpace_Model.QueryDDAUsers == null ? new Guid[0] : baseteamSpace_Model.QueryDDAUsers.Select(z => z.UserId).ToArray();
            // One query loads the tenant's active users among all requested ids. Ids that are
            // inactive or belong to another tenant are left out of every group without an error.
            var UsersInDB = await userRepository.Get(x => x.TenantId == finxContext.TenantId && x.State == (int)UserState.Active && (AdminUsersArray.Contains(x.UserId)|| SystemPostDesignerUsersArray.Contains(x.UserId)|| QueryDDAUsersArray.Contains(x.UserId))).ToListAsync();
            
            // The three system groups are handled together: CentralApplicationAdmin,
            // SystemPostDesigner and QueryDDA, fetched with their users for this teamspace's SSID.
            string[] groupName = { EnumDefaultAppGroups.CentralApplicationAdmin.ToString(), EnumDefaultAppGroups.SystemPostDesigner.ToString(), EnumDefaultAppGroups.QueryDDA.ToString() };
            var AdminGroupAlongWithUser = await groupService.GroupAndUsersForMultipleGroupsByName(groupName, new Guid[] { isExitTeamSpace.SSID });
            
            // The admin and designer groups must be system groups, while the QueryDDA group below
            // is matched by name only. SingleOrDefault throws if more than one group matches.
            var AdminGroup = AdminGroupAlongWithUser.Where(x => x.Name == EnumDefaultAppGroups.CentralApplicationAdmin.ToString() && x.IsSystemGroup == true).SingleOrDefault();
            // Each group's Users list is replaced with the filtered users, so members missing from
            // the request are removed from that group.
            AdminGroup.Users = UsersInDB.Where(x => baseteamSpace_Model.AdminUsers.Select(z => z.UserId).Contains(x.UserId)).ToList();

            var SystemPostDesignerGroup = AdminGroupAlongWithUser.Where(x => x.Name == EnumDefaultAppGroups.SystemPostDesigner.ToString() && x.IsSystemGroup == true).SingleOrDefault();
            SystemPostDesignerGroup.Users = UsersInDB.Where(x => SystemPostDesignerUsersArray.Contains(x.UserId)).ToList();

            var QueryDDAGroup = AdminGroupAlongWithUser.Where(x => x.Name == EnumDefaultAppGroups.QueryDDA.ToString()).SingleOrDefault();
            QueryDDAGroup.Users = UsersInDB.Where(x => QueryDDAUsersArray.Contains(x.UserId)).ToList();

            // The group changes and the teamspace edits above are followed by a single
            // SaveChangesAsync on the teamspace repository.
            groupService.UpdateGroupsWithGroupDetails(new Group[] { AdminGroup, SystemPostDesignerGroup, QueryDDAGroup });
            await _teamSpaceDal.SaveChangesAsync();

            // Membership is read back after saving, so the result reflects what was stored rather
            // than the request. With no row for the teamspace, each list defaults to empty.
            var adminUsersInDBAfterUpdating  = await GetAppAdminsForAppByAppId(new Guid[] { isExitTeamSpace.TeamSpaceId });

            response.Result.AppAdmins = adminUsersInDBAfterUpdating.Result.FirstOrDefault() == null ? new List<AdminModel>() : adminUsersInDBAfterUpdating.Result.FirstOrDefault().AppAdmins;
            response.Result.AppSystemPostDesigner = adminUsersInDBAfterUpdating.Result.FirstOrDefault() == null ? new List<AdminModel>() : adminUsersInDBAfterUpdating.Result.FirstOrDefault().AppSystemPostDesigner;
            response.Result.AppQueryDDA = adminUsersInDBAfterUpdating.Result.FirstOrDefault() == null ? new List<AdminModel>() : adminUsersInDBAfterUpdating.Result.FirstOrDefault().AppQueryDDA;
            response.Result.Name = isExitTeamSpace.Name;
            response.Result.Description = isExitTeamSpace.Description;
            response.Result.TeamspaceId = isExitTeamSpace.TeamSpaceId;

            if (AuditLogger.IsAuditEnabled())
            {
                // The new-values snapshot comes from the request model. It lists user names as
                // sent, including users dropped by the active-user filter.
                var newValues = BaseTeamspace_ModelValues(baseteamSpace_Model);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.TeamSpace, response.Result.TeamspaceId, oldValues, newValues, "Teamspace Updated", EnumActivity.Update);
               
            }
            response.ResponseStatus = SharedInfra.ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return response;
        }



        /// <summary>
        /// This service is used to get Teamspace details by teamsapce
        /// </summary>
        /// <param name="teamSpaceId"></param>
        public async Task<ServiceResponse<TeamSpaceModel>> GetById(Guid teamSpaceId)
        {

            // Finds only an enabled teamspace that the logged-in user may view through the
            // ViewTeams permission; missing, disabled and not permitted all give NotFound.
            // ApplicationDefaultsService.checkFinxContextExists relies on this call to validate
            // the current teamspace.
            Logger.LogDebug("Entering");
            ServiceResponse<TeamSpaceModel> response = new ServiceResponse<TeamSpaceModel>();
            // LoggedInUserId.Value throws when no user is logged in.
            var teamSpaceDal = await _teamSpaceDal.GetByAccess(x => x.TeamSpaceId == teamSpaceId && x.State == (int)EnumAppState.Enabled, finxContext.LoggedInUserId.Value, (long)WinAuthPermission.ViewTeams).SingleOrDefaultAsync();
            if (teamSpaceDal == null)
            {
                Logger.LogError("TeamSpace with id " + teamSpaceId + " doesn't exists");
                response.AddError("TeamSpace_NotFound", "TeamSpace with id " + teamSpaceId + " doesn't exists");
                response.ResponseStatus = SharedInfra.ResponseStatus.NotFound;
                Logger.LogDebug("Exiting");
                return response;
            }

            // The field dump runs only when debug logging is on, so the strings are not built
            // otherwise.
            if (Logger.IsEnabled(LogLevel.Debug))
            {
                Logger.LogDebug("TeamSpace is not null");
                Logger.LogDebug("CreatedBy: " + teamSpaceDal.CreatedBy + "");
                Logger.LogDebug("TenantId: " + teamSpaceDal.TenantId + "");
                Logger.LogDebug("CreatedDate: " + teamSpaceDal.CreatedDate + "");
                Logger.LogDebug("Description: " + teamSpaceDal.Description + "");
                Logger.LogDebug("ModifiedBy: " + teamSpaceDal.ModifiedBy + "");
                Logger.LogDebug("ModifiedDate: " + teamSpaceDal.ModifiedDate + "");
                Logger.LogDebug("Name: " + teamSpaceDal.Name + "");
                Logger.LogDebug("State: " + teamSpaceDal.State + "");
                Logger.LogDebug("TeamspaceId: " + teamSpaceDal.TeamSpaceId + "");
                Logger.LogDebug("Type: " + teamSpaceDal.Type + "");
            }
            response.Result = UGMap.mapper.Map<TeamSpace, TeamSpaceModel>(teamSpaceDal);
            response.ResponseStatus = SharedInfra.ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// This service is used to get  Teamspace collection.
        /// </summary>
        public ServiceResponse<IQueryable<TeamSpaceModel>> GetTeamspaces()
        {
            Logger.LogDebug("Entering");

            ServiceResponse<IQueryable<TeamSpaceModel>> response = new ServiceResponse<IQueryable<TeamSpaceModel>>();

            // The result is an unexecuted query that runs when the caller enumerates it. It
            // requires EditTeams access, keeps the tenant's enabled teamspaces and leaves out the
            // admin teamspace.
            response.Result = _teamSpaceDal.GetByAccess(t => t.State == (int)EnumAppState.Enabled & t.TenantId == finxContext.TenantId & t.Type != (int)EnumTeamSpace.AdminTeamSpace, finxContext.LoggedInUserId.Value, (long)WinAuthPermission.EditTeams).Select(x => new TeamSpaceModel()
            {
                TeamspaceId = x.TeamSpaceId,
                TenantId = x.TenantId,
                CreatedBy = x.CreatedBy,
                CreatedDate = x.CreatedDate,
                Description = x.Description,
                ModifiedBy = x.ModifiedBy,
                ModifiedDate = x.ModifiedDate,
                Name = x.Name,                
                SSID = x.SSID,
                Type = x.Type

            }).AsQueryable<TeamSpaceModel>();
            response.ResponseStatus = SharedInfra.ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return response;
        }

        public async Task<ServiceResponse<List<String>>> GetTeamspaceNames()
        {
            ServiceResponse<List<String>> response = new ServiceResponse<List<string>>();
            try
            {
                // Names of the tenant's enabled non-admin teamspaces, with no per-user access
                // check.
                response.Result = await _teamSpaceDal.Get(t => t.Type != (int)EnumTeamSpace.AdminTeamSpace && t.TenantId == finxContext.TenantId && t.State == (int)EnumAppState.Enabled).Select(t => t.Name).ToListAsync();
                response.ResponseStatus = SharedInfra.ResponseStatus.Success;
            }
            catch (FinxException ex)
            {
                // A FinxException keeps its own error list, and any other exception becomes one
                // ErrorModel with its message. Both report Failed and are not rethrown.
                response.ResponseStatus = ResponseStatus.Failed;
                response.Errors = ex.Errors;
                Logger.LogError(ex, ex.Message);
            }
            catch (Exception ex)
            {
                response.ResponseStatus = ResponseStatus.Failed;
                response.Errors.Add(new ErrorModel { Message = ex.Message });
                Logger.LogError(ex, ex.Message);
            }
            return response;
        }

        public async Task<ServiceResponse<UsersTeamspace>> GetTeamspacesForUser(Guid UserId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<UsersTeamspace> response = new ServiceResponse<UsersTeamspace>();
            Boolean checkIfDefaultSelected = false;
            // All teamspaces the repository links to UserId; the starting teamspace is chosen from
            // this list.
            List<UserTeamspaces> userTeamspace = await _teamSpaceDal.GetUsersTeamspace(UserId);
            UsersTeamspace userData = new UsersTeamspace();
            if (userTeamspace != null && userTeamspace.Count() > 0)
            {
                
                userData.TeamspaceIdList = UGMap.mapper.Map<List<UserTeamspaces>, List<UserTeamspacesModel>>(userTeamspace);
                // The list is sorted by name before choosing, so the fallback at index 0 is the
                // alphabetically first teamspace.
                userData.TeamspaceIdList = userData.TeamspaceIdList.OrderBy(x => x.Name).ToList();
                // The admin teamspace wins over the alphabetical choice; SingleOrDefault throws if
                // the list holds two admin-type entries.
                var teamspaceResult = userData.TeamspaceIdList.Where(x =>  x.Type == (int)EnumTeamSpace.AdminTeamSpace).SingleOrDefault();
                if (teamspaceResult != null)
                {
                    userData.TeamspaceId = teamspaceResult.TeamspaceId;
                }
                else
                {
                    userData.TeamspaceId = userData.TeamspaceIdList[0].TeamspaceId;
                }
            }
            else
            {
                // With no teamspaces, NotFound is returned with a null result and no error entry.
                response.Result = null;
                response.ResponseStatus = SharedInfra.ResponseStatus.NotFound;
                return response;
            }

            // The profile read here belongs to the logged-in user from FinxContext, not to the
            // UserId argument.
            var userProfile = await userProfileRepository.GetSingle(x => x.UserId == finxContext.LoggedInUserId.Value);
            if (userProfile != null)
            {
                if (userProfile.DefaultTeamspaceId.HasValue)
                {
                    // A profile default overrides both earlier choices, but only when it appears
                    // in the user's list.
                    var containsTeamspace = userData.TeamspaceIdList.Where(x => x.TeamspaceId == userProfile.DefaultTeamspaceId);
                    if (containsTeamspace != null && containsTeamspace.Count() > 0)
                    {
                        userData.TeamspaceId = userProfile.DefaultTeamspaceId.Value;
                        checkIfDefaultSelected = true;
                    }
                }
            }
            if (checkIfDefaultSelected)
            {
                // Only a profile default is moved to the front. Example: with [Alpha, Beta
                // (admin), Gamma] and default Gamma, TeamspaceId is Gamma and the order becomes
                // [Gamma, Alpha, Beta]. Without a default, Beta is chosen and the order stays
                // alphabetical.
                var Item = userData.TeamspaceIdList.Where(x => x.TeamspaceId == userData.TeamspaceId).FirstOrDefault();
                userData.TeamspaceIdList.Remove(Item);
                userData.TeamspaceIdList.Insert(0, Item);
            }
            userData.UserId = UserId;
            response.Result = userData;
            response.ResponseStatus = SharedInfra.ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return response;
        }
        /// <summary>
        /// For each requested teamspace, lists the users of its CentralApplicationAdmin,
        /// SystemPostDesigner and QueryDDA groups, excluding system accounts.
        /// </summary>
        public async Task<ServiceResponse<List<TeamspaceAdminModel>>> GetAppAdminsForAppByAppId(Guid[] teamspaceIds)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<List<TeamspaceAdminModel>> response = new ServiceResponse<List<TeamspaceAdminModel>>();
            List<TeamspaceAdminModel> appAdminsListForApps = new List<TeamspaceAdminModel>();
            TeamspaceAdminModel teamspaceAdminModel = new TeamspaceAdminModel();
            string[] groupName = { EnumDefaultAppGroups.CentralApplicationAdmin.ToString(), EnumDefaultAppGroups.SystemPostDesigner.ToString(), EnumDefaultAppGroups.QueryDDA.ToString() };

            // Matches teamspaces in the current tenant regardless of state, so disabled teamspaces
            // are included.
            var teamspaceinDB = await _teamSpaceDal.Get(x => x.TenantId == finxContext.TenantId.Value && teamspaceIds.Contains(x.TeamSpaceId)).ToListAsync();
            
            // Every id must resolve, and a repeated id also fails because the database returns it
            // once. Example: [A, A] gives 1 row against 2 ids, so ValidationFailed.
            if(teamspaceinDB.Count != teamspaceIds.Count())
            {
                response.AddError("TeamSpace_NotFound", "Teamspace not found");
                response.ResponseStatus = ResponseStatus.ValidationFailed;
                Logger.LogDebug("Exiting");
                return response;
            }

            IEnumerable<Guid> SSIDOfTeamspace = from Teamspace in teamspaceinDB select Teamspace.SSID;
            // One call loads the groups of all requested teamspaces; inside the loop each group is
            // matched back by name and SSID.
            var groupsAlongWithUserDetails = await groupService.GroupAndUsersForMultipleGroupsByName(groupName, SSIDOfTeamspace.ToArray());
            foreach (var teamspace in teamspaceinDB)
            {
                teamspaceAdminModel = new TeamspaceAdminModel();
                teamspaceAdminModel.AppAdmins = new List<AdminModel>();
                teamspaceAdminModel.AppSystemPostDesigner = new List<AdminModel>();
                teamspaceAdminModel.AppQueryDDA = new List<AdminModel>();
                teamspaceAdminModel.TeamspaceId = teamspace.TeamSpaceId;
                var CAAGroups = groupsAlongWithUserDetails.Where(x => x.Name == EnumDefaultAppGroups.CentralApplicationAdmin.ToString() && x.SSID == teamspace.SSID && x.IsSystemGroup == true).FirstOrDefault();
                // System accounts are skipped, here and in the two lists below.
                foreach (var CAAGroup in CAAGroups.Users.Where(x => x.IsSystemAccount == false))
                {
                    AdminModel adminDetail = new AdminModel();
                    adminDetail.FirstName = CAAGroup.FirstName;
                    adminDetail.LastName = CAAGroup.LastName;
                    adminDetail.UserId = CAAGroup.UserId;
                    adminDetail.UserName = CAAGroup.UserName;
                    teamspaceAdminModel.AppAdmins.Add(adminDetail);
                }

                var SystemPostDesignerGroups = groupsAlongWithUserDetails.Where(x => x.Name == EnumDefaultAppGroups.SystemPostDesigner.ToString() && x.SSID == teamspace.SSID && x.IsSystemGroup == true).FirstOrDefault();
                foreach (var SystemPostDesignerGroupUser in SystemPostDesignerGroups.Users.Where(x => x.IsSystemAccount == false))
                {
                    AdminModel adminDetail = new AdminModel();
                    adminDetail.FirstName = SystemPostDesignerGroupUser.FirstName;
                    adminDetail.LastName = SystemPostDesignerGroupUser.LastName;
                    adminDetail.UserId = SystemPostDesignerGroupUser.UserId;
                    adminDetail.UserName = SystemPostDesignerGroupUser.UserName;
                    teamspaceAdminModel.AppSystemPostDesigner.Add(adminDetail);
                }

                var QuerDDAGroups = groupsAlongWithUserDetails.Where(x => x.Name == EnumDefaultAppGroups.QueryDDA.ToString() && x.SSID == teamspace.SSID && x.IsSystemGroup == true).FirstOrDefault();
                foreach (var QuerDDAGroupUser in QuerDDAGroups.Users.Where(x => x.IsSystemAccount == false))
                {
                    AdminModel adminDetail = new AdminModel();
                    adminDetail.FirstName = QuerDDAGroupUser.FirstName;
                    adminDetail.LastName = QuerDDAGroupUser.LastName;
                    adminDetail.UserId = QuerDDAGroupUser.UserId;
                    adminDetail.UserName = QuerDDAGroupUser.UserName;
                    teamspaceAdminModel.AppQueryDDA.Add(adminDetail);

                }

                appAdminsListForApps.Add(teamspaceAdminModel);
                // Status and Result are set inside the loop, so an empty id array, which passes
                // the count check, returns with no Result and the default status.
                response.ResponseStatus = ResponseStatus.Success;
                response.Result = appAdminsListForApps;
            }


            Logger.LogDebug("Exiting");
            return response;
        }
        public async Task<ServiceResponse<List<TeamspaceAndGroupList>>> GetAllTeamspaceAndrespectiveGroups()
        {
            Logger.LogDebug("Entering");
            ServiceResponse<List<TeamspaceAndGroupList>> response = new ServiceResponse<List<TeamspaceAndGroupList>>();
            List<TeamspaceAndGroupList> teamspaceList = new List<TeamspaceAndGroupList>();
            // The repository returns flat teamspace and group rows, which are grouped here by
            // teamspace name.
            var teamspaceAndgroups = await _teamSpaceDal.GetTeamspaceAndGroup(finxContext.TenantId.Value);
            if (teamspaceAndgroups != null && teamspaceAndgroups.Count != 0)
            {
                // Grouping is by name, so two teamspaces with the same name would share one entry
                // carrying the id of the first row found. With no rows, the result is an empty
                // list with Success.
                var uniqueTeamspace = teamspaceAndgroups.Select(x => x.TeamspaceName).Distinct();
                foreach (var teamspace in uniqueTeamspace)
                {
                    TeamspaceAndGroupList teamspaceAndGroupList = new TeamspaceAndGroupList();
                    var teamspaceGroupDetails = new List<TeamspaceGroupDetails>();
                    teamspaceAndGroupList.TeamspaceId = teamspaceAndgroups.Where(x => x.TeamspaceName == teamspace).Select(x => x.TeamSpaceId).FirstOrDefault();
                    teamspaceAndGroupList.TeamspaceName = teamspace;
                    teamspaceGroupDetails = teamspaceAndgroups.Where(x => x.TeamspaceName == teamspace).Select(x => new TeamspaceGroupDetails { GroupName = x.GroupName, GroupId = x.GroupId }).ToList();
                    teamspaceAndGroupList.TeamspaceGroupDetails = teamspaceGroupDetails;
                    teamspaceList.Add(teamspaceAndGroupList);
                }
            }
            response.Result = teamspaceList;
            response.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return response;
        }
        public Boolean IsSystemApp(Guid TeamspaceId, Guid TenantId)
        {
            try
            {
                Logger.LogDebug("Entering");
                // True only for an admin-type teamspace with this id in the given tenant; the
                // tenant comes from the argument, not from FinxContext.
                var teamspace = _teamSpaceDal.Get(x => x.TeamSpaceId == TeamspaceId && x.TenantId == TenantId && x.Type == (int)EnumTeamSpace.AdminTeamSpace).ToList();
                if (teamspace != null && teamspace.Count != 0)
                {
                    Logger.LogDebug("Exiting");
                    return true;
                }
                else
                {
                    Logger.LogDebug("Exiting");
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and answered as false, the same answer as a non-admin
                // teamspace.
                Logger.LogError("IsSystemApp failed : " + e.Message);
                Logger.LogDebug("Exiting");
                return false;
            }


        }
        public async Task<ServiceResponse<TeamSpace>> getAdminAppDetails()
        {
              Logger.LogDebug("Entering");
            ServiceResponse<TeamSpace> response = new ServiceResponse<TeamSpace>();
          
                // Returns the tenant's admin teamspace entity itself rather than a mapped model;
                // when none exists, the result is NotFound with a null Result.
                var AdminTeamSpace = await _teamSpaceDal.GetSingle(x => x.TenantId == finxContext.TenantId.Value && x.Type == (int)EnumTeamSpace.AdminTeamSpace);
                if (AdminTeamSpace != null)
                {
                    response.Result = AdminTeamSpace;
                    response.ResponseStatus = ResponseStatus.Success;
                    Logger.LogDebug("Exiting");
                    return response;
                }
                else
                {
                    response.AddError("TeamSpace_NotFound", "Admin teamspace not found");
                    response.ResponseStatus = ResponseStatus.NotFound;
                    response.Result = null;
                    Logger.LogDebug("Exiting");
                    return response;
                }
            

        }
        public void updateAdminDetails(TeamSpace adminTeamspace)
        {
            Logger.LogDebug("Entering");
            // Passes the entity to the repository's Update. No SaveChangesAsync is called here, so
            // the caller decides when the change is stored.
            _teamSpaceDal.Update(adminTeamspace);
            Logger.LogDebug("Exiting");
        }
        /// <summary>
        /// Audit snapshot of a stored teamspace; CreatedBy is read through the User navigation
        /// property.
        /// </summary>
        private string TeamSpaceModelValues(TeamSpace teamSpace_Dal)
        {
            var response = new
            {
                TeamspaceId = teamSpace_Dal.TeamSpaceId,
                Description = teamSpace_Dal.Description,
                LanguageId = teamSpace_Dal.LanguageId,
                Name = teamSpace_Dal.Name,
                Type = teamSpace_Dal.Type,
                CreatedBy = teamSpace_Dal.User.UserName
            };
            return JsonConvert.SerializeObject(response);
        }
        /// <summary>
        /// Audit snapshot of a request model, with users listed by user name. A null QueryDDA or
        /// designer list serializes as [""] rather than as an empty array.
        /// </summary>
        private string BaseTeamspace_ModelValues(BaseTeamspace_Model teamSpace_Dal)
        {
            var response = new
            {
                Description = teamSpace_Dal.Description,
                LanguageId = teamSpace_Dal.LanguageId,
                Name = teamSpace_Dal.Name,
                AdminUsers = teamSpace_Dal.AdminUsers.Select(x => x.UserName),
                QueryDDAUsers = teamSpace_Dal.QueryDDAUsers == null? new[] { string.Empty }:(teamSpace_Dal.QueryDDAUsers.Select(x => x.UserName)),
                SystemPostDesignerUsers = teamSpace_Dal.SystemPostDesignerUsers == null ? new[] { string.Empty } : (teamSpace_Dal.SystemPostDesignerUsers.Select(x => x.UserName))
            };
            return JsonConvert.SerializeObject(response);
        }
        private string TeamSpaceModelUpdateValues(TeamspaceAndAdminUserDetails teamSpace_Dal)
        {
            var response = new
            {
                Name = teamSpace_Dal.Name,
                Description = teamSpace_Dal.Description,
                AppAdmins = teamSpace_Dal.AppAdmins,
                AppQueryDDA = teamSpace_Dal.AppQueryDDA,
                AppSystemPostDesigner = teamSpace_Dal.AppSystemPostDesigner
            };
            return JsonConvert.SerializeObject(response);
        }
        /// <summary>
        /// Appends one JSON object per teamspace with no separator, so two items give {...}{...}
        /// rather than a JSON array, and an empty list gives an empty string.
        /// </summary>
        private string TeamSpaceModelValuesListValues(List<TeamSpace> teamSpace_Dal)
        {
            string json = "";
            foreach (var item in teamSpace_Dal)
            {
                var response = new
                {
                    TeamspaceId = item.TeamSpaceId,
                    Description = item.Description,
                    LanguageId = item.LanguageId,
                    Name = item.Name,
                    Type = item.Type,
                    CreatedBy = item.User.UserName
                };
                json += JsonConvert.SerializeObject(response);
            }
            return json;
        }

        public async Task<ServiceResponse<bool>> ValidateDeleteItemAsync(Guid[] TeamSpaceIds)
        {
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            StringBuilder IdArray = new StringBuilder();
            // Ids are joined with commas for the repository call, so [g1, g2, g3] gives
            // "g1,g2,g3"; an empty array passes an empty string.
            if (TeamSpaceIds.Length > 0)
            {
                IdArray = IdArray.Append(TeamSpaceIds[0]);
                for (int count = 1; count < TeamSpaceIds.Length; count++)
                {
                    IdArray = IdArray.Append("," + TeamSpaceIds[count].ToString());
                }
            }

            // The check runs at teamspace item level, and the repository supplies the boolean
            // returned.
            response.Result = await _teamSpaceDal.ValidateDeleteItem(IdArray.ToString(), Convert.ToInt32(ItemLevel.L5_Teamspace));
            response.ResponseStatus = SharedInfra.ResponseStatus.Success;

            return response;
        }

        public async Task<bool> MarkForDeletion(Guid[] Id)
        {
            // Hands the ids to the repository to flag; nothing is saved in this method.
            var markedDelete = await _teamSpaceDal.MarkForDeletion(Id.ToList());

            return markedDelete;
        }

        public async Task<ServiceResponse<bool>> DeleteTeampsaces(Guid[] TeamSpaceIds)
        {
            ServiceResponse<bool> response = new ServiceResponse<bool>();

            StringBuilder IdArray = new StringBuilder();
            // An empty array returns ValidationFailed without touching storage.
            if (TeamSpaceIds.Length > 0)
            {
                // The order is mark, record each marked teamspace, then one SaveChangesAsync that
                // stores both. The status is Success whatever MarkForDeletion returns.
                var markedDeleted = await MarkForDeletion(TeamSpaceIds);
                await LogMarkForDeletion(TeamSpaceIds.ToList());
                await _teamSpaceDal.SaveChangesAsync();

                response.ResponseStatus = SharedInfra.ResponseStatus.Success;
            }
            else
            {
                response.ResponseStatus = SharedInfra.ResponseStatus.ValidationFailed;
            }

            return response;
        }
        public async Task<bool> LogMarkForDeletion(List<Guid> teamspaceIds)
        {
            // Loads the listed teamspaces and records each one's id and name with the
            // deleted-objects service at teamspace level, then returns true.
            var teamSpaces = await _teamSpaceDal.GetAllAsync(y => teamspaceIds.Contains(y.TeamSpaceId)) as List<TeamSpace>;
            foreach (var item in teamSpaces)
            {
                this.deletedMarkedObjectsService.LogDeletedMarkedObject(item.TeamSpaceId, ItemLevel.L5_Teamspace, item.Name);
            }
            return true;
        }

    }
}
