/*
 * Declares the contract for data store solutions and their datasets. It covers schema creation,
 * updates and field-detail reads, and imports from downloads or templates. It also covers
 * reference data versioning, data reads through HTTP request messages, and creation of ODC, query
 * and notification files. Dataset rows can be saved, updated, upserted and deleted. Every member
 * wraps its result in ServiceResponse. Most members address a solution or dataset by a library
 * Guid plus a name or Guid, but some reads take teamspace and library names instead.
 */
#region
using Microsoft.AspNet.OData.Query;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Models.IS;
#endregion

namespace MelriTro.SharedInfra.IServices
{
  public  interface IDataStoreService
    {
        Task<ServiceResponse<bool>> DeleteSolutionAsync(Guid[] solutionNames);
        Task<ServiceResponse<bool>> DeleteSolutionById();
        /// <summary>
        /// The schema to update is addressed by its name within the given library.
        /// </summary>
        Task<ServiceResponse<bool>> UpdateSchema(UpdateSchemaModel updateSolutionModel, string schemaName, Guid libraryId);
        Task<ServiceResponse<GetSchemaPost>> GetFieldDetails(string name, Guid libraryId);
        ServiceResponse<dynamic> GetQueryContent(Guid libraryId, Guid solutionId);
        /// <summary>
        /// Importing from a downloaded schema or from a template yields a DownloadJsonModel. The
        /// template can also be read for its sheet details as an ExcelTemplateModel.
        /// </summary>
        ServiceResponse<DownloadJsonModel> ImportFieldDetails(DownloadSchemaPost downloadSchema);
        ServiceResponse<DownloadJsonModel> ImportFieldDetailsFromTemplate(TemplateSchemaPost schemaDetails);
        ServiceResponse<ExcelTemplateModel> GetSheetDetailsFromTemplate(TemplateSchemaPost schemaDetails);
        Task<ServiceResponse<dynamic>> CreateSolution(DataStoreSolutionPost soultionSchema, Guid libraryId);
        /// <summary>
        /// Returns the reference solution as raw bytes.
        /// </summary>
        Task<ServiceResponse<byte[]>> GetReferenceSolution(Guid LibraryId ,Guid SolutionId);
        /// <summary>
        /// Save takes the data as a string, a record count and the current System.Web HttpContext,
        /// so the caller must have a request context to pass.
        /// </summary>
        Task<ServiceResponse<bool>> Save(string data, Guid libraryId, Guid solutionId, int numberOfRecords, HttpContext CurrentHttpContext);
        /// <summary>
        /// Takes a caller-held version string and answers bool. GetDataVersion returns the stored
        /// version as a string.
        /// </summary>
        Task<ServiceResponse<bool>> CheckReferenceDataVersion(string version, Guid libraryId, Guid solutionId);

        Task<ServiceResponse<string>> GetDataVersion(Guid libraryId, Guid solutionId);

        Task<ServiceResponse<string>> GetDataByID(Guid libraryId, Guid solutionId);

        /// <summary>
        /// Publishing also receives the current HttpContext.
        /// </summary>
        Task<ServiceResponse<bool>> PublishRFQTemplate(PublishSchemaPost publishSchema, Guid libraryId,HttpContext CurrentHttpContext);

        /// <summary>
        /// Three data-value reads return JObject: one by store Guid and solution name, one by
        /// library, solution and teamspace names, and one for ODC by string ids. Each of them also
        /// takes the HttpRequestMessage.
        /// </summary>
        Task<ServiceResponse<JObject>> GetDataValuesAsync(Guid StoreId, string solutionName, HttpRequestMessage httpRequestMessage);

        Task<ServiceResponse<JObject>> GetDataValuesAsyncByName(string libraryName, string solutionName, string teamspaceName, HttpRequestMessage httpRequestMessage);
        
        Task<ServiceResponse<JObject>> GetDataValuesForOdcAsync(string libraryId, string tenantId, string teamspaceId, string solutionName, HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Synchronous; takes a list of ReferenceSchemaDataModel requests and returns a list of
        /// OutputReferenceDataModel.
        /// </summary>
        ServiceResponse<List<OutputReferenceDataModel>> GetReferenceData(List<ReferenceSchemaDataModel> solutionCollection);

        /// <summary>
        /// ODC and query file creation address the solution by library Guid and name. The
        /// notification list below arrives as a JSON string.
        /// </summary>
        Task<ServiceResponse<dynamic>> CreateODCFileAsync(Guid libraryId, string solutionName, HttpRequestMessage httpRequestMessage);

        Task<ServiceResponse<dynamic>> CreateQueryFileAsync(Guid libraryId, string solutionName);

        Task<ServiceResponse<bool>> CreateNotificationListAsync(Guid libraryId, string solutionName, string jsonNotificationList);
        /// <summary>
        /// A dataset is deleted by its Guid alone, with no library given.
        /// </summary>
        Task<ServiceResponse<bool>> DeleteSolutionDatasetAsync(Guid DataSetId);
        ServiceResponse<IEnumerable<string>> GetColumnList();

        /// <summary>
        /// These synchronous reads, keyed by library and schema name, return the notified users as
        /// an IQueryable and the solution status.
        /// </summary>
        ServiceResponse<IQueryable<UserModel>> GetNotifiedUsersList(Guid libraryId, string schemaName);

        ServiceResponse<SchemaStatus> GetSolutionStatusDetails(Guid libraryId, string schemaName);
        
        ServiceResponse<List<SolutionTeamspace>> GetAllAppSolutions();
        
        /// <summary>
        /// Synchronous; the metadata is looked up by teamspace, library and solution names rather
        /// than by Guids.
        /// </summary>
        ServiceResponse<List<DataSourceSchemaColumns>> GetSolutionMetadata(string teamspaceName, string libraryName, string solutionName);

        Task<ServiceResponse<List<DataViewFields>>> GetDataColumns(Guid storeId, string solutionName);

        /// <summary>
        /// Evaluates the Excel formula described by a FormulaEvalModel and answers bool.
        /// </summary>
        ServiceResponse<bool> EvaluateExcelFormula(FormulaEvalModel formulaEvaluationModel);

        Task<ServiceResponse<JObject>> GetReferenceDataByFilterQuery(ReferenceSchemaQueryModel queryModel);

        /// <summary>
        /// The dataset members mirror CreateSolution, UpdateSchema, GetDataValues and
        /// GetFieldDetails, using the same library-plus-name addressing.
        /// </summary>
        Task<ServiceResponse<dynamic>> CreateSolutionDataset(SolutionDatasetPost soultionDsSchema, Guid libraryId);
       
        Task<ServiceResponse<bool>> UpdateSolutionDatasetSchema(SolutionDatasetPut updateSolutionModel, string schemaName, Guid libraryId);
       
        Task<ServiceResponse<JObject>> GetDataValuesDatasetSchemaAsync(Guid libraryId, string solutionName, HttpRequestMessage httpRequestMessage);

        Task<ServiceResponse<GetSchemaPost>> GetDatasetFieldDetails(string name, Guid libraryId);

        /// <summary>
        /// TeamspaceId is nullable, so the listing can be requested without a teamspace.
        /// </summary>
        Task<ServiceResponse<List<GetSchemaPost>>> GetMasterSchemaListing(Guid? TeamspaceId);
        
        ServiceResponse<List<DataSourceSchemaColumns>> GetSolutionDatasetMetadata(string teamspaceName, string libraryName, string solutionDSName);

        Task<ServiceResponse<bool>> CopyReferenceDataSolution(ReferenceDataCopySolutionPost publishSchema, Guid libraryId);

        /// <summary>
        /// Save takes a JArray of rows. Update applies one JObject together with a filter query
        /// string. Upsert takes a JArray matched on keyColumn. Delete further down also works by
        /// filter query.
        /// </summary>
        Task<ServiceResponse<bool>> SaveDatasetData(Guid libraryId, string datasetName, JArray data);

        Task<ServiceResponse<bool>> UpdateDatasetData(Guid libraryId, string datasetName, JObject data, string filterQuery);

        Task<ServiceResponse<bool>> UpsertDatasetData(Guid libraryId, string datasetName, JArray data, string keyColumn);

        Task<ServiceResponse<OutputReferenceDataModel>> GetSolutionDatasetData(Guid libraryId, string datasetName, ReferenceSchemaDataModel solutionCollection);

        Task<ServiceResponse<bool>> DeleteSolutionDatasetDataAsync(Guid libraryId, string datasetName, string filterQuery);

        /// <summary>
        /// Checks an array of data item Guids within a library and answers bool.
        /// </summary>
        Task<ServiceResponse<bool>> ValidateDeleteItemAsync(Guid[] DataItemIds, Guid libraryId);
    }
}
