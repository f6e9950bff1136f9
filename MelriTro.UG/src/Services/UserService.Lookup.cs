/*
 * Read-only user lookups for the user service, mostly against active users in the user repository.
 * Each method logs entry and exit and wraps its outcome in a ServiceResponse carrying a
 * ResponseStatus and, on a miss, a "User_NotFound" or "User_NotAuthorized" error. Tenant,
 * teamspace and logged-in user values come from finxContext rather than parameters in several
 * methods. Some methods return fully loaded models, enriched with creator and modifier display
 * names or profile locale and timezone data. Others return unexecuted IQueryables that the caller
 * enumerates later.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
namespace MelriTro.UG.Services
{
    public partial class UserService : IUserService
    {
        #region public methods

        /// <summary>
        /// Loads one active user by id and enriches the mapped model. It issues separate queries
        /// for the creator, the modifier, the tenant-scoped profile and then the timezone and
        /// locale rows.
        /// </summary>
        public async Task<ServiceResponse<UserModel>> GetById(Guid userId)
        {
            this.logger.LogDebug("Entering");

            // The user itself is matched only by id and active state, not by tenant; the tenant
            // filter applies later, to the profile lookup.
            var userDal = await this.userRepository.GetSingle(x => x.UserId == userId && x.State == (short)ActiveState.Active);

            var serviceResponse = new ServiceResponse<UserModel>();

            if (userDal == null)
            {
                this.logger.LogDebug("User with id {0} doesn't exists", userId);
                serviceResponse.ResponseStatus = ResponseStatus.ENTITY_NOT_EXIST;
                serviceResponse.AddError("User_NotFound", string.Format("Username doesn't exists", ""));
                return serviceResponse;
            }

            // The mapper fills the base fields, and the lines below then overwrite the
            // display-name, timezone, locale and language fields.
            var userModel = UGMap.mapper.Map<User, UserModel>(userDal);

            //get CreatedByDisplayName
            var CreatedByUser = this.userRepository.Get(x => x.UserId == userDal.CreatedBy && x.State == (short)ActiveState.Active)?.FirstOrDefault();
            // "NA" is used both when CreatedBy is null, since the equality then matches no row,
            // and when the creator exists but is no longer active.
            if (CreatedByUser != null)
            {
                userModel.CreatedByDisplayName = CreatedByUser.DisplayName;
            }
            else
            {
                userModel.CreatedByDisplayName = "NA";
            }
            //get ModifiedByDisplayName
            var ModifiedByUser = this.userRepository.Get(x => x.UserId == userDal.ModifiedBy && x.State == (short)ActiveState.Active)?.FirstOrDefault();
            if (ModifiedByUser != null)
            {
                userModel.ModifiedByDisplayName = ModifiedByUser.DisplayName;
            }
            else
            {
                userModel.ModifiedByDisplayName = "NA";
            }

            //get user profile info
            var userProfileExtended = await this.userProfileRepository.Get(x => x.TenantId == (Guid)this.finxContext.TenantId && x.UserId == userDal.UserId).FirstOrDefaultAsync();

            // The profile query above casts finxContext.TenantId to Guid, so a null tenant throws
            // before this point. With no profile or no timezone, TimezoneId becomes 0 and Timezone
            // keeps whatever value the mapper gave it.
            if (userProfileExtended?.TimezoneId != null)
            {
                // The timezone row is looked up by the profile's TimezoneId, and its id and
                // display value are copied onto the model.
                var timeZoneInfo = await this.timeZoneRepository.Get(x => x.TimeZoneId == userProfileExtended.TimezoneId).FirstOrDefaultAsync();

                userModel.TimezoneId = timeZoneInfo.TimeZoneId;
                userModel.Timezone = timeZoneInfo.TimeZoneValue;
            }
            else
            {
                userModel.TimezoneId = 0;
            }

            // All locale formatting fields (date, time, decimal, list and thousand separators)
            // come from one locale row. With no profile or no LocaleId, only LocaleId is reset to
            // 0.
            if (userProfileExtended?.LocaleId != null)
            {
                var localeInfo = await this.localeRepository.Get(x => x.LocaleId == userProfileExtended.LocaleId).FirstOrDefaultAsync();

                userModel.LocaleId = localeInfo.LocaleId;
                userModel.LocaleValue = localeInfo.LocaleValue;
                userModel.LocaleCode = localeInfo.LocaleCode;
                userModel.ShortDate = localeInfo.ShortDate;
                userModel.LongDate = localeInfo.LongDate;
                userModel.ShortTime = localeInfo.ShortTime;
                userModel.LongTime = localeInfo.LongTime;
                userModel.Number_DecimalSymbol = localeInfo.Number_DecimalSymbol;
                userModel.ListSeparator = localeInfo.ListSeparator;
                userModel.ThousandSeparator = localeInfo.ThousandSeparator;
            }
            else
            {
                userModel.LocaleId = 0;
            }

            // LanguageId is overwritten only when a profile row exists; otherwise it keeps the
            // mapped value.
            if (userProfileExtended != null)
            {
                userModel.LanguageId = userProfileExtended.LanguageId;
            }

            serviceResponse.Result = userModel;
            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
            this.logger.LogDebug(" user fetched successfully ");
            this.logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Returns active users of the given tenant that also satisfy the caller's condition. The
        /// condition is applied first and the tenant and state filters are appended, so all of them
        /// end up in one SQL query.
        /// </summary>
        public async Task<ServiceResponse<List<object>>> Get(Guid TenantId, System.Linq.Expressions.Expression<Func<User, bool>> condition)
        {
            this.logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<List<object>>();
            // The projection runs in the database. CreatedByDisplayName and ModifiedByDisplayName
            // read the navigation properties, so no extra queries are made per user. A null
            // CreatedBy becomes Guid.Empty with a null display name.
            var Response = this.userRepository.Get(condition).Where(x => x.TenantId == TenantId
                && x.State == (short)ActiveState.Active).Select(x => new UserModel
                {
                    UserId = x.UserId,
                    UserName = x.UserName,
                    FirstName = x.FirstName,
                    LastName = x.LastName,
                    DisplayName = x.DisplayName,
                    Email = x.Email,
                    State = x.State,
                    Department = x.Department,
                    Designation = x.Designation,
                    Prefix = x.Prefix,
                    Suffix = x.Suffix,
                    SecondaryEmail = x.SecondaryEmail,
                    TenantId = x.TenantId,
                    ManagerId = x.ManagerId,
                    CreatedDate = x.CreatedDate,
                    ModifiedDate = x.ModifiedDate,
                    CreatedBy = x.CreatedBy != null ? (Guid)x.CreatedBy : Guid.Empty,  
                    ModifiedBy = x.ModifiedBy != null ? (Guid)x.ModifiedBy : Guid.Empty,
                    CreatedByDisplayName = x.CreatedBy != null  ? x.CreatedByUser.DisplayName : null,
                    ModifiedByDisplayName = x.ModifiedBy != null ?  x.ModifiedByUser.DisplayName : null
                });
            // ToListAsync<object> runs the query, and each element is a UserModel typed as object.
            // No matches gives an empty list that is still marked SUCCESS.
            serviceResponse.Result = await Response.ToListAsync<object>();

            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
            #region Logging
            this.logger.LogInformation("Get user successful for corresponding tenant id:{0} ", TenantId);
            this.logger.LogDebug("Exiting");
            #endregion Logging 
            return serviceResponse;
        }


        public ServiceResponse<IQueryable<OdataUserModel>> GetUsers()
        {
            this.logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<IQueryable<OdataUserModel>>();
            // Returns an unexecuted query so OData can append filters, paging and ordering that
            // are translated to SQL. It keeps only active, non-system accounts in the current
            // tenant. Null CreatedBy, ModifiedBy and DeveloperProficiency values map to an empty
            // Guid and 0 when the query is enumerated.
            serviceResponse.Result = this.userRepository.Get(x => x.State == (short)ActiveState.Active && x.IsSystemAccount == false && x.TenantId == this.finxContext.TenantId).Select(x => new OdataUserModel
            {
                UserId = x.UserId,
                UserName = x.UserName,
                FirstName = x.FirstName,
                LastName = x.LastName,
                DisplayName = x.DisplayName,
                Email = x.Email,
                State = x.State,
                Department = x.Department,
                Designation = x.Designation,
                Prefix = x.Prefix,
                Suffix = x.Suffix,
                SecondaryEmail = x.SecondaryEmail,
                TenantId = x.TenantId,
                ManagerId = x.ManagerId,
                CreatedDate = x.CreatedDate,
                ModifiedDate = x.ModifiedDate,
                CreatedBy = x.CreatedBy != null ? (Guid)x.CreatedBy : Guid.Empty,
                ModifiedBy = x.ModifiedBy != null ? (Guid)x.ModifiedBy : Guid.Empty,
                DeveloperProficiency = x.DeveloperProficiency != null ? (byte)x.DeveloperProficiency : (byte)0
            }).AsQueryable();
            // SUCCESS is set before any SQL runs, so errors from the query surface only when the
            // caller enumerates the result.
            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
            this.logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Checks whether an active user with this user name exists in the current tenant. Result
        /// is true on a hit; on a miss Result stays false, with ENTITY_NOT_EXIST status.
        /// </summary>
        public async Task<ServiceResponse<bool>> Head(string UserName)
        {
            this.logger.LogDebug("Entering");

            var serviceResponse = new ServiceResponse<bool>();

            // UserName is trimmed, so " bob " matches "bob". A null UserName throws on Trim, and a
            // null TenantId throws on .Value.
            var UserDal = await this.userRepository.GetSingle(x => x.UserName == UserName.Trim() && x.State == (short)ActiveState.Active && x.TenantId == this.finxContext.TenantId.Value);

            if (UserDal != null)
            {

                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
            }
            else
            {
                this.logger.LogDebug("User does not exist {0}", UserName);
                serviceResponse.ResponseStatus = ResponseStatus.ENTITY_NOT_EXIST;
                serviceResponse.AddError("User_NotFound", string.Format("Username doesn't exists", UserName));
            }

            this.logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Returns true only when every id in userIds matches an active user. The check compares
        /// the count of matching rows with the array length.
        /// </summary>
        public bool ValidateUsers(Guid[] userIds)
        {
            this.logger.LogDebug("Entering");
            var Response = true;
            // Duplicates count once in the database, so [a, a] with a active gives 1 != 2 and
            // returns false. An empty array gives 0 == 0 and returns true.
            if (this.userRepository.Get(x => userIds.Contains(x.UserId) && x.State == (short)ActiveState.Active).Count() != userIds.Length)
            {
                Response = false;
            }
            else
            {
                Response = true;
            }
            this.logger.LogDebug("Exiting");
            return Response;
        }

        /// <summary>
        /// Looks up an active user by trimmed user name across all tenants. It fills creator and
        /// modifier display names but skips the profile, timezone and locale data that GetById
        /// adds.
        /// </summary>
        public async Task<ServiceResponse<UserModel>> GetByName(string userName)
        {
            this.logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<UserModel>();
            var userDal = await this.userRepository.GetSingle(x => x.UserName == userName.Trim() && x.State == (short)ActiveState.Active);

            if (userDal == null)
            {
                this.logger.LogDebug("User with username {0} doesn't exists", userName);
                serviceResponse.ResponseStatus = ResponseStatus.ENTITY_NOT_EXIST;
                serviceResponse.AddError("User_NotFound", string.Format("Username doesn't exists", userName));
                this.logger.LogDebug("Exiting");
                return serviceResponse;
            }

            // The enrichment below follows the same rules as in GetById: "NA" for a missing or
            // inactive creator or modifier.
            var userModel = UGMap.mapper.Map<User, UserModel>(userDal);

            //get CreatedByDisplayName
            var CreatedByUser = this.userRepository.Get(x => x.UserId == userDal.CreatedBy && x.State == (short)ActiveState.Active)?.FirstOrDefault();
            if (CreatedByUser != null)
            {
                userModel.CreatedByDisplayName = CreatedByUser.DisplayName;
            }
            else
            {
                userModel.CreatedByDisplayName = "NA";
            }
            //get ModifiedByDisplayName
            var ModifiedByUser = this.userRepository.Get(x => x.UserId == userDal.ModifiedBy && x.State == (short)ActiveState.Active)?.FirstOrDefault();
            if (ModifiedByUser != null)
            {
                userModel.ModifiedByDisplayName = ModifiedByUser.DisplayName;
            }
            else
            {
                userModel.ModifiedByDisplayName = "NA";
            }

            serviceResponse.Result = userModel;
            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
            this.logger.LogDebug("Get user by name successful, details : {0}", serviceResponse.Result);
            this.logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Returns authentication data for an active user found by trimmed user name, with no
        /// tenant filter.
        /// </summary>
        public async Task<ServiceResponse<UserAuthModel>> GetAuthDataForUserByName(string username)
        {
            this.logger.LogDebug("Entering");

            var serviceResponse = new ServiceResponse<UserAuthModel>();

            var user = await this.userRepository.GetSingle(x => x.UserName == username.Trim() && x.State == (short)ActiveState.Active);

            if (user == null)
            {
                this.logger.LogDebug("User {0} doesn't exist in the system. Please login with a valid user.", username);

                // This path reports SETTINGS_NOTFOUND rather than the ENTITY_NOT_EXIST used by the
                // other lookups, so callers must check for this status.
                serviceResponse.ResponseStatus = ResponseStatus.SETTINGS_NOTFOUND;
                serviceResponse.AddError("User_NotAuthorized", "User {0} doesn't exist in the system. Please login with a valid user.");
                this.logger.LogDebug("Exiting");
                return serviceResponse;
            }

            // Only the fields that the mapper's User-to-UserAuthModel mapping defines are copied
            // onto the result.
            var userAuthModel = UGMap.mapper.Map<User, UserAuthModel>(user);

            serviceResponse.Result = userAuthModel;
            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
            this.logger.LogDebug("Get user successful, details  : {0} ", serviceResponse.Result);
            this.logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Wraps the repository's bool membership check for the user, group and teamspace in a
        /// ServiceResponse without further checks.
        /// </summary>
        public async Task<ServiceResponse<bool>> IsUserIngroup(string UserName, string GroupName, Guid TeamspaceId)
        {
            this.logger.LogDebug("Entering");

            var result = new ServiceResponse<bool>();

            var serviceResponse = await this.userRepository.IsUserIngroup(UserName, GroupName, TeamspaceId);

            result.Result = serviceResponse;

            this.logger.LogDebug("Exiting");

            return result;
        }

        /// <summary>
        /// Returns the logged-in user's roles for the current teamspace and tenant, all of which
        /// come from finxContext.
        /// </summary>
        public async Task<ServiceResponse<RolesList>> GetRolesOfUser()
        {
            this.logger.LogDebug("Entering");

            ServiceResponse<RolesList> serviceResponse = new ServiceResponse<RolesList>();

            // Each of the three context values is cast from a nullable Guid, so a missing user,
            // teamspace or tenant throws InvalidOperationException.
            List<MelriTro.DAL.RoleMask> roles = await this.userRepository.GetRolesOfUser((Guid)this.finxContext.LoggedInUserId, (Guid)this.finxContext.TeamspaceId, (Guid)this.finxContext.TenantId);

            List<RoleModel> returnRoles = new List<RoleModel>();

            // Each RoleMask is mapped to a RoleModel in the repository's order, and the list is
            // exposed through RolesList.IRole.
            roles.ForEach(x => returnRoles.Add(UGMap.mapper.Map<MelriTro.DAL.RoleMask, RoleModel>(x)));

            RolesList RoleDict = new RolesList();

            RoleDict.IRole = returnRoles;

            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;

            serviceResponse.Result = RoleDict;

            this.logger.LogDebug("Get roles of user successful, details : {0} ", serviceResponse.Result);

            this.logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// Returns a deferred query of app roles, filtered by the tenant and logged-in user taken
        /// from finxContext.
        /// </summary>
        public ServiceResponse<IQueryable<AppRoleModel>> GetRolesOfUser(Guid? userId)
        {
            this.logger.LogDebug("Entering");

            var serviceResponse = new ServiceResponse<IQueryable<AppRoleModel>>();
            // The .Value reads throw if either context value is null, and the query itself runs
            // only when the caller enumerates it.
            serviceResponse.Result = this.userRepository.GetRolesOfUser(x => x.TenantId == this.finxContext.TenantId.Value && x.UserId == this.finxContext.LoggedInUserId.Value)
                .Select(k => new AppRoleModel() { AppName = k.AppName, RoleName = k.RoleName, RoleCodeName = k.RoleCodeName, RoleDescription = k.Description, UserId = k.UserId }).AsQueryable();
            serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;

            this.logger.LogDebug("Exiting");
            return serviceResponse;
        }
        #endregion
    }

}
