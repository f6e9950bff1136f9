/*
 * Serves reference data for a stored solution in two ways. GetDataFromSolution calls a stored
 * procedure for the script and store ids and the schema rows, narrows the requested properties to
 * known schema columns through GetReferenceDataSchemaColumns and
 * ValidateAndAddPropertiesForRefDataQuery, and reads a DataTable holding only those columns.
 * GetDataValues creates a view and a runtime entity type from the latest file's schema columns,
 * maps that type into both an Entity Framework model and an OData EDM, and applies the request's
 * OData options to return JSON with an optional count. The remaining private helpers build
 * attribute descriptors for the runtime type, script and template blob entities, script metadata
 * with its ClientData XML, and workflow flags on a script file.
 */
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Query;
using Microsoft.AspNet.OData.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;

namespace MelriTro.FR.Services
{
    public partial class DataStoreService : IDataStoreService
    {
        /// <summary>
        /// Returns a model that always carries the solution, teamspace and library names;
        /// SolutionData is set only when a schema table came back from the stored procedure. The
        /// caller supplies and keeps ownership of the open connection.
        /// </summary>
        private OutputReferenceDataModel GetDataFromSolution(FinxContext finxContext, ReferenceSchemaDataModel inputDataModel, System.Data.SqlClient.SqlConnection connection)
        {
            Logger.LogDebug(FRConstants.ENTERING);
            OutputReferenceDataModel referenceDataModel = new OutputReferenceDataModel();

            // The library name is passed as the store name and the solution name as the file name.
            var sqlParameters = new List<System.Data.SqlClient.SqlParameter>
                                  {
                                   sqlManager.CreateParameter("@tenantId", finxContext.TenantId, DbType.Guid),
                                   sqlManager.CreateParameter("@teamspaceName", inputDataModel.TeamspaceName, DbType.String),
                                   sqlManager.CreateParameter("@storeName", inputDataModel.LibraryName, DbType.String),
                                   sqlManager.CreateParameter("@fileName", inputDataModel.SolutionName, DbType.String)
                                  };

            // The procedure can return several tables, and each one is recognised by the columns
            // it has rather than by its position in the set.
            var dataSet = sqlManager.GetDataSet("GetReferenceDataScriptInfoBySolutionName", CommandType.StoredProcedure, connection, sqlParameters.ToArray());
            // Both ids stay Guid.Empty if no returned table has a ScriptId column.
            Guid scriptId = default(Guid);
            Guid storeId = default(Guid);
            var referenceDataSchemaColumns = new JObject();
            for (int i = 0; i < dataSet.Tables.Count; i++)
            {
                DataTable referenceDatatable = dataSet.Tables[i];
                if (referenceDatatable.Columns.Contains(SolutionColumns.ScriptId))
                {
                    // Only the first row of the id table is read.
                    scriptId = new Guid(referenceDatatable.Rows[0][SolutionColumns.ScriptId].ToString());
                    if (referenceDatatable.Columns.Contains(SolutionColumns.StoreId))
                        storeId = new Guid(referenceDatatable.Rows[0][SolutionColumns.StoreId].ToString());
                }
                else if (referenceDatatable.Columns.Contains(DataSourceColumns.FieldName))
                {
                    // This appends R_H_ID to inputDataModel.Properties, so the caller's list is
                    // changed. If more than one table has a FieldName column, the last one wins.
                    referenceDataSchemaColumns = GetReferenceDataSchemaColumns(referenceDatatable, inputDataModel.Properties);
                }
            }
            referenceDataModel.SolutionName = inputDataModel.SolutionName;
            referenceDataModel.TeamspaceName = inputDataModel.TeamspaceName;
            referenceDataModel.LibraryName = inputDataModel.LibraryName;
            // R_H_ID is always added to both the schema list and the property list, so it always
            // matches. HasValues is therefore false only when no schema table was returned at all.
            if (referenceDataSchemaColumns.HasValues)
            {
                var query = iFileInfoScriptRepository.SelectReferenceDataLibraryQuery(storeId, scriptId, referenceDataSchemaColumns, inputDataModel.SolutionName, string.Empty);
                Logger.LogInformation("Query to fetch Reference data : Query: " + query, Array.Empty<object>());
                // ToTable(false, names) keeps every row, including repeated ones, and projects the
                // result to the matched schema columns in the schema object's order. Every matched
                // FieldName must therefore exist as a column in the query result.
                DataTable dataTable = sqlManager.GetDataTable(query, CommandType.Text, connection, null).AsDataView().ToTable(false, referenceDataSchemaColumns.Properties().Select(p => p.Name).ToArray());

                referenceDataModel.SolutionData = dataTable;
            }
            else
            {
                // Builds a space-prefixed list for the error message, e.g. properties ["A","B"]
                // give " A B". The list is unchanged here because the R_H_ID append only happens
                // in the other branch.
                string props = string.Empty;
                foreach (var item in inputDataModel.Properties)
                {
                    props = props + " " + item;
                }
                Logger.LogError("Solution_Columns_Not_Found", new object[] { $"Solution columns {props} does not exists for the solution" });
            }
            Logger.LogDebug(FRConstants.EXITING);
            return referenceDataModel;
        }
        /// <summary>
        /// Turns every schema row into a DataSourceSchemaColumns entry, adds the synthetic R_H_ID
        /// int column, then keeps only the requested properties. The caller's properties list gains
        /// R_H_ID as a side effect.
        /// </summary>
        private JObject GetReferenceDataSchemaColumns(DataTable referenceDataSchemaTable, List<string> properties)
        {
            Logger.LogDebug(FRConstants.ENTERING);
            JObject referenceDataSchemaColumns = new JObject();

            var dataSourceColumns = new List<DataSourceSchemaColumns>();
            DataSourceSchemaColumns dataSourceSchemaColumns = null;

            foreach (DataRow row in referenceDataSchemaTable.Rows)
            {
                // FieldLength starts at 10 and is overwritten only when the row holds a non-empty
                // length.
                dataSourceSchemaColumns = new DataSourceSchemaColumns
                {
                    FieldName = row[DataSourceColumns.FieldName].ToString(),
                    FieldType = row[DataSourceColumns.FieldType].ToString(),
                    FieldLength = (int?)10
                };

                // A DBNull length converts to an empty string, so null lengths keep the default of
                // 10. Non-numeric text makes Convert.ToInt32 throw.
                var referenceDataValue = row[DataSourceColumns.FieldLength].ToString();

                if (!string.IsNullOrEmpty(referenceDataValue))
                {
                    dataSourceSchemaColumns.FieldLength = Convert.ToInt32(referenceDataValue);
                }

                dataSourceColumns.Add(dataSourceSchemaColumns);
            }

            // R_H_ID is added to the schema and to the requested properties together, so it always
            // survives validation below.
            var referenceDataSchemaObject = new DataSourceSchemaColumns
            {
                FieldName = "R_H_ID",
                FieldType = "int",
                FieldLength = (int?)10
            };

            dataSourceColumns.Add(referenceDataSchemaObject);
            properties.Add("R_H_ID");

            referenceDataSchemaColumns = ValidateAndAddPropertiesForRefDataQuery(dataSourceColumns, properties);
            Logger.LogDebug(FRConstants.EXITING);
            return referenceDataSchemaColumns;
        }
        /// <summary>
        /// Builds a JObject mapping each matched column name to its database type string.
        /// Properties that match no schema column are logged and skipped. An empty column list
        /// yields an empty object.
        /// </summary>
        private JObject ValidateAndAddPropertiesForRefDataQuery(List<DataSourceSchemaColumns> dataSourceColumns, List<string> properties)
        {
            JObject referenceDataSchemaObject = new JObject();

            if (dataSourceColumns.Any())
            {
                // Matches runs of '[', ']' or a single quote. For example, "[Amount]" fails the
                // exact lookup, is stripped to "Amount", and is looked up again.
                var regex = new System.Text.RegularExpressions.Regex("[\\[\\]']+");
                foreach (var propertyName in properties)
                {
                    Logger.LogDebug("propertyName: " + propertyName, Array.Empty<object>());
                    // The comparison ignores case, and the key added below uses the schema's own
                    // spelling of FieldName, not the requested spelling.
                    var listItem = dataSourceColumns.FirstOrDefault(x => x.FieldName.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase));
                    if (listItem == null && regex.IsMatch(propertyName))
                    {
                        var propertyWithoutBrackets = regex.Replace(propertyName, "");
                        listItem = dataSourceColumns.FirstOrDefault(x => x.FieldName.Equals(propertyWithoutBrackets, StringComparison.InvariantCultureIgnoreCase));
                    }
                    if (listItem != null)
                    {
                        Logger.LogDebug($"Properties getting added in Schema, propertyName: {listItem.FieldName}, FieldType: {listItem.FieldType}, FieldLength: {listItem.FieldLength}", Array.Empty<object>());
                        // JObject.Add throws if the same name is added twice, so the property list
                        // must not repeat a column, R_H_ID included.
                        referenceDataSchemaObject.Add(listItem.FieldName, CommonFunctions.TypeToDBType(listItem.FieldType, listItem.FieldLength));
                    }
                    else
                    {
                        Logger.LogError("Schema Column is not valid.", Array.Empty<object>());
                    }
                }
            }
            return referenceDataSchemaObject;
        }
        /// <summary>
        /// Stays Failed, with no Result, unless a latest file matches the teamspace, store and
        /// solution name. Otherwise it builds a runtime type over a per-solution view and returns
        /// OData JSON for it.
        /// </summary>
        private async Task<ServiceResponse<JObject>> GetDataValues(Guid? teamspaceId, Guid storeId, string solutionName, HttpRequestMessage httpRequestMessage)
        {
            Logger.LogDebug(FRConstants.ENTERING, Array.Empty<object>());
            var dataStoreResult = new ServiceResponse<JObject>
            {
                ResponseStatus = ResponseStatus.Failed
            };

            // typeProperties holds the runtime type's property names and CLR types. The four
            // attribute dictionaries hold, per property name, the Column, JsonProperty, Key and
            // JsonIgnore attributes to emit.
            var typeProperties = new Dictionary<string, Type>();
            var customPropertyCollection = new List<Dictionary<string, PropertyCustomAttributeBuilderInfo>>();
            var customColumnPropertyDictionary = new Dictionary<string, PropertyCustomAttributeBuilderInfo>();
            var customJsonPropertyDictionary = new Dictionary<string, PropertyCustomAttributeBuilderInfo>();
            var primaryKeyHolderDictionary = new Dictionary<string, PropertyCustomAttributeBuilderInfo>();
            var jsonIgnoreKeyHolderDictionary = new Dictionary<string, PropertyCustomAttributeBuilderInfo>();


            JObject properties = new JObject();
            #region Code for Local Database Builder Object

            var resultFile = await iFileInfoScriptRepository
                .GetSingle(x => x.TeamspaceId == teamspaceId && x.StoreId == storeId && x.FileName == solutionName && x.IsLatest);
            var builder = new DbModelBuilder();
            if (resultFile != null)
            {
                // The view name is the file name plus the store GUID without hyphens, with all
                // spaces removed. For example, "Rate Table" with store 0a1b-... becomes
                // "RateTable0a1b...".
                string solutionViewName = resultFile.FileName + storeId.ToString().Replace("-", "");
                solutionViewName = solutionViewName.Replace(" ", "");
                // Ordering by MappedTo fixes the order of the view columns and of the type's
                // properties.
                var dataStoreSchemaColumns = resultFile.FR_FileInfo_ReferenceSchemaInfo.OrderBy(x => x.MappedTo);

                if (dataStoreSchemaColumns.Any())
                {
                    foreach (var item in dataStoreSchemaColumns)
                    {
                        // The view definition uses the raw FieldName, while the CLR property may
                        // get a changed name below.
                        properties.Add(item.FieldName, CommonFunctions.TypeToDBType(item.FieldType, item.FieldLength));

                        var replacedValue = item.FieldName;
                        // When Key is true, Value becomes the property name, and Column and
                        // JsonProperty attributes carry the original FieldName. Entity Framework
                        // then reads the original column, and JSON output uses the original name.
                        var isReplaced = ValidateAndModifyFieldName(item.FieldName, typeProperties.Keys.ToList());
                        if (isReplaced.Key)
                        {
                            replacedValue = isReplaced.Value;
                            typeProperties.Add(replacedValue, CommonFunctions.TypetoSystemType(item.FieldType));
                            customColumnPropertyDictionary.Add(replacedValue, GetCustomColumnKeyPropertyBuilder(item.FieldName));
                            customJsonPropertyDictionary.Add(replacedValue, GetCustomJsonKeyPropertyBuilder(item.FieldName));
                        }
                        else
                        {
                            typeProperties.Add(item.FieldName, CommonFunctions.TypetoSystemType(item.FieldType));
                        }

                        // The R_H_ID Key and JsonIgnore descriptors are added only once, on the
                        // first column. With no schema columns, both dictionaries stay empty.
                        if (!primaryKeyHolderDictionary.Any())
                        {
                            primaryKeyHolderDictionary.Add("R_H_ID", GetCustomPropertyBuilder());
                            jsonIgnoreKeyHolderDictionary.Add("R_H_ID", GetCustomJsonIgnorePropertyBuilder());
                        }
                    }
                }

                // The view is created before the type is built, and even when the schema has no
                // columns.
                await iFileInfoScriptRepository.CreateReferenceDataLibraryView(storeId, resultFile.ScriptId, properties, solutionViewName);
                // The four dictionaries are passed to BuildType in this order: column, JSON name,
                // key, JSON ignore.
                customPropertyCollection.Add(customColumnPropertyDictionary);
                customPropertyCollection.Add(customJsonPropertyDictionary);
                customPropertyCollection.Add(primaryKeyHolderDictionary);
                customPropertyCollection.Add(jsonIgnoreKeyHolderDictionary);
                var entityType = DynamicTypeBuilder.Instance.BuildType(solutionViewName, typeProperties, customPropertyCollection, true);

                // The EDM uses the same runtime type, with an entity set named after the view, so
                // query options resolve against its properties.
                var modelBuilder = new ODataConventionModelBuilder();
                var typeConfig = modelBuilder.AddEntityType(entityType);
                modelBuilder.AddEntitySet(solutionViewName, typeConfig);
                IEdmModel edmModel = modelBuilder.GetEdmModel();

                var context = new ODataQueryContext(edmModel, entityType, new Microsoft.AspNet.OData.Routing.ODataPath());

                // Parses $filter, $orderby, $skip, $top, $count and the other options from the
                // request URI against that EDM.
                var oDataQueryOptions = new ODataQueryOptions(context, httpRequestMessage);


                // The entity type is known only at run time, so DbModelBuilder.Entity<T>() and
                // ToTable(string) are called by reflection to map the type onto the view. The
                // Type[] argument selects the single-string ToTable overload.
                MethodInfo entityMethod = builder.GetType().GetMethod("Entity").MakeGenericMethod(entityType);
                object entityTypeConfiguration = entityMethod.Invoke(builder, new object[] { });
                entityTypeConfiguration.GetType().GetMethod("ToTable",
                    BindingFlags.Instance | BindingFlags.Public, null,
                new Type[] { typeof(string) }, null)
                    .Invoke(entityTypeConfiguration, new object[] { solutionViewName });

                var dbContext = iFileInfoScriptRepository.CreateNewDBContext(builder);
                var dbset = dbContext.Set(entityType);


                // This applies every option in the request, paging included, and blocks on .Result
                // until the rows are loaded.
                var task = oDataQueryOptions.ApplyTo(dbset).ToListAsync();
                var ListResult = task.Result;

                // The second ApplyTo argument lists options to ignore. The count query therefore
                // keeps filtering but drops $skip and $top. For example, with 50 matching rows and
                // $top=10, value holds 10 rows and @odata.count is 50.
                var appliedQueryOptions2 = AllowedQueryOptions.Skip | AllowedQueryOptions.Top;
                IQueryable ListQuery = oDataQueryOptions.ApplyTo(dbset, appliedQueryOptions2);

                // Serialisation honours the emitted JsonProperty and JsonIgnore attributes, so
                // renamed fields appear under their original names.
                string json = JsonConvert.SerializeObject(ListResult);
                var jsonObj = new JObject { { "@odata.context", httpRequestMessage.RequestUri } };

                // Count is non-null whenever $count appears in the request. Because a fresh option
                // with value "true" is built, the count is added even for $count=false.
                if (oDataQueryOptions.Count != null)
                {
                    var _queryOptionParser = new ODataQueryOptionParser(context.Model, context.ElementType, context.NavigationSource, new Dictionary<string, string> { { "$count", "true" } });
                    CountQueryOption countOption = new CountQueryOption("true", context, _queryOptionParser);

                    long? ListCount = countOption.GetEntityCount(ListQuery);

                    jsonObj.Add("@odata.count", ListCount);
                }
                jsonObj.Add("value", JArray.Parse(json));

                dataStoreResult.ResponseStatus = ResponseStatus.Ok;
                dataStoreResult.Result = jsonObj;
            }
            #endregion Code for Local Database Builder Object

            Logger.LogDebug(FRConstants.EXITING, Array.Empty<object>());
            return dataStoreResult;
        }

        #region Private Methods
        /// <summary>
        /// Describes a parameterless KeyAttribute for marking the R_H_ID property as the entity
        /// key.
        /// </summary>
        private PropertyCustomAttributeBuilderInfo GetCustomPropertyBuilder()
        {
            Logger.LogDebug(FRConstants.ENTERING, Array.Empty<object>());
            var builderInfo = new PropertyCustomAttributeBuilderInfo(typeof(KeyAttribute))
            {
                AttributeConstructorInfo = typeof(KeyAttribute).GetConstructor(Type.EmptyTypes),
                ConstructorParameters = new object[] { },
                Properties = new PropertyInfo[] { },
                PropertyValues = new object[] { }
            };
            Logger.LogDebug(FRConstants.EXITING, Array.Empty<object>());
            return builderInfo;
        }
        /// <summary>
        /// Describes ColumnAttribute(value), which maps a renamed CLR property back to its original
        /// column name.
        /// </summary>
        private PropertyCustomAttributeBuilderInfo GetCustomColumnKeyPropertyBuilder(string value)
        {
            Logger.LogDebug(FRConstants.ENTERING, Array.Empty<object>());
            var builderInfo = new PropertyCustomAttributeBuilderInfo(typeof(ColumnAttribute))
            {
                AttributeConstructorInfo = typeof(ColumnAttribute).GetConstructor(new[] { typeof(string) }),
                ConstructorParameters = new object[] { value },
                Properties = new PropertyInfo[] { },
                PropertyValues = new object[] { }
            };
            Logger.LogDebug(FRConstants.EXITING, Array.Empty<object>());
            return builderInfo;
        }
        /// <summary>
        /// Describes JsonPropertyAttribute(value), which makes serialisation emit the original
        /// field name.
        /// </summary>
        private PropertyCustomAttributeBuilderInfo GetCustomJsonKeyPropertyBuilder(string value)
        {
            Logger.LogDebug(FRConstants.ENTERING, Array.Empty<object>());
            var builderInfo = new PropertyCustomAttributeBuilderInfo(typeof(JsonPropertyAttribute))
            {
                AttributeConstructorInfo = typeof(JsonPropertyAttribute).GetConstructor(new[] { typeof(string) }),
                ConstructorParameters = new object[] { value },
                Properties = new PropertyInfo[] { },
                PropertyValues = new object[] { }
            };
            Logger.LogDebug(FRConstants.EXITING, Array.Empty<object>());
            return builderInfo;
        }
        /// <summary>
        /// Describes a parameterless JsonIgnoreAttribute, used so R_H_ID is left out of the JSON
        /// rows.
        /// </summary>
        private PropertyCustomAttributeBuilderInfo GetCustomJsonIgnorePropertyBuilder()
        {
            Logger.LogDebug(FRConstants.ENTERING, Array.Empty<object>());
            var builderInfo = new PropertyCustomAttributeBuilderInfo(typeof(JsonIgnoreAttribute))
            {
                AttributeConstructorInfo = typeof(JsonIgnoreAttribute).GetConstructor(Type.EmptyTypes),
                ConstructorParameters = new object[] { },
                Properties = new PropertyInfo[] { },
                PropertyValues = new object[] { }
            };
            Logger.LogDebug(FRConstants.EXITING, Array.Empty<object>());
            return builderInfo;
        }
        /// <summary>
        /// Builds, without saving, a metadata row linked to the blob through FileID. It is marked
        /// latest, gets a new Id and ScriptOrder 1, and is tagged as reference data.
        /// </summary>
        private FR_MetaInfo_ScriptFiles AddScriptMetaInfo(FR_FileBlob_ScriptFiles fR_FileBlob_Script, short version, string title, string description, Guid scriptId, BlobType type)
        {
            Logger.LogDebug(FRConstants.ENTERING);

            var fR_MetaInfo_Script = new FR_MetaInfo_ScriptFiles()
            {
                IsLatest = true,
                Id = Guid.NewGuid(),
                FileID = fR_FileBlob_Script.FileID,
                FileName = title,
                Description = description,
                FR_FileBlob_ScriptFiles = fR_FileBlob_Script,
                Version = version,
                ScriptId = scriptId,
                BlobType = Convert.ToByte(type),
                ScriptOrder = 1,
                DataSource = (byte)ModuleType.ReferenceData
            };
            // Produces <ClientData><ScriptProps>...</ScriptProps></ClientData>, with the title
            // used as the ScriptName.
            fR_MetaInfo_Script.ClientData = new XDocument(
                new XElement("ClientData", XElement.Parse(GetFileInfo(fR_MetaInfo_Script.FileName)))).ToString();
            Logger.LogDebug(FRConstants.EXITING);
            return fR_MetaInfo_Script;
        }
        /// <summary>
        /// Returns ScriptProps XML text with ScriptType "Query", GuiDependency "None", an empty
        /// SheetName and the given ScriptName. The first two element names come from
        /// MetaInfoColumns.
        /// </summary>
        private string GetFileInfo(string fileName)
        {
            Logger.LogDebug(FRConstants.ENTERING);
            XElement ClientData = new XElement("ScriptProps",
                                        new XElement(MetaInfoColumns.ScriptType, "Query"),
                                        new XElement(MetaInfoColumns.GuiDependency, "None"),
                                        new XElement("SheetName", string.Empty),
                                        new XElement("ScriptName", fileName));
            Logger.LogDebug(FRConstants.EXITING);
            return ClientData.ToString();
        }

        /// <summary>
        /// Only builds the blob entity with a new FileID. Saving it is left to the caller.
        /// </summary>
        private FR_FileBlob_ScriptFiles AddScriptBlob(byte[] File)
        {
            Logger.LogDebug("EnteringAddScriptBlob");

            var scriptFileBlob = new FR_FileBlob_ScriptFiles
            {
                FileID = Guid.NewGuid(),
                FileContent = File
            };

            Logger.LogDebug(FRConstants.EXITING);
            return scriptFileBlob;
        }
        /// <summary>
        /// Sets Runnable to true. RunnerRequired is false for an empty workflow or "No Data Review
        /// Process" (case-insensitive) and true otherwise. Autorun is set to true only for an
        /// exact, case-sensitive "Reviewer/Creator" and is never cleared here. The scriptFile is
        /// then passed to the repository's Update.
        /// </summary>
        private void UpdateScriptInfoForSelectedWorkflow(string workflowType, string autoRunType, FR_FileInfo_ScriptFiles scriptFile)
        {
            Logger.LogDebug(FRConstants.ENTERING);
            scriptFile.Runnable = true;
            Logger.LogDebug($"Workflow type " + workflowType + " of Solution");
            if (string.IsNullOrEmpty(workflowType) || workflowType.Equals("No Data Review Process", StringComparison.OrdinalIgnoreCase))
            {
                scriptFile.RunnerRequired = false;
            }
            else
            {
                scriptFile.RunnerRequired = true;
            }
            if (autoRunType != null && autoRunType.Equals("Reviewer/Creator"))
            {
                scriptFile.Autorun = true;
            }
            // The same workflow text is stored as both the process value and its display name.
            scriptFile.DataReviewProcess = workflowType;
            scriptFile.DataReviewProcessName = workflowType;
            iFileInfoScriptRepository.Update(scriptFile);

            Logger.LogDebug(FRConstants.EXITING);
        }

        /// <summary>
        /// Only builds a data template blob with a new FileID around the given bytes.
        /// </summary>
        private FR_FileBlob_DataTemplates AddDataTemplateBlob(byte[] File)
        {
            Logger.LogDebug(FRConstants.ENTERING);
            Logger.LogDebug("Entering ");
            var dataTemplateFileBlob = new FR_FileBlob_DataTemplates
            {
                FileID = Guid.NewGuid(),
                FileContent = File
            };

            Logger.LogDebug(FRConstants.EXITING);
            return dataTemplateFileBlob;
        }
        #endregion
    }
}
