/*
 * Builds and reads reference-data solution records for the data store service, and sends
 * notification emails about them. AddScriptFileInfo turns a posted schema into a file record with
 * one child row per column. ConvertMappedColumnToNumber and GetColumnNameForSSG convert
 * spreadsheet-style column letters to numbers and back, and GetMappedColumnForReferenceIdColumn
 * uses both to find the next free column. GenerateTemplateDictionary builds the key/value map that
 * SendNotificationEmail uses for template placeholders and, through GetRecipientList, for
 * recipients. GetDataValuesInDataSet creates a database view, builds a runtime entity type for it
 * and runs the request's OData query through Entity Framework. The methods share finxContext,
 * Logger and the injected repositories.
 */
using AutoMapper;

using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Query;
using Microsoft.AspNet.OData.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.OData.Edm;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.FinxEmailWrapper;
using MelriTro.SharedInfra.IFinxEmailWrapper;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.FR.Services
{
    public partial class DataStoreService : IDataStoreService
    {
        /// <summary>
        /// Builds an unsaved file record for a reference-data solution and attaches the given
        /// meta-info scripts and one schema row per posted column. Returns null when the context
        /// lacks a tenant, user or teamspace id.
        /// </summary>
        private FR_FileInfo_ScriptFiles AddScriptFileInfo(FinxContext context, List<FR_MetaInfo_ScriptFiles> fRMetaInfoScripts, DataStoreSolutionPost downloadSchema, Guid libraryId, Guid scriptId, ReferenceSchemaType schemaType, Guid ssid, short version = 1)
        {
            Logger.LogDebug("Entering");
            FR_FileInfo_ScriptFiles fInfo_ScriptFiles = null;

            if (!context.TenantId.HasValue || !context.LoggedInUserId.HasValue || !context.TeamspaceId.HasValue)
            {
                Logger.LogDebug(string.Format("TenantId : {0}, UserId: {1}, TeamspaceId: {2}", context.TenantId, context.LoggedInUserId, context.TeamspaceId));
                return null; // no scenario as we have to create a solution even for anonymous user.
            }

            // The record is created as not latest but as the latest published reference solution,
            // unlocked, idle, single-script and not runnable. The caller supplies the version,
            // which defaults to 1.
            fInfo_ScriptFiles = new FR_FileInfo_ScriptFiles
            {
                TenantId = context.TenantId.Value,
                CreatedBy = context.LoggedInUserId.Value,
                CreatedDate = DateTime.UtcNow,
                IsLatest = false,
                IsLatestPublishedRefernceSolution = true,
                Locked = false,
                Version = version,
                Scope = downloadSchema.Scope,
                Category = downloadSchema.Category,
                PublishAsWebService = false,
                Description = downloadSchema.Description,
                FileName = downloadSchema.Name,
                TeamspaceId = context.TeamspaceId.Value,
                ScriptType = Convert.ToByte(ScriptType.ReferenceData),
                StoreId = libraryId,
                ScriptId = scriptId,
                ModifiedBy = context.LoggedInUserId.Value,
                ModifiedDate = DateTime.UtcNow,
                Autorun = false,
                SystemPost = false,
                Runnable = false,
                RunnerRequired = false,
                ReferenceSchemaType = Convert.ToByte(schemaType),
                SSID = ssid,
                Status = (byte)FileStatus.IdleState,
                MultipleScriptType = (byte)MultipleScriptTypes.Single,
                FileAsAttachment = false,
                FR_FileInfo_ReferenceSchemaInfo = new List<FR_FileInfo_ReferenceSchemaInfo>()
            };

            // Each schema row copies the parent's ScriptId and creation stamp, so parent and
            // children carry the same time. IsVisible and IsReadOnly must have values on every
            // posted column, or Value throws InvalidOperationException.
            foreach (DataSourceSchemaColumns item in downloadSchema.ReferenceSchema)
            {

                var FRFileInfo = new FR_FileInfo_ReferenceSchemaInfo
                {
                    ScriptId = fInfo_ScriptFiles.ScriptId,
                    Id = System.Guid.NewGuid(),
                    ModifiedBy = fInfo_ScriptFiles.CreatedBy,
                    ModifiedDate = fInfo_ScriptFiles.CreatedDate,
                    CreatedDate = fInfo_ScriptFiles.CreatedDate,
                    CreatedBy = fInfo_ScriptFiles.CreatedBy,
                    FieldName = item.FieldName,
                    FieldType = item.FieldType,
                    FieldLength = item.FieldLength,
                    FieldDescription = item.FieldDescription,
                    AllowNulls = item.AllowNulls,
                    MappedTo = item.MappedTo,
                    CalculatedColumn = item.CalculatedColumn,
                    IsVisible = item.IsVisible.Value,
                    IsReadOnly = item.IsReadOnly.Value,
                    FieldFormula = item.FieldFormula
                };
                fInfo_ScriptFiles.FR_FileInfo_ReferenceSchemaInfo.Add(FRFileInfo);
            }
            fInfo_ScriptFiles.ScriptFiles = fRMetaInfoScripts;

            Logger.LogDebug("Exiting");
            return fInfo_ScriptFiles;
        }
        /// <summary>
        /// Converts a spreadsheet-style column name to its 1-based number in base 26, ignoring
        /// case. For example, "ab" becomes "AB", then 0*26+1 = 1, then 1*26+2 = 28. Null or empty
        /// input returns 0.
        /// </summary>
        private int ConvertMappedColumnToNumber(string columnName)
        {
            int sumStringColumnValue = 0;

            if (!string.IsNullOrEmpty(columnName))
            {
                columnName = columnName.ToUpperInvariant();

                for (int i = 0; i < columnName.Length; i++)
                {
                    sumStringColumnValue *= 26;
                    sumStringColumnValue += (columnName[i] - 'A' + 1);
                }
            }

            return sumStringColumnValue;
        }
        /// <summary>
        /// Inverse of ConvertMappedColumnToNumber: it builds the letters from right to left, and
        /// the decrement before each step makes the digits run 1 to 26 instead of 0 to 25. For 28:
        /// 27 % 26 = 1 gives "B" and 27 / 26 = 1; then 0 gives "A", giving "AB". Zero or negative
        /// input returns an empty string.
        /// </summary>
        private string GetColumnNameForSSG(int intCol)
        {
            string columnStr = string.Empty;
            int tempIntCol = Convert.ToInt32(intCol);
            while (tempIntCol > 0)
            {
                tempIntCol--;
                columnStr = Convert.ToChar('A' + tempIntCol % 26).ToString() + columnStr;
                tempIntCol /= 26;
            }
            return columnStr;
        }
        /// <summary>
        /// Picks the column just after the highest MappedTo column in the schema. For mappings A, C
        /// and AB the maximum is 28, so the result is "AC". An empty list, or one with no mappings,
        /// gives "A".
        /// </summary>
        private string GetMappedColumnForReferenceIdColumn(List<DataSourceSchemaColumns> schemaColumns)
        {
            int MappedToColumnNumber = 0;
            string mappedColumnForReferenceId = string.Empty;
            foreach (DataSourceSchemaColumns item in schemaColumns)
            {
                int tempMappedtoNumber = ConvertMappedColumnToNumber(item.MappedTo);
                if (MappedToColumnNumber < tempMappedtoNumber)
                {
                    MappedToColumnNumber = tempMappedtoNumber;
                }
            }
            mappedColumnForReferenceId = GetColumnNameForSSG(MappedToColumnNumber + 1);

            return mappedColumnForReferenceId;
        }
        /// <summary>
        /// Builds two comma-separated lists of quoted names: the plain field names, returned, and
        /// the same names prefixed with "Value.", passed out. For ["a","b"] the return is "a" ,"b"
        /// with quotes and a trailing space, because TrimEnd removes only the last comma. An empty
        /// list gives two empty strings.
        /// </summary>
        private string GetFieldString(List<string> fieldNames, out string fieldValueString)
        {
            Logger.LogDebug("Entering");

            string fields = string.Empty;
            fieldValueString = string.Empty;
            foreach (var item in fieldNames)
            {
                fields += "\"" + item + "\" ,";
                fieldValueString += "\"Value." + item + "\" ,";
            }
            fields = fields.TrimEnd(new char[] { ',' });
            fieldValueString = fieldValueString.TrimEnd(new char[] { ',' });
            Logger.LogDebug("Exiting");

            return fields;
        }
        /// <summary>
        /// Builds the content URL of a reference-data solution from the current request. It keeps
        /// the absolute URI up to the first "library" and appends library, tenant, teamspace and
        /// solution segments, then the original query string with its leading "?". If the URI
        /// contains no "library", IndexOf returns -1 and Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string CreateDataConnectionURL(string libraryId, string solutionName, HttpRequestMessage httpRequestMessage)
        {
            Logger.LogDebug("Entering");

            string odataQuery = string.Empty;
            string DataConnectionString = string.Empty;
            odataQuery = httpRequestMessage.RequestUri.Query;
            string baseURL = string.Empty;
            int intIndex = httpRequestMessage.RequestUri.AbsoluteUri.IndexOf("library");
            baseURL = httpRequestMessage.RequestUri.AbsoluteUri.Substring(0, intIndex);

            baseURL = baseURL + @"library/";
            baseURL = baseURL + libraryId + @"/refDataSolutions";
            baseURL = baseURL + @"/tenant/";
            baseURL = baseURL + finxContext.TenantId.ToString();
            baseURL = baseURL + @"/teamspace/";
            baseURL = baseURL + finxContext.TeamspaceId.ToString();
            baseURL = baseURL + @"/solution/";
            baseURL = baseURL + solutionName;
            baseURL = baseURL + @"/Content/";
            baseURL = baseURL + odataQuery;

            Logger.LogDebug("Exiting");

            return baseURL;
        }
        /// <summary>
        /// Sends a templated notification email. It reads TemplateName, SchemaName and LibraryId
        /// from the dictionary, resolves placeholders in the body and subject, and sends only when
        /// the teamspace preference allows reference-data emails.
        /// </summary>
        private void SendNotificationEmail(Dictionary<string, string> Dict)
        {
            Logger.LogDebug("Entering");

            DictionaryResolver reslover;
            EmailModel email = new EmailModel();

            string mailTemplateName = string.Empty; // to be sent in dict obj
            string schemaName = string.Empty; // to be sent in dict obj
            // When the dictionary has no LibraryId key, this new random Guid is what the recipient
            // lookup filters on.
            Guid libraryId = Guid.NewGuid();  // to be sent in dict obj

            // constant values passed while creating dict obj
            if (Dict.ContainsKey("TemplateName"))
            {
                mailTemplateName = Dict["TemplateName"];
            }
            if (Dict.ContainsKey("SchemaName"))
            {
                schemaName = Dict["SchemaName"];
            }
            if (Dict.ContainsKey("LibraryId"))
            {
                // The Guid constructor throws FormatException if the LibraryId value is not a
                // valid Guid string.
                libraryId = new Guid(Dict["LibraryId"]);
            }
            string[] recipientList = GetRecipientList(schemaName, libraryId);

            // Check email notification preference for Autorun Success
            bool sendEmail = false;

            Logger.LogDebug("Fetching Email template");
            //Fetch Email template from Database
            GetAppTemplate emailTemplate = finxEmailWrapper.GetTemplate(1033, mailTemplateName);
            Logger.LogDebug(" Email Template: " + emailTemplate.CodeName);

            string emailBody = emailTemplate.Value;
            string subject = emailTemplate.Subject;

            // this below part for replacing the title
            reslover = new DictionaryResolver(Dict);
            // The resolver has to be registered before ResolveMessage is called, so that
            // dictionary keys such as Title or ~?WebUrl?~ are replaced in the template text.
            finxEmailWrapper.RegisterMessageResolver(reslover);

            emailBody = finxEmailWrapper.ResolveMessage(emailBody);
            subject = finxEmailWrapper.ResolveMessage(subject);

            Logger.LogDebug("Reading email preference");
            // below read preference email about the autorun success mail
            Task<ServiceResponse<PreferenceModel>> task = Task.Run(async () => await applicationDefaultsService.GetPreferences(this.finxContext.TeamspaceId.Value, (byte)EnumResource.App, (byte)EnumKeyCategory.Preferences));
            // If the preference read does not succeed, sendEmail stays false and no email is sent.
            if (task.Result.ResponseStatus == ResponseStatus.Success)
            {
                sendEmail = task.Result.Result.GenReferenceDataEmail;
            }

            Logger.LogDebug("Email autorun successs preference" + sendEmail.ToString());

            if (sendEmail)
            {
                email.ToAddresses = recipientList;
                email.Body = emailBody;
                email.Subject = subject;
                email.EmailType = MelriTro.SharedInfra.Enums.EmailType.Text;

                // common method to send email
                try
                {
                    // The email is sent only when both teamspace and tenant ids are present.
                    // Otherwise it is skipped without any log entry.
                    if (this.finxContext.TeamspaceId.HasValue)
                    {
                        if (this.finxContext.TenantId.HasValue)
                            finxEmailWrapper.SendEMail(email, finxContext.TeamspaceId.Value, finxContext.TenantId.Value, null);

                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged and then rethrown, so the caller still sees the
                    // exception.
                    Logger.LogError("Exception occured while sending email: ", ex.ToString());
                    Logger.LogDebug("ExitingSendNotificationEmail");
                    throw;
                }
            }

            Logger.LogDebug("Exiting");
        }
        /// <summary>
        /// Builds the placeholder dictionary for a notification. The TemplateName, SchemaName and
        /// LibraryId keys are always added because SendNotificationEmail reads them, and each known
        /// template then adds its own display values.
        /// </summary>
        private Dictionary<string, string> GenerateTemplateDictionary(string templateName, ReferenceDataNotification rfqNotification, HttpContext CurrentHttpContext)
        {
            Logger.LogDebug("Entering");

            Dictionary<string, string> Dict = new Dictionary<string, string>();

            Dict.Add("TemplateName", templateName);
            Dict.Add("SchemaName", rfqNotification.SchemaName); //It is passed for getting recipient
            Dict.Add("LibraryId", rfqNotification.LibraryId.ToString()); //It is passed for for getting recipient

            string webUrl = string.Empty;

            if (CurrentHttpContext != null)
                webUrl = CurrentHttpContext.Request.Url.Scheme + "://" + CurrentHttpContext.Request.Url.Authority;

            var lguser = userRepository.Get(x => x.UserId == finxContext.LoggedInUserId).FirstOrDefault();

            // Only the two template names below add extra keys. Any other name yields just the
            // three constant entries.
            switch (templateName)
            {
                case "RfqSchemaPublishSuccessful":
                    {

                        Dict.Add("Title", rfqNotification.SchemaName);
                        Dict.Add("Workflow", rfqNotification.Workflow);
                        Dict.Add("~?WebUrl?~", webUrl);
                        break;
                    }
                case "RfqSchemaRunSuccessful":
                    {
                        Dict.Add("Title", rfqNotification.SchemaName);
                        // The run-successful template requires the logged-in user to exist in the
                        // user repository, since lguser is dereferenced here.
                        Dict.Add("Runner", lguser.UserName);
                        Dict.Add("ProccessedRows", rfqNotification.ProccessedRows.ToString());
                        Dict.Add("~?WebUrl?~", webUrl);
                        break;
                    }
            } // while sending dynamic values in dictionary make sure constant parameter which are needed like templateName and recipient list are sent even it is empty, 
              //as code uses dict.Key 
            Logger.LogDebug("Exiting");
            return Dict;
        }
        /// <summary>
        /// Looks up the solution by name, library, teamspace and tenant, and reads its
        /// NotificationList. That list is a JSON array of objects, each holding an "email"
        /// property. It returns an empty array when no solution matches or the list is empty.
        /// </summary>
        private string[] GetRecipientList(string schemaName, Guid libraryId)
        {
            Logger.LogDebug("Entering");

            JArray result = null;
            List<string> toemailAddress = new List<string>();

            // getting notification list from Db
            var dataConnectionDetails = iFileInfoScriptRepository.Get(x => x.FileName == schemaName && x.StoreId == libraryId && x.TeamspaceId == finxContext.TeamspaceId && x.TenantId == finxContext.TenantId).FirstOrDefault();

            if (dataConnectionDetails != null)
            {
                string NoficationList = dataConnectionDetails.NotificationList;

                if (!string.IsNullOrEmpty(NoficationList))
                {
                    result = JArray.Parse(NoficationList);

                    // Each array element is cast to JObject, so the list must contain only
                    // objects. A non-object element throws InvalidCastException.
                    foreach (JObject obj in result)
                    {
                        toemailAddress.Add(obj.GetValue("email").ToString());
                    }
                }
                else
                {
                    Logger.LogDebug("Notification list is empty.");
                }
            }
            else
            {
                Logger.LogDebug("Solution {0} does not exists", schemaName);
            }

            Logger.LogDebug("Exiting");

            return toemailAddress.ToArray();
        }
        /// <summary>
        /// Returns the rows of a reference-data solution after applying the request's OData
        /// options. It returns null when no solution matches the teamspace, store and name.
        /// </summary>
        private async Task<ServiceResponse<List<object>>> GetDataValuesInDataSet(Guid? teamspaceId, Guid storeId, string solutionName, HttpRequestMessage httpRequestMessage)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<List<object>> serviceResponse = new ServiceResponse<List<object>>() { ResponseStatus = ResponseStatus.InternalServerError };
            Dictionary<string, Type> typeProperties = new Dictionary<string, Type>();
            List<Dictionary<string, PropertyCustomAttributeBuilderInfo>> customPropertyCollection = new List<Dictionary<string, PropertyCustomAttributeBuilderInfo>>();
            Dictionary<string, PropertyCustomAttributeBuilderInfo> customColumnPropertyDictionary = new Dictionary<string, PropertyCustomAttributeBuilderInfo>();
            Dictionary<string, PropertyCustomAttributeBuilderInfo> customJsonPropertyDictionary = new Dictionary<string, PropertyCustomAttributeBuilderInfo>();
            Dictionary<string, PropertyCustomAttributeBuilderInfo> primaryKeyHolderDictionary = new Dictionary<string, PropertyCustomAttributeBuilderInfo>();
            JObject properties = new JObject();
            var resultFile = await iFileInfoScriptRepository.GetSingle(x => x.TeamspaceId == teamspaceId && x.StoreId == storeId && x.FileName == solutionName);

            DbModelBuilder dbModelBuilder = new DbModelBuilder(DbModelBuilderVersion.Latest);
            if (resultFile != null)
            {
                // The view name is the file name followed by the store Guid without hyphens, with
                // all spaces removed. For example, "My Sol" in store 1a2b-... becomes
                // "MySol1a2b...".
                var solutionViewName = resultFile.FileName + storeId.ToString().Replace("-", "");
                solutionViewName = solutionViewName.Replace(" ", "");
                // MappedTo is ordered as a string, so "AA" comes before "B". The first column in
                // this order becomes the primary key.
                var dataStoreSchemaColumns = resultFile.FR_FileInfo_ReferenceSchemaInfo.OrderBy(x => x.MappedTo);

                if (dataStoreSchemaColumns.Any())
                {
                    foreach (var item in dataStoreSchemaColumns)
                    {
                        var replacedValue = item.FieldName;
                        // The view definition keeps the original field name, while the entity
                        // property uses the name without spaces. The column and JSON attribute
                        // builders link that property back to the original name. If two names
                        // differ only by spaces, the Dictionary.Add calls throw ArgumentException.
                        properties.Add(item.FieldName, CommonFunctions.TypeToDBType(item.FieldType, item.FieldLength));
                        if (item.FieldName.Contains(" "))
                        {
                            replacedValue = item.FieldName.Replace(" ", "");

                            typeProperties.Add(replacedValue, CommonFunctions.TypetoSystemType(item.FieldType));
                            customColumnPropertyDictionary.Add(replacedValue, GetCustomColumnKeyPropertyBuilder(item.FieldName));
                            customJsonPropertyDictionary.Add(replacedValue, GetCustomJsonKeyPropertyBuilder(item.FieldName));
                        }
                        else
                        {
                            typeProperties.Add(item.FieldName, CommonFunctions.TypetoSystemType(item.FieldType));
                        }

                        // Only the first column, in MappedTo order, is recorded as the key
                        // property.
                        if (!primaryKeyHolderDictionary.Any())
                        {
                            primaryKeyHolderDictionary.Add(replacedValue, GetCustomPropertyBuilder());
                        }
                    }
                }
                //Create a view on references schema data query and execute it to get values in dataset
                await iFileInfoScriptRepository.CreateReferenceDataLibraryView(storeId, resultFile.ScriptId, properties, solutionViewName);
                // The three attribute dictionaries are passed to BuildType as one list, in the
                // order column, JSON, then key.
                customPropertyCollection.Add(customColumnPropertyDictionary);
                customPropertyCollection.Add(customJsonPropertyDictionary);
                customPropertyCollection.Add(primaryKeyHolderDictionary);

                Type entityType = DynamicTypeBuilder.Instance.BuildType(solutionViewName, typeProperties, customPropertyCollection, true);
                // The EDM model and query context describe the runtime type, so the OData options
                // parsed from the request can be validated and applied to it.
                ODataConventionModelBuilder modelBuilder = new ODataConventionModelBuilder();
                var typeConfig = modelBuilder.AddEntityType(entityType);
                modelBuilder.AddEntitySet(solutionViewName, typeConfig);
                IEdmModel edmModel = modelBuilder.GetEdmModel();
                ODataQueryContext oDataQueryContext = new ODataQueryContext(edmModel, entityType, new ODataPath());
                ODataQueryOptions oDataQueryOptions = new ODataQueryOptions(oDataQueryContext, httpRequestMessage);

                // Entity<T> and ToTable are generic or typed APIs, and the entity type is only
                // known at runtime. Reflection is used to call them and map the runtime type onto
                // the view.
                System.Reflection.MethodInfo entityMethod = dbModelBuilder.GetType().GetMethod("Entity").MakeGenericMethod(entityType);
                var entityTypeConfiguration = entityMethod.Invoke(dbModelBuilder, new object[] { });
                entityTypeConfiguration.GetType().GetMethod("ToTable", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(string) }, null).Invoke(entityTypeConfiguration, new object[] { solutionViewName });

                DbContext dbContext = iFileInfoScriptRepository.CreateNewDBContext(dbModelBuilder);
                IQueryable dbset = dbContext.Set(entityType);
                // The filtered query is materialized by blocking on ToListAsync through Result.
                List<object> ListResult = oDataQueryOptions.ApplyTo(dbset).ToListAsync().Result;
                serviceResponse.Result = ListResult;

                return serviceResponse;

            }

            return null;
        }

        /// <summary>
        /// Turns a field name into a safe column name and reports whether it changed. Characters
        /// other than letters, digits, underscore and hyphen become "_", and a leading digit or
        /// hyphen gets a "_" prefix. For example, "1st name" becomes "_1st_name".
        /// </summary>
        private KeyValuePair<bool, string> ValidateAndModifyFieldName(string fieldName, List<string> fieldNames)
        {
            bool isColumnNameModified;
            string columnName = Regex.Replace(fieldName, @"[^a-zA-Z0-9_\-]", "_");
            columnName = Regex.IsMatch(columnName, @"^[\d\-]") ? "_" + columnName : columnName;

            var colNum = 0;
            // Suffixes accumulate until the name is unique: "_1st_name" becomes "_1st_name_1",
            // then "_1st_name_1_2". The Contains check is case-sensitive.
            while (fieldNames.Contains(columnName))
            {
                colNum++;
                columnName = string.Format("{0}_{1}", columnName, colNum);
            }
            // The comparison ignores case, but the cleaned name keeps the input's case. So the
            // flag is false only when the name came out unchanged.
            isColumnNameModified = !fieldName.Equals(columnName, StringComparison.InvariantCultureIgnoreCase);

            return new KeyValuePair<bool, string>(isColumnNameModified, columnName);
        }

        /// <summary>
        /// Creates a solution dataset record in the library. It returns Conflict if a dataset with
        /// the same trimmed name already exists there, and SuccessCreated after saving.
        /// </summary>
        public async Task<ServiceResponse<object>> CreateSolutionDataset(SolutionDatasetPost soultionDsSchema, Guid libraryId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>() { ResponseStatus = ResponseStatus.InternalServerError };
            try
            {
                var jsonSring = string.Empty;
                var scriptId = Guid.NewGuid();
                // The name is trimmed for the lookup. A null Name throws here, and the catch block
                // below rethrows that exception.
                var isExist = await this.iSolutionDatasetRepository.GetSingle(x => x.Name == soultionDsSchema.Name.Trim() && x.LibraryId == libraryId);
                if (isExist != null)
                {
                    if (Logger.IsEnabled(LogLevel.Information))
                    {
                        Logger.LogInformation("Solution with name " + soultionDsSchema.Name + " is not null");
                        Logger.LogInformation("Solution Name " + soultionDsSchema.Name + " already exists under LibraryId ");
                        Logger.LogInformation("Setting the Response Status to Conflict");
                    }

                    serviceResponse.AddError("SolutionDatasetName_Duplicate", "Solution Name " + soultionDsSchema.Name + " already exists under LibraryId " + libraryId);
                    serviceResponse.ResponseStatus = ResponseStatus.Conflict;
                    Logger.LogError("Solution Name " + soultionDsSchema.Name + " already exists under TenantId ");
                    return serviceResponse;
                }

                FR_SolutionDataset fR_solutionDataset = AddSolutionDatasetInfo(this.finxContext, soultionDsSchema, libraryId);

                this.iSolutionDatasetRepository.Add(fR_solutionDataset);
            }
            catch (Exception e)
            {
                serviceResponse.ResponseStatus = ResponseStatus.Failed;
                serviceResponse.Result = false;
                serviceResponse.Errors.Add(new ErrorModel() { Message = e.Message });
                Logger.LogError("Exception occured while creating the solution dataset schema: ", e.ToString());
                Logger.LogDebug("Exiting CreateSolutionDataset");
                throw;
            }
            // Saving happens outside the try block, so save errors propagate without the log entry
            // above.
            await this.iSolutionDatasetRepository.SaveChangesAsync();
            serviceResponse.ResponseStatus = ResponseStatus.SuccessCreated;
            serviceResponse.Result = true;
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
    }
}
