/*
 * Updates the stored metadata of a script and works out what the current user may do with a
 * solution's scripts and libraries. UpdateUploadSolutionScriptFileString finds the latest live
 * script record for the context's tenant and teamspace. It applies an optional status and composer
 * package id from a string dictionary, then saves. GetSolutionPermissions starts from a permission
 * model with every flag false. It then turns flags on from the user's personal store masks, the
 * store's permission mask and the tenant's module grants, and no source ever turns a flag off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelriTro.Auth;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.QMS;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.FR.Constant;
using Microsoft.Extensions.Logging;
using FR = MelriTro.FR;
using MelriTro.SharedInfra.IServices.FR;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Web;
using System.Net.Http.Formatting;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.AspNet.OData;
using System.Data.SqlClient;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using MelriTro.SharedInfra.Enums;
using System.Data.Entity;

using System.IO;
using System.Xml.Serialization;


namespace MelriTro.FR.Services
{
    public partial class SolutionService : ISolutionService
    {
        #region UploadScriptFiles

        /// <summary>
        /// Only the "ScriptStatus" and "ComposerPkgID" keys are read from metaData, and other keys
        /// are ignored. The method reports Ok with true after saving, or RecordNotFound with an
        /// error when no matching record exists.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateUploadSolutionScriptFileString(Guid StoreId, Guid ScriptId, Dictionary<string, string> metaData)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();

            // Only the row flagged IsLatest with a non-zero State is updated, scoped to the
            // context's tenant and teamspace. ScriptFiles is eagerly included because the compiled
            // branch below checks it for null.
            var scriptFile = await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.ScriptId == ScriptId && x.IsLatest == true && x.State != 0).Include(x => x.ScriptFiles).FirstOrDefaultAsync();
            if (scriptFile != null)
            {
                if (metaData.ContainsKey("ScriptStatus"))
                {
                    // The parse ignores case, so "Compiled" and "compiled" give the same value. A
                    // name or number that Enum.Parse cannot map makes it throw, and nothing here
                    // catches that, so nothing is saved.
                    var ScriptStatus = (ScriptStatus)Enum.Parse(typeof(ScriptStatus), metaData["ScriptStatus"], true);
                    var scriptId = scriptFile.ScriptId;
                    scriptFile.Status = (byte)ScriptStatus;

                    // Runnable and RunnerRequired change only when the status is compiled and the
                    // ScriptFiles navigation loaded. For any other status they keep their stored
                    // values.
                    if (scriptFile.ScriptFiles != null && ScriptStatus == ScriptStatus.compiled)
                    {
                        scriptFile.Runnable = true;
                        scriptFile.RunnerRequired = true;
                        // A runner is required unless DataReviewProcess is null or equals "No Data
                        // Review Process", ignoring case and surrounding whitespace. For example,
                        // " no data review process " clears RunnerRequired, and "Two-step review"
                        // keeps it true.
                        if ((scriptFile.DataReviewProcess == null) || (scriptFile.DataReviewProcess.Trim().Equals("No Data Review Process".ToString(), StringComparison.OrdinalIgnoreCase)))
                            scriptFile.RunnerRequired = false;
                    }
                }
                if (metaData.ContainsKey("ComposerPkgID"))
                {
                    // The Guid constructor throws on a malformed string, which aborts the update
                    // before anything is saved.
                    var ComposerPkgID = new Guid(metaData["ComposerPkgID"]);
                    scriptFile.ComposerPkgID = ComposerPkgID;
                }
                // The audit fields are stamped even when neither key is present, so such a call
                // still saves a record whose only change is its modifier and time.
                scriptFile.ModifiedBy = finxContext.LoggedInUserId;
                scriptFile.ModifiedDate = DateTime.UtcNow;
                iFileInfoScriptRepository.Update(scriptFile);
                await iFileInfoScriptRepository.SaveChangesAsync();
                serviceResponse.ResponseStatus = ResponseStatus.Ok;
                serviceResponse.Result = true;

                Logger.LogDebug("Updated script file metadata successfully");
                Logger.LogDebug("Exiting");

                return serviceResponse;
            }
            else
            {
                serviceResponse.ResponseStatus = ResponseStatus.RecordNotFound;
                serviceResponse.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
            }

            // Only the not-found branch reaches this point, because the success branch returns
            // early.
            Logger.LogError("Script File does not exists");
            Logger.LogDebug("Exiting");

            return serviceResponse;
        }

        #endregion

        #region Get user permissions for all Scripts in Solution
        /// <summary>
        /// The tenant comes from the finxContext argument passed in. The result is always Ok, and a
        /// failed personal-permission lookup simply leaves the related flags false.
        /// </summary>
        public async Task<ServiceResponse<Dictionary<string, SolutionPermissionModel>>> GetSolutionPermissions(FinxContext finxContext, Guid StoreId, Guid SolutionId, bool ProvideLibPerm)
        {
            ServiceResponse<Dictionary<string, SolutionPermissionModel>> serviceResponse = new ServiceResponse<Dictionary<string, SolutionPermissionModel>>();
            var TenantId = finxContext.TenantId;
            var TeamspaceId = finxContext.TeamspaceId;

            //Get ScriptFile SSID for tenant
            var ScriptFilesSSID = await this.iSecurableObjectRepository.Get(x => x.Name.Equals("ScriptFiles")).Select(x => x.SSID).FirstOrDefaultAsync();
            //Get Library SSID for tenant
            var librarySSID = await this.iSecurableObjectRepository.Get(x => x.Name.Equals("Libraries")).Select(x => x.SSID).FirstOrDefaultAsync();

            var roles = new List<Guid>();
            var UserData = finxContext;
            foreach (var grp in UserData.UserGroups)
            {
                roles.AddRange(grp.RoleIds);
            }

            List<UserPermissionMaskDetails> rpUserPermissions;

            List<UserPermissionMaskDetails> rpLibraryPermissions;

            // Every flag starts false. The checks below can only set flags to true, so the final
            // value of each flag is an OR across all its sources.
            SolutionPermissionModel solutionPermission = (new SolutionPermissionModel { RunnerPermission = false, ReviewerPermission = false, WritePermission = false, ReadPermission = false, DownloadPermission = false, SubmitAsDraftPermission = false, PublishPermission = false, AccessOrganisationPermission = false, ProvideLibrariesPermission = false, CreateLibraryPermission = false, CreateTestLogPermission = false });
            // This flag copies the caller's argument as given rather than coming from any mask.
            solutionPermission.ProvideLibrariesPermission = ProvideLibPerm;

            // Library masks are consulted only when the caller asks for library permissions. They
            // use the Library object type, and their results can set the read, download, draft and
            // publish flags, which the FR checks further down may also set.
            if (ProvideLibPerm == true)
            {
                ServiceResponse<PersonalPermissionResponse> libraryPersonalPermission = GetPersonalPermissionsForStore(TenantId, StoreId);
                // A non-zero status skips every library flag without reporting an error.
                if (libraryPersonalPermission.ResponseStatus == 0)
                {

                    var createLibraryPermission = libraryPersonalPermission.Result.PersonalStoreMasks.IsMaskSet((int)SecurableObjectTypes.Library, LibraryPermissions.CreateLibrary);
                    if (createLibraryPermission)
                    {
                        solutionPermission.CreateLibraryPermission = true;
                    }
                    var readPermission = libraryPersonalPermission.Result.PersonalStoreMasks.IsMaskSet((int)SecurableObjectTypes.Library, LibraryPermissions.LibraryRead);
                    if (readPermission)
                    {
                        solutionPermission.ReadPermission = true;
                    }
                    var downLoadpermission = libraryPersonalPermission.Result.PersonalStoreMasks.IsMaskSet((int)SecurableObjectTypes.Library, LibraryPermissions.LibraryDownload);
                    if (downLoadpermission)
                    {
                        solutionPermission.DownloadPermission = true;
                    }
                    // The library release-edit bit maps to SubmitAsDraftPermission, and the
                    // release-approve bit below maps to PublishPermission.
                    var libraryEditpermission = libraryPersonalPermission.Result.PersonalStoreMasks.IsMaskSet((int)SecurableObjectTypes.Library, LibraryPermissions.LibraryReleaseEdit);
                    if (libraryEditpermission)
                    {

                        solutionPermission.SubmitAsDraftPermission = true;
                    }
                    var approvePermission = libraryPersonalPermission.Result.PersonalStoreMasks.IsMaskSet((int)SecurableObjectTypes.Library, LibraryPermissions.LibraryReleaseApprove);
                    if (approvePermission)
                    {
                        solutionPermission.PublishPermission = true;
                    }
                }
            }

            // The store-level mask and the tenant's module grants are both loaded here. Only the
            // FR module's grant is kept, and it may be null when the tenant has none.
            var storeMask = await finxContext.GetRequiredDataForTenant().GetPermissionsForStore(TenantId, StoreId);
            var storeModulePermission = await finxContext.GetPermissionsForTenant(TenantId);
            var modulePermissions = storeModulePermission.FirstOrDefault(x => x.ModuleId == SecurableObjectTypes.FR);

            // Runner, reviewer and write come only from the user's personal masks for the FR
            // object type, and only when that lookup returns status zero.
            ServiceResponse<PersonalPermissionResponse> personalPermission = GetPersonalPermissionsForStore(TenantId, StoreId);
            if (personalPermission.ResponseStatus == 0)
            {
                var RunnerMaskPerm = personalPermission.Result.PersonalStoreMasks.IsMaskSet((int)SecurableObjectTypes.FR, FRPermissions.RunnerPermission);
                if (RunnerMaskPerm)
                {
                    solutionPermission.RunnerPermission = true;
                }

                var ReviewerMaskPerm = personalPermission.Result.PersonalStoreMasks.IsMaskSet((int)SecurableObjectTypes.FR, FRPermissions.ReviewerPermission);
                if (ReviewerMaskPerm)
                {
                    solutionPermission.ReviewerPermission = true;
                }

                var WritePermission = personalPermission.Result.PersonalStoreMasks.IsMaskSet((int)SecurableObjectTypes.FR, ScriptPermissions.WritePermission);
                if (WritePermission)
                {
                    solutionPermission.WritePermission = true;
                }
            }

            // Store-level checks follow. Each one ORs into a flag that earlier steps may already
            // have set, so a store grant can add read or download access but never take it away.
            var readPermission2 = storeMask.IsSet(0, new PermissionMaskDetails { ModuleId = SecurableObjectTypes.FR, PositionMask = ScriptPermissions.ReadPermission });
            if (readPermission2)
            {
                solutionPermission.ReadPermission = true;
            }
            var downLoadpermission2 = storeMask.IsSet(0, new PermissionMaskDetails { ModuleId = SecurableObjectTypes.FR, PositionMask = ScriptPermissions.DownloadPermission });
            if (downLoadpermission2)
            {
                solutionPermission.DownloadPermission = true;
            }
            var libraryEditpermission2 = storeMask.IsSet(0, new PermissionMaskDetails { ModuleId = SecurableObjectTypes.FR, PositionMask = LibraryPermissions.LibraryReleaseEdit });
            if (libraryEditpermission2)
            {
                solutionPermission.SubmitAsDraftPermission = true;
            }
            var approvePermission2 = storeMask.IsSet(0, new PermissionMaskDetails { ModuleId = SecurableObjectTypes.FR, PositionMask = LibraryPermissions.LibraryReleaseApprove });
            if (approvePermission2)
            {
                solutionPermission.PublishPermission = true;
            }
            var accessOrgPermission2 = storeMask.IsSet(0, new PermissionMaskDetails { ModuleId = SecurableObjectTypes.FR, PositionMask = FRPermissions.AccessOrganisation });
            if (accessOrgPermission2)
            {
                solutionPermission.AccessOrganisationPermission = true;
            }

            // Creating test logs needs both the tenant's FR module grant and the store mask bit.
            // For example, if the store mask has the bit but the tenant module lacks
            // CreateTestLog, or no FR module exists, the flag stays false.
            var createTestLogPermission = modulePermissions != null && modulePermissions.HasPermission(FRPermissions.CreateTestLog) && storeMask.IsSet(0, new PermissionMaskDetails { ModuleId = SecurableObjectTypes.FR, PositionMask = FRPermissions.CreateTestLog });
            if (createTestLogPermission)
            {
                solutionPermission.CreateTestLogPermission = true;
            }

            // The result is a one-entry dictionary whose key is spelled exactly
            // "SolutionPermissionss", so callers must look it up with that spelling.
            serviceResponse.Result = new Dictionary<string, SolutionPermissionModel> { { "SolutionPermissionss", solutionPermission } };
            serviceResponse.ResponseStatus = ResponseStatus.Ok;
            return serviceResponse;
        }
        #endregion
    }
}
