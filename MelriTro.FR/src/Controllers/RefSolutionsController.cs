/*
 * Exposes a library's reference-solution and dataset operations as Web API endpoints. Most
 * endpoints sit under a library-scoped route prefix, and some are rooted elsewhere through "~/"
 * templates. Each action binds values from the route, query string or body and makes exactly one
 * call on an injected service. All but GetSolutionStatusDetails pass that call's outcome to
 * GetResponse from the base controller. Most work goes to the data store service; the scheduler
 * service is used only to queue a query job, and the solution service only for the name check. Two
 * actions decode base64 uploads into bytes first, and the actions share no state beyond the
 * services stored at construction.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Validators;

using System.Threading.Tasks;
using MelriTro.SharedInfra.Models;
using Newtonsoft.Json.Linq;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Models.IS;

namespace MelriTro.FR.Controllers
{
    /// <summary>
    /// Relative Route templates below are appended to this prefix, so each of them carries a
    /// libraryId segment. Templates that start with "~/" replace the prefix entirely, and their
    /// actions get libraryId only when their own template or the query string supplies it.
    /// </summary>
    [RoutePrefix("api/v1/fr/library/{libraryId}/refsolutions")]
    public class RefSolutionsController : FinxApiController
    {
        /// <summary>
        /// Used only by QueryRunLater to queue a job.
        /// </summary>
        private readonly ISchedulerService DataStoreSchedulerService = null;
        /// <summary>
        /// Target of every action except Head and QueryRunLater; all schema, data, dataset and file
        /// work goes through it.
        /// </summary>
        private readonly IDataStoreService DataStoreService = null;
        /// <summary>
        /// Read only in Head, which passes it to the solution service; the same context object is
        /// also handed to the base constructor.
        /// </summary>
        private readonly SharedInfra.FinxContext finxContext = null;
        /// <summary>
        /// Used only by Head for the name lookup.
        /// </summary>
        private readonly ISolutionService SolutionService = null;
        /// <summary>
        /// Services arrive by constructor injection. The null initializers on these readonly fields
        /// are overwritten here before any action can run, and readonly fields cannot be reassigned
        /// afterwards.
        /// </summary>
        public RefSolutionsController(IDataStoreService dataStoreService, SharedInfra.FinxContext finxContext, ISchedulerService dataStoreSchedulerService, ISolutionService solutionService) : base(finxContext)
        {
            this.DataStoreService = dataStoreService;
            this.finxContext = finxContext;
            this.DataStoreSchedulerService = dataStoreSchedulerService;
            this.SolutionService = solutionService;
        }

        /// <summary>
        /// Checks whether a solution with the given name exists in the library.
        /// </summary>
        [HttpGet]
        [Route("checkbyname")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        [FinxSolutionAuthorization(Param:"libraryId", Level: SolutionAuthLevel.INDIVIDUAL_SOLUTION)]
        public async Task<IHttpActionResult> Head(Guid libraryId)
        {
            // Read from the raw query string rather than bound as a parameter, so a missing name
            // key yields null, which is passed on as is. For example, ?name=Rates gives "Rates".
            var name = System.Web.HttpContext.Current.Request.QueryString["name"];
            // The explicit cast fixes the awaited type as ServiceResponse<dynamic>. If the
            // returned object is not a task of exactly that type, the cast throws at run time
            // instead of awaiting.
            var result = await (Task<ServiceResponse<dynamic>>)SolutionService.CheckSolutionByNameAsync(this.finxContext, libraryId, name);
            return GetResponse(result);
        }

        /// <summary>
        /// Gets the sperific solution detail by solutionName.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{solutionName}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> GetSolutionDetailsbyName(Guid libraryId, string solutionName)
        {
            // Arguments go name first, then library, which is the reverse of the GetDataColumns
            // call below.
            var result = await DataStoreService.GetFieldDetails(solutionName, libraryId);
            return GetResponse(result);
        }

        /// <summary>
        /// Gets the sperific Data Columns for Solution.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{solutionName}/DataColumns")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> GetDataColumns(Guid libraryId, string solutionName)
        {
            // Library comes first here, then the solution name from the route segment.
            var result = await DataStoreService.GetDataColumns(libraryId, solutionName);
            return GetResponse(result);
        }

        /// <summary>
        /// The posted definition and the route's libraryId go to CreateSolution, and the returned
        /// task is cast the same way as in Head.
        /// </summary>
        [HttpPost]
        [Route("syncsubmit")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        [FinxSolutionAuthorization(Param: "libraryId", Level: SolutionAuthLevel.INDIVIDUAL_SOLUTION)]
        [ValidateModel]
        public async Task<IHttpActionResult> SubmitSync(Guid libraryId, [FromBody] DataStoreSolutionPost referenceSchemaPost)
        {
            ServiceResponse<dynamic> result = await (Task<ServiceResponse<dynamic>>)DataStoreService.CreateSolution(referenceSchemaPost, libraryId);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("dataset/syncsubmit")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        [FinxSolutionAuthorization(Param: "libraryId", Level: SolutionAuthLevel.INDIVIDUAL_SOLUTION)]
        [ValidateModel]
        public async Task<IHttpActionResult> SolutionDatasetSyncSubmit(Guid libraryId, [FromBody] SolutionDatasetPost solutionDSPost)
        {
            // Same shape as SubmitSync, but the dataset post goes to CreateSolutionDataset.
            ServiceResponse<dynamic> result = await (Task<ServiceResponse<dynamic>>)DataStoreService.CreateSolutionDataset(solutionDSPost, libraryId);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("syncsubmit/update/{solutionName}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        [FinxSolutionAuthorization(Param: "libraryId", Level: SolutionAuthLevel.INDIVIDUAL_SOLUTION)]
        [ValidateModel]
        public async Task<IHttpActionResult> ReSubmitSync(Guid libraryId, string solutionName, [FromBody] UpdateSchemaModel updateSolutionModel)
        {
            // The solutionName segment picks the solution to update; model, name and library are
            // passed to UpdateSchema in that order.
            var result = await DataStoreService.UpdateSchema(updateSolutionModel, solutionName, libraryId);
            return GetResponse(result);
        }

        /// <summary>
        /// This is a synchronous action that calls GetQueryContent without await and hands its
        /// result straight to GetResponse. The {solutionid} segment binds to the solutionid
        /// parameter.
        /// </summary>
        [HttpGet]
        [Route("{solutionid}/queryscript/content/download")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public IHttpActionResult GetQueryContent(Guid libraryId, Guid solutionid)
        {
            var result = DataStoreService.GetQueryContent(libraryId,solutionid);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("publish")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        [FinxSolutionAuthorization(Param: "libraryId", Level: SolutionAuthLevel.INDIVIDUAL_SOLUTION)]
        public async Task<IHttpActionResult> Publish(Guid libraryId, PublishSchemaPost publishSchema)
        {
            // Unlike most actions, this one hands the current HttpContext to the service along
            // with the posted data and the library id.
            var result = await DataStoreService.PublishRFQTemplate(publishSchema, libraryId, System.Web.HttpContext.Current);
            return GetResponse(result);
        }

        /// <summary>
        /// Guarded by Authorize and account/user validation, with none of the Finx permission
        /// attributes the nearby actions carry.
        /// </summary>
        [HttpPost]
        [Route("ImportSchemaFromTemplate")]
        [ValidateAccountAndUser]
        [Authorize] // this function is only used for intial template upload and no FR-API used.
        public IHttpActionResult ImportSchemaFromTemplate(TemplateSchemaPost templateSchemaPost)
        {
            // The posted template model is passed through unchanged and synchronously.
            var result = DataStoreService.ImportFieldDetailsFromTemplate(templateSchemaPost);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("ImportSchemaFromQuery")]
        [ValidateAccountAndUser]
        [Authorize] // this function is only used for intial template upload and no FR-API used.
        public IHttpActionResult ImportSchemaFromQuery(TemplateSchemaBlob queryBlob)
        {
            // src is expected as a data URL, and only the segment after the first comma is kept.
            // For example, "data:application/octet-stream;base64,QUJD" splits into two parts, and
            // blobParts[1] is "QUJD". Text with no comma gives a one-element array, so indexing
            // [1] throws IndexOutOfRangeException.
            string[] blobParts = queryBlob.src.Split(',');
            // This overwrites src on the bound model, so from here on it holds only the base64
            // payload.
            queryBlob.src = blobParts[1];
            // Convert.FromBase64String throws FormatException when the payload is not valid
            // base64.
            byte[] bytes = Convert.FromBase64String(queryBlob.src);

            // Wraps the decoded bytes and the original upload name for ImportFieldDetails.
            var schema = new DownloadSchemaPost()
            {
                FileBlob = bytes,
                DownloadFileName = queryBlob.name
            };

            // The suffix test ignores case, so "Load.qsq" and "LOAD.QSQ" both set the script type.
            // Any other name leaves ScriptType at whatever the model's default is.
            if(queryBlob.name.EndsWith(".qsq", StringComparison.InvariantCultureIgnoreCase))
            {
                schema.ScriptType = "SapDownload";
            }

            var result = DataStoreService.ImportFieldDetails(schema);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("delete/validate")]
        [FinxAuthorization(EnumAuthorization.VALIDATE_BEFORE_DELETE)]
        public async Task<IHttpActionResult> ValidateDeleteItem([FromBody] Guid[] SolutionIds, Guid libraryId)
        {
            // The body is a JSON array of GUIDs, and those ids go to the service together with the
            // library id from the route.
            var result = await DataStoreService.ValidateDeleteItemAsync(SolutionIds, libraryId);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VALIDATE_BEFORE_DELETE)]
        [FinxSolutionAuthorization(Param: "libraryId", Level: SolutionAuthLevel.INDIVIDUAL_SOLUTION)]
        public async Task<IHttpActionResult> DeleteById([FromBody] Guid[] solutionNames)
        {
            // The body is bound as an array of GUIDs despite the parameter name. Only these ids
            // reach DeleteSolutionAsync; no library id is passed.
            var result = await DataStoreService.DeleteSolutionAsync(solutionNames);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("QueryRunLater")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [Authorize]
        public async Task<IHttpActionResult> QueryRunLater([FromBody] ScheduleJobDetail jobDetail)
        {
            // Hands the posted job detail to the scheduler service instead of running the query
            // within this request.
            var result = await DataStoreSchedulerService.AddReferenceDataJob(jobDetail);
            return GetResponse(result);
        }

        /// <summary>
        /// Gets the sperific sperific reference solutions query script content.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{solutionId}/QuerySolution/content")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public IHttpActionResult GetQuerySolutionById(Guid libraryId, Guid solutionid)
        {
            // Makes the same service call with the same arguments as GetQueryContent above, under
            // a second route. The {solutionId} segment binds to solutionid because Web API matches
            // route value names without regard to case.
            var result = DataStoreService.GetQueryContent(libraryId, solutionid);
            return GetResponse(result);
        }

        /// <summary>
        /// Save reference data to database
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("{solutionId}/SaveData")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.VIEW)]

        public async Task<IHttpActionResult> SaveData([FromBody] List<JObject> data, [FromUri] Guid libraryId, [FromUri]Guid solutionId)
        {
            // Re-serializes the bound rows into one JSON text for the service. For example, a body
            // of [{"a":1},{"a":2}] becomes "[{\"a\":1},{\"a\":2}]", and numberOfrecords is 2.
            string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            int numberOfrecords = (int)data.Count;
            // The record count and the current HttpContext are sent alongside the JSON text.
            var result = await DataStoreService.Save(jsonString, libraryId, solutionId, numberOfrecords, System.Web.HttpContext.Current);
            return GetResponse(result);
        }

        /// <summary>
        /// Gets the dataversion of destination file for the solution.
        /// </summary>
        /// <returns></returns>

        [HttpGet]
        [Route("{solutionId}/GetDataVersion")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> GetDataVersion([FromUri] Guid libraryId, [FromUri] Guid solutionId)
        {
            // Both ids come from the URI: solutionId from the route segment and libraryId from the
            // prefix.
            var result = await DataStoreService.GetDataVersion(libraryId, solutionId);
            return GetResponse(result);
        }

        /// <summary>
        /// Check if dataversion matches with the file version for the reference soution
        /// </summary>
        /// <param name="libraryId"></param>
        /// <param name="solutionId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("{solutionId}/CheckDataVersion/{version}")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> CheckDataVersion(String version, [FromUri] Guid libraryId, [FromUri] Guid solutionId)
        {
            // The version arrives as a route string and is passed on unparsed; for example,
            // .../CheckDataVersion/3 gives "3".
            var result = await DataStoreService.CheckReferenceDataVersion(version, libraryId, solutionId);
            return GetResponse(result);
        }

        [HttpGet]
        [Route("{solutionId}/Data")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> Data([FromUri] Guid libraryId, [FromUri] Guid solutionId)
        {
            // Returns whatever GetDataByID yields for the library and solution pair.
            var result = await DataStoreService.GetDataByID(libraryId, solutionId);
            return GetResponse(result);
        }
        /// <summary>
        /// Gets the OData for Application referenceTaleSchema using libraryId and reference dataschema name.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{solutionName}/OData")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> GetODataForSolution([FromUri] Guid libraryId, string solutionName)
        {
            // Forwards the raw HttpRequestMessage so the service can read the incoming request
            // beyond the two values bound here.
            var result = await DataStoreService.GetDataValuesAsync(libraryId, solutionName, Request);
            return GetResponse(result);
        }

        /// <summary>
        /// Gets the OData for Application referenceTaleSchema using libraryName and reference dataschema name.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("~/api/v1/fr/teamspace/{teamspaceName}/library/{libraryName}/refsolutions/{solutionName}/ODataByName")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> GetODataForSolutionFromName([FromUri] string libraryName, string solutionName, string teamspaceName)
        {
            // Identifies the solution by teamspace, library and solution names taken from the "~/"
            // route instead of by library id, and forwards the request as well.
            var result = await DataStoreService.GetDataValuesAsyncByName(libraryName, solutionName, teamspaceName, Request);
            return GetResponse(result);
        }
        /// <summary>
        /// Exports DataSchema to .odc file
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{solutionName}/ExportODC")]
        [ValidateAccountAndUser]
        [WindowsAuthorization(true)]
        public async Task<IHttpActionResult> ExportODC([FromUri] Guid libraryId, string solutionName)
        {
            // This is the only action guarded by WindowsAuthorization instead of
            // FinxAuthorization. The returned task is cast as in Head.
            var result = await (Task<ServiceResponse<dynamic>>)DataStoreService.CreateODCFileAsync(libraryId, solutionName, Request);
            return GetResponse(result);
        }

        /// <summary>
        /// Exports Query Scripted to .qsq and .qsc file
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("{solutionName}/ExportQueryFile")]
        [ValidateAccountAndUser]
        [Authorize]
        public async Task<IHttpActionResult> ExportQueryFile([FromUri] Guid libraryId, string solutionName)
        {
            // Guarded only by Authorize, and unlike ExportODC the request is not forwarded to the
            // service.
            var result = await (Task<ServiceResponse<dynamic>>)DataStoreService.CreateQueryFileAsync(libraryId, solutionName);
            return GetResponse(result);
        }

        [HttpGet]
        [Route("{solutionName}/GetSolutionStatusDetails")]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public ServiceResponse<SchemaStatus> GetSolutionStatusDetails(string libraryId,string solutionName)
        {           
            // libraryId is bound as a string from the route prefix and converted here, so new Guid
            // throws FormatException for text that is not a GUID. The ServiceResponse is returned
            // as the action result, so Web API serializes it as the body without GetResponse.
            return DataStoreService.GetSolutionStatusDetails(new Guid(libraryId), solutionName);
        }

        [HttpPost]
        [Route("GetWorksheets")]
        [ValidateAccountAndUser]
        [Authorize] // this function is only used for intial template upload and no FR-API used.
        public async Task<IHttpActionResult> GetTemplateWorksheets(TemplateSchemaBlob excelFileBlob)
        {
            // Uses the same data-URL decoding as ImportSchemaFromQuery: the text after the first
            // comma is base64-decoded, and the same exceptions apply for a missing comma or a bad
            // payload.
            string[] blobParts = excelFileBlob.src.Split(',');
            excelFileBlob.src = blobParts[1];
            byte[] bytes = Convert.FromBase64String(excelFileBlob.src);

            var schema = new TemplateSchemaPost()
            {
                FileBlob = bytes,
                ResultFileName = excelFileBlob.name
            };
            // The method is declared async but awaits nothing, so it runs synchronously and
            // returns an already finished task.
            var result = DataStoreService.GetSheetDetailsFromTemplate(schema);
            return GetResponse(result);
        }
        [HttpGet]
        [Route("GetExcelColumns")]
        [ValidateAccountAndUser]
        [Authorize] // this function is only used for intial template upload and no FR-API used.
        public async Task<IHttpActionResult> GetColumnsList()
        {
            // Takes no input at all; like GetTemplateWorksheets, it is async without awaiting.
            var result = DataStoreService.GetColumnList();
            return GetResponse(result);
        }

        [HttpPost]
        [Route("{solutionName}/CreateNotification")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        [FinxSolutionAuthorization(Param: "libraryId", Level: SolutionAuthLevel.INDIVIDUAL_SOLUTION)]
        public async Task<IHttpActionResult> CreateNotificationList([FromUri] Guid libraryId, string solutionName, [FromBody] JArray jsonNotificationList)
        {
            // JArray.ToString() produces indented JSON text, so the service receives the
            // notification list as a string rather than as a token tree.
            var serviceresponse =  await DataStoreService.CreateNotificationListAsync(libraryId, solutionName, jsonNotificationList.ToString());
            return GetResponse(serviceresponse);
        }

        [HttpGet]
        [Route("~/api/v1/fr/refsolutions/AllAppSolutions")]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public IHttpActionResult GetAllAppSolutions()
        {
            // The "~/" route drops the library prefix, and the call takes no arguments.
            var result = this.DataStoreService.GetAllAppSolutions();
            return GetResponse(result);
        }

        [HttpGet]
        [Route("~/api/v1/fr/dataset/solutions")]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public IHttpActionResult GetAllSolutionDataset()
        {
            // Makes the same GetAllAppSolutions call as the action above, exposed under the
            // dataset route.
            var result = this.DataStoreService.GetAllAppSolutions();
            return GetResponse(result);
        }

        [HttpGet]
        [Route("~/api/v1/fr/refsolutions/SolutionMetaData")]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public IHttpActionResult GetSolutionMetaData()
        {
            // Each name is read from the query string, and a missing key gives null. For example,
            // ?teamspacename=T&libraryname=L&solutionname=S yields T, L and S.
            var libraryName = System.Web.HttpContext.Current.Request.QueryString["libraryname"];
            var solutionName = System.Web.HttpContext.Current.Request.QueryString["solutionname"];
            var teamspaceName = System.Web.HttpContext.Current.Request.QueryString["teamspacename"];

            // Arguments go in teamspace, library, solution order, not the order in which they were
            // read above.
            var result = this.DataStoreService.GetSolutionMetadata(teamspaceName, libraryName, solutionName);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("ValidateFormula")]
        [Authorize]
        public IHttpActionResult ValidateFormula(FormulaEvalModel formulaEvaluationModel)
        {
            // Synchronous; the posted formula model goes straight to EvaluateExcelFormula.
            var res = this.DataStoreService.EvaluateExcelFormula(formulaEvaluationModel);
            return GetResponse(res);
        }

        /// <summary>
        /// Copies an existing reference data solution
        /// </summary>
        [HttpPost]
        [Route("copySolution")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        [FinxSolutionAuthorization(Param: "libraryId", Level: SolutionAuthLevel.INDIVIDUAL_SOLUTION)]
        public async Task<IHttpActionResult> CopySolution(Guid libraryId, ReferenceDataCopySolutionPost copySolutionMeta)
        {
            // The posted copy metadata and the route library go to CopyReferenceDataSolution.
            var result = await DataStoreService.CopyReferenceDataSolution(copySolutionMeta, libraryId);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("syncsubmit/updateSolutionDS/{solutionDSName}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        [FinxSolutionAuthorization(Param: "libraryId", Level: SolutionAuthLevel.INDIVIDUAL_SOLUTION)]
        [ValidateModel]
        public async Task<IHttpActionResult> ReSubmitSolutionDSSync([FromUri] Guid libraryId, string solutionDSName, [FromBody] SolutionDatasetPut updateSolutionSchemaModel)
        {
            // The solutionDSName route segment names the dataset schema to update, and the put
            // model comes from the body.
            var result = await DataStoreService.UpdateSolutionDatasetSchema(updateSolutionSchemaModel, solutionDSName, libraryId);
            return GetResponse(result);
        }

        /// <summary>
        /// Gets the OData for Application referenceTaleSchema using libraryName and reference dataschema name.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("~/api/v1/fr/teamspace/{teamspaceName}/library/{libraryName}/refsolutions/{datasetSchemaName}/ODataForDataset")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> GetODataForDataset([FromUri] Guid libraryId, string datasetSchemaName)
        {
            // libraryId is not a segment of this "~/" template, so [FromUri] binds it from the
            // query string. The teamspace and library names in the template are not passed to the
            // service.
            var result = await DataStoreService.GetDataValuesDatasetSchemaAsync(libraryId, datasetSchemaName, Request);
            return GetResponse(result);
        }

        /// <summary>
        /// Gets the dataset schema listing for the teamspace.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("datasetName/{TeamspaceId}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        [FinxSolutionAuthorization(Param: "libraryId", Level: SolutionAuthLevel.INDIVIDUAL_SOLUTION)]
        [ValidateModel]
        public async Task<IHttpActionResult> GetDatasetDetailsbyName(Guid libraryId, [FromUri] Guid? TeamspaceId)
        {
            // Only TeamspaceId reaches the service; libraryId is bound from the route prefix but
            // not forwarded.
            var result = await DataStoreService.GetMasterSchemaListing(TeamspaceId);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("~/api/v1/fr/library/{libraryId}/dataset/{datasetName}/data")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> SaveDatasetData(Guid libraryId,string datasetName, JArray data)
        {
            // The JArray body is passed as a token tree, unlike CreateNotificationList, which
            // turns it into text.
            var result = await DataStoreService.SaveDatasetData(libraryId, datasetName, data);
            return GetResponse(result);
        }
        [HttpPost]
        [Route("~/api/v1/fr/library/{libraryId}/dataset/{datasetName}/get")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> GetDatasetData([FromUri]Guid libraryId, [FromUri] string datasetName, ReferenceSchemaDataModel datasetModel)
        {
            // The dataset model comes from the body of this POST, while the library and dataset
            // come from the route.
            var result = await DataStoreService.GetSolutionDatasetData(libraryId, datasetName, datasetModel);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("~/api/v1/fr/library/{libraryId}/dataset/{datasetName}/dataUpdate")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> UpdateDatasetData(Guid libraryId, string datasetName, UpdateDatasetDataModel model)
        {
            // Only the Data and FilterQuery members of the posted model are forwarded.
            var result = await DataStoreService.UpdateDatasetData(libraryId, datasetName, model.Data, model.FilterQuery);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("~/api/v1/fr/library/{libraryId}/dataset/{datasetName}/dataUpsert/{keyColumn}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> UpsertDatasetData(Guid libraryId, string datasetName, JArray data, string keyColumn)
        {
            // keyColumn comes from the last route segment and is passed along with the rows; for
            // example, .../dataUpsert/Code gives "Code".
            var result = await DataStoreService.UpsertDatasetData(libraryId, datasetName, data, keyColumn);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("~/api/v1/fr/dataset/{datasetId}/delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> DeleteSolutionDatasetAsync(Guid dataSetId)
        {
            // The {datasetId} route value binds to dataSetId because names match without regard to
            // case. Only that id goes to the service.
            var result = await DataStoreService.DeleteSolutionDatasetAsync(dataSetId);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("datasetData/{datasetName}/delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> DeleteSolutionDatasetDataAsync(Guid libraryId, string datasetName, UpdateDatasetDataModel model)
        {
            // Only FilterQuery is taken from the model; its Data member is not used by this
            // action.
            var result = await DataStoreService.DeleteSolutionDatasetDataAsync(libraryId, datasetName, model.FilterQuery);
            return GetResponse(result);
        }

        [HttpGet]
        [Route("~/api/v1/fr/library/{libraryId}/dataset/{datasetName}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.VIEW)]
        public async Task<IHttpActionResult> GetDatasetDetailsbyName(Guid libraryId, string datasetName)
        {
            // An overload of the teamspace listing action above, told apart by its parameter list
            // and route. Name comes before library in this call.
            var result = await DataStoreService.GetDatasetFieldDetails(datasetName, libraryId);
            return GetResponse(result);
        }
    }
}
