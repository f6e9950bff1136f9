/*
 * Handles two things for script files (solutions): whether a newly stored script needs review, and
 * which groups hold which roles on it. TriggerWF reads teamspace preferences to choose between two
 * paths. One path sends a workflow request to the queue with the reviewer. The other marks the
 * script file active and runnable and saves it. The three permission methods each load the active
 * script file by tenant, teamspace, store and script id, then add or remove GroupRoleMap rows
 * keyed by the file's SSID. They then re-read the groupings through the repository and map them
 * with FRMap.mapper. The DefaultPermssion flag decides which of them may act: creating unique
 * permissions needs it true, while resetting and updating need it false.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.UG;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;

namespace MelriTro.FR.Services
{
    public partial class SolutionService: ISolutionService
    {
        private async Task<bool> TriggerWF(JObject JsonObj, ScriptMessageModel scriptMsgModel, FR_FileInfo_ScriptFiles fR_FileInfo_ScriptFiles)
        {
            Logger.LogDebug("Entering");
            // A preference lookup that does not report Success throws FinxException rather than
            // returning false, so callers must handle the exception.
            var preference = await ApplicationDefaultsService.GetPreferences(scriptMsgModel.TeamspaceId, 0, 3);
            if (preference.ResponseStatus != ResponseStatus.Success)
            {
                Logger.LogError("Preferences are not avaiable");
                throw new FinxException("Preferences_NOT_FOUND", "Preferences are not avaiable");
            }
            bool boolWFPreference = false;
            // Check genTransactionWorkflow preference
            if ((LibraryType)scriptMsgModel.LibraryType == LibraryType.Transaction || (LibraryType)scriptMsgModel.LibraryType == LibraryType.TransactionWorkflow)
                boolWFPreference = preference.Result.GenTransactionWorkflowrequired;
            else
                boolWFPreference = preference.Result.GenQueryScriptApproval;

            Logger.LogDebug("About to check if scripts library has workflow defined");
            if (boolWFPreference == true)
            {
                // new Guid() equals Guid.Empty. With no reviewer set, only an error is logged, no
                // message is sent, the file stays unchanged, and the method still returns true.
                if (scriptMsgModel.ReviewerId != new Guid())
                {
                    // Copying the entity's ScriptId into the model lets the DocumentId property
                    // below carry the stored script's id.
                    scriptMsgModel.ScriptFileID = fR_FileInfo_ScriptFiles.ScriptId;
                    // Adding all parameter mandatory to sent to the queue that will be acted upon by SPW
                    QueueMessage qmsg = new QueueMessage();
                    // These keys and values make up the workflow request that the queue consumer
                    // reads. The process definition is fixed to ScriptReviewWorkflow and
                    // LibraryName is sent empty.
                    qmsg.MessageProperties.Add("UserId", scriptMsgModel.CreatedBy);
                    qmsg.MessageProperties.Add("TenantId", scriptMsgModel.TenantId);
                    qmsg.MessageProperties.Add("Teamspace", scriptMsgModel.TeamspaceId);
                    qmsg.MessageProperties.Add("LibraryId", scriptMsgModel.StoreId);
                    qmsg.MessageProperties.Add("DocumentId", scriptMsgModel.ScriptFileID);
                    qmsg.MessageProperties.Add("LibraryName", String.Empty);
                    qmsg.MessageProperties.Add("ProcDefName", "ScriptReviewWorkflow");
                    qmsg.MessageProperties.Add("LibraryType", scriptMsgModel.LibraryType.ToString());

                    // Workflow Parameters
                    JObject workFlowParamsJSON = new JObject();
                    // The reviewer is nested in a JSON object, which is serialized to a string
                    // under the WorkflowParams property.
                    workFlowParamsJSON.Add("Reviewer_User", scriptMsgModel.ReviewerId);
                    qmsg.MessageProperties.Add("WorkflowParams", workFlowParamsJSON.ToString());

                    qmsg.MessageProperties.Add("MessageReqType", "NewScriptInitiateWorkflow");
                    
                    qmsg.MessageProperties.Add("FileName", scriptMsgModel.FileName);
                    qmsg.MessageProperties.Add("SolutionLibraryId", scriptMsgModel.StoreId);

                    Logger.LogDebug("Setting Reviewer_User" + scriptMsgModel.ReviewerId.ToString());
                    // The workflow path sends the message but does not update or save the script
                    // file entity. Any status change on that path is left to the workflow side.
                    sender.Send(MessageType.WorkflowRequest, qmsg);
                    Logger.LogDebug(" Message sent to Workflow queue for data file " + fR_FileInfo_ScriptFiles.FileName);
                }
                else
                {
                    Logger.LogError(" Reviewer is not available for script file " + fR_FileInfo_ScriptFiles.FileName);
                }
            }
            else
            {
                Logger.LogDebug(" No workflow is applicable on library. Moving file to production.");

                // No workflow is applicable on library. Moving file to production.
                fR_FileInfo_ScriptFiles.Runnable = true;
                // RunnerRequired starts true and is cleared only when DataReviewProcess is null
                // or, after trimming and ignoring case, equals "No Data Review Process". For
                // example, " no data review process " gives false, while any other text keeps it
                // true.
                fR_FileInfo_ScriptFiles.RunnerRequired = true;
                fR_FileInfo_ScriptFiles.Status = (byte)DAL.Entities.Constants.State.Active;
                if (fR_FileInfo_ScriptFiles.DataReviewProcess == null || fR_FileInfo_ScriptFiles.DataReviewProcess.Trim().Equals("No Data Review Process", StringComparison.OrdinalIgnoreCase))
                {
                    fR_FileInfo_ScriptFiles.RunnerRequired = false;
                }
                // Update marks the entity modified, and SaveChangesAsync writes the Runnable,
                // RunnerRequired and Status values.
                iFileInfoScriptRepository.Update(fR_FileInfo_ScriptFiles);
                await iFileInfoScriptRepository.SaveChangesAsync();
                Logger.LogDebug("File updated to production status successfully");
            }
            Logger.LogDebug("Exiting");
            // Every path that does not throw returns true, including the missing-reviewer case.
            return true;
        }

        /// <summary>
        /// Unlike the other methods here, this lookup also requires IsLatest, so only the current
        /// active version of the script is read. TenantId.Value and TeamspaceId.Value are read, so
        /// both must be set in the context.
        /// </summary>
        public async Task<ServiceResponse<List<PermissionModel>>> GetSolutionPermissionPermissionsAsync(FinxContext finxContext, Guid StoreId, Guid SolutionId)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<List<PermissionModel>>();

            FR_FileInfo_ScriptFiles ScriptFiles = await iFileInfoScriptRepository.GetSingle(x => (x.TenantId == finxContext.TenantId.Value) && (x.TeamspaceId == (finxContext.TeamspaceId.Value)) && (x.StoreId == StoreId) && (x.ScriptId == SolutionId) && (x.IsLatest == true) && (x.State == (int)DAL.Entities.Constants.State.Active));
            if (ScriptFiles != null)
            {
                // The repository builds the permission groupings from the script file, and
                // AutoMapper turns that List<PermissionGrouping> into the returned
                // List<PermissionModel>.
                var LibEntity = await iFileInfoScriptRepository.GetSolutionPermissionPermissionsAsync(ScriptFiles);

                var permission = FRMap.mapper.Map<List<PermissionGrouping>, List<PermissionModel>>(LibEntity);

                response.ResponseStatus = ResponseStatus.Success;
                response.Result = permission;
            }
            else
            {
                // A missing script yields a NotFound response with an error entry instead of an
                // exception.
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("ScriptFile_NOT_FOUND", $"Solution {""} does not exists");
            }
            Logger.LogDebug("Exiting");
            return response;
        }
        /// <summary>
        /// Undoes unique permissions. It deletes every group-role mapping under the script's own
        /// SSID, then points the script at its library's ChildSSID so the library's permissions
        /// apply again.
        /// </summary>
        public async Task<ServiceResponse<List<PermissionModel>>> ResetSolutionPermission(FinxContext finxContext,Guid StoreId, Guid SolutionId)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<List<PermissionModel>>();
            FR_FileInfo_ScriptFiles ScriptFile = await iFileInfoScriptRepository.GetSingle(x => (x.TenantId == finxContext.TenantId.Value) && (x.TeamspaceId == finxContext.TeamspaceId.Value) && (x.StoreId == StoreId) && (x.ScriptId == SolutionId) && (x.State == (int)DAL.Entities.Constants.State.Active));
            // The same NotFound response is returned both when no active script matches and when
            // the script already uses default permissions.
            if (ScriptFile != null && !ScriptFile.DefaultPermssion)
            {
                // The mappings are fetched before SSID is reassigned below. After that, the same
                // query would match the library's rows instead of the script's.
                var groupRole = await groupRoleMapRepository.Get(x => (x.SSID == ScriptFile.SSID)).ToListAsync();
                bool delete = groupRoleMapRepository.DeleteGroupRoleMappingBySSID(groupRole);

                // The library is looked up by StoreId alone. Its ChildSSID becomes the script's
                // SSID.
                var lib = await libraryRepository.GetSingle(x => (x.id == StoreId));
                ScriptFile.SSID = lib.ChildSSID;
                ScriptFile.DefaultPermssion = true;

                // Saves the new SSID and the DefaultPermssion flag before permissions are re-read,
                // so the groupings below come from the library's SSID.
                iFileInfoScriptRepository.SaveChanges();

                var LibEntity = await iFileInfoScriptRepository.GetSolutionPermissionPermissionsAsync(ScriptFile);

                var permission = FRMap.mapper.Map<List<PermissionGrouping>, List<PermissionModel>>(LibEntity);

                response.ResponseStatus = ResponseStatus.Success;
                response.Result = permission;
            }
            else
            {
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
            }
            Logger.LogDebug("Exiting");
            return response;
        }
        /// <summary>
        /// Gives a script that still uses default permissions its own SSID, seeded with fixed admin
        /// and visitor entries plus the caller's role assignments.
        /// </summary>
        public async Task<ServiceResponse<List<PermissionModel>>> CreateSolutionUniquePermission(FinxContext finxContext, Guid StoreId, Guid solutionid, List<PermissionModel> libPermission)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<List<PermissionModel>>();
            FR_FileInfo_ScriptFiles ScriptFile = await iFileInfoScriptRepository.GetSingle(x => (x.TenantId == finxContext.TenantId.Value) && (x.TeamspaceId == finxContext.TeamspaceId.Value) && (x.StoreId == StoreId) && (x.ScriptId == solutionid) && (x.State == (int)DAL.Entities.Constants.State.Active));
            // Only acts when DefaultPermssion is true. A script that already has unique
            // permissions gets NotFound, so changes to it must go through
            // UpdateSolutionPermission.
            if (ScriptFile != null && ScriptFile.DefaultPermssion)
            {
                // The tenant's SSID and the teamspace's SSID scope the group-name lookups below.
                var TenantSSID = await tenantRepository.Get(x => (x.TenantId == finxContext.TenantId)).Select(x => x.SSID).SingleOrDefaultAsync();
                Guid TeamspaceSSID = (await teamSpaceService.GetById(finxContext.TeamspaceId.Value)).Result.SSID;
                // Admin groups are SystemAdministrator under the tenant SSID and
                // CentralApplicationAdmin under the teamspace SSID. Each one found gets its own
                // Owner mapping.
                List<Guid> AdminGroups = await groupRepository.Get(x => x.TenantId == finxContext.TenantId.Value && ((x.SSID == TenantSSID && x.Name == "SystemAdministrator") || (x.SSID == TeamspaceSSID && x.Name == "CentralApplicationAdmin"))).Select(x => x.GroupId).ToListAsync();
                // FirstOrDefaultAsync gives Guid.Empty when no Visitor/Auditor group exists under
                // the tenant SSID.
                Guid VisitorGroup = await groupRepository.Get(x => x.TenantId == finxContext.TenantId.Value && ((x.SSID == TenantSSID && x.Name == "Visitor/Auditor"))).Select(x => x.GroupId).FirstOrDefaultAsync();

                // A fresh SSID separates this script's mappings from the library's. Every
                // GroupRoleMap added below uses it.
                ScriptFile.SSID = Guid.NewGuid();
                ScriptFile.DefaultPermssion = false;
                var OwnerRole = await rolesRepository.GetSingle(x => x.RoleCodeName == "Owner");
                foreach (var AdmnGrp in AdminGroups)
                {
                    GroupRoleMap newGroupRole = new GroupRoleMap
                    {
                        GroupID = AdmnGrp,
                        RoleID = OwnerRole.RoleID,
                        SSID = ScriptFile.SSID
                    };
                    groupRoleMapRepository.Add(newGroupRole);
                }
                // Two admin groups found plus one caller entry listing three groups gives two
                // Owner rows, one Visitor/Auditor row and three caller rows, six in all.
                var VisitorRole = await rolesRepository.GetSingle(x => x.RoleCodeName == "Visitor/Auditor");
                GroupRoleMap visitorGroupRole = new GroupRoleMap
                {
                    GroupID = VisitorGroup,
                    RoleID = VisitorRole.RoleID,
                    SSID = ScriptFile.SSID
                };
                groupRoleMapRepository.Add(visitorGroupRole);

                foreach (var item in libPermission)
                {
                    // The role is looked up for every entry, even when Group is null and nothing
                    // is added for it.
                    var role = await rolesRepository.GetSingle(x => x.RoleCodeName == item.RoleCodeName);
                    if (item.Group != null)
                    {
                        foreach (var group in item.Group)
                        {
                            GroupRoleMap newGroupRole = new GroupRoleMap
                            {
                                GroupID = new Guid(group.GroupId),
                                RoleID = role.RoleID,
                                SSID = ScriptFile.SSID
                            };
                            groupRoleMapRepository.Add(newGroupRole);
                        }
                    }
                }
                ScriptFile.DefaultPermssion = false;
                // Saves the SSID and DefaultPermssion changes, so the permission read below runs
                // against the script's new SSID.
                iFileInfoScriptRepository.SaveChanges();

                var LibEntity = await iFileInfoScriptRepository.GetSolutionPermissionPermissionsAsync(ScriptFile);

                var permission = FRMap.mapper.Map<List<PermissionGrouping>, List<PermissionModel>>(LibEntity);

                response.ResponseStatus = ResponseStatus.Success;
                response.Result = permission;
            }
            else
            {
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
            }
            Logger.LogDebug("Exiting");
            return response;
        }
        /// <summary>
        /// Replaces, rather than merges, the permissions of a script that already has its own SSID.
        /// The SSID stays the same while all its mappings are deleted and rebuilt from
        /// libPermission.
        /// </summary>
        public async Task<ServiceResponse<List<PermissionModel>>> UpdateSolutionPermission(FinxContext finxContext, Guid storeId, Guid solutionid, List<PermissionModel> libPermission)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<List<PermissionModel>>();
            FR_FileInfo_ScriptFiles ScriptFile = await iFileInfoScriptRepository.GetSingle(x => (x.TenantId == finxContext.TenantId.Value) && (x.TeamspaceId == finxContext.TeamspaceId.Value) && (x.StoreId == storeId) && (x.ScriptId == solutionid) && (x.State == (int)DAL.Entities.Constants.State.Active));
            // Only acts when DefaultPermssion is false. A script still on default permissions gets
            // NotFound and must first go through CreateSolutionUniquePermission.
            if (ScriptFile != null && !ScriptFile.DefaultPermssion)
            {
                // All existing mappings under the script's SSID are removed, so the admin Owner
                // and visitor rows added at creation are dropped unless libPermission lists them
                // again. An empty list leaves no mappings at all.
                var groupRole = await groupRoleMapRepository.Get(x => (x.SSID == ScriptFile.SSID)).ToListAsync();
                bool delete = groupRoleMapRepository.DeleteGroupRoleMappingBySSID(groupRole);

                foreach (var item in libPermission)
                {
                    if (item.Group != null)
                    {
                        // Here the role is looked up only for entries that list groups. Each
                        // listed group gets one mapping with that role under the unchanged SSID.
                        var role = await rolesRepository.GetSingle(x => x.RoleCodeName == item.RoleCodeName);
                        foreach (var group in item.Group)
                        {
                            GroupRoleMap newGroupRole = new GroupRoleMap
                            {
                                GroupID = new Guid(group.GroupId),
                                RoleID = role.RoleID,
                                SSID = ScriptFile.SSID
                            };
                            groupRoleMapRepository.Add(newGroupRole);
                        }
                    }
                } 
                // Saves through the script-file repository before the permission groupings are
                // read back and mapped for the response.
                iFileInfoScriptRepository.SaveChanges();

                var LibEntity = await iFileInfoScriptRepository.GetSolutionPermissionPermissionsAsync(ScriptFile);

                var permission = FRMap.mapper.Map<List<PermissionGrouping>, List<PermissionModel>>(LibEntity);

                response.ResponseStatus = ResponseStatus.Success;
                response.Result = permission;
            }
            else
            {
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
            }
            Logger.LogDebug("Exiting");
            return response;
        }

    }
}
