/*
 * Lets a teamspace add, edit and delete its authorization field defaults, read and replace its
 * system usage levels, and read its developer proficiency levels and ODC template. Every default
 * is one ApplicationDefaults row, found by teamspace, category, scope and key, whose KeyValue
 * holds a serialized object. Writes follow one order: load the row, read its audit snapshot,
 * deserialize and change the object, serialize it back into KeyValue, Update, then
 * SaveChangesAsync. The snapshot must come before KeyValue is overwritten. When auditing is on,
 * GetAuditApplicationDefaultValues projects the before and after state to JSON and AuditLogger
 * records both.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Common;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.UG.Controllers;
using MelriTro.UG.Services;

namespace MelriTro.UG.Services
{
    public partial class ApplicationDefaultsService : IApplicationDefaultsService, IEmailSettingStore
    {
        /// <summary>
        /// Adds one authorization field to the teamspace list and returns the whole list, new entry
        /// included. The teamspace keeps all its fields in a single "authorizationfields" row, so
        /// every add rewrites that row's full KeyValue.
        /// </summary>
        public async Task<ServiceResponse<GetAuthorizationField>> AddDefaultsOfAuthorizationField(AddAuthorizationFieldDefault addAuthorizationFieldDefault)
        {
            logger.LogDebug("Entering");
            string oldValues = string.Empty;
            ServiceResponse<GetAuthorizationField> getResourceItemListResponse = new ServiceResponse<GetAuthorizationField>();

            // If no matching row exists, FirstOrDefault yields null and reading KeyValue on the
            // next line throws before anything changes.
            ApplicationDefaults data = applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.ResourceType == 0 && x.KeyCategory == (byte)EnumKeyCategory.AuthorzationField && x.Scope == (byte)EnumScope.Teamspace && x.Key == "authorizationfields").FirstOrDefault();

            string value = data.KeyValue;
            if (AuditLogger.IsAuditEnabled())
            {
                // Taken while KeyValue still holds the stored text, so the audit gets the state
                // before the add.
                oldValues = GetAuditApplicationDefaultValues(data, false);
            }
            var ser = new FinxSerializer();

            GetAuthorizationField AuthorizationFieldData = ser.FinxDeserialize<GetAuthorizationField>(value);

            // The new id is one more than the largest existing id read as a long. Ids "3" and "7"
            // give 8, and an empty list gives 0 from DefaultIfEmpty and so 1. Convert.ToInt64
            // throws if any stored id is not numeric.
            var id = AuthorizationFieldData.AuthorizationField.Select(x => Convert.ToInt64(x.AuthorizationFieldId)).DefaultIfEmpty(0L).Max()+1;
            var AuthorizationData = new AuthorizationField();
            // The mapped object replaces the one just created, and the id is set after mapping so
            // the computed value wins.
            AuthorizationData = UGMap.mapper.Map<AddAuthorizationFieldDefault, AuthorizationField>(addAuthorizationFieldDefault);
            AuthorizationData.AuthorizationFieldId = id.ToString();

            AuthorizationFieldData.AuthorizationField.Add(AuthorizationData);

            var serializextemdata1 = ser.FinxSerialize<GetAuthorizationField>(AuthorizationFieldData);
            // Result points at the same object that gets serialized, so the caller sees the list
            // as stored.
            getResourceItemListResponse.Result = AuthorizationFieldData;
            // The list is written back only here. Until this line the row still holds the old
            // JSON.
            data.KeyValue = ser.FinxSerialize<GetAuthorizationField>(AuthorizationFieldData);
            applicationDefaultDal.Update(data);
            logger.LogInformation("Added Authorzation Field Values" + data.KeyValue);
            // Nothing reaches the database until this save. An exception above leaves the stored
            // list unchanged.
            await applicationDefaultDal.SaveChangesAsync();

            logger.LogDebug("Authorization Field Values Upadted Successfully");
            if (AuditLogger.IsAuditEnabled())
            {
                // Read after the save, so the audit's new values match what was persisted.
                string newValues = GetAuditApplicationDefaultValues(data, false);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Default, data.ApplicationDefaultsId, oldValues, newValues, "Authorization Field will get added along", EnumActivity.Create);
            }
            logger.LogDebug("Exiting");
            return getResourceItemListResponse;
        }
        /// <summary>
        /// Builds the compact JSON text used as the before and after values in audit entries. The
        /// row's Key picks which fields are kept. The flag picks between the design and run
        /// projections of "preference" rows, and the other keys match only when the flag is false.
        /// </summary>
        private string GetAuditApplicationDefaultValues(ApplicationDefaults appDefaults_Dal, bool isDesignPrefernce = false)
        {
            var type = appDefaults_Dal.Key;
            var value = appDefaults_Dal.KeyValue;
            var category = (byte)EnumKeyCategory.AuthorzationField;
            var scope = (byte)EnumScope.System;
            var resourcetype = (byte)1;
            // Convert.ToBoolean on a byte is true for any non-zero value.
            bool isresourceCategory = System.Convert.ToBoolean(category);
            bool isscopePass = System.Convert.ToBoolean((scope));
            bool isResourceType = System.Convert.ToBoolean(resourcetype);
            StringBuilder content = new StringBuilder();
            FinxSerializer ser = new FinxSerializer();
            // The gate is built only from constants, never from fields of appDefaults_Dal, so
            // every call takes the same side of it. When it fails, the method returns an empty
            // string.
            if ((isresourceCategory && !isscopePass) & isResourceType)
            {
                // Key matches are exact and case-sensitive. "CompanyBranding" is capitalised while
                // the other keys are lower case.
                if (type == "systemusage" && !isDesignPrefernce)
                {
                    GetSystemUsage systemUsage = ser.FinxDeserialize<GetSystemUsage>(value);
                    // Keeps only the name, row limit and timeout of each level, so the audit text
                    // holds just these fields.
                    var TransformedData = systemUsage.SystemUsageLevel.Select(x => new
                    {
                        Name = x.Name,
                        MaxResultRows = x.MaxResultRows,
                        TimeOut = x.TimeOut
                    });
                    return JsonConvert.SerializeObject(TransformedData);

                }
                else if (type == "authorizationfields" && !isDesignPrefernce)
                {
                    GetAuthorizationField getAuthorizationField = ser.FinxDeserialize<GetAuthorizationField>(value);
                    // Drops AuthorizationFieldId from each entry, so the audit text shows the
                    // field details without their ids.
                    var TransformedData = getAuthorizationField.AuthorizationField.Select(x => new
                    {
                        TableName = x.TableName,
                        ObjectName = x.ObjectName,
                        FieldName = x.FieldName,
                        FieldText = x.FieldText,
                        AuthoText = x.AuthoText
                    });

                    return JsonConvert.SerializeObject(TransformedData);
                }
                else if (type == "devproflevel" && !isDesignPrefernce)
                {

                    var getdevProflevel = ser.FinxDeserialize<GetdevProflevel>(value);
                    var TransformedData = getdevProflevel.DevProfLevel.Select(x => new
                    {
                        Name = x.Name,
                        EnableClusterPoolJoins =x.EnableClusterPoolJoins,
                        EnableJoinsCreationDeletion= x.EnableJoinsCreationDeletion,
                        EnableLeftOuterJoin = x.EnableLeftOuterJoin,
                        EnableManualJoinMismatchField = x.EnableManualJoinMismatchField,
                        EnableQueryCreationOnInfoset = x.EnableQueryCreationOnInfoset,
                        MaxTablesInQB = x.MaxTablesInQB
                    });

                    return JsonConvert.SerializeObject(TransformedData);
                }
                else if (type == "preference" && isDesignPrefernce)
                {
                    var PreferenceData = ser.FinxDeserialize<PreferenceModel>(value);
                    // The stored preference JSON holds both design and run settings, and mapping
                    // to GetDesignPreference picks out the design-time subset.
                    var Preference = UGMap.mapper.Map<PreferenceModel, GetDesignPreference>(PreferenceData);
                    var TransformedData = new
                    {
                        ReviewProcess = Preference.ReviewProcess,
                        Autorun = Preference.Autorun,
                        ManualRun = Preference.ManualRun,
                        ReviewerCreator = Preference.ReviewerCreator,
                        SystemAccountAutorun = Preference.SystemAccountAutorun,
                        RunDeveloperDefined = Preference.RunDeveloperDefined,
                        GenAllowSelfApprovalonQUERYScripts = Preference.GenAllowSelfApprovalonQUERYScripts,
                        GenAllowSelfApprovalonTRANSACTIONScripts = Preference.GenAllowSelfApprovalonTRANSACTIONScripts,
                        RequireRejectionReasonForTransactionScript = Preference.RequireRejectionReasonForTransactionScript,
                        RequireRejectionReasonForTransactionDataFile = Preference.RequireRejectionReasonForTransactionDataFile,
                        RequireRejectionReasonForQueryScript = Preference.RequireRejectionReasonForQueryScript,
                        GenControlVersionofDataTemplates = Preference.GenControlVersionofDataTemplates,
                        GenAllowRevisionofDataTemplates = Preference.GenAllowRevisionofDataTemplates,
                        GenCentralizedDataDictionaryUsage = Preference.GenCentralizedDataDictionaryUsage,
                        GenAllowUsertoManagestringPaddingofCriteria = Preference.GenAllowUsertoManagestringPaddingofCriteria
                    };

                    return JsonConvert.SerializeObject(TransformedData);
                }
                else if (type == "preference" && !isDesignPrefernce)
                {
                    var PreferenceData = ser.FinxDeserialize<PreferenceModel>(value);
                    // Same stored preferences, this time mapped to the run-time subset.
                    var Preference = UGMap.mapper.Map<PreferenceModel, GetRunPreference>(PreferenceData);
                    var TransformedData = new
                    {
                        AccessQuery = Preference.AccessQuery,
                        DesktopScheduling = Preference.DesktopScheduling,
                        EnableAdaptiveThrottling = Preference.EnableAdaptiveThrottling,
                        ExcelQuery = Preference.ExcelQuery,
                        GetClientFeature = Preference.GetClientFeature,
                        ScheduleChangesSetting = Preference.ScheduleChangesSetting,
                        SaveToFoundation = Preference.SaveToFoundation,
                        XMLQuery = Preference.XMLQuery,
                        TextQuery = Preference.TextQuery
                    };

                    return JsonConvert.SerializeObject(TransformedData);
                }
                else if (type == "CompanyBranding" && !isDesignPrefernce)
                {
                    // Branding is not deserialized. The raw KeyValue is embedded as a string
                    // beside the key, category and user.
                    var TransformedData = new
                    {
                        KeyCategory =appDefaults_Dal.KeyCategory,
                        Key = appDefaults_Dal.Key,
                        KeyValue = appDefaults_Dal.KeyValue,
                        UserId = appDefaults_Dal.UserId
                    };

                    return JsonConvert.SerializeObject(TransformedData);
                }
            }
            // Any key not listed above, or a known key with a flag value it does not match, also
            // ends here with an empty string.
            return "";
        }

        /// <summary>
        /// Replaces the authorization field whose id equals id with the mapped input, then echoes
        /// the input back with that id. The result is built from the request, not read back from
        /// storage.
        /// </summary>
        public async Task<ServiceResponse<UpdateAuthorizationFieldDefault>> UpdateDefaultsOfAuthorizationField(AddAuthorizationFieldDefault addAuthorizationFieldDefault, int id)
        {
            logger.LogDebug("Entering");
            string oldValues = string.Empty;
            ServiceResponse<UpdateAuthorizationFieldDefault> getResourceItemListResponse = new ServiceResponse<UpdateAuthorizationFieldDefault>();
            // Result is created up front because its properties are filled one by one at the end.
            getResourceItemListResponse.Result=new UpdateAuthorizationFieldDefault();
            ApplicationDefaults data = applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.ResourceType == 0 && x.KeyCategory == (byte)EnumKeyCategory.AuthorzationField && x.Scope == (byte)EnumScope.Teamspace && x.Key == "authorizationfields").FirstOrDefault();

            string value = data.KeyValue;
            AuthorizationField AuthorizationData = UGMap.mapper.Map<AddAuthorizationFieldDefault, AuthorizationField>(addAuthorizationFieldDefault);
            // The route id becomes the entry's id, so the replacement keeps the position and id of
            // the entry it overwrites.
            AuthorizationData.AuthorizationFieldId = id.ToString();
            if (AuditLogger.IsAuditEnabled())
            {
                // Taken before KeyValue is overwritten below.
                oldValues = GetAuditApplicationDefaultValues(data, false);
            }
            var ser = new FinxSerializer();

            GetAuthorizationField AuthorizationFieldData = ser.FinxDeserialize<GetAuthorizationField>(value);

            // Ids are compared as strings, so a stored "07" does not match 7. With no match,
            // FindIndex returns -1 and the list indexer throws before anything is saved.
            AuthorizationFieldData.AuthorizationField[AuthorizationFieldData.AuthorizationField.FindIndex(x => x.AuthorizationFieldId == id.ToString())] = AuthorizationData;

            // Only after this assignment does the row differ from what was loaded.
            data.KeyValue = ser.FinxSerialize<GetAuthorizationField>(AuthorizationFieldData);
            applicationDefaultDal.Update(data);
            await applicationDefaultDal.SaveChangesAsync();
            // The whole serialized list is written to the information log.
            logger.LogInformation("Updated  Authorization Field Values" + data.KeyValue);
            logger.LogDebug("Authorization Field Values Updated Successfully");
            if (AuditLogger.IsAuditEnabled())
            {
                string newValues = GetAuditApplicationDefaultValues(data, false);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Default, data.ApplicationDefaultsId, oldValues, newValues, "Authorization Field will get updated along", EnumActivity.Update);
            }

            
            // Each field is copied from the request, so the response mirrors the input even if the
            // mapping changed values.
            getResourceItemListResponse.Result.AuthorizationFieldId = id.ToString();
            getResourceItemListResponse.Result.TableName = addAuthorizationFieldDefault.TableName;
            getResourceItemListResponse.Result.ObjectName = addAuthorizationFieldDefault.ObjectName;
            getResourceItemListResponse.Result.FieldName = addAuthorizationFieldDefault.FieldName;
            getResourceItemListResponse.Result.FieldText = addAuthorizationFieldDefault.FieldText;
            getResourceItemListResponse.Result.AuthoText = addAuthorizationFieldDefault.AuthoText;
            getResourceItemListResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Exiting");
            return getResourceItemListResponse;
        }




        /// <summary>
        /// Removes every listed authorization field id from the teamspace list in one save and
        /// returns true. An empty array still rewrites and saves the unchanged list.
        /// </summary>
        public async Task<ServiceResponse<bool>> DeleteDefaultsOfAuthorizationField(int[] deleteDefaultId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();

            ApplicationDefaults data = applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.ResourceType == 0 && x.KeyCategory == (byte)EnumKeyCategory.AuthorzationField && x.Scope == (byte)EnumScope.Teamspace && x.Key == "authorizationfields").FirstOrDefault();

            string value = data.KeyValue;
            var ser = new FinxSerializer();

            GetAuthorizationField AuthorizationFieldData = ser.FinxDeserialize<GetAuthorizationField>(value);
            // Ids are removed one by one in array order. An id that is missing, or repeated in the
            // array so its second lookup fails, gives -1, and RemoveAt(-1) throws before anything
            // is saved.
            foreach (var id in deleteDefaultId)
            {
                var index = AuthorizationFieldData.AuthorizationField.FindIndex(x => x.AuthorizationFieldId == id.ToString());

                AuthorizationFieldData.AuthorizationField.RemoveAt(index);
            }

            string oldValues = string.Empty;
            if (AuditLogger.IsAuditEnabled())
            {
                // This runs after the removals, yet still captures the stored state, because so
                // far only the deserialized list has changed and KeyValue holds the original text.
                oldValues = GetAuditApplicationDefaultValues(data, false);
            }
            // The shortened list replaces the stored text only here.
            data.KeyValue = ser.FinxSerialize<GetAuthorizationField>(AuthorizationFieldData);

            applicationDefaultDal.Update(data);
            await applicationDefaultDal.SaveChangesAsync();
            logger.LogInformation("Deleted Authorzation Field Values" + data.KeyValue);
            logger.LogDebug("Authorization Field Values Deleted Successfully");
            if (AuditLogger.IsAuditEnabled())
            {
                // Taken after the save, so the audit shows the list without the removed entries.
                string newValues = GetAuditApplicationDefaultValues(data, false);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Default, data.ApplicationDefaultsId, oldValues, newValues, "Authorization Field will get deleted along", EnumActivity.Delete);
            }
            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }



        /// <summary>
        /// Reads the teamspace "systemusage" row and returns it deserialized. Like the
        /// authorization fields, it is stored under the AuthorzationField category with teamspace
        /// scope.
        /// </summary>
        public async Task<ServiceResponse<GetSystemUsage>> GetDefaultsOfSystemUsage()
        {
            logger.LogDebug("Entering");
            ServiceResponse<GetSystemUsage> getResourceItemListResponse = new ServiceResponse<GetSystemUsage>();

            // The matches are loaded into a list so that SingleOrDefault can run in memory on the
            // next line.
            var data = await applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.ResourceType == 0 && x.KeyCategory == (byte)EnumKeyCategory.AuthorzationField && x.Scope == (byte)EnumScope.Teamspace && x.Key == "systemusage").ToListAsync();

            // Two matching rows make SingleOrDefault throw. No match gives null, and reading
            // KeyValue then throws.
            string value = data.SingleOrDefault().KeyValue;
            var ser = new FinxSerializer();
            logger.LogInformation("Fetching System Usage Default Values" + value);
            logger.LogDebug("System Usage Default Values Fetched Successfully");
            // The stored object is returned as it was deserialized, with no further mapping.
            GetSystemUsage AuthorizationFieldData = ser.FinxDeserialize<GetSystemUsage>(value);
            getResourceItemListResponse.Result = AuthorizationFieldData;
            logger.LogDebug("Exiting");
            return getResourceItemListResponse;
        }

        /// <summary>
        /// Returns the raw stored ODC template text, without deserializing it. The row is filtered
        /// by the current teamspace even though its scope is System.
        /// </summary>
        public async Task<ServiceResponse<string>> GetDefaultOdcTemplate()
        {
            logger.LogDebug("Entering");
            ServiceResponse<string> getResourceItemListResponse = new ServiceResponse<string>();

            // Only KeyValue is selected, so when no row matches, Result is null and no exception
            // is raised.
            var data =  await applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.ResourceType == 0 && x.KeyCategory == (byte)EnumKeyCategory.OdcTemplate && x.Scope == (byte)EnumScope.System && x.Key == "odcTemplate").Select(x=>x.KeyValue).FirstOrDefaultAsync();
            getResourceItemListResponse.Result = data;
            // This console write sits outside the logger, so it does not follow the logger's level
            // filtering.
            Console.WriteLine("in application default");
            logger.LogDebug("Exiting");
            return getResourceItemListResponse;
        }

        /// <summary>
        /// Replaces the whole stored system usage object with the one supplied. Levels missing from
        /// the input are not merged back in; they are gone after the save.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateDefaultsOfSystemUsage(GetSystemUsage updateSystemUsage)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            // Uses the same filter as GetDefaultsOfSystemUsage, so reads and writes target the
            // same row. Here FirstOrDefault tolerates duplicates and uses the first one.
            ApplicationDefaults data = applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.ResourceType == 0 && x.KeyCategory == (byte)EnumKeyCategory.AuthorzationField && x.Scope == (byte)EnumScope.Teamspace && x.Key == "systemusage").FirstOrDefault();
            string value = data.KeyValue;
            var ser = new FinxSerializer();
            string oldValues = string.Empty;
            if (AuditLogger.IsAuditEnabled())
            {
                // Taken before KeyValue is overwritten below, so the audit gets the old levels.
                oldValues = GetAuditApplicationDefaultValues(data, false);
            }
            // The stored text is never deserialized here. The new value is just the serialized
            // input.
            data.KeyValue = ser.FinxSerialize(updateSystemUsage);
            applicationDefaultDal.Update(data);
            await applicationDefaultDal.SaveChangesAsync();
            logger.LogInformation("System Usage Level Updated" + data.KeyValue);
            logger.LogDebug("System Usage Field Values Successfully");
            if (AuditLogger.IsAuditEnabled())
            {
                // Runs on the saved row, so the audit shows the levels as persisted.
                string newValues = GetAuditApplicationDefaultValues(data, false);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.Default, data.ApplicationDefaultsId, oldValues, newValues, "System Usage Level will get updated along", EnumActivity.Update);
            }
            serviceResponse.Result = true;
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }


        /// <summary>
        /// Reads the teamspace "devproflevel" row, under the same category and scope as the other
        /// defaults in this file, and returns it deserialized.
        /// </summary>
        public async Task<ServiceResponse<GetdevProflevel>> GetDefaultsOfDevProfLevel()
        {
            logger.LogDebug("Entering");
            ServiceResponse<GetdevProflevel> getResourceItemListResponse = new ServiceResponse<GetdevProflevel>();

            var data = await applicationDefaultDal.Get(x => x.TeamspaceId == finxContext.TeamspaceId.Value && x.ResourceType == 0 && x.KeyCategory == (byte)EnumKeyCategory.AuthorzationField && x.Scope == (byte)EnumScope.Teamspace && x.Key == "devproflevel").ToListAsync();

            // SingleOrDefault throws if two rows match, and a missing row gives null, so reading
            // KeyValue throws.
            string value = data.SingleOrDefault().KeyValue;
            var ser = new FinxSerializer();
            logger.LogDebug("Fetching Dev Prof Values");
            logger.LogInformation("Fetching default values of Dev Prof Level" + value);
            // The variable name aside, this holds the developer proficiency levels, returned
            // without mapping.
            GetdevProflevel AuthorizationFieldData = ser.FinxDeserialize<GetdevProflevel>(value);
            getResourceItemListResponse.Result = AuthorizationFieldData;
            logger.LogDebug("Exiting");
            return getResourceItemListResponse;
        }
    }
}
