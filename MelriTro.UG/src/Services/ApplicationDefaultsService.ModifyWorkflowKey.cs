/*
 * Applies a batch of add, edit and delete requests for one tenant's application default keys and
 * returns the rows that were added or edited. The requests are split by KeyAction, then deletes,
 * adds and edits are staged through applicationDefaultDal in that order and committed by one
 * SaveChangesAsync near the end. Every validation failure returns before that save. Audit values
 * are gathered while staging but written only after the save, one audit entry for each kind of
 * action present in the batch.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.UG.Services
{
    public partial class ApplicationDefaultsService : IApplicationDefaultsService, IEmailSettingStore
    {
        /// <summary>
        /// Modifies individual Key + Values that correspond with a workflow task
        /// </summary>
        /// <param name="modifyWfKey">ModifyApplicationDefaultWorkflowKey</param>
        public async Task<ServiceResponse<List<GetApplicationDefaults>>> ModifyApplicationDefaultWorkflowKey(params ModifyApplicationDefaultWorkflowKey[] modifyWfKey)
        {
            logger.LogDebug(EnumExtensions.GetDescription(EnumLoggingMessage.Enteringlog));
            var modifyWorkflowKeys = modifyWfKey.ToList();
            // Deletes keep only their ids, while adds and edits keep the whole request; an action
            // outside Delete, Add and Edit lands in none of the three lists and is ignored.
            var deleteKeys = modifyWorkflowKeys.Where(x => x.KeyAction == EnumKeyAction.Delete).Select(x => x.ApplicationDefaultsId).ToList();
            var createKeys = modifyWorkflowKeys.FindAll(x => x.KeyAction == EnumKeyAction.Add);
            var updateKeys = modifyWorkflowKeys.FindAll(x => x.KeyAction == EnumKeyAction.Edit);
            string prevValueCreate = string.Empty, nextValueCreate = string.Empty, prevValueUpdateKV = string.Empty, newValueUpdateKV = string.Empty, teamSpaceResult = string.Empty;
            // Each flag records whether its list is non-empty and later decides both whether its
            // phase runs and whether its audit entry is written.
            bool createFlag = createKeys.Count > 0, updateFlag = updateKeys.Count > 0, deleteFlag = deleteKeys.Count > 0;
            // Scope and category of every add request are checked before anything is staged. An
            // undefined enum value throws FinxException rather than returning a ValidationError
            // response, and edit and delete requests get no such check.
            foreach (var item in createKeys)
            {
                if (Enum.IsDefined(typeof(EnumScope), item.Scope) == false)
                {
                    throw new FinxException("INVALID_SCOPE_TYPE", "Scope for the Workflow Key is not Valid");
                }
                else if (Enum.IsDefined(typeof(EnumKeyCategory), item.Category) == false)
                {
                    throw new FinxException("INVALID_CATEGORY_TYPE", "Category Type for the TeamSpace is not valid");
                }
            }
            logger.LogDebug(EnumExtensions.GetDescription(EnumLoggingMessage.Enteringlog));
            var response = new ServiceResponse<List<GetApplicationDefaults>>();
            // These hold the location of the current add request and are set in each of the three
            // handled scope branches.
            Guid? teamspaceId = null, solutionId = null;
            // Collects every row added or edited in this call; it feeds both the audit values and
            // the returned list.
            var addAppDefaults = new List<ApplicationDefaults>();
            

            if (deleteFlag)
            {
                // The tenant filter means an id belonging to another tenant is not found, which
                // makes the counts below differ.
                var deleteAppDefaults = applicationDefaultDal.Get(x => x.TenantId == finxContext.TenantId
            && deleteKeys.Contains(x.ApplicationDefaultsId)).ToList();
                // Every requested id must match a row, so duplicates fail too: ids A, B and A give
                // a requested count of 3 but only 2 rows.
                if (deleteAppDefaults != null && deleteAppDefaults.Count.Equals(deleteKeys.Count()))
                {
                    if (AuditLogger.IsAuditEnabled())
                        prevValueCreate = GetAuditAppDefaultValues(deleteAppDefaults);
                    applicationDefaultDal.DeleteRange(deleteAppDefaults);
                    // This Success status does not last; reaching the end overwrites it with Ok
                    // and replaces Result with the mapped list.
                    response.Result = null;
                    response.ResponseStatus = SharedInfra.ResponseStatus.Success;
                }
                else
                {
                    // Processing stops at this error, so no part of the batch is saved.
                    response.ResponseStatus = SharedInfra.ResponseStatus.ValidationError;
                    response.AddError("Plugin_Name_NotFound ", "Plugin_Name_NotFound ");
                    return response;
                }
                logger.LogDebug(EnumExtensions.GetDescription(EnumLoggingMessage.Exitinglog));
            }

            if (createFlag)
            {
                foreach (var item in createKeys)
                {
                    // The scope decides which parent ids are stored: WorkBench stores neither,
                    // Teamspace stores only the teamspace, and Library stores both.
                    switch (item.Scope)
                    {
                        case EnumScope.WorkBench:
                            teamspaceId = null;
                            solutionId = null;
                            break;
                        case EnumScope.Teamspace:
                            if (item.TeamspaceId == null)
                            {
                                response.ResponseStatus = SharedInfra.ResponseStatus.ValidationError;
                                response.AddError("Teamspace_Not_Present", "Unable to find TeamSpace");
                                logger.LogDebug(EnumExtensions.GetDescription(EnumLoggingMessage.Teamspaceisnull));                                
                                // This break leaves only the switch, not the loop; the error check
                                // after the switch is what stops processing.
                                break;
                            }
                            teamspaceId = item.TeamspaceId;
                            solutionId = null;
                            break;
                        case EnumScope.Library:
                            // This tests the item's teamspace, which is the one stored.
                            if (item.TeamspaceId == null || item.SolutionId == null)
                            {
                                response.ResponseStatus = SharedInfra.ResponseStatus.ValidationError;
                                response.AddError("Teamspace_Library_Not_Present", "TeamSpace or Library not available");
                                logger.LogDebug(EnumExtensions.GetDescription(EnumLoggingMessage.TeamspaceorSolutionnotprovided));                                
                                break;
                            }
                            teamspaceId = item.TeamspaceId;
                            solutionId = item.SolutionId;
                            break;
                    }
                    // Any error already on the response
                    // returns here before SaveChangesAsync, so none of the batch is saved.
                    if (response.Errors.Count() > 0)
                    {
                        return response;
                    }

                    // New rows are always tagged FinxCore, the resource type the edit phase
                    // filters on, so a key added here with the Custom category can be edited
                    // later.
                    var enumResourceType = (byte)EnumResourceType.FinxCore;
                    // One timestamp is used for both dates, so a new row starts with CreatedDate
                    // equal to ModifiedDate.
                    var modifiedDate = DateTime.UtcNow;

                    var appDefault = new ApplicationDefaults
                    {
                        ApplicationDefaultsId = Guid.NewGuid(),
                        KeyCategory = (byte)item.Category,
                        TenantId = finxContext.TenantId.Value,
                        Scope = (byte)item.Scope,
                        TeamspaceId = teamspaceId,
                        SolutionId = solutionId,
                        ResourceType = enumResourceType,
                        CreatedBy = finxContext.LoggedInUserId.Value,
                        ModifiedBy = new Guid?(finxContext.LoggedInUserId.Value),
                        CreatedDate = modifiedDate,
                        ModifiedDate = modifiedDate,
                        KeyValue = item.KeyValue,
                        Key = item.KeyName
                    };
                    appDefault = applicationDefaultDal.Add(appDefault);
                    addAppDefaults.Add(appDefault);
                    // nextValueCreate is rebuilt after each add, so its final value covers all
                    // added rows; edited rows join the list only afterwards and are not in it.
                    if (AuditLogger.IsAuditEnabled())
                        nextValueCreate = GetAuditAppDefaultValues(addAppDefaults);
                }
            }

            if (updateFlag)
            {
                // Only this tenant's FinxCore rows in the Custom category are editable, so an edit
                // id that points at any other row fails the check below.
                var tenantsForUpdate = applicationDefaultDal.Get(x => x.ResourceType == (byte)EnumResourceType.FinxCore && x.TenantId == finxContext.TenantId && x.KeyCategory == (byte)EnumKeyCategory.Custom).ToList();
                var TenantsUpdated = new List<ApplicationDefaults>();
                
                var upadateIdsInDB = tenantsForUpdate.Select(x => new ApplicationDefaultsProjection { ApplicationDefaultsId = x.ApplicationDefaultsId }).Select(x => x.ApplicationDefaultsId);
                var updateIds = updateKeys.Select(x => new ApplicationDefaultsProjection { ApplicationDefaultsId = x.ApplicationDefaultsId }).Select(x => x.ApplicationDefaultsId);
                var updateDBIds = updateIds.Where(x => !upadateIdsInDB.Contains(x));
                // The batch is rejected when any requested id has no editable row, when there are
                // more edit requests than editable rows, or when the tenant has none. For example,
                // with 3 editable rows, edits for two of their ids pass, while one unknown id
                // gives updateDBIds a count of 1 and fails.
                if (!(tenantsForUpdate.Count() >= updateKeys.Count() && updateDBIds.Count() == 0) || tenantsForUpdate.Count() == 0)
                {
                    response.ResponseStatus = SharedInfra.ResponseStatus.ValidationError;
                    response.AddError("Request_Not_Valid", "Request_Not_Valid");
                    logger.LogDebug(EnumExtensions.GetDescription(EnumLoggingMessage.UnwanteddataintheRequest));
                    return response;
                }

                foreach(var input in updateKeys)
                {

                    // First cannot throw here, because the check above ensures every requested id
                    // has a row.
                    ApplicationDefaults tenantToUpdate = tenantsForUpdate.Where(x => x.ApplicationDefaultsId == input.ApplicationDefaultsId).First();

                    // The key and old value are copied before the entity changes, so the audit can
                    // show the previous value.
                    var TenantToUpdateCloned = new ApplicationDefaults { Key = tenantToUpdate.Key, KeyValue = tenantToUpdate.KeyValue };

                    TenantsUpdated.Add(TenantToUpdateCloned);
                    prevValueUpdateKV = GetAuditAppDefaultValues(TenantsUpdated);


                    // Only the value and the modification fields change; key, scope, category and
                    // location stay as stored.
                    tenantToUpdate.KeyValue = input.KeyValue;
                    tenantToUpdate.ModifiedBy = finxContext.LoggedInUserId.Value;
                    tenantToUpdate.ModifiedDate = DateTime.UtcNow;
                    addAppDefaults.Add(tenantToUpdate);
                }


                if (AuditLogger.IsAuditEnabled())
                {
                    prevValueUpdateKV = GetAuditAppDefaultValues(TenantsUpdated);
                    // addAppDefaults at this point also holds any rows added earlier in the same
                    // call.
                    newValueUpdateKV = GetAuditAppDefaultValues(addAppDefaults);
                }

            }
            // This single save commits the staged deletes, adds and edits together.
            await applicationDefaultDal.SaveChangesAsync();

            var appDefaults = new List<GetApplicationDefaults>();
            // The returned list holds only added and edited rows, so a call with only deletes
            // returns an empty list.
            addAppDefaults.ForEach(e => appDefaults.Add(new GetApplicationDefaults
            {
                KeyName = e.Key,
                KeyValue = e.KeyValue,
                Category = e.KeyCategory,
                Scope = e.Scope,
                ModifiedDate = e.ModifiedDate,
                TenantId = e.TenantId,
                TeamspaceId = e.TeamspaceId,
                SolutionId = e.SolutionId
            }));

            response.ResponseStatus = SharedInfra.ResponseStatus.Ok;
            response.Result = appDefaults;
            // Audit entries are written only after the save, one for each kind of action
            // requested, each with an empty resource id.
            if (deleteFlag)
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.TenantDefaults, Guid.Empty, prevValueCreate, string.Empty, "Config Key deleted succesfully", EnumActivity.Delete);
            if (createFlag)
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.TenantDefaults, Guid.Empty, string.Empty, nextValueCreate, "Config Key added succesfully", EnumActivity.Create);
            if (updateFlag)
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.TenantDefaults, Guid.Empty, prevValueUpdateKV, newValueUpdateKV, "Config Key updated succesfully", EnumActivity.Update);
            logger.LogDebug(EnumExtensions.GetDescription(EnumLoggingMessage.Exitinglog));
            return response;
        }
    }
}
