/*
 * Changes rows of a named solution dataset whose rows are stored as JSON, by building SQL text
 * fragments and passing them with the rows to stored procedures. UpdateDatasetData checks the
 * supplied values against the dataset's schema fields, reads the rows matching a filter,
 * recomputes formula columns and hands rows plus a JSON_MODIFY chain to UpsertDatasetDataQuery.
 * UpsertDatasetData sends a caller's JSON array through the upsert procedure and then through
 * SaveDatasetData. UpsertDatasetDataFromPlugin picks update or insert by whether the filter
 * matches rows, and DeleteSolutionDatasetDataAsync resends filtered rows keyed on R_H_ID.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models.IS;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.DAL;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using MelriTro.DAL.Entities;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelriTro.QMS;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.IServices.IS;
using MelriTro.Auth;
using System.Linq.Expressions;

namespace MelriTro.FR.Services
{
    public partial class DataStoreService : IDataStoreService
    {
       
/// <summary>
/// get Datatable for Referenece data storedprocedure
/// </summary>
/// <returns></returns>
       private DataTable  ReferenceData_UDT()
        {
            // The eleven columns are added in a fixed order with fixed CLR types, so rows put into
            // this table must match these names and types.
            DataTable table = new DataTable();
            table.Columns.Add(new DataColumn("Id", typeof(System.Guid)));
            table.Columns.Add(new DataColumn("ScriptId", typeof(System.Guid)));
            table.Columns.Add(new DataColumn("Note", typeof(string)));
            table.Columns.Add(new DataColumn("Data", typeof(string)));
            table.Columns.Add(new DataColumn("Version", typeof(int)));
            table.Columns.Add(new DataColumn("CreateBy", typeof(System.Guid)));
            table.Columns.Add(new DataColumn("CreateDate", typeof(System.DateTime)));
            table.Columns.Add(new DataColumn("ModifiedBy", typeof(System.Guid)));
            table.Columns.Add(new DataColumn("ModifiedDate", typeof(System.DateTime)));
            table.Columns.Add(new DataColumn("StoreId", typeof(System.Guid)));
            // Type.GetType("System.Boolean") resolves to the same type as typeof(bool).
            table.Columns.Add(new DataColumn("IsLatest", System.Type.GetType("System.Boolean")));
            return table;
        }

        /// <summary>
        /// The response starts as Failed/false and becomes OK/true only when the update procedure
        /// reports at least one affected row. Validation failures return at once with a named
        /// error.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpdateDatasetData(Guid libraryId, string datasetName, JObject columnsToSet, string filterQuery)
        {
            Logger.LogDebug("Entering");
            OutputReferenceDataModel outputReferenceDataModel = new OutputReferenceDataModel();
            JObject jproperties = new JObject();
            ReferenceDataNotification refDataNotification = new ReferenceDataNotification();
            Dictionary<string, string> formulaFields = new Dictionary<string, string>();
            bool isCalculatedColumnFound = false;
            
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>()
            {
                ResponseStatus = ResponseStatus.Failed,
                Result = false
            };
            try
            {
                // The dataset is matched by trimmed name and library id. Its schema fields,
                // FR_FileInfo_ReferenceSchemaInfo, drive both the validation and the formula
                // lookup below.
                var solutionDataset = await iSolutionDatasetRepository.GetSingle(x => x.Name == datasetName.Trim() && x.LibraryId == libraryId);
                ReferenceSchemaDataModel refDataModel = new ReferenceSchemaDataModel()
                {
                    SolutionName = datasetName
                };
                // Each supplied property must equal a schema field name exactly, case-sensitively.
                // For example {"Amount":"12.5"} matches a field Amount, but "amount" does not, so
                // it ends with Invalid_Column_Supplied and NotFound.
                foreach (JProperty item in columnsToSet.Children())
                {
                    bool columnPresent = false;
                    foreach (var field in solutionDataset.FR_FileInfo_ReferenceSchemaInfo)
                    {
                        if (item.Name.Equals(field.FieldName))
                        {
                            columnPresent = true;
                            // A null CalculatedColumn counts as not calculated. Only an explicit
                            // true rejects the request, because formula columns are recomputed
                            // rather than set.
                            if (field.CalculatedColumn.HasValue)
                            {
                                if (field.CalculatedColumn.Value)
                                {
                                    Logger.LogDebug("Saving Dataset data error:" + new ArgumentException("Calculated Column supplied.", "original").ToString());
                                    serviceResponse.AddError("Calculated_Column_Supplied", "Calculated Column supplied.").ResponseStatus = ResponseStatus.NotFound;
                                    serviceResponse.Result = false;
                                    return serviceResponse;
                                }
                            }
                            try
                            {
                                //check the datatype
                                switch (field.FieldType.ToLower())
                                {
                                    case "int":
                                    case "bigint":
                                        // "bigint" fields are also parsed with int.Parse, so a
                                        // value such as 3000000000 overflows and is reported as
                                        // invalid data.
                                        int intResult = int.Parse(item.Value.ToString());
                                        break;
                                    case "datetime":
                                    case "date":
                                        // DateTime.Parse and decimal.Parse use the current
                                        // culture, so the accepted date and decimal formats depend
                                        // on the server's culture settings.
                                        DateTime dateResult = DateTime.Parse(item.Value.ToString());
                                        break;
                                    case "decimal":
                                        Decimal decimalResult = decimal.Parse(item.Value.ToString());
                                        break;
                                    case "bit":
                                        // bool.Parse accepts "true" or "False" in any letter case,
                                        // but not "1" or "0".
                                        bool boolResult = bool.Parse(item.Value.ToString());
                                        break;

                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogDebug("Saving Dataset data error:" + (ex.InnerException ?? ex).ToString());
                                serviceResponse.AddError("Invalid_Data_Supplied", "Invalid data for column: " + item.Name + " supplied.").ResponseStatus = ResponseStatus.Failed;
                                serviceResponse.Result = false;
                                return serviceResponse;
                            }
                            // The field scan stops at the first matching name, so a later field
                            // with the same name is never checked.
                            break;
                        }
                    }
                    if (!columnPresent)
                    {
                        Logger.LogDebug("Saving Dataset data error:" + new ArgumentException("Invalid Column supplied.", "original").ToString());
                        serviceResponse.AddError("Invalid_Column_Supplied", "Invalid Column supplied.").ResponseStatus = ResponseStatus.NotFound;
                        serviceResponse.Result = false;
                        return serviceResponse;
                    }
                }
                // Collects every calculated field with its formula for Evaluate. Dictionary.Add
                // throws on a repeated field name, and the outer catch turns that into an Error
                // response.
                for (var field = 0; field < solutionDataset.FR_FileInfo_ReferenceSchemaInfo.Count; field++)
                {
                    var dataSetField = solutionDataset.FR_FileInfo_ReferenceSchemaInfo.ElementAt(field);
                    if (dataSetField.CalculatedColumn.HasValue)
                    {
                        if (dataSetField.CalculatedColumn.Value)
                        {
                            isCalculatedColumnFound = true;
                            formulaFields.Add(dataSetField.FieldName, dataSetField.FieldFormula.ToString());
                        }
                    }
                }
                using (SqlConnection connection = new SqlConnection(sqlManager.ConnectionString))
                {
                    connection.Open();
                    List<SqlParameter> parameters = new List<SqlParameter>
                    {
                        sqlManager.CreateParameter("@tenantId", finxContext.TenantId, DbType.Guid),
                        sqlManager.CreateParameter("@teamspaceId", finxContext.TeamspaceId, DbType.Guid),
                        sqlManager.CreateParameter("@libraryId", libraryId, DbType.Guid),
                        sqlManager.CreateParameter("@fileName", datasetName, DbType.String)
                    };
                    // The procedure may return several tables. Only tables with a FieldName column
                    // add names to the column list.
                    DataSet dataSet = sqlManager.GetDataSet("GetSolutionDatasetInfoBySolutionName", CommandType.StoredProcedure, connection, parameters.ToArray());
                    List<string> columns = new List<string>();
                    for (var indexer = 0; indexer < dataSet.Tables.Count; indexer++)
                    {
                        var currentTable = dataSet.Tables[indexer];
                        if (currentTable.Columns.Contains("FieldName"))
                        {
                            for (var index = 0; index < currentTable.Rows.Count; index++)
                            {
                                columns.Add(currentTable.Rows[index]["FieldName"].ToString());
                            }
                        }
                        // jproperties is reassigned for every table, including tables without
                        // FieldName, so only the last table's result reaches the update call.
                        jproperties = GetReferenceDataSchemaColumns(currentTable, columns);
                    }
                    // Reads the rows currently matching filterQuery. These rows, not the caller's
                    // values, are serialized and sent to the procedure.
                    OutputReferenceDataModel outputData = GetDataFromDataset(libraryId, datasetName, refDataModel, filterQuery);
                    if (solutionDataset != null)
                    {
                        if (isCalculatedColumnFound)
                        {
                            FormulaEvaluateModel evaluatedObj = new FormulaEvaluateModel()
                            {
                                FieldNames = outputData.SolutionData,
                                Formula = formulaFields
                            };
                            // Evaluate runs the formulas over the fetched rows and replaces
                            // SolutionData with the returned table.
                            var evaluatedData = Evaluate(evaluatedObj);
                            outputData.SolutionData = evaluatedData;
                        }
                        JArray data = new JArray();

                        JsonSerializer js = JsonSerializer.CreateDefault();
                        // Newtonsoft's default serializer writes a DataTable as an array of row
                        // objects keyed by column name.
                        data = JArray.FromObject(outputData.SolutionData, js);

                        // keyColumn is "" rather than null, so UpsertDatasetDataQuery builds the
                        // OPENJSON WITH fragments from jproperties. columnsToSet becomes the
                        // JSON_MODIFY expression, and filterQuery is passed through to the
                        // procedure.
                        int rowsAffected = UpsertDatasetDataQuery(libraryId, solutionDataset.DatasetId, jproperties, data.ToString(), "", columnsToSet, filterQuery, "UpdateDatasetData");
                        // Zero affected rows leaves the initial Failed/false response, with no
                        // error added.
                        if (rowsAffected > 0)
                        {
                            serviceResponse.ResponseStatus = ResponseStatus.OK;
                            serviceResponse.Result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the inner exception when there is one, otherwise the exception itself, and
                // reports Error.
                Logger.LogDebug("Saving Dataset data error:" + (ex.InnerException ?? ex).ToString());
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.Result = false;
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Writes the caller's array through the upsert procedure. The response depends only on
        /// that procedure's affected-row count.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpsertDatasetData(Guid libraryId, string datasetName, JArray data, string keyColumn)
        {
            Logger.LogDebug("Entering");
            OutputReferenceDataModel outputReferenceDataModel = new OutputReferenceDataModel();
            JObject jproperties = new JObject();
            ReferenceDataNotification refDataNotification = new ReferenceDataNotification();

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>()
            {
                ResponseStatus = ResponseStatus.Failed,
                Result = false
            };
            try
            {
                var solutionDataset = await iSolutionDatasetRepository.GetSingle(x => x.Name == datasetName.Trim() && x.LibraryId == libraryId);
                // An unknown dataset leaves the response at Failed/false without adding an error.
                if (solutionDataset != null)
                {
                    Logger.LogInformation("Solution Dataset found");
                    using (SqlConnection connection = new SqlConnection(sqlManager.ConnectionString))
                    {
                        connection.Open();
                        List<SqlParameter> parameters = new List<SqlParameter>
                        {
                            sqlManager.CreateParameter("@tenantId", finxContext.TenantId, DbType.Guid),
                            sqlManager.CreateParameter("@teamspaceId", finxContext.TeamspaceId, DbType.Guid),
                            sqlManager.CreateParameter("@libraryId", libraryId, DbType.Guid),
                            sqlManager.CreateParameter("@fileName", datasetName, DbType.String)
                        };
                        DataSet dataSet = sqlManager.GetDataSet("GetSolutionDatasetInfoBySolutionName", CommandType.StoredProcedure, connection, parameters.ToArray());
                        for (var indexer = 0; indexer < dataSet.Tables.Count; indexer++)
                        {
                            var currentTable = dataSet.Tables[indexer];
                            if (currentTable.Columns.Contains("FieldName"))
                            {
                                // With a null keyColumn, jproperties stays empty. Otherwise the
                                // schema columns are narrowed to the key column alone.
                                if (keyColumn != null)
                                    jproperties = GetReferenceDataSchemaColumns(currentTable, new List<string>{ keyColumn });
                            }
                        }

                        // No columnsToSet is passed, so no JSON_MODIFY text is built, and
                        // filterQuery is sent as "".
                        int rowsAffected= UpsertDatasetDataQuery(libraryId, solutionDataset.DatasetId, jproperties, data.ToString(), keyColumn, null,"", "sp_UpsertSolutionDatasetData");
                        // Runs after the upsert procedure and receives the same array.
                        ServiceResponse<bool> result = await SaveDatasetData(libraryId, datasetName, data);
                        if (rowsAffected > 0)
                        {
                            serviceResponse.ResponseStatus = ResponseStatus.OK;
                            serviceResponse.Result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Saving Dataset data error:" + (ex.InnerException ?? ex).ToString());
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.Result = false;
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Call the given stored procedure to upsert Dataset data.
        /// </summary>
        /// <param name="StoreId"></param>
        /// <param name="datasetId"></param>
        /// <param name="properties"></param>
        /// <param name="data"></param>
        /// <param name="keyColumn"></param>
        /// <param name="columnsToSet"></param>
        /// <param name="filterQuery"></param>
        /// <param name="procName"></param>
        /// <returns></returns>
        public  int UpsertDatasetDataQuery( Guid StoreId, Guid datasetId,  JObject properties, string data, string keyColumn, JObject columnsToSet, string filterQuery="", string procName="")
        {           
            // With columnsToSet null, json_modify stays empty. With an empty object it becomes
            // just "Data".
            string cross = null;
            string with_fields = null;
            string json_modify = string.Empty;
            string merge_join_key= string.Empty;
            string updatequery = "Data";
            if (columnsToSet != null)
            {
                foreach (JProperty item1 in columnsToSet.Children())
                {
                    // One opening JSON_MODIFY( is written per property so that the calls nest. The
                    // closing parentheses come from the per-property suffixes below.
                    json_modify +=  "JSON_MODIFY(";                                      
                }
                json_modify += updatequery;
                foreach (JProperty item1 in columnsToSet.Children())
                {
                    // Trace for {"A":"1","B":"x'y"}: the result is
                    // JSON_MODIFY(JSON_MODIFY(Data,'$.A','1'),'$.B','x''y'). Single quotes are
                    // doubled, and every value is written as a quoted string.
                    merge_join_key += ",'$."+ item1.Name.Replace("'", "''") + "','"+ Convert.ToString(item1.Value).Replace("'", "''") +"')";
                }
                json_modify += merge_join_key;
            }
            // The CROSS APPLY and WITH fragments are built only when both keyColumn and properties
            // are non-null. Otherwise both are sent as null.
            if (keyColumn != null)
            {
                if (properties != null)
                {
                    //Cross Apply
                    cross = "CROSS APPLY OPENJSON(Data) WITH( ";
                    foreach (JProperty item1 in properties.Children())
                    {
                        // Each property value is placed after its bracketed name, for example
                        // [Amount] decimal(18,2). TrimEnd then strips the last trailing comma.
                        cross += "[" + item1.Name + "] " + item1.Value + " ,";
                    }
                    cross = cross.TrimEnd(',');
                    // For that one property, cross becomes "CROSS APPLY OPENJSON(Data) WITH(
                    // [Amount] decimal(18,2)  ) Data  ".
                    cross += " ) Data  ";

                    foreach (JProperty item in properties.Children())
                    {
                        // Holds the same column list as the CROSS APPLY text, without the OPENJSON
                        // wrapper.
                        with_fields += "[" + item.Name + "] " + item.Value + " ,";
                    }
                    with_fields = with_fields.TrimEnd(',');
                }
            }

            // Opens its own connection, separate from any connection the caller already holds
            // open.
            using (SqlConnection connection = new SqlConnection(sqlManager.ConnectionString))
            {
                connection.Open();
                List<SqlParameter> parameters1 = new List<SqlParameter>
                        {
                            sqlManager.CreateParameter("@JSON", data, DbType.String),
                            sqlManager.CreateParameter("@WithQuery", with_fields, DbType.String),
                            sqlManager.CreateParameter("@CrossQuery", cross, DbType.String),
                            sqlManager.CreateParameter("@keyColumn", keyColumn, DbType.String),
                            sqlManager.CreateParameter("@storeId", StoreId, DbType.Guid),
                            sqlManager.CreateParameter("@scriptId", datasetId, DbType.Guid),
                            sqlManager.CreateParameter("@filterQuery", filterQuery,DbType.String),
                            sqlManager.CreateParameter("@JSON_Modfify", json_modify, DbType.String)
                        };

                // The value returned by UpdateDataSet is what callers compare with zero as the
                // affected-row count.
                return sqlManager.UpdateDataSet(procName, CommandType.StoredProcedure, connection, parameters1.ToArray());
            }
        }


        /// <summary>
        /// Checks whether filterQuery currently matches rows. If it does, the matched rows are
        /// updated; if not, columnsToSet is inserted as a new row.
        /// </summary>
        public async Task<ServiceResponse<bool>> UpsertDatasetDataFromPlugin(Guid libraryId, string datasetName, JObject columnsToSet, string filterQuery)
        {
            Logger.LogDebug("Entering");
            OutputReferenceDataModel outputReferenceDataModel = new OutputReferenceDataModel();
            JObject jproperties = new JObject();
            ReferenceDataNotification refDataNotification = new ReferenceDataNotification();

            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>()
            {
                ResponseStatus = ResponseStatus.Failed,
                Result = false
            };
            try
            {
                var solutionDataset = await iSolutionDatasetRepository.GetSingle(x => x.Name == datasetName.Trim() && x.LibraryId == libraryId);
                if (solutionDataset != null)
                {
                    Logger.LogInformation("Solution Dataset found");
                    ReferenceSchemaDataModel refDataModel = new ReferenceSchemaDataModel()
                    {
                        SolutionName = datasetName
                    };

                    OutputReferenceDataModel outputData = GetDataFromDataset(libraryId, datasetName, refDataModel, filterQuery);
                    // Wraps the single object in a one-element array, the shape SaveDatasetData
                    // takes.
                    JArray jsonArray = new JArray(columnsToSet);
                    if (outputData.SolutionData != null && outputData.SolutionData.Rows.Count > 0)
                    {
                        // UpdateDatasetData looks up the dataset and reads the rows again itself,
                        // and its response is returned unchanged.
                        ServiceResponse<bool> updateResult = await UpdateDatasetData(libraryId, datasetName, columnsToSet, filterQuery);
                        serviceResponse = updateResult;
                    }
                    else
                    {
                        ServiceResponse<bool> insertResult = await SaveDatasetData(libraryId, datasetName, jsonArray);
                        serviceResponse = insertResult;
                    }
                }
                else
                {
                    // An unknown dataset yields NoContent, unlike UpsertDatasetData, which leaves
                    // Failed.
                    serviceResponse.ResponseStatus = ResponseStatus.NoContent;
                    serviceResponse.Result = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug("Saving Dataset data error:" + (ex.InnerException ?? ex).ToString());
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.Result = false;
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// evaluate formula
        /// </summary>
        /// <param name="formulaEvaluationModel"></param>
        /// <returns></returns>
        public DataTable Evaluate(FormulaEvaluateModel formulaEvaluationModel)
        {
            Logger.LogDebug("Entering");
            DataTable outputData = null;
            // Blocks on the async call through .Result, so any failure arrives wrapped in an
            // AggregateException. The callers' InnerException logging shows the original error.
            outputData = iIntegrationServerSchemaService.Evaluate(formulaEvaluationModel).Result;
            Logger.LogDebug("Exiting");
            return outputData;
        }

        public async Task<ServiceResponse<bool>> DeleteSolutionDatasetDataAsync(Guid libraryId, string datasetName, string filterQuery)
        {
            // Status is set only on success or in the catch. The catch rethrows, so callers get
            // either OK/true or an exception.
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();

            try
            {

                using (SqlConnection connection = new SqlConnection(sqlManager.ConnectionString))
                {
                    connection.Open();
                    List<SqlParameter> parameters = new List<SqlParameter>
                    {
                        sqlManager.CreateParameter("@tenantId", finxContext.TenantId, DbType.Guid),
                        sqlManager.CreateParameter("@teamspaceId", finxContext.TeamspaceId, DbType.Guid),
                        sqlManager.CreateParameter("@libraryId", libraryId, DbType.Guid),
                        sqlManager.CreateParameter("@fileName", datasetName, DbType.String)
                    };
                    // Unlike the other methods, this one reads the schema before looking up the
                    // dataset.
                    DataSet dataSet = sqlManager.GetDataSet("GetSolutionDatasetInfoBySolutionName", CommandType.StoredProcedure, connection, parameters.ToArray());
                    var solutionDataset = await iSolutionDatasetRepository.GetSingle(x => x.Name == datasetName.Trim() && x.LibraryId == libraryId);
                    // A missing dataset gives Guid.Empty, and the method carries on with that id.
                    Guid datasetId = solutionDataset != null ? solutionDataset.DatasetId : new Guid();
                    List<string> properties = new List<string>();
                    JObject jproperties = new JObject();
                    Dictionary<string, string> formulaFields = new Dictionary<string, string>();
                    bool isCalculatedColumnFound = false;
                    for (var indexer = 0; indexer < dataSet.Tables.Count; indexer++)
                    {
                        var currentTable = dataSet.Tables[indexer];
                        if (currentTable.Columns.Contains("FieldName"))
                        {
                            for (var index = 0; index < currentTable.Rows.Count; index++)
                            {
                                properties.Add(currentTable.Rows[index]["FieldName"].ToString());
                            }
                            // Field names build up across tables, and jproperties is rebuilt from
                            // each FieldName table with the names gathered so far.
                            jproperties = GetReferenceDataSchemaColumns(currentTable, properties);
                        }  
                    }

                    // Without schema columns nothing is sent, yet the response is still OK/true.
                    if (jproperties.HasValues)
                    {
                        // The repository builds the SELECT text from library, dataset, columns and
                        // filterQuery. The logged query shows exactly what will run.
                        string query = iFileInfoScriptRepository.SelectReferenceDataLibraryQuery(libraryId,datasetId,jproperties, datasetName, filterQuery);
                        Logger.LogInformation("Query to fetch Reference data : Query: " + query);
                        // ToTable(false, names) keeps only the schema columns in schema order. A
                        // name absent from the result set makes it throw.
                        DataTable resultSet = sqlManager.GetDataTable(query, CommandType.Text, connection).AsDataView().ToTable(false,properties.ToArray());
                        JArray data = new JArray();
                        JsonSerializer js = JsonSerializer.CreateDefault();
                        data = JArray.FromObject(resultSet, js);

                        // The selected rows go through the upsert procedure keyed on R_H_ID with
                        // the same filter. The affected-row count does not change the OK response.
                        int rowsAffected = UpsertDatasetDataQuery(libraryId, datasetId, jproperties, data.ToString(), "R_H_ID", null, filterQuery, "sp_UpsertSolutionDatasetData");

                    }
                    serviceResponse.ResponseStatus = ResponseStatus.OK;
                    serviceResponse.Result = true;
                }
            }
            catch (Exception ex)
            {
                // The response is filled in and the error logged, then the exception is rethrown
                // to the caller.
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.Result = false;
                serviceResponse.Errors.Add(new ErrorModel()
                {
                    Message = ex.Message
                });
                Logger.LogError("Exception occured while deleting the solution Dataset schema: ", ex.ToString());
                throw;
            }
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
    }
}
