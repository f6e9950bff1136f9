/*
 * Reads and updates per-teamspace application defaults, keeping a teamspace's tenant-level rows
 * apart from rows owned by the logged-in user. Most methods first require the teamspace to exist
 * in the Created state. They then query applicationDefaultDal by teamspace, scope, resource type
 * and key category, and map entities to GetApplicationDefaults through UGMap.mapper. When a user
 * read finds no rows of its own, it copies the teamspace's tenant rows into new user rows and
 * saves them, so later reads and updates find user rows. GetPreferences builds on
 * GetTeamSpaceDefault, and the current user and tenant always come from finxContext.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Common;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.UG.Services
{
    public partial class ApplicationDefaultsService : IApplicationDefaultsService, IEmailSettingStore
    {
        /// <summary>
        /// Returns the rows for one category in one teamspace, either the tenant-level ones or the
        /// current user's. If enumResource is neither User nor Tenant, both branches are skipped
        /// and the method returns Ok with an empty list.
        /// </summary>
        public async Task<ServiceResponse<List<GetApplicationDefaults>>> GetTeamSpaceDefault(Guid teamSpaceId, byte enumResource, byte enumKeyCategory)
        {
            logger.LogDebug("Entering");
            ServiceResponse<List<GetApplicationDefaults>> response = new ServiceResponse<List<GetApplicationDefaults>>();
            // A teamspace in any state other than Created is treated the same as a missing one.
            var teamSpace = await teamSpaceDal.GetSingle(x => x.TeamSpaceId == teamSpaceId && x.State == (int)EnumTeamSpaceStatus.Created);
            if (teamSpace == null)
            {
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("TeamSpace_NotFound", "Unable to find TeamSpace");
                logger.LogDebug("Teamspace not found");
                return response;
            }
            List<ApplicationDefaults> userDefaultsInDB = new List<ApplicationDefaults>();
            if (enumResource == (byte)EnumResource.User)
            {
                // Reads only the logged-in user's rows, so finxContext.LoggedInUserId must have a
                // value here.
                userDefaultsInDB = applicationDefaultDal.Get(x => x.TeamspaceId == teamSpaceId && x.Scope == (byte)EnumScope.Teamspace && x.ResourceType == (byte)EnumResource.User && x.KeyCategory == enumKeyCategory && x.UserId == finxContext.LoggedInUserId.Value).ToList();
                if (userDefaultsInDB == null || userDefaultsInDB.Count() == 0)
                {
                    // If the user has no rows yet, the tenant-level rows for the same teamspace
                    // and category become the source for the user's own copies.
                    List<ApplicationDefaults> applicationDefault = applicationDefaultDal.Get(x => x.TeamspaceId == teamSpaceId && x.Scope == (byte)EnumScope.Teamspace && x.ResourceType == (byte)EnumResource.Tenant && x.KeyCategory == enumKeyCategory).ToList();
                    if (applicationDefault == null || applicationDefault.Count() == 0)
                    {
                        response.ResponseStatus = ResponseStatus.NotFound;
                        response.AddError("No_Defaults_Found", "There are no application defaults for this app");
                        logger.LogDebug("Application Default for the given cateogry not found");
                        return response;
                    }
                    // All copies made in this pass share one timestamp, so their created and
                    // modified dates are equal.
                    var dateTimeOfOperation = DateTime.UtcNow;
                    foreach (var x in applicationDefault)
                    {
                        var Appdefaults = new ApplicationDefaults();
                        // Each copy gets a new id and a user owner. The tenant rows it was copied
                        // from are read but never changed.
                        Appdefaults.ApplicationDefaultsId = Guid.NewGuid();
                        Appdefaults.TenantId = finxContext.TenantId.Value;
                        Appdefaults.TeamspaceId = teamSpaceId;
                        Appdefaults.CreatedBy = finxContext.LoggedInUserId;
                        Appdefaults.ModifiedBy = finxContext.LoggedInUserId;
                        Appdefaults.ResourceType = (byte)EnumResource.User;
                        Appdefaults.UserId = finxContext.LoggedInUserId;
                        Appdefaults.CreatedDate = dateTimeOfOperation;
                        Appdefaults.ModifiedDate = dateTimeOfOperation;
                        // The copied rows belong to the requested teamspace, matching the query
                        // that reads the user rows above.
                        Appdefaults.TeamspaceId = teamSpaceId;
                        Appdefaults.SolutionId = x.SolutionId;
                        Appdefaults.Key = x.Key;
                        Appdefaults.KeyCategory = enumKeyCategory;
                        Appdefaults.KeyValue = x.KeyValue;
                        Appdefaults.Scope = (byte)EnumScope.Teamspace;
                        // The entity returned by Add is what gets collected and returned. All
                        // copies are written in the single SaveChangesAsync after the loop.
                        userDefaultsInDB.Add(applicationDefaultDal.Add(Appdefaults));
                    }
                    await applicationDefaultDal.SaveChangesAsync();

                }
            }
            else if (enumResource == (byte)EnumResource.Tenant)
            {
                // Tenant reads never create rows; an empty result ends in NotFound.
                userDefaultsInDB = applicationDefaultDal.Get(x => x.TeamspaceId == teamSpaceId && x.Scope == (byte)EnumScope.Teamspace && x.ResourceType == (byte)EnumResource.Tenant && x.KeyCategory == (byte)enumKeyCategory).ToList();
                if (userDefaultsInDB == null || userDefaultsInDB.Count() == 0)
                {
                    response.ResponseStatus = ResponseStatus.NotFound;
                    response.AddError("No_Defaults_Found", "There are no application defaults for this app");
                    logger.LogDebug("Application Default for the given cateogry not found");
                    return response;
                }
            }
            List<GetApplicationDefaults> defaults = new List<GetApplicationDefaults>();
            // Whether the rows were already there or were just copied, they are mapped the same
            // way.
            userDefaultsInDB.ForEach(x => defaults.Add(UGMap.mapper.Map<ApplicationDefaults, GetApplicationDefaults>(x)));
            response.ResponseStatus = ResponseStatus.Ok;
            response.Result = defaults;
            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Gets the current category's rows through GetTeamSpaceDefault, so a User request with no
        /// user rows creates user copies as a side effect before the preference is read.
        /// </summary>
        public async Task<ServiceResponse<PreferenceModel>> GetPreferences(Guid teamSpaceId, byte enumResource, byte enumKeyCategory)
        {
            logger.LogDebug("Entering");
            ServiceResponse<PreferenceModel> response = new ServiceResponse<PreferenceModel>();
            var applicationDefault = await GetTeamSpaceDefault(teamSpaceId, enumResource, enumKeyCategory);
            logger.LogDebug("Preference Not Found");
            response.ResponseStatus = ResponseStatus.NotFound;
            if (applicationDefault.ResponseStatus == ResponseStatus.Ok)
            {
                FinxSerializer ser = new FinxSerializer();
                // Ok only means the category had at least one row. If no row has the key name
                // "preference", DefaultPreference is null and NotFound is returned.
                var DefaultPreference = applicationDefault.Result.Where(x => x.KeyName == "preference").FirstOrDefault();
                if (DefaultPreference == null)
                {
                    response.AddError("Preference_NotFound", "Unable to find Preference");
                    logger.LogDebug("Exiting");
                    return response;
                }
                // The row's KeyValue holds the serialized PreferenceModel, and FinxSerializer
                // turns it back into an object.
                var preferenceModel = ser.FinxDeserialize<PreferenceModel>(DefaultPreference.KeyValue);
                response.ResponseStatus = ResponseStatus.Ok;
                response.Result = preferenceModel;
                logger.LogDebug("Exiting");
                return response;
            }
            logger.LogDebug("Preference Not Found");
            // Passes on the status and errors from GetTeamSpaceDefault, for example
            // TeamSpace_NotFound or No_Defaults_Found.
            response.ResponseStatus = applicationDefault.ResponseStatus;
            response.Errors = applicationDefault.Errors;
            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Tenant-scoped lookup by tenant id, resource type and category, with no teamspace check.
        /// An empty match still returns Ok with an empty list.
        /// </summary>
        public async Task<ServiceResponse<List<GetApplicationDefaults>>> GetGlobalDefault(EnumResource resourceType, EnumKeyCategory Category, Guid TenantId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<List<GetApplicationDefaults>> response = new ServiceResponse<List<GetApplicationDefaults>>();
            var helpInDB = await applicationDefaultDal.Get(x => x.ResourceType == (byte)resourceType && x.TenantId == TenantId && x.KeyCategory == (byte)Category && x.Scope == (byte)EnumScope.Tenant).ToListAsync();
            response.Result = UGMap.mapper.Map<List<ApplicationDefaults>, List<GetApplicationDefaults>>(helpInDB);
            response.ResponseStatus = ResponseStatus.Ok;
            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Overwrites existing rows in place, matched by ApplicationDefaultsId. It never inserts or
        /// deletes, and every item in the request must name a row the caller may change.
        /// </summary>
        public async Task<ServiceResponse<List<GetApplicationDefaults>>> UpdateTeamSpaceDefault(UpdateApplicationDefaults[] updateApplicationsModel, Guid teamSpaceId, byte enumResource)
        {
            logger.LogDebug("Entering");
            ServiceResponse<List<GetApplicationDefaults>> response = new ServiceResponse<List<GetApplicationDefaults>>();
            logger.LogDebug("Entering");
            var teamSpace = await teamSpaceDal.GetSingle(x => x.TeamSpaceId == teamSpaceId && x.State== (int)EnumTeamSpaceStatus.Created);
            if (teamSpace == null)
            {
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("TeamSpace_NotFound", "Unable to find TeamSpace");
                logger.LogDebug("Teamspace not found");
                return response;
            }
            List<ApplicationDefaults> responseInputInDB = new List<ApplicationDefaults>();
            List<ApplicationDefaults> returnResponse = new List<ApplicationDefaults>();
            // The rows the caller may change are those of this teamspace and tenant, across every
            // category and scope. Any enumResource other than Tenant or User leaves the list
            // empty, and the check below rejects that.
            if (enumResource == (byte)EnumResource.Tenant)
                responseInputInDB = applicationDefaultDal.Get(x => x.ResourceType == (byte)EnumResource.Tenant && x.TeamspaceId == teamSpaceId && x.TenantId == finxContext.TenantId).ToList();
            if (enumResource == (byte)EnumResource.User)
                responseInputInDB = applicationDefaultDal.Get(x => x.ResourceType == (byte)EnumResource.User && x.TeamspaceId == teamSpaceId && x.TenantId == finxContext.TenantId && x.UserId == finxContext.LoggedInUserId.Value).ToList();

            var applicationDefaultsIdsInInput = updateApplicationsModel.Select(x => new ApplicationDefaultsProjection() { ApplicationDefaultsId = x.ApplicationDefaultsId });
            var responseIdsInDatabase = responseInputInDB.Select(x => new ApplicationDefaultsProjection() { ApplicationDefaultsId = x.ApplicationDefaultsId });

            var applicationDefaultIdsInDB = responseIdsInDatabase.Select(x => x.ApplicationDefaultsId);
            var applicationDefaultIdsInList = applicationDefaultsIdsInInput.Select(x => x.ApplicationDefaultsId);

            var unwantedIds = applicationDefaultIdsInList.Where(x => !applicationDefaultIdsInDB.Contains((x)));
            // The request is rejected if any input id is not among the allowed rows, if there are
            // more inputs than allowed rows, or if there are no allowed rows. Example: allowed ids
            // A and B with input A and C is rejected because C is unknown. Input A and A passes,
            // since 2 is not more than 2, and both items then update the same entity, so the later
            // one wins.
            if ((responseInputInDB.Count() < applicationDefaultsIdsInInput.Count() || unwantedIds.Count() > 0) || responseInputInDB.Count() == 0)
            {
                response.ResponseStatus = ResponseStatus.Error;
                response.AddError("Request_Not_Valid", "Your Request cannot be processed as there is some unwanted data in your Request");
                logger.LogDebug("Unwanted data in the Request");
                return response;
            }

            foreach (var input in updateApplicationsModel)
            {
                // An undefined category throws instead of returning an error response. Items
                // before it in the loop are already changed in memory, but SaveChangesAsync below
                // is not reached.
                if (!Enum.IsDefined(typeof(EnumKeyCategory), (int)input.Category))
                {
                    throw new FinxException("INVALID_CATEGORY_TYPE", "Category Type for the TeamSpace is not valid");
                }
                // First cannot fail here, because the check above ensured every input id exists in
                // responseInputInDB.
                var obj = responseInputInDB.Where(x => x.ApplicationDefaultsId == input.ApplicationDefaultsId).First();
                obj.SolutionId = input.SolutionId;
                obj.KeyCategory = input.Category;
                obj.Key = input.KeyName;
                obj.KeyValue = input.KeyValue;
                obj.ModifiedBy = finxContext.LoggedInUserId.Value;
                obj.ModifiedDate = DateTime.UtcNow;
                returnResponse.Add(obj);
            }
            // Every change in the request is saved in one call, and the tracked entities are then
            // mapped for the response.
            await applicationDefaultDal.SaveChangesAsync();
            List<GetApplicationDefaults> defaults = new List<GetApplicationDefaults>();
            returnResponse.ForEach(x => defaults.Add(UGMap.mapper.Map<ApplicationDefaults, GetApplicationDefaults>(x)));
            response.ResponseStatus = ResponseStatus.Ok;
            response.Result = defaults;
            logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Returns at most one row, matched by category and key name, for the teamspace's tenant
        /// level or for the current user.
        /// </summary>
        public async Task<ServiceResponse<GetApplicationDefaults>> GetTeamSpaceDefaultByKey(Guid teamSpaceId, byte enumResource, byte enumKeyCategory, string Key)
        {
            logger.LogDebug("Entering");
            ServiceResponse<GetApplicationDefaults> response = new ServiceResponse<GetApplicationDefaults>();
            logger.LogDebug("Entering");
            var teamSpace = await teamSpaceDal.GetSingle(x => x.TeamSpaceId == teamSpaceId && x.State == (int)EnumTeamSpaceStatus.Created);
            List<GetApplicationDefaults> defaults = null;
            // This branch does not return. The queries below still run, so Result can be filled
            // even though the status is NotFound.
            if (teamSpace == null)
            {
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("TeamSpace_NotFound", "Unable to find TeamSpace");
                logger.LogWarning("teamspace not found: {0}" + teamSpaceId.ToString());
            }
            List<ApplicationDefaults> userDefaultsInDB = new List<ApplicationDefaults>();
            if (enumResource == (byte)EnumResource.User)
            {
                // Unlike GetTeamSpaceDefault, a missing user row is not filled from the tenant
                // rows; the response is NotFound and Result ends up null.
                userDefaultsInDB = applicationDefaultDal.Get(x => x.TeamspaceId == teamSpaceId && x.Scope == (byte)EnumScope.Teamspace && x.ResourceType == (byte)EnumResource.User && x.KeyCategory == enumKeyCategory && x.UserId == finxContext.LoggedInUserId.Value && x.Key == Key).ToList();
                if (userDefaultsInDB == null || userDefaultsInDB.Count() == 0)
                {
                    response.ResponseStatus = ResponseStatus.NotFound;
                    response.AddError("No_Defaults_Found", "There are no application defaults for this app");
                    logger.LogDebug("Application Default for the given key not found");
                }
                defaults = new List<GetApplicationDefaults>();
                userDefaultsInDB.ForEach(x => defaults.Add(UGMap.mapper.Map<ApplicationDefaults, GetApplicationDefaults>(x)));
            }
            else if (enumResource == (byte)EnumResource.Tenant)
            {
                userDefaultsInDB = applicationDefaultDal.Get(x => x.TeamspaceId == teamSpaceId && x.Scope == (byte)EnumScope.Teamspace && x.ResourceType == (byte)EnumResource.Tenant && x.KeyCategory == (byte)enumKeyCategory && x.Key == Key).ToList();
                if (userDefaultsInDB == null || userDefaultsInDB.Count() == 0)
                {
                    response.ResponseStatus = ResponseStatus.NotFound;
                    response.AddError("No_Defaults_Found", "There are no application defaults for this app");
                    logger.LogDebug("Application Default for the given key not found");
                }
                defaults = new List<GetApplicationDefaults>();
                userDefaultsInDB.ForEach(x => defaults.Add(UGMap.mapper.Map<ApplicationDefaults, GetApplicationDefaults>(x)));
            }
            // When several rows match, the first is returned. Result is null when nothing matched
            // or when enumResource was neither User nor Tenant.
            response.Result = defaults?.FirstOrDefault();
            logger.LogDebug("Exiting");
            return response;
        }
    }
}
