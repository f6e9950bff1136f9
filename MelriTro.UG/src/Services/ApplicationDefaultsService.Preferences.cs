/*
 * Reads and updates per-teamspace settings that are stored as serialized text in the KeyValue
 * column of ApplicationDefaults rows. Each teamspace row is found by the current finxContext
 * TeamspaceId, ResourceType 0, KeyCategory 3, Scope 1 and a key: "devproflevel", "preference" or
 * "ClientFeatureDefaults". Getters deserialize KeyValue with FinxSerializer and map it to a
 * response model through UGMap.mapper. Updaters load the row, change its KeyValue, call Update and
 * then SaveChangesAsync, and when auditing is on they record snapshots taken before and after the
 * change. Tenant-scoped lookups by key can fall back to
 * GetApplicationDefaultAsyncForEmailTemplate, called in "Create" or "Reset" mode.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra.IServices;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra;
using System.Data.Entity;
using MelriTro.SharedInfra.Models;
using System.Xml.Serialization;
using MelriTro.SharedInfra.Common;
using Newtonsoft.Json;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.UG.Services
{
    /// <summary>
    /// Class Containing methods to manage CRUD operation on ApplicationDefaults
    /// </summary>
    public partial class ApplicationDefaultsService : IApplicationDefaultsService, IEmailSettingStore
    {
        /// <summary>
        /// This Method will do: UpdateDefaultsOfDevProfLevel
        /// </summary>
        /// <param name="updatedevprof"></param>
        public async Task<ServiceResponse<bool>> UpdateDefaultsOfDevProfLevel(GetdevProflevel updatedevprof)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            // The row is read synchronously with FirstOrDefault, so if several rows match the
            // filter, the first one is the one that gets changed.
            var data = applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.ResourceType == 0 && x.KeyCategory == 3 && x.Scope == 1 && x.Key == "devproflevel").FirstOrDefault();
            string oldKeyValue = data.KeyValue;
            FinxSerializer ser = new FinxSerializer();
            // The stored value is replaced wholesale by the serialized input rather than merged,
            // so every field of the saved dev proficiency settings comes from updatedevprof.
            data.KeyValue = ser.FinxSerialize(updatedevprof);
            applicationDefaultDal.Update(data);
            await applicationDefaultDal.SaveChangesAsync();
            logger.LogDebug("Dev Proficiency Field Values Updated Successfully");
            logger.LogInformation("Dev Proficiency Field Values Updated Successfully");
            // Result and the Ok status are set only after SaveChangesAsync has completed, so an
            // exception thrown while saving leaves the caller with no response object.
            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.Ok;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// This Method will do: GetDefaultsOfPreferenceAndClientFeature
        /// </summary>
        public async Task<ServiceResponse<GetRunPreference>> GetDefaultsOfPreferenceAndClientFeature()
        {
            logger.LogDebug("Entering");
            ServiceResponse<GetRunPreference> serviceResponse = new ServiceResponse<GetRunPreference>();
            FinxSerializer ser = new FinxSerializer();
            MelriTro.SharedInfra.Models.GetRunPreference getRunPreference = new MelriTro.SharedInfra.Models.GetRunPreference();
            // A single query fetches both keys and the two rows are separated in memory
            // afterwards; SingleOrDefault throws if two rows share the same key.
            var data = await applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.ResourceType == 0 && x.KeyCategory == 3 && x.Scope == 1 && (x.Key == "preference" || x.Key == "ClientFeatureDefaults")).ToListAsync();


            var Preference = data.Where(x => x.Key == "preference").SingleOrDefault();
            var clientFeature = data.Where(x => x.Key == "ClientFeatureDefaults").SingleOrDefault();
            // A missing preference row leaves getRunPreference as the empty instance created above
            // and marks the response BadRequest, but execution continues so client features can
            // still be attached.
            if (Preference != null)
            {
                PreferenceModel preferenceModel = ser.FinxDeserialize<PreferenceModel>(Preference.KeyValue);
                logger.LogInformation("Fetching Prefernce Values" + Preference.KeyValue);
                getRunPreference = UGMap.mapper.Map<PreferenceModel, GetRunPreference>(preferenceModel);
            }
            else
            {
                serviceResponse.AddError("Preferences_NOT_FOUND", "Preferences are not avaiable");
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
            }

            if (clientFeature != null)
            {
                // Client features are deserialized straight into GetClientFeature without the
                // mapper and overwrite whatever the preference mapping put in GetClientFeature.
                GetClientFeature clientFeatureModel = ser.FinxDeserialize<GetClientFeature>(clientFeature.KeyValue);
                logger.LogInformation("Fetching Client Feature Values" + clientFeature.KeyValue);
                getRunPreference.GetClientFeature = clientFeatureModel;
                logger.LogDebug("Client Feature Field Values Fetched Successfully");
            }
            else
            {
                serviceResponse.AddError("No_Client_Feature_Found", "Client fetaures are not available");
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
                logger.LogDebug("Client Feature Field Values Not Found");
            }


            serviceResponse.Result = getRunPreference;
            // Result is always set, even when a row was missing. Ok is chosen only when both rows
            // exist. Example: preference found and client features missing gives a mapped
            // preference, one "No_Client_Feature_Found" error and BadRequest left over from the
            // else branch.
            if (Preference != null && clientFeature != null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Ok;
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// This Method will do: UpdateDefaultsOfRunPreference
        /// </summary>
        /// <param name="updateRunPreference"></param>
        public async Task<ServiceResponse<bool>> UpdateDefaultsOfRunPreference(GetRunPreference updateRunPreference)
        {
            logger.LogDebug("Entering");
            string oldKeyValue = string.Empty;
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            // The client feature row is replaced as a whole by the serialized GetClientFeature,
            // while the preference row below is merged field by field.
            var clientFeature = applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.ResourceType == 0 && x.KeyCategory == 3 && x.Scope == 1 && x.Key == "ClientFeatureDefaults").FirstOrDefault();
            GetClientFeature getClientFeatureBeforeSerialize = updateRunPreference.GetClientFeature;
            FinxSerializer ser = new FinxSerializer();
            string getClientFeatureAfterSerialize = ser.FinxSerialize(getClientFeatureBeforeSerialize);
            clientFeature.KeyValue = getClientFeatureAfterSerialize;

            var preference = applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.ResourceType == 0 && x.KeyCategory == 3 && x.Scope == 1 && x.Key == "preference").FirstOrDefault();
            string preferenceKeyValue = preference.KeyValue;

            // The old snapshot must be taken before preference.KeyValue is reassigned, because the
            // same row object is changed in place. It uses the same flag as the after-snapshot so
            // the two audit strings can be compared.
            if (AuditLogger.IsAuditEnabled())
            {
                oldKeyValue = GetAuditApplicationDefaultValues(preference, false);
            }

            // Only the nine fields assigned below are overwritten; every other preference setting
            // keeps its stored value after the deserialize and reserialize round trip.
            PreferenceModel preferenceAfterDeserialize = ser.FinxDeserialize<PreferenceModel>(preferenceKeyValue);
            // Property names differ between the request model and PreferenceModel (for example
            // SaveToFoundation to GenSavetoCENTRAL), so these fields are copied by hand rather
            // than through UGMap.mapper.
            preferenceAfterDeserialize.GenSavetoCENTRAL = updateRunPreference.SaveToFoundation;
            preferenceAfterDeserialize.GenEnableAdaptiveQueryThrottling = updateRunPreference.EnableAdaptiveThrottling;
            preferenceAfterDeserialize.AllowDesktopScheduling = updateRunPreference.DesktopScheduling;
            preferenceAfterDeserialize.GenAllowScheduleWithChangedSettings = updateRunPreference.ScheduleChangesSetting;
            preferenceAfterDeserialize.AllowDesktopScheduling_Excel = updateRunPreference.ExcelQuery;
            preferenceAfterDeserialize.AllowDesktopScheduling_Xml = updateRunPreference.XMLQuery;
            preferenceAfterDeserialize.AllowDesktopScheduling_Access = updateRunPreference.AccessQuery;
            preferenceAfterDeserialize.AllowDesktopScheduling_Text = updateRunPreference.TextQuery;
            preferenceAfterDeserialize.GenRunTransactionScriptreasonrequired = updateRunPreference.TransactionScriptRunReasonRequired;
            string preferenceAfterSerialize = ser.FinxSerialize(preferenceAfterDeserialize);
            preference.KeyValue = preferenceAfterSerialize;
            // Both rows are marked for update and then written by the single SaveChangesAsync call
            // below. Only the preference row is audited; the client feature change is not.
            applicationDefaultDal.Update(clientFeature);
            logger.LogInformation("Updated Client Feature Values" + clientFeature.KeyValue);
            applicationDefaultDal.Update(preference);
            logger.LogInformation("Updated Prefernce" + preference.KeyValue);
            // The response is filled before saving; if SaveChangesAsync throws, the exception
            // propagates and this response is never returned.
            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.Ok;
            await applicationDefaultDal.SaveChangesAsync();
            logger.LogInformation("Run Prefernce Updated");
            logger.LogDebug("Run Prefernces Values Updated Successfully");

            // Auditing runs after the save, so an audit entry is written only when the save
            // completed without throwing.
            if (AuditLogger.IsAuditEnabled())
            {
                string newKeyValue = GetAuditApplicationDefaultValues(preference, false);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.ApplicationDefaults, preference.ApplicationDefaultsId, oldKeyValue, newKeyValue, "Run Prefernces will get updated along", EnumActivity.Update);
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// This Method will do: GetDefaultsOfDesignPreference
        /// </summary>
        public async Task<ServiceResponse<GetDesignPreference>> GetDefaultsOfDesignPreference()
        {
            logger.LogDebug("Entering");
            ServiceResponse<GetDesignPreference> serviceResponse = new ServiceResponse<GetDesignPreference>();
            FinxSerializer ser = new FinxSerializer();
            MelriTro.SharedInfra.Models.GetDesignPreference getDesignPreference = new MelriTro.SharedInfra.Models.GetDesignPreference();
            // The query already restricts to the "preference" key. The in-memory Where applies the
            // same filter, and SingleOrDefault throws if more than one row matches.
            var data = await applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.ResourceType == 0 && x.KeyCategory == 3 && x.Scope == 1 && x.Key == "preference").ToListAsync();


            var Preference = data.Where(x => x.Key == "preference").SingleOrDefault();
            // When no row exists, the caller receives an empty GetDesignPreference together with a
            // "Preferences_NOT_FOUND" error.
            if (Preference != null)
            {
                PreferenceModel preferenceModel = ser.FinxDeserialize<PreferenceModel>(Preference.KeyValue);
                getDesignPreference = UGMap.mapper.Map<PreferenceModel, GetDesignPreference>(preferenceModel);
            }
            else
            {
                serviceResponse.AddError("Preferences_NOT_FOUND", "Preferences are not avaiable");
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
            }
            // Result is set in both branches; the status becomes Ok only when the preference row
            // was found, otherwise it stays BadRequest.
            serviceResponse.Result = getDesignPreference;
            if (Preference != null)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Ok;
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// This Method will do: UpdateDefaultsOfDesignPreference
        /// </summary>
        /// <param name="updateDesignPreference"></param>
        public async Task<ServiceResponse<bool>> UpdateDefaultsOfDesignPreference(GetDesignPreference updateDesignPreference)
        {
            logger.LogDebug("Entering");
            string oldValues = string.Empty;
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            FinxSerializer ser = new FinxSerializer();
            // Result starts as false so that every early return below reports failure without
            // further assignments.
            serviceResponse.Result = false;
            // Both consistency checks run before any database access. Example: transaction
            // self-approval true and query self-approval false returns BadRequest with Result
            // false, and nothing is loaded or saved.
            if (updateDesignPreference.GenAllowSelfApprovalonTRANSACTIONScripts != updateDesignPreference.GenAllowSelfApprovalonQUERYScripts)
            {
                serviceResponse.AddError("Transaction_Query_Self_Approval_Should_Be_Same", "SelfApproval on QUERY Scripts should be equal to Self Approval on Transaction Scripts");
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
                logger.LogDebug("Exiting");
                return serviceResponse;
            }
            // Query script approval must equal the transaction workflow requirement; a mismatch is
            // rejected the same way as the self-approval check.
            if (updateDesignPreference.GenQueryScriptApproval != updateDesignPreference.GenTransactionWorkflowrequired)
            {
                serviceResponse.AddError("Transaction_Query_Script_Approval_Should_Be_Same", "Script Approval on QUERY Scripts should be equal to Script Approval on Transaction Scripts");
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
                logger.LogDebug("Exiting");
                return serviceResponse;
            }
            GetDesignPreference getDesignPreference = new MelriTro.SharedInfra.Models.GetDesignPreference();
            var data = await applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.ResourceType == 0 && x.KeyCategory == 3 && x.Scope == 1 && x.Key == "preference").ToListAsync();
            var Preference = data.Where(x => x.Key == "preference").SingleOrDefault();

            // The before-snapshot is taken only when the row exists, because the method returns
            // just below when it is missing.
            if (AuditLogger.IsAuditEnabled() && Preference != null)
            {
                oldValues = GetAuditApplicationDefaultValues(Preference, true);
            }
            if (Preference == null)
            {
                serviceResponse.AddError("Preferences_NOT_FOUND", "Preferences are not avaiable");
                serviceResponse.ResponseStatus = ResponseStatus.BadRequest;
                logger.LogDebug("Exiting");
                return serviceResponse;
            }
            else
            {
                // This is a merge: the stored preference keeps all fields not listed here,
                // including the run preference fields owned by UpdateDefaultsOfRunPreference.
                PreferenceModel preferenceAfterDeserialize = ser.FinxDeserialize<PreferenceModel>(Preference.KeyValue);
                preferenceAfterDeserialize.ReviewProcess = updateDesignPreference.ReviewProcess;
                preferenceAfterDeserialize.ReviewerCreator = updateDesignPreference.ReviewerCreator;
                preferenceAfterDeserialize.SystemAccountAutorun = updateDesignPreference.SystemAccountAutorun;
                preferenceAfterDeserialize.Autorun = updateDesignPreference.Autorun;
                preferenceAfterDeserialize.ManualRun = updateDesignPreference.ManualRun;
                preferenceAfterDeserialize.RunDeveloperDefined = updateDesignPreference.RunDeveloperDefined;
                preferenceAfterDeserialize.QueryOutputToSqlServer = updateDesignPreference.QueryOutputToSqlServer;
                preferenceAfterDeserialize.GenAllowSelfApprovalonTRANSACTIONScripts = updateDesignPreference.GenAllowSelfApprovalonTRANSACTIONScripts;
                preferenceAfterDeserialize.GenAllowSelfApprovalonQUERYScripts = updateDesignPreference.GenAllowSelfApprovalonQUERYScripts;
                preferenceAfterDeserialize.GenQueryScriptApproval = updateDesignPreference.GenQueryScriptApproval;
                preferenceAfterDeserialize.GenTransactionWorkflowrequired = updateDesignPreference.GenTransactionWorkflowrequired;
                preferenceAfterDeserialize.RequireRejectionReasonForQueryScript = updateDesignPreference.RequireRejectionReasonForQueryScript;
                preferenceAfterDeserialize.RequireRejectionReasonForTransactionScript = updateDesignPreference.RequireRejectionReasonForTransactionScript;
                preferenceAfterDeserialize.RequireRejectionReasonForTransactionDataFile = updateDesignPreference.RequireRejectionReasonForTransactionDataFile;
                preferenceAfterDeserialize.GenAllowRevisionofDataTemplates = updateDesignPreference.GenAllowRevisionofDataTemplates;
                preferenceAfterDeserialize.GenControlVersionofDataTemplates = updateDesignPreference.GenControlVersionofDataTemplates;
                preferenceAfterDeserialize.GenCentralizedDataDictionaryUsage = updateDesignPreference.GenCentralizedDataDictionaryUsage;
                preferenceAfterDeserialize.GenAllowUsertoManagestringPaddingofCriteria = updateDesignPreference.GenAllowUsertoManagestringPaddingofCriteria;

                // The system account name and id are both taken from the request, so callers must
                // send them as a consistent pair.
                preferenceAfterDeserialize.SystemAccountName = updateDesignPreference.SystemAccountName;
                preferenceAfterDeserialize.SystemAccountId = updateDesignPreference.SystemAccountId;
                string preferenceAfterSerialize = ser.FinxSerialize(preferenceAfterDeserialize);
                Preference.KeyValue = preferenceAfterSerialize;
                applicationDefaultDal.Update(Preference);
            }
            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.Ok;
            // Result and status are set before SaveChangesAsync, matching the run preference
            // update, so a failed save surfaces as an exception rather than as a false result.
            await applicationDefaultDal.SaveChangesAsync();
            logger.LogDebug("Design Prefernces Field Values Updated Successfully");
            logger.LogInformation("Updated Design Prefernces");

            // Preference cannot be null here because of the early return above, so
            // ApplicationDefaultsId is always available for the audit entry.
            if (AuditLogger.IsAuditEnabled())
            {
                string newValues = GetAuditApplicationDefaultValues(Preference, true);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.ApplicationDefaults, Preference.ApplicationDefaultsId, oldValues, newValues, "Design Prefernces will get updated along", EnumActivity.Update);
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// This Method will do:GetGlobalApplicationDefaultByKey
        /// </summary>
        /// <param name="enumResourceType"></param>
        /// <param name="enumCategory"></param>
        /// <param name="tenantId"></param>
        /// <param name="key"></param>
        public async Task<ServiceResponse<GetApplicationDefaults>> GetGlobalApplicationDefaultByKey(byte enumResourceType, byte enumCategory, Guid tenantId, string key)
        {
            logger.LogInformation("Entering");
            ServiceResponse<GetApplicationDefaults> serviceResponse = new ServiceResponse<GetApplicationDefaults>();
            logger.LogDebug("Get Value of Application Default started");
            // Filtering is by tenant rather than teamspace, with Scope fixed to the tenant scope;
            // SingleOrDefaultAsync throws if more than one row matches.
            var tenantDefaults = await applicationDefaultDal.Get(x => x.TenantId == tenantId
                                                       && x.Scope == (byte)EnumScope.Tenant
                                                    && x.ResourceType == enumResourceType
                                                    && x.KeyCategory == enumCategory && x.Key == key).SingleOrDefaultAsync();
            if (tenantDefaults == null)
            {
                // Only three keys have a fallback when the tenant row is missing, and all of them
                // call the same helper in "Create" mode; any other key produces NotFound with a
                // null Result.
                switch (key)
                {
                    case nameof(EnumTenantPreference.CompanyBranding):
                        // The "Create" mode passed to GetApplicationDefaultAsyncForEmailTemplate tells it the tenant row is
                        // missing. ResetToDefault passes "Reset" instead.
                        serviceResponse = await GetApplicationDefaultAsyncForEmailTemplate(key, enumCategory, "Create");
                        break;
                    case "LogsSettings":
                        serviceResponse = await GetApplicationDefaultAsyncForEmailTemplate(key, enumCategory, "Create");
                        break;
                    case "AuditSettings":
                        serviceResponse = await GetApplicationDefaultAsyncForEmailTemplate(key, enumCategory, "Create");
                        break;
                    default:
                        serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                        serviceResponse.AddError("No_Defaults_Found", "There are no application defaults for this app");
                        logger.LogDebug("Application Default for the given key not found");
                        break;
                }
            }
            else
            {
                // An existing tenant row is mapped as is; the helper is not called, so no default
                // values are merged into it.
                MelriTro.SharedInfra.Models.GetApplicationDefaults tenantAppDefaults = UGMap.mapper.Map<MelriTro.DAL.ApplicationDefaults, MelriTro.SharedInfra.Models.GetApplicationDefaults>(tenantDefaults);
                serviceResponse.Result = tenantAppDefaults;
            }

            // This post-processing applies both to a tenant row and to a fallback result. The key
            // comparison ignores case, but the switch above does not. Example: "logssettings" with
            // no tenant row falls into the default branch, Result is null, and this block is
            // skipped.
            if (key.Equals("LogsSettings", StringComparison.InvariantCultureIgnoreCase) && serviceResponse.Result != null)
            {
                // LogsSettings values are handled as JSON with Json.NET here, unlike the
                // FinxSerializer used for the teamspace preference rows.
                LogSettings logssettingsValue = JsonConvert.DeserializeObject<LogSettings>(serviceResponse.Result.KeyValue);
                if (logssettingsValue.DestinationPathForLogFiles.Equals(string.Empty))
                {
                    // An empty destination path is replaced with the application base directory
                    // only in the returned copy; nothing is written back to the database.
                    logssettingsValue.DestinationPathForLogFiles = AppDomain.CurrentDomain.BaseDirectory;
                    serviceResponse.Result.KeyValue = JsonConvert.SerializeObject(logssettingsValue);
                }
            }
            logger.LogInformation("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// Restores a tenant setting through the same helper that GetGlobalApplicationDefaultByKey
        /// uses, but in "Reset" mode. Only CompanyBranding is supported; LogsSettings and
        /// AuditSettings get NotFound here even though they have a "Create" fallback.
        /// </summary>
        public async Task<ServiceResponse<GetApplicationDefaults>> ResetToDefault(byte enumCategory, Guid tenantId, string key)
        {
            logger.LogInformation("Entering");
            ServiceResponse<GetApplicationDefaults> serviceResponse = new ServiceResponse<GetApplicationDefaults>();
            switch (key)
            {
                case nameof(EnumTenantPreference.CompanyBranding):
                    // The helper's response is returned directly, so that path skips the "Exiting"
                    // debug log written below.
                    var masterResponse = await GetApplicationDefaultAsyncForEmailTemplate(key, enumCategory, "Reset");
                    return masterResponse;
                default:
                    serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                    serviceResponse.AddError("No_Defaults_Found", "There are no application defaults for this app");
                    logger.LogDebug("Application Default for the given key not found");
                    break;
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }
    }
}
