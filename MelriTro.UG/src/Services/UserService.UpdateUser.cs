/*
 * Updates an active user's profile fields, then makes sure the named department and title exist,
 * checks the requested solution groups and adjusts licenses before saving. The user is loaded with
 * its groups through userRepository and its fields are overwritten in memory. The early NotFound
 * returns happen before SaveChangesAsync is called. When auditing is on, a snapshot of the entity
 * is taken before the edits and compared with one taken after saving. The response carries the
 * mapped UserModel plus the creator's display name.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using MelriTro.Caching;
using MelriTro.DAL;
using MelriTro.QMS;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Enums;
using MelriTro.Workflow.Shared;
using User = MelriTro.DAL.User;

namespace MelriTro.UG.Services
{
    public partial class UserService : IUserService
    {
        public async Task<ServiceResponse<UserModel>> UpdateUser(UpdateUserModel user, Guid userId)
        {
            logger.LogDebug("Entering");

            ServiceResponse<UserModel> response = new ServiceResponse<UserModel>();

            // Only Active records match, so an inactive or unknown user yields null and takes the
            // NotFound branch below.
            User user_Dal = await userRepository.GetGroupsByUser(
                                x => x.UserId == userId &&
                                (int)x.State == (int)RecordState.Active);

            if (user_Dal == null)
            {
                logger.LogDebug("User with ID {0} doesn't exists", userId);
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("User_NotFound", string.Format("Username doesn't exists", ""));
                return response;
            }
            else
            {
                string auditUserValues = string.Empty;

                // The snapshot is taken before any field is overwritten, so the audit can record
                // old values against new ones.
                if (AuditLogger.IsAuditEnabled())
                {
                    auditUserValues = GetAuditUserValues(user_Dal);
                }

                // Every editable field is copied as given, so a null value in the request
                // overwrites the stored one rather than being skipped.
                user_Dal.ModifiedBy = finxContext.LoggedInUserId;
                user_Dal.ModifiedDate = System.DateTime.UtcNow;
                user_Dal.FirstName = user.FirstName;
                user_Dal.LastName = user.LastName;
                user_Dal.DisplayName = user.DisplayName;
                user_Dal.Email = user.Email;
                user_Dal.Department = user.Department;
                user_Dal.Designation = user.Designation;
                user_Dal.ManagerId = user.ManagerId;
                user_Dal.Prefix = user.Prefix;
                user_Dal.Suffix = user.Suffix;
                user_Dal.SecondaryEmail = user.SecondaryEmail;
                user_Dal.DeveloperProficiency = (byte)user.DeveloperProficiency;

                var departmentName = user.Department;
                var titleName = user.Designation;

                // Department and title are free-text names. A name not found by Head is created on
                // the spot, so an unknown name does not stop the update, and the creation result
                // is not checked here.
                if (!string.IsNullOrEmpty(departmentName))
                {
                    var isDepartmentExits = (await departmentService.Head(departmentName)).Result;
                    if (!isDepartmentExits)
                    {
                        var departmentModel = new CreateDepartmentModel()
                        {
                            Name = departmentName,
                        };
                        departmentModel = (await departmentService.CreateDepartment(departmentModel, false)).Result;
                    }
                }
                if (!string.IsNullOrEmpty(titleName))
                {
                    var isTitleNameExits = (await titleService.Head(titleName)).Result;
                    if (!isTitleNameExits)
                    {
                        var titleModel = new TitlePost()
                        {
                            Name = titleName,
                        };
                        titleModel = (await titleService.CreateTitle(titleModel, false)).Result;
                    }
                }
                // This scope 2 list is used only for debug output.
                var users = user_Dal.Groups.Where(x => x.Scope == 2).ToList();
                users.ForEach(x => logger.LogDebug(x.Name));

                // Requested IDs are matched only within the current tenant, Active state and scope
                // 2. An ID that is inactive, belongs to another tenant or has another scope counts
                // as missing.
                var solutionGroups = await groupRepository.Get(
                      x => user.GroupId.Contains(x.GroupId) &&
                      x.TenantId == finxContext.TenantId.Value &&
                      (int)x.State == (int)RecordState.Active &&
                      x.Scope == 2).ToListAsync();

                // The check compares counts. With 3 requested IDs and 2 matches, the missing ID is
                // logged and NotFound is returned. A duplicated ID, such as [a, a] matching one
                // row, also gives 1 against 2 and NotFound, with an empty missing list.
                if (solutionGroups.Count() == user.GroupId.Count())
                {
                    solutionGroups.ForEach(x => logger.LogDebug(x.Name));
                }
                else
                {
                    var IdsNotPresent = user.GroupId.Where(x => !solutionGroups.Select(s => s.GroupId).Contains(x)).ToList();
                    logger.LogDebug("GroupId/GroupIds with id/ids {0} Not Found", string.Join(";", IdsNotPresent));
                    response.ResponseStatus = ResponseStatus.NotFound;
                    response.AddError("Group_NotFound", "One or More Groups Does not exists");
                    return response;
                }


                logger.LogDebug("Updated created UserID: {0} ", response.Identifier);

                // The user's current license info is passed to the revoke call together with the
                // licenses to assign.
                var products = await licenseService.MyLicenseInfo(userId);
                await licenseService.RevokeByLicenseTypeAndProductName(user.LicensesToAssign, products.Result, user_Dal.UserId);
                // Persists the field edits made above on the loaded entity.
                await userRepository.SaveChangesAsync();

                if (AuditLogger.IsAuditEnabled())
                {
                    // The after-save snapshot is paired with the pre-edit one in a single Update
                    // audit entry.
                    var newUserValues = GetAuditUserValues(user_Dal);
                    AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.User, user_Dal.UserId, auditUserValues, newUserValues, "Group and License will get updated along", EnumActivity.Update);
                }
                var result = UGMap.mapper.Map<User, UserModel>(user_Dal);

                // The creator is looked up by CreatedBy among Active users only. A missing or
                // inactive creator gets the placeholder "NA".
                var user_Infra = userRepository.Get(x => x.UserId == user_Dal.CreatedBy && (int)x.State == (int)RecordState.Active).FirstOrDefault();
                if (user_Infra != null)
                {
                    result.CreatedByDisplayName = user_Infra.DisplayName;
                }
                else
                {
                    result.CreatedByDisplayName = "NA";
                }

                response.ResponseStatus = ResponseStatus.OK;
                logger.LogInformation("The user is updated successfully {0} ", userId);
                response.Result = result;
                // The identifier comes from the mapped result's UserId.
                response.Identifier = result.UserId.ToString();
                logger.LogDebug("Exiting");

                return response;
            }
        }
    }
}
