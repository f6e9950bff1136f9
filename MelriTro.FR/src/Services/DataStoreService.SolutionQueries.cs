using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using MelriTro.DAL.Entities;
using MelriTro.FR.Constant;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Models.IS;

namespace MelriTro.FR.Services
{
    public partial class DataStoreService
    {
        /// <summary>
        /// No solution ids are given, so the delete validation refuses the call.
        /// </summary>
        public Task<ServiceResponse<bool>> DeleteSolutionById()
        {
            return ValidateDeleteItemAsync(new Guid[0], Guid.Empty);
        }

        /// <summary>
        /// Query script (qsq) blob of the latest version of the solution.
        /// </summary>
        public ServiceResponse<object> GetQueryContent(Guid libraryId, Guid solutionId)
        {
            var blob = LatestSolution(x => x.StoreId == libraryId && x.ScriptId == solutionId)
                .SelectMany(x => x.ScriptFiles).Where(x => x.BlobType == (int)BlobType.Query)
                .Select(x => new ScriptBlob { Id = x.Id, FileContent = x.FR_FileBlob_ScriptFiles.FileContent }).FirstOrDefault();
            return Found<object>(blob, "QueryScript_NOT_FOUND");
        }

        public ServiceResponse<DownloadJsonModel> ImportFieldDetailsFromTemplate(TemplateSchemaPost schemaDetails)
        {
            return iIntegrationServerSchemaService.GetSchemaFromTemplate(schemaDetails);
        }

        /// <summary>
        /// The worksheet names of the uploaded template, returned with the template itself.
        /// </summary>
        public ServiceResponse<ExcelTemplateModel> GetSheetDetailsFromTemplate(TemplateSchemaPost schemaDetails)
        {
            var sheets = iIntegrationServerSchemaService.GetSheets(schemaDetails);
            return new ServiceResponse<ExcelTemplateModel> { ResponseStatus = sheets.ResponseStatus, Errors = sheets.Errors, Result = new ExcelTemplateModel { RowSources = sheets.Result, FileBlob = schemaDetails.FileBlob } };
        }

        /// <summary>
        /// Reads the requested columns of each named solution over one connection.
        /// </summary>
        public ServiceResponse<List<OutputReferenceDataModel>> GetReferenceData(List<ReferenceSchemaDataModel> solutionCollection)
        {
            using (var connection = new SqlConnection(sqlManager.ConnectionString))
            {
                connection.Open();
                var data = solutionCollection.Select(x => GetDataFromSolution(finxContext, x, connection)).ToList();
                return new ServiceResponse<List<OutputReferenceDataModel>> { ResponseStatus = ResponseStatus.Success, Result = data };
            }
        }

        /// <summary>
        /// The teamspace's ODC template with ~?ConnectionUrl?~ and ~?SolutionName?~ replaced by the
        /// solution's data connection URL and name.
        /// </summary>
        public async Task<ServiceResponse<object>> CreateODCFileAsync(Guid libraryId, string solutionName, HttpRequestMessage httpRequestMessage)
        {
            var template = await applicationDefaultsService.GetDefaultOdcTemplate();
            if (string.IsNullOrEmpty(template.Result))
                return Found<object>(null, "OdcTemplate_NOT_FOUND");
            var content = template.Result.Replace("~?ConnectionUrl?~", CreateDataConnectionURL(libraryId.ToString(), solutionName, httpRequestMessage)).Replace("~?SolutionName?~", solutionName);
            return Found<object>(new { FileName = solutionName + ".odc", FileContent = content }, null);
        }

        /// <summary>
        /// All script blobs (query script and RFQ) of the latest version of the named solution.
        /// </summary>
        public async Task<ServiceResponse<object>> CreateQueryFileAsync(Guid libraryId, string solutionName)
        {
            var blobs = await LatestSolution(x => x.StoreId == libraryId && x.FileName == solutionName).SelectMany(x => x.ScriptFiles)
                .Select(x => new { x.FileName, x.BlobType, x.FR_FileBlob_ScriptFiles.FileContent }).ToListAsync();
            return Found<object>(blobs.Count > 0 ? blobs : null, "Solution_NOT_FOUND");
        }

        /// <summary>
        /// Stores the list (a JSON array of objects with "email") on every version of the solution.
        /// </summary>
        public async Task<ServiceResponse<bool>> CreateNotificationListAsync(Guid libraryId, string solutionName, string jsonNotificationList)
        {
            var versions = await iFileInfoScriptRepository.GetAllAsync(x => x.StoreId == libraryId && x.FileName == solutionName && x.TeamspaceId == finxContext.TeamspaceId && x.TenantId == finxContext.TenantId);
            foreach (var version in versions)
                version.NotificationList = jsonNotificationList;
            await iFileInfoScriptRepository.SaveChangesAsync();
            return Found(versions.Count > 0, "Solution_NOT_FOUND", versions.Count > 0);
        }

        /// <summary>
        /// Excel column names A, B, ... up to the last column of a worksheet (XFD).
        /// </summary>
        public ServiceResponse<IEnumerable<string>> GetColumnList()
        {
            return new ServiceResponse<IEnumerable<string>> { ResponseStatus = ResponseStatus.Success, Result = Enumerable.Range(1, 16384).Select(GetColumnNameForSSG).ToList() };
        }

        /// <summary>
        /// Users of the tenant whose e-mail is on the solution's notification list.
        /// </summary>
        public ServiceResponse<IQueryable<UserModel>> GetNotifiedUsersList(Guid libraryId, string schemaName)
        {
            var emails = GetRecipientList(schemaName, libraryId).ToList();
            var users = userRepository.Get(x => x.TenantId == finxContext.TenantId && emails.Contains(x.Email))
                .Select(x => new UserModel { UserId = x.UserId, TenantId = x.TenantId, UserName = x.UserName, FirstName = x.FirstName, LastName = x.LastName, DisplayName = x.DisplayName, Email = x.Email });
            return new ServiceResponse<IQueryable<UserModel>> { ResponseStatus = ResponseStatus.Success, Result = users };
        }

        /// <summary>
        /// IsEdited tells whether a draft (in review) version exists; SelectedWorkflow is the
        /// review process of the latest version.
        /// </summary>
        public ServiceResponse<SchemaStatus> GetSolutionStatusDetails(Guid libraryId, string schemaName)
        {
            var versions = iFileInfoScriptRepository.Get(x => x.StoreId == libraryId && x.FileName == schemaName && x.TeamspaceId == finxContext.TeamspaceId && x.TenantId == finxContext.TenantId && x.State == (int)DAL.Entities.Constants.State.Active);
            var latest = versions.FirstOrDefault(x => x.IsLatest);
            return Found(latest == null ? null : new SchemaStatus { IsEdited = versions.Any(x => x.Status == (int)EntityCommonState.InReview), SelectedWorkflow = latest.DataReviewProcess }, "Solution_NOT_FOUND");
        }

        /// <summary>
        /// Reference data solutions of the current teamspace and the global ones, grouped by
        /// teamspace and library.
        /// </summary>
        public ServiceResponse<List<SolutionTeamspace>> GetAllAppSolutions()
        {
            var solutions = iFileInfoScriptRepository.GetAllAppsAndGlobalSolutions(finxContext.TeamspaceId, finxContext.TenantId.Value);
            var result = solutions.GroupBy(x => new { x.scriptFiles.TeamspaceId, x.TeamspaceName }).Select(t => new SolutionTeamspace
            {
                Id = t.Key.TeamspaceId.ToString(),
                Name = t.Key.TeamspaceName,
                Library = t.GroupBy(x => new { x.scriptFiles.StoreId, x.LibraryName }).Select(l => new SolutionLibrary
                {
                    Id = l.Key.StoreId.ToString(),
                    Name = l.Key.LibraryName,
                    Solution = l.Select(x => new Solutions { Id = x.scriptFiles.ScriptId.ToString(), Name = x.scriptFiles.FileName }).ToList()
                }).ToList()
            }).ToList();
            return new ServiceResponse<List<SolutionTeamspace>> { ResponseStatus = ResponseStatus.Success, Result = result };
        }

        /// <summary>
        /// Visible schema columns of the solution found by teamspace, library and solution name.
        /// </summary>
        public ServiceResponse<List<DataSourceSchemaColumns>> GetSolutionMetadata(string teamspaceName, string libraryName, string solutionName)
        {
            var solution = iFileInfoScriptRepository.GetSolutionMetadata(teamspaceName, libraryName, solutionName);
            return Found(solution == null ? null : GetReferenceSchemaColumnsFromSolution(solution.FR_FileInfo_ReferenceSchemaInfo, true), "Solution_NOT_FOUND");
        }

        public ServiceResponse<bool> EvaluateExcelFormula(FormulaEvalModel formulaEvaluationModel)
        {
            return iIntegrationServerSchemaService.EvaluateExcelFormula(formulaEvaluationModel);
        }

        /// <summary>
        /// Rows of the named solution's latest data that match queryModel.Query, with the requested
        /// columns, as {"Value": [...]}. The solution is found by teamspace id when given, else by
        /// teamspace (app) name.
        /// </summary>
        public async Task<ServiceResponse<JObject>> GetReferenceDataByFilterQuery(ReferenceSchemaQueryModel queryModel)
        {
            FR_FileInfo_ScriptFiles solution;
            if (queryModel.TeamspaceId != Guid.Empty)
            {
                var libraryIds = libraryRepository.Get(x => x.TeamspaceId == queryModel.TeamspaceId && x.Name == queryModel.LibraryName).Select(x => x.id);
                solution = await iFileInfoScriptRepository.Get(x => libraryIds.Contains(x.StoreId) && x.FileName == queryModel.SolutionName && x.IsLatest).FirstOrDefaultAsync();
            }
            else
                solution = iFileInfoScriptRepository.GetSolutionMetadata(queryModel.AppName, queryModel.LibraryName, queryModel.SolutionName);
            if (solution == null)
                return Found<JObject>(null, "Solution_NOT_FOUND");
            var properties = ValidateAndAddPropertiesForRefDataQuery(GetReferenceSchemaColumnsFromSolution(solution.FR_FileInfo_ReferenceSchemaInfo, false), queryModel.ColumnName);
            var query = iFileInfoScriptRepository.SelectReferenceDataLibraryQuery(solution.StoreId, solution.ScriptId, properties, queryModel.SolutionName, queryModel.Query);
            using (var connection = new SqlConnection(sqlManager.ConnectionString))
            {
                connection.Open();
                var table = sqlManager.GetDataTable(query, CommandType.Text, connection, null);
                return Found(new JObject { { "Value", JArray.FromObject(table) } }, null);
            }
        }

        private IQueryable<FR_FileInfo_ScriptFiles> LatestSolution(System.Linq.Expressions.Expression<Func<FR_FileInfo_ScriptFiles, bool>> condition)
        {
            return iFileInfoScriptRepository.Get(x => x.TeamspaceId == finxContext.TeamspaceId && x.TenantId == finxContext.TenantId && x.IsLatest).Where(condition);
        }

        /// <summary>
        /// Success with the result, or NotFound with the error code when nothing was found (by
        /// default: when the result is null).
        /// </summary>
        private static ServiceResponse<T> Found<T>(T result, string notFoundCode, bool? found = null)
        {
            var response = new ServiceResponse<T> { ResponseStatus = ResponseStatus.Success, Result = result };
            if (!(found ?? result != null))
                response.AddError(notFoundCode, notFoundCode).ResponseStatus = ResponseStatus.NotFound;
            return response;
        }
    }
}
