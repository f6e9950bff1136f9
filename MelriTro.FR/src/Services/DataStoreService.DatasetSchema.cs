/*
 * Manages solution datasets: it builds a dataset entity with its column rows, deletes and updates
 * datasets, reads their column metadata, and returns their rows as an OData-style JSON result.
 * Lookups are scoped to the caller through the shared finxContext. Every lookup filters by
 * teamspace, and most also filter by tenant. Persistence goes through iSolutionDatasetRepository
 * and iFileInfoScriptRepository. UpdateSolutionDatasetSchema reuses AddSolutionDatasetInfo to
 * build the replacement columns. GetDataValuesDatasetSchemaAsync passes the current teamspace to a
 * private method. That method creates a database view over the dataset, builds a runtime entity
 * type matching its columns and applies the request's OData query options to it.
 */
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using Microsoft.Extensions.Logging;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.FR.Services
{
    public partial class DataStoreService : IDataStoreService
    {
        /// <summary>
        /// Builds an unsaved FR_SolutionDataset in memory from the posted schema, with a fresh
        /// DatasetId, State 1 and the solution-dataset library type. The nullable ids on the
        /// context are read with .Value, so a missing tenant, teamspace or user throws
        /// InvalidOperationException here.
        /// </summary>
        private FR_SolutionDataset AddSolutionDatasetInfo(FinxContext context, SolutionDatasetPost solutionDSSchema, Guid libraryId)
        {
            Logger.LogDebug("Entering");

            FR_SolutionDataset solDsDataSet = null;

            //Here new UID is created and Datasetname is from UI
            //LibraryId is from URL
            solDsDataSet = new FR_SolutionDataset
            {
                TeamspaceId = context.TeamspaceId.Value,
                TenantId = context.TenantId.Value,
                CreatedBy = context.LoggedInUserId.Value,
                CreatedDate = DateTime.UtcNow,
                ModifiedDate = DateTime.UtcNow,
                Name = solutionDSSchema.Name,
                Description = solutionDSSchema.Description,
                State = 1,
                Type = (int)Convert.ToByte(LibraryType.SolutionDataset),
                LibraryId = libraryId,
                DatasetId = Guid.NewGuid(),
                FR_FileInfo_ReferenceSchemaInfo = new List<FR_FileInfo_ReferenceSchemaInfo>()
            };
           
            // Any() throws ArgumentNullException if SolutionDatasetSchema is null. An empty list
            // yields a dataset with an empty column collection.
            if (solutionDSSchema.SolutionDatasetSchema.Any())
            {
                // Each posted column becomes one schema row with its own new Id and ScriptId set
                // to the new DatasetId. IsVisible and IsReadOnly are read with .Value, so a column
                // that leaves either unset throws.
                foreach (var dataSoruceSchemaColumn in solutionDSSchema.SolutionDatasetSchema)
                {
                    //Creates new columns to the SolutionDataStore schema to be created
                    FR_FileInfo_ReferenceSchemaInfo schemaRef = new FR_FileInfo_ReferenceSchemaInfo()
                    {
                        ScriptId = solDsDataSet.DatasetId,
                        Id = Guid.NewGuid(),
                        CreatedDate = DateTime.UtcNow,
                        CreatedBy = solDsDataSet.CreatedBy,
                        ModifiedDate = DateTime.UtcNow,
                        FieldName = dataSoruceSchemaColumn.FieldName,
                        FieldType = dataSoruceSchemaColumn.FieldType,
                        FieldLength = dataSoruceSchemaColumn.FieldLength,
                        FieldDescription = dataSoruceSchemaColumn.FieldDescription,
                        AllowNulls = dataSoruceSchemaColumn.AllowNulls,
                        IsVisible = dataSoruceSchemaColumn.IsVisible.Value,
                        IsReadOnly = dataSoruceSchemaColumn.IsReadOnly.Value
                    };

                   solDsDataSet.FR_FileInfo_ReferenceSchemaInfo.Add(schemaRef);
                }
            }

            Logger.LogDebug("Exiting");

            return solDsDataSet;
        }

     

        /// <summary>
        /// Deletes a Solution Dataset.
        /// </summary>
        /// <param name="DataSetId">Id of the dataset.</param>
        /// <returns>Response from management service.</returns>
        public async Task<ServiceResponse<bool>> DeleteSolutionDatasetAsync(Guid DataSetId)
        {

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();

            try
            {

                // This first query only decides whether the dataset exists for the caller's tenant
                // and teamspace. If it finds no rows, the method returns early with
                // DOESNOT_EXISTS.
                List<FR_SolutionDataset> resultFile = iSolutionDatasetRepository.Get(x => x.TenantId == finxContext.TenantId && x.DatasetId == DataSetId && x.TeamspaceId == finxContext.TeamspaceId)
                 .ToList();

                if (resultFile != null && resultFile.Any())
                {
                    var SolDataSetSchema = iSolutionDatasetRepository.Get(x => x.DatasetId == DataSetId && x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId)
                                    .FirstOrDefault();

                    if (SolDataSetSchema != null)
                    {
                        // The delete is keyed on DatasetId, so only the requested dataset in the
                        // caller's tenant and teamspace is removed.
                        await iSolutionDatasetRepository.DeleteAsync(x => x.TenantId == finxContext.TenantId && x.DatasetId == SolDataSetSchema.DatasetId && x.TeamspaceId == finxContext.TeamspaceId);
                    }

                }
                else
                {
                    
                    // The not-found result carries an error code and Result false. It is returned
                    // without calling SaveChangesAsync.
                    serviceResponse.ResponseStatus = ResponseStatus.DOESNOT_EXISTS;
                    serviceResponse.AddError("ReferenceData_Details_Mismatch", "ReferenceData_Details_Mismatch");
                    serviceResponse.Result = false;
                    return serviceResponse;
                }

                // SUCCESS and true are set only after the save completes. An exception here goes
                // to the catch block instead.
                await iSolutionDatasetRepository.SaveChangesAsync();
                serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
                serviceResponse.Result = true;

            }
            catch (Exception exception)
            {
                // The response is filled in and the error logged, but the exception is then
                // rethrown, so the caller gets the exception rather than this response.
                serviceResponse.ResponseStatus = ResponseStatus.GENERAL_EXCEPTION;
                serviceResponse.Result = false;
                serviceResponse.Errors.Add(new ErrorModel { Message = exception.Message });
                Logger.LogError("Exception occured while deleting the solution Dataset schema: ", exception.ToString());
                throw;
            }

            Logger.LogDebug("Exiting");

            return serviceResponse;
        }


        /// <summary>
        /// Updates an existing solution dataset.
        /// </summary>
        /// <param name="updateSolutionDatasetSchema">solution dataset schema details.</param>
        /// <param name="name">Existing solution dataset name.</param>
        /// <param name="libraryId">Id of the library holding the dataset.</param>
        /// <returns>Response from management service.</returns>
        public async Task<ServiceResponse<bool>> UpdateSolutionDatasetSchema(SolutionDatasetPut updateSolutionDatasetSchema, string name, Guid libraryId)
        {
            Logger.LogDebug("Entering");

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();

            try
            {
                // This placeholder status is always overwritten, by SUCCESS or NOT_FOUND on the
                // normal paths and by GENERAL_EXCEPTION in the catch.
                serviceResponse.ResponseStatus = ResponseStatus.DOESNOT_EXISTS;
                FR_SolutionDataset solDataset = null;

                //Check if DataSource with given name is present, only then updation is done
                ICollection<FR_SolutionDataset> solutionCollection = await iSolutionDatasetRepository.GetAllAsync(x => x.TeamspaceId == finxContext.TeamspaceId && x.TenantId == finxContext.TenantId && x.LibraryId == libraryId && x.Name == name);

                // The dataset is matched by its current name within the given library, tenant and
                // teamspace, not by id.
                if (solutionCollection != null && solutionCollection.Any())
                {
                    // The PUT payload is copied into a POST model so AddSolutionDatasetInfo can
                    // build the new column rows. Only the name, description, modified date and
                    // column list taken from that result are used later; its new DatasetId and
                    // creation fields are not copied onto the stored entity.
                    SolutionDatasetPost newSolDSPost = new SolutionDatasetPost
                    {
                        Name = updateSolutionDatasetSchema.Name,
                        Description = updateSolutionDatasetSchema.Description,
                        ModifiedBy = updateSolutionDatasetSchema.ModifiedBy,
                        ModifiedDate = DateTime.UtcNow,
                        SolutionDatasetSchema = updateSolutionDatasetSchema.SolutionDatasetSchema
                    };

                    updateSolutionDatasetSchema.ModifiedBy = finxContext.LoggedInUserId.Value;
                    updateSolutionDatasetSchema.ModifiedDate = DateTime.UtcNow;

                    //Parse the Request model to data model.
                    solDataset = AddSolutionDatasetInfo(finxContext, newSolDSPost, libraryId);

                    //Deletes the fields from dataset datastore schema before updating the schema
                    await iSolutionDatasetRepository.DeleteFieldsAsync(x => x.TenantId == finxContext.TenantId && x.Name == name && x.LibraryId == libraryId && x.TeamspaceId == finxContext.TeamspaceId); ;

                    //This make sure that changes are made to the same object in the dbcontext of UpdateSolutionDataset scope, this will prevent id duplication errors
                    FR_SolutionDataset schema_obj = solutionCollection.SingleOrDefault();
                    // SingleOrDefault throws InvalidOperationException if more than one dataset
                    // matched the name. The collection is non-empty at this point, so schema_obj
                    // is not null.
                    schema_obj.Name = solDataset.Name;
                    schema_obj.Description = solDataset.Description;
                    schema_obj.ModifiedBy = finxContext.LoggedInUserId.Value;
                    schema_obj.ModifiedDate = solDataset.ModifiedDate;
                    // The whole column collection is replaced with the newly built rows, each
                    // carrying a fresh Id. The old field rows were removed by DeleteFieldsAsync
                    // just above.
                    schema_obj.FR_FileInfo_ReferenceSchemaInfo = solDataset.FR_FileInfo_ReferenceSchemaInfo;
                    //Update the dataset.
                    iSolutionDatasetRepository.Update(schema_obj);
                    //Save the changes.
                    iSolutionDatasetRepository.SaveChanges();
                    // SUCCESS is set only after the synchronous SaveChanges returns.
                    serviceResponse.Result = true;
                    serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
                }
                //Invalid request.
                else
                {
                    // A missing dataset gives NOT_FOUND with no error entry added, unlike the
                    // delete path.
                    serviceResponse.ResponseStatus = ResponseStatus.NOT_FOUND;
                    serviceResponse.Result = false;
                    Logger.LogError("Solution_NOT_FOUND", string.Format("Solution {0} does not exists", name));
                    return serviceResponse;
                }

            }
            catch (Exception exception)
            {
                serviceResponse.ResponseStatus = ResponseStatus.GENERAL_EXCEPTION;
                serviceResponse.Result = false;
                serviceResponse.Errors.Add(new ErrorModel { Message = exception.Message });
                Logger.LogError("Exception occured while updating the solution Dataset schema: ", exception.ToString());
                throw;
            }

            Logger.LogDebug("Exiting");

            return serviceResponse;

        }

        /// <summary>
        /// Gets the solution dataset metadata.
        /// </summary>
        /// <returns>Schema columns of the solution dataset</returns>
        public ServiceResponse<List<DataSourceSchemaColumns>> GetSolutionDatasetMetadata(string teamspaceName, string libraryName, string solutionDSName)
        {
            Logger.LogDebug("Entering");

            // INVALID_INPUT is the starting status. Both branches below replace it, with SUCCESS
            // or NOT_FOUND.
            var output = new ServiceResponse<List<DataSourceSchemaColumns>>() { ResponseStatus = ResponseStatus.INVALID_INPUT };

            // Unlike the other lookups in this class, this one goes by teamspace, library and
            // dataset names rather than by ids.
            var solutionDataset = iSolutionDatasetRepository.GetSolutionDatasetMetadata(teamspaceName, libraryName, solutionDSName);

            if (solutionDataset != null)
            {
                Logger.LogInformation("Solution Dataset found");
                List<DataSourceSchemaColumns> solutionDsSchema = new List<DataSourceSchemaColumns>();

                // The column rows are converted by GetReferenceSchemaColumnsFromSolution with
                // false as the second argument. GetDatasetFieldDetails makes the same call with
                // true.
                solutionDsSchema.AddRange(GetReferenceSchemaColumnsFromSolution(solutionDataset.FR_FileInfo_ReferenceSchemaInfo,false));

                output.ResponseStatus = ResponseStatus.SUCCESS;
                output.Result = solutionDsSchema;
            }
            else
            {
                output.ResponseStatus = ResponseStatus.NOT_FOUND;
                Logger.LogError("Solution_NOT_FOUND", string.Format("Solution {0} does not exists", solutionDSName));
            }

            Logger.LogDebug("Exiting");

            return output;
        }

        /// <summary>
        /// Get the schema details of the dataset.
        /// </summary>
        /// <param name="name">Name of the dataset.</param>
        /// <param name="libraryId">Id of the library holding the dataset.</param>
        /// <returns>Dataset schema information.</returns>
        public async Task<ServiceResponse<GetSchemaPost>> GetDatasetFieldDetails(string name, Guid libraryId)
        {
            Logger.LogDebug("Entering");

            ServiceResponse<GetSchemaPost> serviceResponse = new ServiceResponse<GetSchemaPost>();


            // The lookup uses name, library and the current teamspace. A null result leads to
            // NOT_FOUND with a matching error entry.
            FR_SolutionDataset resultFile = await iSolutionDatasetRepository.GetSingle(x => x.Name == name && x.LibraryId == libraryId && x.TeamspaceId == finxContext.TeamspaceId);

            if (resultFile != null)
            {
                // The response exposes the stored DatasetId as id, alongside the name, description
                // and converted columns.
                GetSchemaPost getSchemaPost = new GetSchemaPost()
                {

                    id = resultFile.DatasetId,
                    Name = resultFile.Name,
                    Description = resultFile.Description,
                    DataStoreSchemaColumns = new List<DataSourceSchemaColumns>()
                };

                getSchemaPost.DataStoreSchemaColumns.AddRange(GetReferenceSchemaColumnsFromSolution(resultFile.FR_FileInfo_ReferenceSchemaInfo,true));
                serviceResponse.Result = getSchemaPost;
                serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
            }
            else
            {
                Logger.LogError("Solution_NOT_FOUND", string.Format("Solution {0} does not exists", name));
                serviceResponse.AddError("Solution_NOT_FOUND", string.Format("Solution {0} does not exists", name));
                serviceResponse.ResponseStatus = ResponseStatus.NOT_FOUND;
            }

            Logger.LogDebug("Exiting");

            return serviceResponse;
        }

        /// <summary>
        /// The response set here is replaced by the private method's result, so the actual status
        /// comes from that call.
        /// </summary>
        public async Task<ServiceResponse<JObject>> GetDataValuesDatasetSchemaAsync(Guid LibraryId, string solutionDatasetSchemaName, HttpRequestMessage httpRequestMessage)
        {
            Logger.LogDebug("Entering");

            ServiceResponse<JObject> serviceResponse = new ServiceResponse<JObject>
            {
                ResponseStatus = ResponseStatus.DOESNOT_EXISTS
            };

            //Get the value for Teamspace
            serviceResponse = await GetDataValuesDatasetSchema(finxContext.TeamspaceId, LibraryId, solutionDatasetSchemaName, httpRequestMessage);

            Logger.LogDebug("Exiting");

            return serviceResponse;
        }


        private async Task<ServiceResponse<JObject>> GetDataValuesDatasetSchema(Guid? teamspaceId, Guid storeId, string solutionDatasetSchemaName, HttpRequestMessage httpRequestMessage)
        {
            Logger.LogDebug("Entering");

            ServiceResponse<JObject> serviceResponse = new ServiceResponse<JObject>
            {
                ResponseStatus = ResponseStatus.DOESNOT_EXISTS
            };

            // typeProperties maps each property name of the runtime type to its CLR type. The four
            // attribute dictionaries below are keyed by those same property names.
            Dictionary<string, Type> typeProperties = new Dictionary<string, Type>();
            List<Dictionary<string, PropertyCustomAttributeBuilderInfo>> customPropertyCollection = new List<Dictionary<string, PropertyCustomAttributeBuilderInfo>>();
            Dictionary<string, PropertyCustomAttributeBuilderInfo> customColumnPropertyDictionary = new Dictionary<string, PropertyCustomAttributeBuilderInfo>();
            Dictionary<string, PropertyCustomAttributeBuilderInfo> customJsonPropertyDictionary = new Dictionary<string, PropertyCustomAttributeBuilderInfo>();
            Dictionary<string, PropertyCustomAttributeBuilderInfo> primaryKeyHolderDictionary = new Dictionary<string, PropertyCustomAttributeBuilderInfo>();
            Dictionary<string, PropertyCustomAttributeBuilderInfo> jsonIgnoreKeyHolderDictionary = new Dictionary<string, PropertyCustomAttributeBuilderInfo>();
            JObject properties = new JObject();

            //Get the value for Teamspaces
            var solutionDataset = await iSolutionDatasetRepository.GetSingle(x => x.TeamspaceId == teamspaceId && x.LibraryId == storeId && x.Name == solutionDatasetSchemaName);
            // This is an EF code-first model builder. It is populated through reflection only when
            // the dataset exists.
            DbModelBuilder modelBuilder = new DbModelBuilder(DbModelBuilderVersion.Latest);
            // As an example, a dataset named "Q1 Sales" gives "Q1Sales" followed by the 32 hex
            // digits of storeId. The same name is used for the view, the runtime type, the OData
            // entity set and the EF table mapping.
            if (solutionDataset != null)
            {

                //Remove the '-' from the ViewName
                string solutionViewName = solutionDataset.Name + storeId.ToString().Replace("-", "");

                //To remove any spaces in view names
                solutionViewName =  solutionViewName.Replace(" ", "");


                // Columns are ordered by MappedTo, so the view definition and the runtime
                // properties follow that order.
                var dataStoreSchemaColumns = solutionDataset.FR_FileInfo_ReferenceSchemaInfo.OrderBy(x => x.MappedTo);

                if (dataStoreSchemaColumns.Any())
                {
                    foreach (var dataStoreField in dataStoreSchemaColumns)
                    {
                        //Add the field with its database type
                        properties.Add(dataStoreField.FieldName, CommonFunctions.TypeToDBType(dataStoreField.FieldType, dataStoreField.FieldLength));

                        string replacedValue = dataStoreField.FieldName;
                        // The names already used as properties are passed in. When the helper
                        // returns true, its replacement name becomes the property name and the
                        // original FieldName goes to the column and JSON attribute builders.
                        KeyValuePair<bool,string> valueForTheProperty = ValidateAndModifyFieldName(dataStoreField.FieldName, typeProperties.Keys.ToList());

                        if (valueForTheProperty.Key)
                        {
                            replacedValue = valueForTheProperty.Value;
                            typeProperties.Add(replacedValue, CommonFunctions.TypetoSystemType(dataStoreField.FieldType));
                            customColumnPropertyDictionary.Add(replacedValue, GetCustomColumnKeyPropertyBuilder(dataStoreField.FieldName));
                            customJsonPropertyDictionary.Add(replacedValue, GetCustomJsonKeyPropertyBuilder(dataStoreField.FieldName));
                        }
                        else
                        {
                            // Dictionary.Add throws ArgumentException if this name is already a
                            // key.
                            typeProperties.Add(dataStoreField.FieldName, CommonFunctions.TypetoSystemType(dataStoreField.FieldType));
                        }

                        // R_H_ID is registered once, while the first field is processed, for both
                        // the key attribute and the JSON-ignore attribute. A dataset with no
                        // fields leaves both dictionaries empty.
                        if (!primaryKeyHolderDictionary.Any())
                        {
                            primaryKeyHolderDictionary.Add("R_H_ID", GetCustomPropertyBuilder());
                            jsonIgnoreKeyHolderDictionary.Add("R_H_ID", GetCustomJsonIgnorePropertyBuilder());
                        }

                    }
                }

                //Create the view over the dataset in the database
                await this.iFileInfoScriptRepository.CreateReferenceDataLibraryView(storeId, solutionDataset.DatasetId, properties, solutionViewName);
                // The four dictionaries are passed to BuildType in this fixed order: column, JSON,
                // key, JSON-ignore.
                customPropertyCollection.Add(customColumnPropertyDictionary);
                customPropertyCollection.Add(customJsonPropertyDictionary);
                customPropertyCollection.Add(primaryKeyHolderDictionary);
                customPropertyCollection.Add(jsonIgnoreKeyHolderDictionary);

                var entityType = DynamicTypeBuilder.Instance.BuildType(solutionViewName, typeProperties, customPropertyCollection, true);

                var modelbuild = new ODataConventionModelBuilder();
                EntityTypeConfiguration typeConfig = modelbuild.AddEntityType(entityType);
                modelbuild.AddEntitySet(solutionViewName, typeConfig);

                var edmModel = modelbuild.GetEdmModel();
                // The OData query context is built on the runtime type, so $filter, $orderby and
                // similar options are parsed against the dataset's columns.
                var context = new ODataQueryContext(edmModel, entityType, new Microsoft.AspNet.OData.Routing.ODataPath());
                var queryOptions = new ODataQueryOptions(context, httpRequestMessage);


                // DbModelBuilder.Entity<T>() is generic and the type exists only at runtime, so it
                // is bound with MakeGenericMethod and invoked by reflection. ToTable(string) is
                // then located the same way.
                MethodInfo entityMethod = modelBuilder.GetType().GetMethod("Entity").MakeGenericMethod(entityType);
                object entityTypeConfiguration = entityMethod.Invoke(modelBuilder, new object[] { });

                //Without Paramater
                entityTypeConfiguration.GetType()
                         .GetMethod("ToTable", BindingFlags.Public | BindingFlags.Instance,
                                               null, new[] { typeof(string) }, null)
                         .Invoke(entityTypeConfiguration, new object[] { solutionViewName });


                //To create DBContext from scratch
                DbContext dbContext = this.iFileInfoScriptRepository.CreateNewDBContext(modelBuilder);
                // The non-generic DbSet reads from the view named in ToTable, through a DbContext
                // created from this model.
                IQueryable dbset = dbContext.Set(entityType);

                //Block for Creation of plain List and values
                var ListResult = queryOptions.ApplyTo(dbset).ToListAsync().Result;
                // None is zero, so XOR-ing in Top and Skip gives Top|Skip. This value is the set
                // of options to ignore, so ListQuery applies everything except paging.
                var appliedQueryOptions2 = AllowedQueryOptions.None ^ AllowedQueryOptions.Top ^ AllowedQueryOptions.Skip;
                var ListQuery = queryOptions.ApplyTo(dbset, appliedQueryOptions2);
                //to show Value JSON
                string json = JsonConvert.SerializeObject(ListResult);

                var jsonObj = new JObject { { "@odata.context", httpRequestMessage.RequestUri } };
                //For $count query implementation
                if (queryOptions.Count != null)
                {
                    // A parser holding only $count=true gives a CountQueryOption tied to the same
                    // context. That option counts ListQuery, which has no paging applied.
                    var _queryOptionParser = new ODataQueryOptionParser
                        (context.Model, context.ElementType, context.NavigationSource, new Dictionary<string, string> { { "$count", "true" } });
                    var countOption = new CountQueryOption("true", context, _queryOptionParser);
                    var ListCount = countOption.GetEntityCount(ListQuery);
                    // If $filter matches 250 rows and $top=10, then value holds 10 rows and
                    // @odata.count is 250.
                    jsonObj.Add("@odata.count", ListCount);// Add entity count if the $count option is requested
                }
                // The rows are serialised to a string and parsed back into a JArray so they can
                // sit inside the JObject result.
                jsonObj.Add("value", JArray.Parse(json));
                serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
                serviceResponse.Result = jsonObj;
            }

            Logger.LogDebug("Exiting");

            return serviceResponse;
        }

    }
}
