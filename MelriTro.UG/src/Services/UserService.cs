/*
 * Manages the user accounts of the current tenant. It soft-deletes users in bulk, creates a user
 * with groups, licenses, profile, department and job title, and updates a user's personal details
 * and profile settings. The tenant and acting user come from finxContext; TenantId and
 * LoggedInUserId are read with .Value or a cast, so both must be set before any method runs.
 * Expected failures set a ResponseStatus and an error code on the returned ServiceResponse instead
 * of throwing. Changes are staged through repositories and written by SaveChangesAsync, and an
 * audit entry is written only when AuditLogger.IsAuditEnabled() is true.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Shared.Models;

namespace MelriTro.UG.Services
{
    public partial class UserService : IUserService
    {
        private readonly IUserRepository userRepository = null;
        private readonly IGroupRepository groupRepository = null;
        private readonly FinxContext finxContext = null;
        private readonly IGroupService groupService = null;
        private readonly ILogger<UserService> logger;
        private readonly IUserProfileRepository userProfileRepository = null;
        private readonly IImageService imageService = null;
        private readonly ITimeZoneRepository timeZoneRepository = null;
        private readonly ILocaleRepository localeRepository = null;
        private readonly ILicenseService licenseService = null;
        private readonly ITeamSpaceService teamSpaceService = null;
        private readonly IAuthorizationRepository authorizationRepository;
        private readonly ITenantRepository tenantRepository;
        private readonly ITeamSpaceRepository teamspaceRepository;
        private readonly ILibraryRepository libraryRepository;
        private readonly IFileInfoScriptRepository solutionRepository = null;
        private readonly IApplicationDefaultsService applicationDefaultsService;
        private IEncryption encryption = null;
        private readonly IDepartmentService departmentService = null;
        private readonly ITitleService titleService = null;
        private readonly IAuditLog AuditLogger = null;
        private readonly ITenantLicConfigurationRepository tenantLicConfigurationRepository = null;


        /// <summary>
        /// Assigns each of the 22 injected dependencies to its field with no null checks, so a null
        /// argument shows up only when a method first uses that dependency.
        /// </summary>
        public UserService(IUserRepository userRepository, FinxContext finxContext, IGroupService groupService,
                           IGroupRepository groupRepository, ILogger<UserService> logger,
                           IUserProfileRepository userProfileRepository, IImageService imageService,
                           ITimeZoneRepository timeZoneRepository, ILocaleRepository localeRepository,
                           ILicenseService licenseService, ITeamSpaceService teamSpaceService, IDepartmentService departmentService, ITitleService titleService,
                           IAuthorizationRepository authorizationRepository, ITenantRepository tenantRepository,
                           ILibraryRepository libraryRepository, IApplicationDefaultsService applicationDefaultsService, IEncryption encryption, IAuditLog auditLogger, ITenantLicConfigurationRepository tenantLicConfigurationRepository,
                           ITeamSpaceRepository teamspaceRepository, IFileInfoScriptRepository solutionRepository)
        {
            this.userRepository = userRepository;
            this.groupService = groupService;
            this.finxContext = finxContext;
            this.logger = logger;
            this.userProfileRepository = userProfileRepository;
            this.timeZoneRepository = timeZoneRepository;
            this.licenseService = licenseService;
            this.teamSpaceService = teamSpaceService;
            this.groupRepository = groupRepository;
            this.authorizationRepository = authorizationRepository;
            this.imageService = imageService;
            this.libraryRepository = libraryRepository;
            this.tenantRepository = tenantRepository;
            this.applicationDefaultsService = applicationDefaultsService;
            this.encryption = encryption;
            this.departmentService = departmentService;
            this.titleService = titleService;
            this.AuditLogger = auditLogger;
            this.localeRepository = localeRepository;
            this.tenantLicConfigurationRepository = tenantLicConfigurationRepository;
            this.teamspaceRepository = teamspaceRepository;
            this.solutionRepository = solutionRepository;
        }

       

        /// <summary>
        /// Soft-deletes a batch of users all-or-nothing: it proceeds only if every requested id
        /// matches an active user of the tenant and no match belongs to SystemAdministrator. The
        /// caller's own id is excluded by the query, so asking for [A, B, caller] finds 2 of 3 and
        /// returns 404. Duplicate ids fail the same way: [A, A] finds one user against a count of
        /// two.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeleteAllUserWithGuids(Guid[] userIds)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            serviceResponse.Result = false;
            List<User> userDB = await userRepository.GetGroupsAndPoliciesByUser(x => x.TenantId == finxContext.TenantId.Value && x.State == 0 && userIds.Contains(x.UserId) && x.UserId != finxContext.LoggedInUserId.Value);
            List<User> usersInDB = userDB;
            if (usersInDB != null && usersInDB.Count() == userIds.Count())
            {
                // The group is matched by name, and one such user anywhere in the batch rejects
                // the whole request with ERROR_1 before any entity is changed.
                if (usersInDB.Where(x => x.Groups.Select(y => y.Name).Contains("SystemAdministrator")).ToList().Count() > 0)
                {
                    serviceResponse.ResponseStatus = ResponseStatus.ERROR_1;
                    serviceResponse.AddError("Cannot_Delete_Admin_User", "Admin User cannot be deleted");
                    logger.LogDebug("Cannot delete admin user ");
                    return serviceResponse;
                }
                foreach (var user in usersInDB)
                {
                    // Clearing Groups and Policies removes every membership, and State 2 takes the
                    // user out of all the State == 0 queries in this service.
                    user.Groups = new List<Group> { };
                    user.Policies = new List<Policy> { };
                    user.State = 2;
                    // The suffix is "_" plus month, day, year, 12-hour hour, minute and second
                    // from UTC, joined by underscores; the format has no AM/PM marker.
                    user.UserName = user.UserName + "_" + DateTime.UtcNow.ToString("MM_dd_yyyy_hh_mm_ss");
                    user.ModifiedBy = finxContext.LoggedInUserId;
                    user.ModifiedDate = DateTime.UtcNow;
                    // Update only stages the change; nothing is written until SaveChangesAsync
                    // below, so an exception before that point leaves the database untouched.
                    userRepository.Update(user);
                    logger.LogDebug("User Service layer Delete User Method completed");
                }
                string oldValues = string.Empty;
                if (AuditLogger.IsAuditEnabled())
                {
                    // The audit values are built from the same entity objects, which by now
                    // already carry State 2, the renamed UserName and the emptied groups.
                    oldValues = GetAuditUserlValues(usersInDB);
                }
                // Uses the requested ids rather than the loaded users; at this point both sets are
                // the same because the counts matched.
                await licenseService.RevokeAssignedLicenseOnUsersDeletion(userIds);
                await userRepository.SaveChangesAsync();
                if (AuditLogger.IsAuditEnabled())
                {
                    // A fresh Guid is passed as the resource id because the entry covers several
                    // users at once.
                    AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.User, Guid.NewGuid(), oldValues, "", "", EnumActivity.Delete);
                }
                serviceResponse.ResponseStatus = ResponseStatus.OK_200;
                serviceResponse.Result = true;
                logger.LogDebug("Exiting");
                return serviceResponse;
            }
            else
            {
                // The missing ids are used only for the debug log; the response carries a single
                // generic User_NotFound error.
                List<Guid> userIDsNotDeleted = userIds.Where(x => !usersInDB.Select(y => y.UserId).Contains(x)).ToList();
                logger.LogDebug($"UserId/UserIds with id/ids  {String.Join(";", userIDsNotDeleted)} Not Found");
                serviceResponse.ResponseStatus = ResponseStatus.NOTFOUND_404;
                serviceResponse.AddError("User_NotFound", "One Or More User Not Found");
                logger.LogDebug("Exiting");
                return serviceResponse;
            }
        }

 

        /// <summary>
        /// Creates a user and related records in stages: a duplicate check, group validation, the
        /// user save, license assignment, then profile, department and title handling with a second
        /// save. The user is saved before licenses and profile, so a later exception leaves the
        /// user stored while the response reports ERROR_1.
        /// </summary>
        public async Task<ServiceResponse<UserModel>> CreateUser(CreateUserModel user)
        {
            logger.LogDebug("Entering");
            ServiceResponse<UserModel> serviceResponse = new ServiceResponse<UserModel>();
            try
            {
                // The predicate has no TenantId condition and compares the trimmed name; a null
                // UserName throws here and ends in the catch block with ERROR_1 and no error
                // entry.
                User isExitsUserName = userRepository.Get(x => x.UserName == user.UserName.Trim() && x.State == 0).FirstOrDefault();
                if (isExitsUserName != null)
                {
                    logger.LogDebug("UserName {0} already exists", user.UserName);
                    serviceResponse.ResponseStatus = ResponseStatus.ALREADY_EXISTS_409;
                    serviceResponse.AddError("User_Name_Duplicate", $"UserName {user.UserName} already exists");
                    return serviceResponse;
                }
                // Server-side fields are overwritten after mapping, so identity, tenant, dates,
                // audit stamps, state and the system-account flag never come from the request.
                User user_Dal = UGMap.mapper.Map<CreateUserModel, User>(user);
                user_Dal.UserId = Guid.NewGuid();
                user_Dal.CreatedDate = user_Dal.ModifiedDate = DateTime.UtcNow;
                user_Dal.TenantId = (Guid)finxContext.TenantId;
                user_Dal.CreatedBy = user_Dal.ModifiedBy = ((Guid)finxContext.LoggedInUserId);
                user_Dal.State = 0;
                user_Dal.IsSystemAccount = false;


                //Checking if Groups are present: if empty condition to be run else Perform operation to add group
                if (user.GroupId != null && user.GroupId.Count() != 0)
                {
                    List<Group> group = await groupRepository.Get(x => user.GroupId.Contains(x.GroupId) && x.TenantId == finxContext.TenantId.Value && x.State == 0 && x.Scope == 2).ToListAsync(); // only tenant level groups

                    // Count equality also rejects repeated ids: [G1, G1] loads one group against a
                    // count of two and returns Group_NotFound.
                    if (group != null && group.Count() == user.GroupId.Count())
                    {
                        user_Dal.Groups = new List<Group>();
                        group.ForEach(x => user_Dal.Groups.Add(x));
                    }
                    else
                    {
                        List<Guid> groupdIdsNotPresent = user.GroupId.Where(x => !group.Select(y => y.GroupId).Contains(x)).ToList();
                        logger.LogDebug($"GroupId/GroupIds with id/ids {String.Join(";", groupdIdsNotPresent)} Not Found");
                        serviceResponse.ResponseStatus = ResponseStatus.ERROR_1;
                        serviceResponse.AddError("Group_NotFound", "One or More Groups Does not exists");
                        return serviceResponse;
                    }
                }
                else
                {
                    user_Dal.Groups = new List<Group>();
                }
                // The tenant's TenantUsers group is appended when found, including when the
                // request listed no groups; when it is absent the user gets only the requested
                // groups.
                Group defaultGroup = await groupRepository.GetSingle(x => x.Name == "TenantUsers" && x.TenantId == finxContext.TenantId.Value && x.State == 0);

                if (defaultGroup != null)
                {
                    user_Dal.Groups.Add(defaultGroup);
                }

                user_Dal = userRepository.Add(user_Dal);
                await userRepository.SaveChangesAsync();

                //added for license assignment

                if(user.LicensesToAssign != null &&  user.LicensesToAssign.Count() !=0)
                {
                    // Licenses are assigned one at a time after the user is saved, and the
                    // response of each call is not inspected.
                    foreach (var licesesToAssign in user.LicensesToAssign)
                    {
                        await this.licenseService.AssignLicenseByProductandLicense(licesesToAssign, user_Dal.UserId);
                    }

                }


                UserModel userModel = UGMap.mapper.Map<User, UserModel>(user_Dal);
                // The UserId was generated above, so a match here means an inconsistent profile;
                // the thrown FinxException is caught below and returned as ERROR_1.
                UserProfile isuUserProfileExists = await userProfileRepository.GetSingle(x => x.TenantId == finxContext.TenantId.Value && x.UserId == user_Dal.UserId);
                if (isuUserProfileExists != null)
                {
                    throw new FinxException("USER_ALREADY_EXIST", $"UserName {""} already exists");
                }
                UserProfile userProfile = new UserProfile();
                userProfile.UserProfileId = Guid.NewGuid();
                userProfile.TenantId = (Guid)finxContext.TenantId;
                userProfile.UserId = user_Dal.UserId;
                userProfile = userProfileRepository.Add(userProfile);

                string departmentName = user.Department;
                string designation = user.Designation;

                if (!string.IsNullOrEmpty(departmentName))
                {
                    // The department is looked up by name and created when missing; the user
                    // entity itself is not changed here.
                    bool departmentExists =
                        (await departmentService.Head(departmentName)).Result; //check if department exists 
                    if (!departmentExists) //if department does not exists create new department
                    {
                        CreateDepartmentModel deptModel = new CreateDepartmentModel();
                        deptModel.Name = departmentName;
                        deptModel = (await departmentService.CreateDepartment(deptModel, false)).Result;
                    }
                }

                if (!string.IsNullOrEmpty(designation))
                {
                    // The same lookup-then-create step as for the department, here for the job
                    // title.
                    bool jobTitleExists = (await titleService.Head(designation)).Result; //check if job title exists 
                    if (!jobTitleExists) //if job title does not exists create new job title
                    {
                        TitlePost titleModel = new TitlePost();
                        titleModel.Name = designation;
                        titleModel = (await titleService.CreateTitle(titleModel, false)).Result;
                    }
                }

                // Writes the staged profile; the user was already written at the earlier save.
                await userProfileRepository.SaveChangesAsync();
                if (AuditLogger.IsAuditEnabled())
                {
                    string newValues = GetAuditUserValues(user_Dal);
                    AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.User, user_Dal.UserId, "", newValues, "", EnumActivity.Create);
                }
                logger.LogDebug("Newly created UserID: {0} ", user_Dal.UserId);
                serviceResponse.ResponseStatus = ResponseStatus.CREATED_201;
                serviceResponse.Result = userModel;
                serviceResponse.Identifier = userModel.UserId.ToString();
            }
            catch (Exception e)
            {
                serviceResponse.ResponseStatus = ResponseStatus.ERROR_1;
                logger.LogError("Following exception occured on adding a user : {0} ", e);
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }


        /// <summary>
        /// Replaces the user's name fields, display name, prefix, suffix and secondary email with
        /// the request values, and sets language, time zone and locale on the profile. Optionally,
        /// it also updates the profile image. A profile is created when none exists, and only an
        /// active user of the tenant is updated.
        /// </summary>
        public async Task<ServiceResponse<UserModel>> UpdatePersonalInfo(UpdatePersonalUserModel user, Guid userId)
        {
            logger.LogDebug("Entering");

            ServiceResponse<UserModel> serviceResponse = new ServiceResponse<UserModel>();

            // The profile is loaded alongside the user. A missing profile is created below.
            User user_Dal = await userRepository.GetGroupsByUser(x => x.TenantId == finxContext.TenantId.Value && x.UserId == userId && x.State == 0);
            var userProfile_Dal = await userProfileRepository.GetSingle(x => x.TenantId == finxContext.TenantId.Value && x.UserId == userId);
            // The profile was already looked up above; on a 404 it is discarded without being
            // staged.
            if (user_Dal == null)
            {
                logger.LogDebug("User with ID {0} doesn't exists", userId);
                serviceResponse.ResponseStatus = ResponseStatus.NOTFOUND_404;
                serviceResponse.AddError("User_NotFound", string.Format($"Username doesn't exists"));
                return serviceResponse;
            }
            if (userProfile_Dal == null)
            {
                userProfile_Dal = new UserProfile();
                userProfile_Dal.UserProfileId = Guid.NewGuid();
                userProfile_Dal.TenantId = (Guid)finxContext.TenantId;
                userProfile_Dal.UserId = user_Dal.UserId;
                userProfile_Dal = userProfileRepository.Add(userProfile_Dal);
            }

            string oldValues = string.Empty;
            if (AuditLogger.IsAuditEnabled())
            {
                // Old audit values are taken before any field changes so the entry can show before
                // and after.
                oldValues = GetAuditUserValues(user_Dal);
            }


            user_Dal.ModifiedBy = finxContext.LoggedInUserId;
            user_Dal.ModifiedDate = DateTime.UtcNow;
            user_Dal.FirstName = user.FirstName;
            user_Dal.LastName = user.LastName;
            user_Dal.DisplayName = user.DisplayName;
            user_Dal.Prefix = user.Prefix;
            user_Dal.Suffix = user.Suffix;
            user_Dal.SecondaryEmail = user.SecondaryEmail;
            // The model is mapped before the profile fields are set, so LanguageId is copied onto
            // it explicitly.
            UserModel userModel = UGMap.mapper.Map<User, UserModel>(user_Dal);
            userProfile_Dal.LanguageId = userModel.LanguageId = user.LanguageId;
            // A zero id means "not set" and is stored as null: TimezoneId 0 becomes null, while 5
            // stays 5.
            userProfile_Dal.TimezoneId = user.TimezoneId == 0 ? null : user.TimezoneId;
            userProfile_Dal.LocaleId = user.LocaleId == 0 ? null : user.LocaleId;
              if (user.Image != null)
            {
                UpdateImageTemplate updateProfileImage = new UpdateImageTemplate();
                updateProfileImage.StoreType = (int)EnumImageTemplateType.USER;
                // Invalid base64 makes Convert.FromBase64String throw a FormatException, which is
                // not caught in this method; it happens before the save, so the user changes are
                // not written.
                updateProfileImage.ImageValue = Convert.FromBase64String(user.Image);
                await imageService.UpdateImage(updateProfileImage);
            }
            // This is the only save in the method, and it runs after the image update has been
            // awaited.
            await userRepository.SaveChangesAsync();
            if (AuditLogger.IsAuditEnabled())
            {
                string newValues = GetAuditUserValues(user_Dal);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.User, user_Dal.UserId, oldValues, newValues, "", EnumActivity.Update);
            }
            serviceResponse.ResponseStatus = ResponseStatus.OK_200;
            logger.LogDebug("The personal info of user is updated successfully: {0}",userId);
            serviceResponse.Result = userModel;
            serviceResponse.Identifier = userModel.UserId.ToString();
            logger.LogDebug("Exiting");

            return serviceResponse;
        }



    }
}
