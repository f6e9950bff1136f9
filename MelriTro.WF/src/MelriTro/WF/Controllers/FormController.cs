/*
 * Web API controller for the runtime side of workflow forms under api/v1/wf/form: serving script
 * and style assets, rendering form markup and extended controls, creating, updating, deleting and
 * cloning drafts and form items, posting form data, running data connections, storing attachments
 * and validating forms. Each action collects its inputs from the route, the body or the query
 * string through HttpContext.Current and hands them to formRenderingService, or to
 * dataPostingService for posting. Most actions log on entry and exit, and all of them turn the
 * service result into an HTTP result with the base class's GetResponse or GetRawResponse, except
 * HandleAttachments, which returns Ok directly. The injected FinxContext is shared with the base
 * class, and the two markup actions write TeamspaceId and LoggedInUserId on it before calling the
 * service.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.SharedInfra.Validators;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared.Models;
using MelriTro.Workflow.Shared.Models.Forms;
using MelriTro.WF.Interfaces;
using MelriTro.WF.Models;
namespace MelriTro.WF.Controllers
{
    [RoutePrefix("api/v1/wf/form")]
    public class FormController : FinxApiController
    {
        /// <summary>
        /// Every dependency comes in through the constructor. The same FinxContext instance is
        /// passed to the base class and kept here, so the writes in the markup actions land on the
        /// context the base class holds.
        /// </summary>
        private ILogger<FormController> logger;
        private readonly IFormService formService = null;
        private readonly FinxContext finxContext = null;
        private readonly IFormRenderingService formRenderingService = null;
        private readonly IDataPostingService dataPostingService = null;
        private readonly IProcDefService procDefService = null;
        private readonly IDraftsService draftService = null;
        public FormController(IFormService form, IFormRenderingService rendering, IProcDefService procDef, FinxContext finxContext, IDataPostingService dataPosting, IDraftsService currentDraftService, ILogger<FormController> currentLogger) : base(finxContext)
        {
            this.formService = form;
            this.finxContext = finxContext;
            this.formRenderingService = rendering;
            this.procDefService = procDef;
            this.dataPostingService = dataPosting;
            this.draftService = currentDraftService;
            this.logger = currentLogger;
        }
        /// <summary>
        /// Returns a raw file rather than a wrapped model. The service result supplies the bytes,
        /// the content type and the cache lifetime in days, and the success flag comes from
        /// comparing ResponseStatus with Success.
        /// </summary>
        [Route("{procDefId}/js/{filename}")]
        [HttpGet]
        public async Task<IHttpActionResult> ServeJavascripts(string procDefId, string filename)
        {
            logger.LogDebug("Entering ServeJavascripts");
            var response = await this.formRenderingService.ServeJavascripts(procDefId, filename, true);
            logger.LogDebug("Exiting ServeJavascripts");
            return this.GetRawResponse(response.Result.FileContent, response.Result.ContentType, response.Result.CacheDays, response.ResponseStatus == ResponseStatus.Success, response.Errors);
        }
        /// <summary>
        /// Mirrors ServeJavascripts for stylesheets: it uses the same true third argument and
        /// builds the raw response in the same way.
        /// </summary>
        [Route("{procDefId}/css/{filename}")]
        [HttpGet]
        public async Task<IHttpActionResult> ServeStyles(string procDefId, string filename)
        {
            logger.LogDebug("Entering ServeStyles");
            var response = await this.formRenderingService.ServeStyles(procDefId, filename, true);
            logger.LogDebug("Exiting ServeStyles");
            return this.GetRawResponse(response.Result.FileContent, response.Result.ContentType, response.Result.CacheDays, response.ResponseStatus == ResponseStatus.Success, response.Errors);
        }
        /// <summary>
        /// Most inputs arrive as query-string values instead of route parameters: viewName,
        /// dataItemId, processId, aid (the assignment id), bUrl (the base URL), selectedTeamspaceId
        /// and selectedUserId. Any of these can be null when the key is absent.
        /// </summary>
        [Route("{solutionId}/{ComposerPkgID}/{procDefId}/markup")]
        [HttpGet]
        [ValidateAccountAndUser]
        [FinxSolutionAuthorization(SolutionAuthLevel.Runtime, "solutionId", EnumAuthorization.Read, true, "dataItemId", "QueryString", true)]
        public async Task<IHttpActionResult> GetFormMarkup(Guid solutionId, Guid procDefId, Guid ComposerPkgID)
        {
            logger.LogDebug("Entering GetFormMarkup");
            var viewName = System.Web.HttpContext.Current.Request.QueryString["viewName"];
            var itemId = System.Web.HttpContext.Current.Request.QueryString["dataItemId"];
            var processId = System.Web.HttpContext.Current.Request.QueryString["processId"];
            // This route reads the assignment id from the key "aid", while GetFormExtendedControls
            // reads it from "assignmentId", so each client call has to use the key its route
            // expects.
            var assignmentId = System.Web.HttpContext.Current.Request.QueryString["aid"];
            var baseUrl = System.Web.HttpContext.Current.Request.QueryString["bUrl"];
            var selectedTeamspace = System.Web.HttpContext.Current.Request.QueryString["selectedTeamspaceId"];
            var selectedUserId = System.Web.HttpContext.Current.Request.QueryString["selectedUserId"];
            // The selected ids are checked against the current context. A blank value leaves the
            // context as it is, and a value that is not blank but is not a GUID makes the Guid
            // constructor throw FormatException before the service runs.
            finxContext.TeamspaceId = string.IsNullOrWhiteSpace(selectedTeamspace) || new Guid(selectedTeamspace) != finxContext.TeamspaceId ? finxContext.TeamspaceId : new Guid(selectedTeamspace);
            finxContext.LoggedInUserId = string.IsNullOrWhiteSpace(selectedUserId) || new Guid(selectedUserId) != finxContext.LoggedInUserId ? finxContext.LoggedInUserId : new Guid(selectedUserId);
            logger.LogInformation($"Calling get markup with view:{viewName} and item:{itemId}");
            // Ids other than the route GUIDs go to the service as raw strings. This controller
            // does not parse them, so a missing key reaches the service as null.
            var response = await this.formRenderingService.GetFormMarkup(ComposerPkgID, procDefId, processId, assignmentId, itemId, viewName, baseUrl);
            logger.LogDebug("Exiting GetFormMarkup");
            return this.GetResponse(response);
        }
        /// <summary>
        /// Tenant, teamspace and user come from the route path rather than from the request
        /// context. The generated script is returned as a raw file in the same way as the static
        /// assets.
        /// </summary>
        [Route("{tenantId}/{teamspaceId}/{userId}/{procDefId}/plainjs/{viewName}")]
        [HttpGet]
        public async Task<IHttpActionResult> GetPlainJs(Guid tenantId, Guid teamspaceId, Guid userId, Guid procDefId, string viewName)
        {
            logger.LogDebug("Entering GetPlainJs");
            var response = await this.formRenderingService.GetWorkflowDynamicJavascript(tenantId, teamspaceId, userId, procDefId, viewName);
            logger.LogDebug("Exiting GetPlainJs");
            return this.GetRawResponse(response.Result.FileContent, response.Result.ContentType, response.Result.CacheDays, response.ResponseStatus == ResponseStatus.Success, response.Errors);
        }
        /// <summary>
        /// procDefId is bound as a string and converted with new Guid. A value that is not a GUID
        /// throws FormatException here, whereas routes typed as Guid fail during model binding.
        /// </summary>
        [HttpPost]
        [Route("{solutionId}/{procDefId}/drafts")]
        [ValidateAccountAndUser]
        [FinxSolutionAuthorization(SolutionAuthLevel.Runtime, "solutionId")]
        public async Task<IHttpActionResult> CreateDraft(string procDefId, [FromBody] FormItemCreationModel draftCreationModel)
        {
            logger.LogDebug("Entering CreateDraft");
            var allFiles = System.Web.HttpContext.Current.Request.Files;
            var response = await formRenderingService.CreateDraft(new Guid(procDefId), draftCreationModel);
            logger.LogDebug("Exiting CreateDraft");
            return this.GetResponse<DraftModel>(response);
        }
        /// <summary>
        /// fields is a simple type that does not appear in the route template, so Web API binds it
        /// from the query string. It is null when the key is absent.
        /// </summary>
        [HttpPost]
        [Route("{solutionId}/{procDefId}/dataitem/{dataItemId}/update")]
        [ValidateAccountAndUser]
        [FinxSolutionAuthorization(SolutionAuthLevel.Runtime, "solutionId", EnumAuthorization.Write, true, "dataItemId", "RouteParameter", true)]
        public async Task<IHttpActionResult> UpdateForm(Guid procDefId, Guid dataItemId, [FromBody] FormUpdateModel draftUpdateModel, string fields)
        {
            logger.LogDebug("Entering UpdateDraft");
            var response = await formRenderingService.UpdateFormData(procDefId, dataItemId, draftUpdateModel, fields);
            logger.LogDebug("Exiting UpdateDraft");
            return this.GetResponse(response);
        }
        /// <summary>
        /// The optional preserveData query value controls whether the data item behind the draft is
        /// kept. The service receives its inverse as the delete flag.
        /// </summary>
        [HttpPost]
        [Route("{solutionId}/drafts/{draftId}/delete")]
        [ValidateAccountAndUser]
        [FinxSolutionAuthorization(SolutionAuthLevel.Runtime, "solutionId", EnumAuthorization.Write, true, "dataItemId", "QueryString", false)]
        public async Task<IHttpActionResult> DeleteDraft(Guid draftId)
        {
            logger.LogDebug("Entering DeleteDraft");
            // bool.TryParse leaves the value false when parsing fails. For example,
            // "?preserveData=true" sends false (keep the data), while a missing key or
            // "?preserveData=yes" sends true (delete the data).
            var preserveDataItem = false;
            var preserveDataString = HttpContext.Current.Request.QueryString["preserveData"];
            if (!string.IsNullOrEmpty(preserveDataString))
            {
                bool.TryParse(preserveDataString, out preserveDataItem);
            }
            var response = await formRenderingService.DeleteDraft(draftId, !preserveDataItem);
            logger.LogDebug("Exiting DeleteDraft");
            return this.GetResponse<DraftModel>(response);
        }
        /// <summary>
        /// Both ids are bound from the route. solutionId appears only in the path, where the
        /// authorization attribute names it.
        /// </summary>
        [HttpPost]
        [Route("{solutionId}/{composerPkgId}/drafts/{draftId}/clone")]
        [ValidateAccountAndUser]
        [FinxSolutionAuthorization(SolutionAuthLevel.Runtime, "solutionId", EnumAuthorization.Write, true, "dataItemId", "QueryString", false)]
        public async Task<IHttpActionResult> CloneDraft(Guid draftId, Guid composerPkgId)
        {
            logger.LogDebug("Entering CloneDraft");
            var response = await formRenderingService.CloneDraft(draftId, composerPkgId);
            logger.LogDebug("Exiting CloneDraft");
            return this.GetResponse<DraftModel>(response);
        }
        /// <summary>
        /// The body supplies the view name, the field binding and the form XML. procDefId is passed
        /// on as a string without parsing.
        /// </summary>
        [Route("{solutionId}/{procDefId}/postdata")]
        [HttpPost]
        [ValidateAccountAndUser]
        [FinxSolutionAuthorization(SolutionAuthLevel.Runtime, "solutionId", EnumAuthorization.Read, false, null, null, true)]
        public async Task<IHttpActionResult> PostDataToSystem(string procDefId, [FromBody] Workflow.Shared.Models.Forms.DataPostingModel dataPostingModel)
        {
            logger.LogDebug("Entering PostDataToSystem");
            var response = await this.dataPostingService.PostToSAP(procDefId, dataPostingModel.ViewName, dataPostingModel.FieldBinding, dataPostingModel.FormXml);
            logger.LogDebug("Exiting PostDataToSystem");
            return this.GetResponse<DataPostingResultModel>(response);
        }
        /// <summary>
        /// The request model has no [FromBody] attribute, but as a complex type Web API still binds
        /// it from the body. A missing body leaves it null, and reading ConnectionName then throws
        /// NullReferenceException.
        /// </summary>
        [Route("{solutionId}/{procDefId}/dataconnection")]
        [HttpPost]
        [ValidateAccountAndUser]
        [FinxSolutionAuthorization(SolutionAuthLevel.Runtime, "solutionId", EnumAuthorization.Read, true, "dataItemId", "QueryString", true)]
        public async Task<IHttpActionResult> ExecuteDataConnection(Guid procDefId, AsyncDataConnectionRequestModel asyncDataConnectionRequest)
        {
            logger.LogDebug("Entering ExecuteDataConnection");
            var response = await this.formRenderingService.GetAsyncDataConnectionData(procDefId, asyncDataConnectionRequest.ConnectionName, asyncDataConnectionRequest.Filters, asyncDataConnectionRequest.UniqueLabel);
            logger.LogDebug("Exiting ExecuteDataConnection");
            return this.GetResponse<AsyncDataConnectionResponse>(response);
        }
        /// <summary>
        /// Serves the controls for one view, using query-string inputs similar to GetFormMarkup.
        /// Unlike that action, it parses the ids and flags here before calling the service.
        /// </summary>
        [Route("{solutionId}/{ComposerPkgID}/{procDefId}/controls/markup")]
        [HttpGet]
        [ValidateAccountAndUser]
        [FinxSolutionAuthorization(SolutionAuthLevel.Runtime, "solutionId", EnumAuthorization.Read, true, "dataItemId", "QueryString", true)]
        public async Task<IHttpActionResult> GetFormExtendedControls(Guid solutionId, Guid procDefId, Guid ComposerPkgID)
        {
            logger.LogDebug("Entering GetFormMarkup");
            var viewName = System.Web.HttpContext.Current.Request.QueryString["viewName"];
            var itemId = System.Web.HttpContext.Current.Request.QueryString["dataItemId"];
            var assignmentId = System.Web.HttpContext.Current.Request.QueryString["assignmentId"];
            var processId = System.Web.HttpContext.Current.Request.QueryString["processId"];
            var readOnlyString = System.Web.HttpContext.Current.Request.QueryString["readOnly"];
            var assignmentTypeString = System.Web.HttpContext.Current.Request.QueryString["assignmentType"];
            var selectedTeamspace = System.Web.HttpContext.Current.Request.QueryString["selectedTeamspaceId"];
            var selectedUserId = System.Web.HttpContext.Current.Request.QueryString["selectedUserId"];
            // A blank assignmentId or dataItemId becomes Guid.Empty rather than failing. A value
            // that is not blank but is malformed throws FormatException.
            Guid receivedAssignmentId = Guid.Empty;
            if (!string.IsNullOrWhiteSpace(assignmentId))
            {
                receivedAssignmentId = new Guid(assignmentId);
            }
            Guid dataItemId = string.IsNullOrWhiteSpace(itemId) ? Guid.Empty : new Guid(itemId);
            finxContext.TeamspaceId = string.IsNullOrWhiteSpace(selectedTeamspace) || new Guid(selectedTeamspace) != finxContext.TeamspaceId ? finxContext.TeamspaceId : new Guid(selectedTeamspace);
            finxContext.LoggedInUserId = string.IsNullOrWhiteSpace(selectedUserId) || new Guid(selectedUserId) != finxContext.LoggedInUserId ? finxContext.LoggedInUserId : new Guid(selectedUserId);
            // byte.TryParse sets 0 on failure, so a missing value, "abc" or an out-of-range "300"
            // all give assignment type 0. bool.TryParse treats anything other than "true" or
            // "false" (case-insensitive) as false, so "1" gives a form that is not read-only.
            byte assignmentType = 0;
            byte.TryParse(assignmentTypeString, out assignmentType);
            bool isReadonly = false;
            bool.TryParse(readOnlyString, out isReadonly);
            logger.LogInformation($"Calling extended controls with view:{viewName} and item:{itemId}");
            var response = await this.formRenderingService.GetExtendedControls(solutionId, procDefId, receivedAssignmentId, dataItemId, assignmentType, viewName, isReadonly, processId);
            logger.LogDebug("Exiting GetFormMarkup");
            return this.GetResponse(response);
        }
        /// <summary>
        /// Everything except the route ids comes in the body model, which is passed on whole. The
        /// view name and data item id taken from it are used only in the log line.
        /// </summary>
        [Route("{solutionId}/{procDefId}/controlfrombinding")]
        [HttpPost]
        [ValidateAccountAndUser]
        [FinxSolutionAuthorization(SolutionAuthLevel.Runtime, "solutionId", EnumAuthorization.Read, true, "dataItemId", "QueryString", true)]
        public async Task<IHttpActionResult> GenerateControlFromBinding(Guid solutionId, Guid procDefId, [FromBody] WFControlParameters wfControlParameters)
        {
            logger.LogDebug("Entering GenerateControlFromBinding");
            var viewName = wfControlParameters.ViewName;
            var itemId = wfControlParameters.DataItemId;
            var assignmentId = wfControlParameters.AssignmentId;
            logger.LogInformation($"Calling extended controls with view:{viewName} and item:{itemId}");
            var response = await this.formRenderingService.GetControlFromBinding(wfControlParameters, procDefId);
            logger.LogDebug("Exiting GenerateControlFromBinding");
            return this.GetResponse(response);
        }
        /// <summary>
        /// assignmentId and processId come from the query string and reach the service as raw
        /// strings, or as null when absent. A procDefId that is not a GUID throws FormatException
        /// in the Guid constructor.
        /// </summary>
        [HttpPost]
        [Route("{solutionId}/{procDefId}/formitem")]
        [ValidateAccountAndUser]
        [FinxSolutionAuthorization(SolutionAuthLevel.Runtime, "solutionId")]
        public async Task<IHttpActionResult> CreateNewFormItem(string procDefId, [FromBody] FormItemCreationModel draftCreationModel)
        {
            logger.LogDebug("Entering CreateNewFormItem");
            var assignmentId = HttpContext.Current.Request.QueryString["assignmentId"];
            var processId = HttpContext.Current.Request.QueryString["processId"];
            var response = await formRenderingService.CreateNewFormItem(new Guid(procDefId), processId, assignmentId, draftCreationModel);
            logger.LogDebug("Exiting CreateNewFormItem");
            return this.GetResponse<FormItemResponseModel>(response);
        }
        /// <summary>
        /// Reads a multipart form: the files to add, a JSON list of file names to delete, and the
        /// view name. It returns 200 with no body once the service call finishes without throwing,
        /// whatever the service did with the attachments.
        /// </summary>
        [HttpPost]
        [Route("{solutionId}/{procDefId}/{dataItemId}/attachments")]
        [ValidateAccountAndUser]
        [FinxSolutionAuthorization(SolutionAuthLevel.Runtime, "solutionId", EnumAuthorization.Write, true, "dataItemId", "RouteParameter", true)]
        public async Task<IHttpActionResult> HandleAttachments(Guid procDefId, Guid dataItemId)
        {
            logger.LogDebug("Entering HandleAttachments");
            var attachmentsReceived = ParseAttachmentsFromRequest(HttpContext.Current.Request);
            await formRenderingService.HandleAttachments(procDefId, dataItemId, attachmentsReceived);
            return Ok();
        }
        /// <summary>
        /// The form fields filesToDelete and attachmentView are read from
        /// HttpContext.Current.Request, while the files are read from the httpRequest argument. The
        /// model starts with empty lists, so the service always receives non-null collections.
        /// </summary>
        private FormAttachmentsModel ParseAttachmentsFromRequest(System.Web.HttpRequest httpRequest)
        {
            FormAttachmentsModel attachmentData = new FormAttachmentsModel()
            {
                FileNamesToDelete = new List<string>(),
                FilesToAdd = new List<FormAttachmentFile>()
            };
            var filesToDelete = HttpContext.Current.Request.Form["filesToDelete"];
            attachmentData.ViewName = HttpContext.Current.Request.Form["attachmentView"];
            // filesToDelete must be a JSON array of strings, for example ["a.pdf","b.png"]. Other
            // JSON makes JArray.Parse or ToObject throw, and a blank value leaves the delete list
            // empty.
            if (!string.IsNullOrWhiteSpace(filesToDelete))
            {
                JArray jsonArray = JArray.Parse(filesToDelete);
                attachmentData.FileNamesToDelete = jsonArray.ToObject<List<string>>();
            }
            // Enumerating HttpFileCollection yields the form keys, and each key is used to look up
            // its posted file.
            foreach (string file in httpRequest.Files)
            {
                var postedFile = httpRequest.Files[file];
                // Each file key packs four values separated by semicolons: control id, binding,
                // row id and assignment id. For example, "ctrl1;Items/Doc;3;abc" gives ControlId
                // "ctrl1", Binding "Items/Doc", RowId "3" and AssignmentId "abc". A key with fewer
                // than four parts throws IndexOutOfRangeException.
                var splittedKeys = file.Split(new char[] { ';' });
                var data = postedFile.InputStream;
                BinaryReader binaryReader = new BinaryReader(data);
                // Reads the whole upload into memory in one call, sized by the stream length cast
                // to int.
                var fileToUpload = binaryReader.ReadBytes((int)data.Length);
                attachmentData.FilesToAdd.Add(new FormAttachmentFile() { ControlId = splittedKeys[0], Binding = splittedKeys[1], RowId = splittedKeys[2], AssignmentId = splittedKeys[3], FileData = fileToUpload, FileName = postedFile.FileName });
            }
            return attachmentData;
        }
        /// <summary>
        /// The only synchronous action: the service returns the list of validator results directly,
        /// without an awaited task.
        /// </summary>
        [HttpPost]
        [Route("{solutionId}/validate")]
        [ValidateAccountAndUser]
        [FinxSolutionAuthorization(SolutionAuthLevel.Runtime, "solutionId", EnumAuthorization.Read, false, null, null, true)]
        public IHttpActionResult ValidateForm([FromBody] FormValidationModel formValidationModel)
        {
            logger.LogDebug("Entering ValidateForm");
            var response = this.formRenderingService.ValidateForm(formValidationModel);
            logger.LogDebug("Exiting ValidateForm");
            return this.GetResponse<List<FormValidatorResult>>(response);
        }
    }
}
