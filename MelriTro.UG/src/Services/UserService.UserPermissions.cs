/*
 * Builds the signed-in user's permission flags for the current tenant and team space, taking the
 * tenant, team space and user from the ambient context. GetUserPermissions first gathers
 * identifiers for the tenant, the team space and each library of that team space whose State is
 * zero. It then fetches the user's permission mask rows for all of them in one repository call and
 * turns that list into a UserPermissionModel. Fixed mask values set the tenant-wide flags, while
 * each per-type library group takes its flags only from rows whose identifier belongs to a library
 * of that type. The model is returned inside a ServiceResponse marked Ok.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.Entity;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Constant;

namespace MelriTro.UG.Services
{
    /// <summary>
    /// User Service class to hold user related properties and methods.
    /// </summary>
    public partial class UserService : IUserService
    {
        /// <summary>
        /// Gets user's permission details for tenant and tenant's team space
        /// </summary>
        /// <returns>
        ///     ServiceResponse of UserPermissionModel
        /// </returns>
        public async Task<ServiceResponse<UserPermissionModel>> GetUserPermissions()
        {
            logger.LogDebug("Entering");
            ServiceResponse<UserPermissionModel> response = new ServiceResponse<UserPermissionModel>();

            // Every identifier whose masks are wanted goes into this one list, so a single
            // repository query can return the rows for the tenant, the team space and the
            // libraries together.
            List<Guid> libSSIDs = new List<Guid>();
            // Calling Value on the nullable TenantId throws when the context carries no tenant, so
            // a tenant in the context is a precondition of this method.
            Guid tenantSSID = await tenantRepository.Get(x => x.TenantId == finxContext.TenantId.Value).Select(x => x.SSID).FirstOrDefaultAsync();

            //add tenant ssid to the collection to get tennant permission masks
            libSSIDs.Add(tenantSSID);

            //add teamspace ssid to the collection to get teamspace permission masks
            Guid teamspaceSSID =  (await teamSpaceService.GetById(finxContext.TeamspaceId.Value)).Result.SSID;
            // The team space identifier is read straight from the payload returned by GetById, so
            // that payload must be non-null for the call to reach this point.
            libSSIDs.Add(teamspaceSSID);
            //Library Masks
            List<FrLibrary> libs = await libraryRepository.Get(x => x.TenantId == finxContext.TenantId.Value && x.TeamspaceId == finxContext.TeamspaceId.Value && x.State == 0).ToListAsync();
            // The same libs list later drives the per-type grouping. A library from another team
            // space, or one whose State is not zero, can therefore never set a solution flag.
            libSSIDs.AddRange(libs.Select(x => x.SSID));

            // LoggedInUserId must have a value. Each returned row carries an SSID and a Mask, and
            // the code below reads both fields.
            List<UserPermissionMaskDetails> userPermissionMaskDetails =  await userRepository.GetUserTenantAndTeamspacePermissions(libSSIDs, finxContext.LoggedInUserId.Value);

            // Each flag is an Exists test on an exact Mask value that ignores SSID, so a row from
            // the tenant, the team space or any library can set it. A row holding a combined mask
            // such as 3 matches neither 1 nor 2.
            UserPermissionModel userPermissionModel = new UserPermissionModel
            {
                ManageUserAndGroups = userPermissionMaskDetails.Exists(x => x.Mask == 1L),
                ViewUserAndGroups = userPermissionMaskDetails.Exists(x => x.Mask == 2L),
                ManageTenant = userPermissionMaskDetails.Exists(x => x.Mask == 4L),
                AccessTenant = userPermissionMaskDetails.Exists(x => x.Mask == 8L),
                AccessTeamspace = userPermissionMaskDetails.Exists(x => x.Mask == 16L),
                ManageTeamspaceConfiguration = userPermissionMaskDetails.Exists(x => x.Mask == 32L),
                ViewTeamspaceConfiguration = userPermissionMaskDetails.Exists(x => x.Mask == 64L),
                ViewUsageReports = userPermissionMaskDetails.Exists(x => x.Mask == 128L),
                ViewLicenseReport = userPermissionMaskDetails.Exists(x => x.Mask == 256L),
                ManageLicense = userPermissionMaskDetails.Exists(x => x.Mask == 512L),
                SystemPostDesigner = userPermissionMaskDetails.Exists(x => x.Mask == 65536L),
                QueryDDA= userPermissionMaskDetails.Exists(x => x.Mask == 131072L)
            };
            // Transaction libraries are picked from libs by comparing Type with the enum value
            // cast to byte. When no library has that type, the group object is still created with
            // its flags left at their defaults, so callers never receive a null group.
            List<Guid> TransactionLibsSSID = libs.Where(x => x.Type == (byte)LibraryType.Transaction).Select(x => x.SSID).ToList(); //Get all transaction sslds from the list
            userPermissionModel.Transaction = new SolutionPermissionModel();
            if (TransactionLibsSSID.Count() > 0) {
                // Shift binds tighter than ==, so each test is (Mask >> id) == 1, which holds only
                // when the mask's highest set bit is the permission id. With an id of 3, masks of
                // 8 or 12 both shift to 1 and count, while 24 shifts to 3 and does not. One
                // matching row anywhere in the group is enough.
                userPermissionModel.Transaction.Create = userPermissionMaskDetails.Exists(x => TransactionLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.CreateLibrary == 1);
                userPermissionModel.Transaction.Review = userPermissionMaskDetails.Exists(x => TransactionLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ReviewLibrary == 1);
                userPermissionModel.Transaction.View = userPermissionMaskDetails.Exists(x => TransactionLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ViewLibrary == 1);
                userPermissionModel.Transaction.Abort = userPermissionMaskDetails.Exists(x => TransactionLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.AbortLibrary == 1);
                userPermissionModel.Transaction.Manage = userPermissionMaskDetails.Exists(x => TransactionLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ManageLibrary == 1);
                userPermissionModel.Transaction.AccessContent = userPermissionMaskDetails.Exists(x => TransactionLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.AccessLibrary == 1);
            }


            // The Query group repeats the Transaction pattern with its own identifier list, so
            // only Query libraries of this team space contribute rows.
            List<Guid> QueryLibsSSID = libs.Where(x => x.Type == (byte)LibraryType.Query).Select(x => x.SSID).ToList(); //Get all Query sslds from the list
            userPermissionModel.Query = new SolutionPermissionModel();
            if (QueryLibsSSID.Count() > 0) {
                userPermissionModel.Query.Create = userPermissionMaskDetails.Exists(x => QueryLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.CreateLibrary == 1);
                userPermissionModel.Query.Review = userPermissionMaskDetails.Exists(x => QueryLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ReviewLibrary == 1);
                userPermissionModel.Query.View = userPermissionMaskDetails.Exists(x => QueryLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ViewLibrary == 1);
                userPermissionModel.Query.Abort = userPermissionMaskDetails.Exists(x => QueryLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.AbortLibrary == 1);
                userPermissionModel.Query.Manage = userPermissionMaskDetails.Exists(x => QueryLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ManageLibrary == 1);
                userPermissionModel.Query.AccessContent = userPermissionMaskDetails.Exists(x => QueryLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.AccessLibrary == 1);
            }

            // The Excel group uses libraries of type ExcelSolution and applies the same shift test
            // per permission id.
            List<Guid> ExcelLibsSSID = libs.Where(x => x.Type == (byte)LibraryType.ExcelSolution).Select(x => x.SSID).ToList(); //Get all DataPreparation sslds from the list
            userPermissionModel.Excel = new SolutionPermissionModel();
            if (ExcelLibsSSID.Count > 0) {
                userPermissionModel.Excel.Create = userPermissionMaskDetails.Exists(x => ExcelLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.CreateLibrary == 1);
                userPermissionModel.Excel.Review = userPermissionMaskDetails.Exists(x => ExcelLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ReviewLibrary == 1);
                userPermissionModel.Excel.View = userPermissionMaskDetails.Exists(x => ExcelLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ViewLibrary == 1);
                userPermissionModel.Excel.Abort = userPermissionMaskDetails.Exists(x => ExcelLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.AbortLibrary == 1);
                userPermissionModel.Excel.Manage = userPermissionMaskDetails.Exists(x => ExcelLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ManageLibrary == 1);
                userPermissionModel.Excel.AccessContent = userPermissionMaskDetails.Exists(x => ExcelLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.AccessLibrary == 1);
            }

            // The ReferenceData group follows the same pattern, and the group object is created
            // even when no ReferenceData library exists.
            List<Guid> ReferenceDataLibsSSID = libs.Where(x => x.Type == (byte)LibraryType.ReferenceData).Select(x => x.SSID).ToList(); //Get all ReferenceData sslds from the list
            userPermissionModel.ReferenceData = new SolutionPermissionModel();
            if (ReferenceDataLibsSSID.Count > 0) {
                userPermissionModel.ReferenceData.Create = userPermissionMaskDetails.Exists(x => ReferenceDataLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.CreateLibrary == 1);
                userPermissionModel.ReferenceData.Review = userPermissionMaskDetails.Exists(x => ReferenceDataLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ReviewLibrary == 1);
                userPermissionModel.ReferenceData.View = userPermissionMaskDetails.Exists(x => ReferenceDataLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ViewLibrary == 1);
                userPermissionModel.ReferenceData.Abort = userPermissionMaskDetails.Exists(x => ReferenceDataLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.AbortLibrary == 1);
                userPermissionModel.ReferenceData.Manage = userPermissionMaskDetails.Exists(x => ReferenceDataLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ManageLibrary == 1);
                userPermissionModel.ReferenceData.AccessContent = userPermissionMaskDetails.Exists(x => ReferenceDataLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.AccessLibrary == 1);
            }

            // The Form group uses libraries of type FormSolution. A row for a Form library cannot
            // affect the other groups, because each group filters rows by its own identifier list.
            List<Guid> FormLibsSSID = libs.Where(x => x.Type == (byte)LibraryType.FormSolution).Select(x => x.SSID).ToList(); //Get all Form sslds from the list
            userPermissionModel.Form = new SolutionPermissionModel();
            if (FormLibsSSID.Count() > 0) {
                userPermissionModel.Form.Create = userPermissionMaskDetails.Exists(x => FormLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.CreateLibrary == 1);
                userPermissionModel.Form.Review = userPermissionMaskDetails.Exists(x => FormLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ReviewLibrary == 1);
                userPermissionModel.Form.View = userPermissionMaskDetails.Exists(x => FormLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ViewLibrary == 1);
                userPermissionModel.Form.Abort = userPermissionMaskDetails.Exists(x => FormLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.AbortLibrary == 1);
                userPermissionModel.Form.Manage = userPermissionMaskDetails.Exists(x => FormLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.ManageLibrary == 1);
                userPermissionModel.Form.AccessContent = userPermissionMaskDetails.Exists(x => FormLibsSSID.Contains(x.SSID) && x.Mask >> (int)LibraryPermissionId.AccessLibrary == 1);
            }

            // Ok is set unconditionally. A failing query or a missing context value surfaces as an
            // exception instead of as a response status.
            response.Result = userPermissionModel;
            response.ResponseStatus = ResponseStatus.Ok;

            // The model is passed as the template argument, so what appears in the log depends on
            // how the logger renders that object.
            logger.LogDebug("User permission: {0} ", response.Result);
            logger.LogDebug("Exiting");
            return response;
        }
    }
}
