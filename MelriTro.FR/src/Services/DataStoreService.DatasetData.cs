/*
 * Reads and writes the rows of a solution dataset for the current tenant and teamspace, which come
 * from finxContext. Listing maps repository entities straight to lightweight schema objects.
 * Reading runs a stored procedure to get the dataset's schema rows, builds a column selection, has
 * the file-info script repository produce a query, and returns the resulting table. Saving checks
 * the JSON records against the dataset's schema, stamps each record with a running row index, and
 * sends all rows to a stored procedure as one table-valued parameter. Each path opens its own
 * SqlConnection and disposes it in a finally block.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Models.IS;
using System.Linq;
using System.Data.Entity;

namespace MelriTro.FR.Services
{
    public partial class DataStoreService : IDataStoreService
    {
        #region API
        /// <summary>
        /// Gets the Solution list from database
        /// </summary>
        public async Task<MelriTro.SharedInfra.ServiceResponse<List<GetSchemaPost>>> GetMasterSchemaListing(Guid? TeamspaceId)
        {
            Logger.LogDebug("Entering");
            var serviceResponse = new MelriTro.SharedInfra.ServiceResponse<List<GetSchemaPost>>();
            List<GetSchemaPost> schemaListing = new List<GetSchemaPost>();
            // The filter uses the tenant and teamspace held in finxContext for the current
            // request, not the method argument.
            ICollection<FR_SolutionDataset> lst_Schemas = await iSolutionDatasetRepository.GetAllAsync(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId);
            // A non-null but empty collection still counts as success and yields an empty list.
            if (lst_Schemas != null)
            {
                foreach (FR_SolutionDataset item in lst_Schemas)
                {
                    GetSchemaPost schema_obj = new GetSchemaPost();
                    schema_obj.id = item.DatasetId;
                    schema_obj.Name = item.Name;
                    schema_obj.Description = item.Description;
                    schemaListing.Add(schema_obj);
                }
                serviceResponse.Result = schemaListing;
                serviceResponse.ResponseStatus = SharedInfra.ResponseStatus.Success;
            }
            else
            {
                // Reached only when the repository returns null; the error code is recorded on the
                // response and the status becomes BadRequest.
                Logger.LogError( "Solution_NOT_FOUND", string.Format("Solution {0} does not exists"));
                serviceResponse.AddError("Solution_NOT_FOUND", string.Format("Solution {0} does not exists"));
                serviceResponse.ResponseStatus = SharedInfra.ResponseStatus.BadRequest;
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Copies schema info into DataSourceSchemaColumns sorted by MappedTo. When
        /// onlyVisibleColumns is false, every column is copied; when it is true, only those with
        /// IsVisible set are kept.
        /// </summary>
        private List<DataSourceSchemaColumns> GetReferenceSchemaColumnsFromSolution(ICollection<FR_FileInfo_ReferenceSchemaInfo> referenceSchemaCollection, bool onlyVisibleColumns)
        {
            List<DataSourceSchemaColumns> schemaColumns = new List<DataSourceSchemaColumns>();
            foreach (var column in referenceSchemaCollection.OrderBy(x => x.MappedTo))
            {
                // Equivalent to "not filtering, or the column is visible".
                if ((onlyVisibleColumns && column.IsVisible) || !onlyVisibleColumns)
                {
                    DataSourceSchemaColumns item = new DataSourceSchemaColumns { FieldName = column.FieldName, FieldType = column.FieldType, FieldLength = column.FieldLength, AllowNulls = column.AllowNulls, MappedTo = column.MappedTo, FieldFormula = column.FieldFormula, IsReadOnly = column.IsReadOnly, IsVisible = column.IsVisible, CalculatedColumn = column.CalculatedColumn };
                    schemaColumns.Add(item);
                }
            }
            return schemaColumns;
        }
        //To get solution dataset data
        public async Task<ServiceResponse<OutputReferenceDataModel>> GetSolutionDatasetData(Guid libraryId, string datasetName, ReferenceSchemaDataModel solutionDS)
        {
            // The response starts as EmptyResponse and becomes Success only when
            // GetDataFromDataset returns without throwing.
            Logger.LogDebug("Entering");
            ServiceResponse<OutputReferenceDataModel> serviceResponse = new ServiceResponse<OutputReferenceDataModel>() { ResponseStatus = SharedInfra.ResponseStatus.EmptyResponse };
            OutputReferenceDataModel outputModel ;
            try { 
            outputModel = GetDataFromDataset(libraryId, datasetName, solutionDS);
            // UniqueName is copied from the caller's model, or left null when that model or its
            // UniqueName is null.
            outputModel.UniqueName = (solutionDS == null || solutionDS.UniqueName == null) ? null : solutionDS.UniqueName;
            }
            catch (Exception ex)
            {
                serviceResponse.ResponseStatus = SharedInfra.ResponseStatus.Failure;
                serviceResponse.Errors.Add(new ErrorModel() { Message = ex.Message });
                Logger.LogError("Exception occured while fetching Reference Data: ", ex.ToString());
                Logger.LogDebug("ExitingGetReferenceData");
                // The exception is rethrown after logging, so callers see the exception and not
                // the Failure response built above.
                throw;
            }
            serviceResponse.ResponseStatus = SharedInfra.ResponseStatus.Success;
            serviceResponse.Result = outputModel;
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// filterQuery is passed unchanged to the query builder, and the empty default means no
        /// extra filter. inputDataModel may be null; it is created on demand once a schema table
        /// with a FieldName column is found.
        /// </summary>
        private OutputReferenceDataModel GetDataFromDataset(Guid libraryId, string datasetName, ReferenceSchemaDataModel inputDataModel, string filterQuery = "")
        {
            Logger.LogDebug("Entering");
            OutputReferenceDataModel ReferenceDataResult = new OutputReferenceDataModel();

            // The same open connection serves both the schema procedure and the data query, and
            // the finally block at the end releases it.
            SqlConnection connection = new SqlConnection(sqlManager.ConnectionString);
            try
            {
            connection.Open();
            List<SqlParameter> parameters = new List<SqlParameter>()
            {
                sqlManager.CreateParameter("@tenantId", finxContext.TenantId, DbType.Guid),
                sqlManager.CreateParameter("@teamspaceId", finxContext.TeamspaceId, DbType.Guid),
                sqlManager.CreateParameter("@libraryId", libraryId, DbType.Guid),
                sqlManager.CreateParameter("@fileName", datasetName, DbType.String),
            };

            // Looks up schema rows by tenant, teamspace, library and dataset name. Each row is
            // expected to carry DatasetId, CalculatedColumn, FieldName and FieldFormula.
            var dataset = sqlManager.GetDataSet("GetSolutionDatasetInfoBySolutionName", CommandType.StoredProcedure, connection, parameters.ToArray());

            Guid solutionScriptId = new Guid();
            JObject schemaColumns = new JObject();
            Dictionary<string, string> FormulaDictionary = new Dictionary<string, string>();
            bool containsFormulaColumns = false;

            // All result tables are scanned. solutionScriptId is overwritten on every row, so it
            // ends up holding the DatasetId of the last row read.
            for (int i = 0; i < dataset.Tables.Count; i++)
            {
                DataTable schemaTable = dataset.Tables[i];

                for (int j = 0; j < schemaTable.Rows.Count; j++)
                {
                    // Only rows whose CalculatedColumn is non-null and true are collected into
                    // FormulaDictionary.
                    solutionScriptId = new Guid(schemaTable.Rows[j]["DatasetId"].ToString());
                    if (schemaTable.Rows[j]["CalculatedColumn"] != DBNull.Value)
                    {
                        if (Convert.ToBoolean(schemaTable.Rows[j]["CalculatedColumn"]))
                        {
                            containsFormulaColumns = true;
                            // Dictionary.Add throws on a repeated field name, so two calculated
                            // rows with the same FieldName abort the read.
                            FormulaDictionary.Add(schemaTable.Rows[j]["FieldName"].ToString(), schemaTable.Rows[j]["FieldFormula"].ToString());
                        }
                    }
                }

                // Only a table with a FieldName column defines the selection. A later such table
                // replaces the schemaColumns built from an earlier one.
                if (schemaTable.Columns.Contains("FieldName"))
                {
                    if (inputDataModel == null)
                    {
                        inputDataModel = new ReferenceSchemaDataModel();
                    }
                    // When the caller gave no Properties, every field in the schema table is
                    // selected, in row order.
                    if (inputDataModel.Properties == null)
                    {
                        inputDataModel.Properties = new List<string>();
                        for (int j = 0; j < schemaTable.Rows.Count; j++)
                        {
                            inputDataModel.Properties.Add(schemaTable.Rows[j]["FieldName"].ToString());
                        }
                    }

                    // The JObject built here decides which columns the query selects. Its property
                    // names also set the column order of the returned table.
                    schemaColumns = GetReferenceDataSchemaColumns(schemaTable, inputDataModel.Properties);
                }
            }

            ReferenceDataResult.SolutionName = inputDataModel.SolutionName;
            ReferenceDataResult.TeamspaceName = inputDataModel.TeamspaceName;
            ReferenceDataResult.LibraryName = inputDataModel.LibraryName;

            // With no selectable columns, no data query runs and SolutionData stays unset.
            if (schemaColumns.HasValues)
            {
                // The repository builds the SQL text from the library, the dataset id found above,
                // the chosen columns and the solution name.
                var finalQuery = iFileInfoScriptRepository.SelectReferenceDataLibraryQuery(libraryId, solutionScriptId, schemaColumns, inputDataModel.SolutionName, filterQuery);
                Logger.LogInformation("Query to fetch Reference data : Query: " + finalQuery);
                // ToTable(false, names) keeps only the columns named in schemaColumns, in that
                // order, and does not remove duplicate rows.
                var table = sqlManager.GetDataTable(finalQuery, CommandType.Text, connection).AsDataView().ToTable(false, schemaColumns.Properties().Select(p => p.Name).ToArray());

                if (containsFormulaColumns)
                {
                    FormulaEvaluateModel formulaEvaluateModel = new FormulaEvaluateModel { FieldNames = table, Formula = FormulaDictionary };
                    ReferenceDataResult.SolutionData = table;
                }
                else
                {
                    ReferenceDataResult.SolutionData = table;
                }

            }
            else
            {
                // The requested names are joined with a leading space each, for example Properties
                // A and B give " A B".
                string colNames = string.Empty;
                foreach (string colName in inputDataModel.Properties)
                {
                    colNames = colNames + " " + colName;
                }
                Logger.LogError("Solution_Columns_Not_Found", string.Format("Solution columns {0} does not exists for the solution", (colNames)));
            }

            Logger.LogDebug("Exiting");
            return ReferenceDataResult;
            }
            finally
            {
                // Runs on both return and exception paths, so the connection opened above is
                // always disposed.
                connection.Dispose();
            }

        }
        /// <summary>
        /// Saving dataset data
        /// </summary>
        public async Task<ServiceResponse<bool>> SaveDatasetData(Guid libraryId, string datasetName, JArray data)
        {
            // Validation failures return early with Result false and leave the database untouched,
            // because the insert runs only after every record has passed.
            Logger.LogDebug("Entering");
            var isCalculatedColumnFound = false;
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>() { ResponseStatus = SharedInfra.ResponseStatus.EmptyResponse, Result = false };

            try
            {

                // The DataTable's column layout must match the 11 values added per record below
                // and the table type the stored procedure expects.
                DataTable datasetData = ReferenceData_UDT();

                // The dataset is matched by name, library, teamspace and tenant. If none matches,
                // solutionFile is null, the DataIndex read throws, and the outer catch returns
                // InternalServerError.
                var solutionFile = await iSolutionDatasetRepository.Get(x => x.Name == datasetName
                                                && x.LibraryId == libraryId
                                                && x.TeamspaceId == finxContext.TeamspaceId
                                                && x.TenantId == finxContext.TenantId).FirstOrDefaultAsync();

                // DataIndex is the first row id to assign; it rises by one per record.
                int index = solutionFile.DataIndex;

                // lstColumns holds the field names found in the incoming records and is checked
                // against the schema below.
                var lstColumns = GetFieldNames(data);
                List<string> allFieldsFromDataset = new List<string>();
                Dictionary<string, string> fieldInfo = new Dictionary<string, string>();
                // fieldInfo maps each supplied field to its declared type so that values can be
                // type-checked later.
                foreach (var item in solutionFile.FR_FileInfo_ReferenceSchemaInfo)
                {
                    allFieldsFromDataset.Add(item.FieldName);
                    if (item.CalculatedColumn.HasValue)
                    {
                        // Supplying a value for a calculated column fails the whole save with
                        // Calculated_Column_Supplied.
                        if ((bool)item.CalculatedColumn && lstColumns.Contains(item.FieldName))
                        {
                            Logger.LogDebug("Saving Dataset data error:" + new ArgumentException("Calculated Column supplied.", "original").ToString());
                            serviceResponse.AddError("Calculated_Column_Supplied", "Calculated Column supplied.").ResponseStatus = ResponseStatus.Failure;
                            serviceResponse.Result = false;
                            return serviceResponse;
                        }
                    }
                    if (lstColumns.Contains(item.FieldName))
                    {
                        fieldInfo.Add(item.FieldName, item.FieldType);
                    }

                }
                // Computes the symmetric difference between the schema fields and the supplied
                // fields. For example, schema {A,B} with supplied {B,C} yields A and C. The first
                // such name fails the save with Invalid_Column_Supplied.
                IEnumerable<string> invalidFields = allFieldsFromDataset.Union(lstColumns).Where(w => !allFieldsFromDataset.Contains(w) || !lstColumns.Contains(w));
                foreach (var item in invalidFields)
                {
                    Logger.LogDebug("Saving Dataset data error:" + new ArgumentException("Invalid Column supplied.", "original").ToString());
                    serviceResponse.AddError("Invalid_Column_Supplied", "Invalid Column supplied.").ResponseStatus = ResponseStatus.Failure;
                    serviceResponse.Result = false;
                    return serviceResponse;

                }
                // Every record is type-checked and turned into one row of datasetData before
                // anything is written.
                foreach (var item in data)
                {

                    // Serialising and reparsing gives a separate JObject, so the R_H_ID added
                    // below does not change the caller's JArray.
                    JObject obj = JObject.Parse(JsonConvert.SerializeObject(item));
                    // R_H_ID is placed as the first property. With DataIndex 10 and three records,
                    // the ids are 10, 11 and 12, and index finishes at 13.
                    obj.AddFirst(new JProperty("R_H_ID", index));
                    index++;
                    var fileData = new FileData()
                    {
                        Data = JsonConvert.SerializeObject(obj),
                        ScriptId = solutionFile.DatasetId,
                        StoreId= libraryId
                    };
                    var isNewRecord = true;

                    foreach (JToken child in item.Children())
                    {
                        var prop = child as JProperty;

                        try
                        {
                            // The parsed values act only as a check: a parse that throws, or a
                            // name missing from fieldInfo, ends the save with
                            // Invalid_Data_Supplied and EmptyResponse status.
                            string fieldType = fieldInfo[prop.Name];
                            // Type names are compared in lower case. Any type not listed here is
                            // accepted without a check.
                            switch (fieldType.ToLower())
                            {
                                case "int":
                                case "bigint":
                                    int intResult = int.Parse(prop.Value.ToString());
                                    break;

                                case "datetime":
                                case "date":
                                    DateTime dateResult = DateTime.Parse(prop.Value.ToString());
                                    break;

                                case "decimal":
                                    decimal decimalResult = decimal.Parse(prop.Value.ToString());
                                    break;

                                case "bit":
                                    bool boolResult = bool.Parse(prop.Value.ToString());
                                    break;

                                default:
                                    break;
                            }

                        }
                        catch (Exception ex)
                        {
                            serviceResponse.AddError("Invalid_Data_Supplied", "Invalid data for column: " + prop.Name + " supplied.").ResponseStatus = SharedInfra.ResponseStatus.EmptyResponse;
                            serviceResponse.Result = false;
                            return serviceResponse;
                        }
                    }
                    // solutionFile was already dereferenced above, so in practice only this branch
                    // runs.
                    if (solutionFile != null)
                    {

                        fileData.Id = Guid.NewGuid();
                        fileData.CreatedBy = finxContext.LoggedInUserId;
                        fileData.CreatedDate = DateTime.Now;
                        fileData.Version = 1;
                        fileData.IsLatest = true;
                        isNewRecord = true;
                        fileData.ModifiedBy =finxContext.LoggedInUserId;
                        fileData.ModifiedDate = DateTime.Now;
                        var dataStore = FRMap.mapper.Map<FileData, FR_FileInfo_ReferenceData>(fileData);
                        // The values follow the UDT column order: new id, dataset id, the fixed
                        // type name, JSON text, version 1, creator, UTC time, modifier, UTC time,
                        // library id, and 1.
                        datasetData.Rows.Add(Guid.NewGuid(), fileData.ScriptId, "Solution_DatasetData", fileData.Data, 1, finxContext.LoggedInUserId, DateTime.UtcNow,
                           finxContext.LoggedInUserId, DateTime.UtcNow, fileData.StoreId, 1);
                    }
                    else
                    {
                        serviceResponse.ResponseStatus = SharedInfra.ResponseStatus.BadRequest;
                        serviceResponse.Result = false;
                    }
                }

                // A separate connection is opened only for the bulk insert and is disposed in the
                // finally block below.
                SqlConnection connection = new SqlConnection(sqlManager.ConnectionString);
                try
                {
                connection.Open();
                // @dataIndex receives the index after the last record, one past the last R_H_ID
                // assigned.
                List<SqlParameter> parameters = new List<SqlParameter>()
                {
                    //No need to send the schemaid, since we are sending the dataIndex
                    sqlManager.CreateParameter("@tabledata", datasetData, SqlDbType.Structured),
                    sqlManager.CreateParameter("@dataIndex", index, SqlDbType.Int),
                };

                // All rows go to the procedure as one structured parameter; the returned row count
                // is not checked.
                int rowsAffected = sqlManager.InsertDataIntoDataset("InsertDataIntoDataset", CommandType.StoredProcedure, connection, parameters.ToArray());
                }
                finally
                {
                    connection.Dispose();
                }


                // Success is set only after the insert returns without throwing.
                serviceResponse.ResponseStatus = SharedInfra.ResponseStatus.Success;
                serviceResponse.Result = true;
            }
            catch (Exception ex)
            {
                // Logs the inner exception when there is one, otherwise the exception itself.
                // Every unexpected failure becomes InternalServerError with Result false.
                Logger.LogDebug("Saving Dataset data error:" + (ex.InnerException ?? ex).ToString());
                serviceResponse.ResponseStatus = SharedInfra.ResponseStatus.InternalServerError;
                serviceResponse.Result = false;
            }

            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        #endregion
    }
}
