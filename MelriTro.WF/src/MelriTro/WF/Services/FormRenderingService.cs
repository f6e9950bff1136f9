/*
 * Serves the scripts, styles and form markup that a browser form runtime loads for a process
 * definition, and saves, updates, clones and deletes the form items and drafts behind those forms.
 * Stored data is merged into the definition's template XML by a recursive walk that pads repeating
 * sections. The create, update and clone paths run the document through HandleControls, which lets
 * the control services rewrite user, comment, name, assignment, participant and app-user fields
 * before the XML is stored or rendered. Those paths use the per-view metadata fetched as the "fz"
 * file, which also lists the fields to decrypt on render and to encrypt on draft save.
 * GetExtendedControls works out task locking and picks the form's buttons from process-definition
 * settings, with configuration values as fallbacks. Most public methods catch WorkflowException
 * and return it as an error ServiceResponse rather than throwing.
 */
namespace  MelriTro.WF.Services
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using System.Xml;
    using Microsoft.Extensions.Logging;
    using MelriTro.SharedInfra;
    using MelriTro.SharedInfra.Constant;
    using MelriTro.SharedInfra.Enums;
    using MelriTro.SharedInfra.IServices;
    using MelriTro.SharedInfra.Models;
    using MelriTro.Workflow;
    using MelriTro.Workflow.Shared;
    using MelriTro.Workflow.Shared.Exceptions;
    using MelriTro.Workflow.Shared.Models;
    using MelriTro.Workflow.Shared.Models.Forms;
    using MelriTro.Workflow.Shared.Models.Forms.Enums;
    using MelriTro.WF.Interfaces;
    using MelriTro.WF.Models;

    /// <summary>
    /// Holds no per-call state of its own: every field is set once in the constructor, and each
    /// method fetches what it needs from the injected services.
    /// </summary>
    public class FormRenderingService : IFormRenderingService
    {
        /// <summary>
        /// Request context whose LoggedInUserId, TenantId and TeamspaceId are read throughout;
        /// several paths dereference LoggedInUserId.Value, so they need a logged-in user.
        /// </summary>
        readonly FinxContext _finxContext;
        private readonly ILogger<FormRenderingService> _logger;
        private readonly IFormService _formService;
        private readonly IDraftsService _draftService;
        private readonly IProcDefService _procDefService;
        private readonly INewDataItemService _newDataItemService;
        private readonly IDataConnectionProcessor _dataConnectionProcessor;
        private readonly ILoggerFactory _loggerFactory;
        private readonly IAssignmentService _assignmentService;
        private readonly IProcessService _processService;
        private readonly IFormNameControlService _formNameControlService;
        private readonly IAttachmentControlService _attachmentControlService;
        /// <summary>
        /// Source of per-tenant configuration; each use first builds an SVConfigurationContext and
        /// then reads a key such as TaskLock or EnforceUniqueFormName, often with a default.
        /// </summary>
        private ConfigurationFactoryDefaultImpl _configurationFactoryDefaultImpl;
        private readonly IEncryption _encryption;
        private readonly IProcessControlService _processAssignmentParticipantControlService;
        private readonly IAssignmentControlService _assignmentControlService;
        private readonly ICommentControlService _commentControlService;
        private readonly IParticipantControlService _participantControlService;
        private readonly ICurrentUserControlService _currentUserControlService;
        private readonly IUserService _userService;
        private readonly IAppUsersControlService _appUsersControlService;
        private readonly IAppUsersMapControlService _appUsersMapControlService;
        private readonly IProcessHistoryControlService _processHistoryControlService;

        /// <summary>
        /// Only stores the injected services; nothing is fetched or validated here.
        /// </summary>
        public FormRenderingService(FinxContext finxContext, IFormService formService, IDraftsService draftsService,
            INewDataItemService newDataItemService,
            ICurrentUserControlService currentUserControlService,
            IAppUsersControlService appUsersControlService,
            IProcDefService procDefService,
            IDataConnectionProcessor dataConnectionProcessor,
            ILogger<FormRenderingService> logger,
            ILoggerFactory loggerFactory,
            ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl,
            IAppUsersMapControlService appUsersMapControlService,
            IAssignmentService assignmentService,
            IProcessService processService,
            IFormNameControlService formNameControlService,
            IAttachmentControlService attachmentControlService,
            IEncryption encryption,
            IUserService userService,
            IProcessControlService processAssignmentParticipantControlService,
            IAssignmentControlService assignmentControlService,
            ICommentControlService commentControlService,
            IParticipantControlService participantControlService,
            IProcessHistoryControlService processHistoryControlService)
        {
            this._finxContext = finxContext;
            this._formService = formService;
            this._draftService = draftsService;
            this._newDataItemService = newDataItemService;
            this._procDefService = procDefService;
            this._dataConnectionProcessor = dataConnectionProcessor;
            this._logger = logger;
            this._loggerFactory = loggerFactory;
            this._configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            this._assignmentService = assignmentService;
            this._processService = processService;
            this._formNameControlService = formNameControlService;
            this._attachmentControlService = attachmentControlService;
            this._encryption = encryption;
            this._processAssignmentParticipantControlService = processAssignmentParticipantControlService;
            this._assignmentControlService = assignmentControlService;
            this._commentControlService = commentControlService;
            this._participantControlService = participantControlService;
            this._currentUserControlService = currentUserControlService;
            this._userService = userService;
            this._appUsersControlService = appUsersControlService;
            this._appUsersMapControlService = appUsersMapControlService;
            this._processHistoryControlService = processHistoryControlService;
        }

        /// <summary>
        /// Fetches one stored "js" file of the process definition by name and wraps it with
        /// GetFile. procDefId is parsed with new Guid, so a malformed id throws FormatException,
        /// which is not caught; only a WorkflowException becomes an error response.
        /// </summary>
        public async Task<ServiceResponse<WFFile>> ServeJavascripts(string procDefId, string fileName, bool shouldCache)
        {
            _logger.LogDebug("Entering");
            _logger.LogInformation($"Processing ServeJavascripts with procDefId {procDefId}, fileName {fileName}, shouldCache {shouldCache}");
            ServiceResponse<WFFile> requiredJavascriptResult = new ServiceResponse<WFFile>();
            try
            {
                // The "js" extension and the file name together select one stored file of the
                // definition.
                ServiceResponse<MelriTro.SharedInfra.Models.FormFileStringData> formFile = await this._formService.GetFormFilebyProcDefIDAsync(new Guid(procDefId), "js", fileName);
                _logger.LogDebug("Received file with content" + formFile.Result.FileContentInString);
                // shouldCache only decides the CacheDays value that GetFile puts on the result.
                WFFile jsFile = GetFile(formFile.Result.FileContentInString, shouldCache);
                jsFile.ContentType = "application/javascript";
                requiredJavascriptResult.Result = jsFile;
                requiredJavascriptResult.ResponseStatus = ResponseStatus.Success;
            }
            catch (WorkflowException workflowEx)
            {

                _logger.LogError(workflowEx, "Received error in ServeJavascripts");
                requiredJavascriptResult.ResponseStatus = ResponseStatus.Error;
                requiredJavascriptResult.Errors = workflowEx.Errors;
            }
            _logger.LogDebug("Exiting");
            return requiredJavascriptResult;
        }

        /// <summary>
        /// Same flow as ServeJavascripts with the "css" extension and a text/css content type; the
        /// local names still say javascript but hold the stylesheet.
        /// </summary>
        public async Task<ServiceResponse<WFFile>> ServeStyles(string procDefId, string fileName, bool shouldCache)
        {
            _logger.LogDebug("Entering");
            _logger.LogInformation($"Processing ServeStyles with procDefId {procDefId}, fileName {fileName}, shouldCache {shouldCache}");
            ServiceResponse<WFFile> requiredJavascriptResult = new ServiceResponse<WFFile>();
            try
            {
                ServiceResponse<MelriTro.SharedInfra.Models.FormFileStringData> formFile = await this._formService.GetFormFilebyProcDefIDAsync(new Guid(procDefId), "css", fileName);
                _logger.LogDebug("Received file with content" + formFile.Result.FileContentInString);
                WFFile jsFile = GetFile(formFile.Result.FileContentInString, shouldCache);
                jsFile.ContentType = "text/css";
                requiredJavascriptResult.Result = jsFile;
                requiredJavascriptResult.ResponseStatus = ResponseStatus.Success;
            }
            catch (WorkflowException workflowEx)
            {

                _logger.LogError(workflowEx, "Received error in ServeStyles");
                requiredJavascriptResult.ResponseStatus = ResponseStatus.Error;
                requiredJavascriptResult.Errors = workflowEx.Errors;
            }
            _logger.LogDebug("Exiting");
            return requiredJavascriptResult;
        }

        /// <summary>
        /// Builds one script per request, joined in a fixed order: the configured include snippets,
        /// then empty global arrays and objects for the client form code, then the view's
        /// attachment validations and its form validation script. Configuration is read for the
        /// tenant, teamspace and user passed in, not for the injected request context. The result
        /// is never marked for caching.
        /// </summary>
        public async Task<ServiceResponse<WFFile>> GetWorkflowDynamicJavascript(Guid tenantId, Guid teamspaceId, Guid userId, Guid procDefId, string viewName)
        {
            _logger.LogDebug("Entering");
            _logger.LogInformation($"Processing GetWorkflowDynamicJavascript with procDefId {procDefId}");
            ServiceResponse<WFFile> requiredJavascriptResult = new ServiceResponse<WFFile>();
            try
            {
                string returnJs = string.Empty;
                SVConfigurationContext configurationContext = new SVConfigurationContext(new FinxContext() { LoggedInUserId = userId, TeamspaceId = teamspaceId, TenantId = tenantId }, _loggerFactory);
                var theRawWFJavascripts = this._configurationFactoryDefaultImpl.GetConfiguration(configurationContext).GetValue(Constants.JavascriptInclude);
                if (!string.IsNullOrWhiteSpace(theRawWFJavascripts))
                {
                    // JavascriptInclude is a comma list; each entry replaces the {0} placeholder
                    // in EXTJS_TEMPLATE, e.g. "a.js,b.js" yields two template copies in that
                    // order. Entries are not trimmed, so spaces after commas stay in the
                    // substituted value.
                    foreach (var aJavascript in theRawWFJavascripts.Split(','))
                    {
                        returnJs += Constants.EXTJS_TEMPLATE.Replace("{0}", aJavascript);
                    }
                }
                // These declarations come after the includes and before the view script, so the
                // view script appended below can refer to them as globals that already exist.
                returnJs += "var SVPasswordXPaths = new Array();";
                returnJs += "var SVFormInternalHistoryControls = [];";
                returnJs += "var SVFormInternalRepeatingSections = [];";
                returnJs += "var SVFormInternalDependentFields = [];";
                returnJs += "var SVFormInternalFieldChangeLookups = [];";
                returnJs += "var SVFormInternalFieldChangeTalberenWebServices = [];";
                returnJs += "var SVFormInternalFieldChangeQueries = [];";
                returnJs += "var SVFormInternalFieldChangePools = [];";
                returnJs += "var SVFormInternalFormValidationControls = [];";
                returnJs += "var GetAttachmentControlValidationType = [];";
                returnJs += "var SVFormInternalAttachmentControlValidationRegExp = '^([a-zA-Z0-9_ ]+\\.?)+$';";
                returnJs += "var SVTalberenFileUploadRequired = new Object();var SVTalberenFileUploadBindings = new Object();";

                // Logged before the view-specific parts are appended, so this log shows only the
                // fixed part of the script.
                _logger.LogDebug("Returning dynamic javascript content" + returnJs);

                // Metadata for the requested view; when the response is null the view parts are
                // skipped and the script is still returned with success.
                ServiceResponse<FormFileZombie> serviceResponseZombie = await this._formService.GetFormZombiebyProcDefIDAsync(procDefId, "fz", viewName);
                if (serviceResponseZombie != null)
                {
                    string theAttachmentJavascript = this._attachmentControlService.GetAttachmentValidations(serviceResponseZombie.Result.FormContentZombie);
                    if (!string.IsNullOrWhiteSpace(theAttachmentJavascript))
                    {
                        returnJs += theAttachmentJavascript;
                    }

                    // Appended after the attachment validations, so it can use anything those
                    // define.
                    returnJs += serviceResponseZombie.Result.FormContentZombie.FormValidationJavascript;
                }

                WFFile jsFile = GetFile(returnJs, false);
                jsFile.ContentType = "application/javascript";
                requiredJavascriptResult.Result = jsFile;
                requiredJavascriptResult.ResponseStatus = ResponseStatus.Success;


            }
            catch (WorkflowException workflowEx)
            {
                _logger.LogError(workflowEx, "Received error in GetWorkflowDynamicJavascript");
                requiredJavascriptResult.ResponseStatus = ResponseStatus.Error;
                requiredJavascriptResult.Errors = workflowEx.Errors;
            }
            _logger.LogDebug("Exiting");
            return requiredJavascriptResult;
        }


        /// <summary>
        /// Produces the XML and XSL the client renders for one view. With no itemId the
        /// definition's sample data supplies the values and the description comes from the process
        /// definition; otherwise the stored item's FormXml and Description are read. Encrypted
        /// fields listed for the view are decrypted before GenerateFormMarkup merges the data into
        /// the template. Unlike most methods here it also catches any other exception, using its
        /// message as both the error code and the message.
        /// </summary>
        public async Task<ServiceResponse<FormMarkup>> GetFormMarkup(Guid solutionId, Guid procDefId, string processId, string assignmentId, string itemId, string viewName, string baseUrl)
        {
            _logger.LogDebug("Entering");
            _logger.LogInformation($"Processing GetFormMarkup with solutionId {solutionId}, procDefId {procDefId}, itemId {itemId}, viewName {viewName}");
            ServiceResponse<FormMarkup> formResponse = new ServiceResponse<FormMarkup>();
            try
            {
                Guid itemIdGuid = Guid.Empty;
                string sampleDataXml = string.Empty;
                string dataXml = string.Empty;
                string formDescription = string.Empty;
                string formTitle = string.Empty;

                ServiceResponse<MelriTro.SharedInfra.Models.FormFileStringData> formData = await this._formService.GetFormFilebyProcDefIDAsync(procDefId, "xml", "sampledata");
                WFProcDefModel procDefModel = await this._procDefService.GetProcDef(procDefId);
                // sampleDataXml is kept even when an item is loaded, because GenerateFormMarkup
                // also needs the sample data to build data connections.
                sampleDataXml = formData.Result.FileContentInString;
                if (string.IsNullOrEmpty(itemId))
                {
                    // A new form renders the sample data as its values.
                    dataXml = sampleDataXml;
                    formDescription = procDefModel.Description;
                }
                else
                {
                    // itemId must be a Guid string; new Guid throws FormatException, which the
                    // general catch below turns into an error response.
                    itemIdGuid = new Guid(itemId);
                    dynamic receivedForm = await GetFormItemByIdAsync(itemIdGuid);
                    // The item comes back as dynamic, so its properties are read by reflection; a
                    // property missing from the object makes GetProperty return null and the
                    // chained call throws, as does a null property value on ToString.
                    dataXml = receivedForm.GetType().GetProperty("FormXml").GetValue(receivedForm).ToString();
                    formDescription = receivedForm.GetType().GetProperty("Description").GetValue(receivedForm).ToString();
                    formTitle = receivedForm.GetType().GetProperty("Title").GetValue(receivedForm).ToString();

                }

                //decrypting the fields as part of pre-processing.
                ServiceResponse<FormFileZombie> serviceResponseZombie = await this._formService.GetFormZombiebyProcDefIDAsync(procDefId, "fz", viewName);
                // The view's metadata decides which fields are encrypted; GetFieldsByViewName
                // narrows them to this view.
                FormZombie formZombie = serviceResponseZombie.Result.FormContentZombie;
                EncryptedField theEncryptedFieldsObject = formZombie.EncryptFields;
                XmlDocument theXmlDocument = new XmlDocument();
                // Parsing here also rejects malformed stored XML with XmlException, which the
                // general catch reports.
                theXmlDocument.LoadXml(dataXml);
                XmlNamespaceManager theNamespaceManager = this.LoadXmlNamespace(theXmlDocument);
                // dataXml is replaced with the reserialized document only when the metadata has an
                // EncryptFields object; otherwise the original string goes on unchanged.
                if (theEncryptedFieldsObject != null)
                {
                    List<string> theFields = theEncryptedFieldsObject.GetFieldsByViewName(viewName);
                    if (theFields != null && theFields.Count > 0)
                    {
                        // Decrypts in place, using the same key and flag as the encrypt call in
                        // CreateDraft.
                        this._encryption.InternalProcessData(theXmlDocument, theNamespaceManager, theFields, EncryptionOperation.Decrypt, false, WorkflowConstants.EncryptionKey);
                    }
                    dataXml = theXmlDocument.OuterXml;
                }


                // GenerateFormMarkup handles WorkflowException itself and returns its own
                // response; any other exception from it reaches the general catch here.
                return await GenerateFormMarkup(dataXml, sampleDataXml, procDefModel, processId, assignmentId, itemId, viewName, formData.Result, baseUrl, formDescription);
            }
            catch (WorkflowException workflowEx)
            {
                _logger.LogError(workflowEx, "Received error in GetFormMarkup");
                formResponse.ResponseStatus = ResponseStatus.Error;
                formResponse.Errors = workflowEx.Errors;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Received error in GetFormMarkup");
                formResponse.ResponseStatus = ResponseStatus.Error;
                formResponse.Errors = new List<ErrorModel>{ new ErrorModel
               {
                    ErrorCode = ex.Message,
                    Message = ex.Message
               }};
            }
            _logger.LogDebug("Exiting");
            return formResponse;
        }

        /// <summary>
        /// Loads the definition's manifest (the "xsf" file named manifest) and lets the data
        /// connection processor query the named connection with the given filters. Non-workflow
        /// failures are reported with FinxErrorCode.Error as the code, unlike GetFormMarkup, which
        /// uses the exception message.
        /// </summary>
        public async Task<ServiceResponse<AsyncDataConnectionResponse>> GetAsyncDataConnectionData(Guid procDefId, string connectionName, AsyncDataConnectionOptionFilter[] filters, string uniqueLabel)
        {
            _logger.LogDebug("Entering");
            _logger.LogInformation($"Processing GetAsyncDataConnectionData with procDefId: {procDefId}, connectionName: {connectionName}, uniqueLabel: {uniqueLabel}");
            ServiceResponse<AsyncDataConnectionResponse> response = new ServiceResponse<AsyncDataConnectionResponse>();
            try
            {
                ServiceResponse<MelriTro.SharedInfra.Models.FormFileStringData> formData = await this._formService.GetFormFilebyProcDefIDAsync(procDefId, "xsf", "manifest");
                string manifestFileData = formData.Result.FileContentInString;
                XmlDocument manifestXml = new XmlDocument();
                manifestXml.LoadXml(manifestFileData);
                _logger.LogDebug("Loaded Manifest");

                // Prefixes come only from xmlns: declarations on the manifest root; see
                // LoadXmlNamespace.
                XmlNamespaceManager manifestNamespace = this.LoadXmlNamespace(manifestXml);

                AsyncDataConnectionResponse responseAsync = new AsyncDataConnectionResponse();
                // filters and uniqueLabel are passed through unchanged to the processor.
                responseAsync.Data = await this._dataConnectionProcessor.GetDataForAsynDataConnection(manifestXml, manifestNamespace, connectionName, filters, uniqueLabel);

                response.Result = responseAsync;
                _logger.LogInformation("Returning Datatable");
            }
            catch (WorkflowException workflowEx)
            {
                _logger.LogError(workflowEx, "Received error in GetAsyncDataConnectionData");
                response.ResponseStatus = ResponseStatus.Error;
                response.Errors = workflowEx.Errors;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Received error in GetAsyncDataConnectionData");
                response.ResponseStatus = ResponseStatus.Error;
                response.Errors = new List<ErrorModel>
               {
                    new ErrorModel
                    {
                        ErrorCode = FinxErrorCode.Error.ToString(),
                        Message = ex.Message
                    }
               };
            }
            _logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Creates a new stored form item and returns its id. The name is checked first, so a
        /// duplicate title throws WorkflowException before anything is written; the document is
        /// then merged into the definition's template and cleaned by PrepareFormXmlForSave. Nothing
        /// is caught here, so callers such as CreateDraft and CreateNewFormItem handle the
        /// exceptions.
        /// </summary>
        public async Task<Guid> SaveFormData(Guid procDefId, Guid solutionId, string formName, XmlDocument formXml, XmlNamespaceManager nm, string description, Guid LibraryId, string SolutionName)
        {
            _logger.LogDebug("Entering");
            _logger.LogInformation($"Processing SaveFormData with procDefId {procDefId}, solutionId {solutionId}, formName {formName}, description {description} LibraryId {LibraryId} SolutionName {SolutionName}");
            await ValidateName(LibraryId, formName);
            ServiceResponse<FormFileStringData> formDataTemplate = await this._formService.GetFormFilebyProcDefIDAsync(procDefId, "xml", "template");
            string formXmlString = PrepareFormXmlForSave(formXml, nm, formDataTemplate.Result.FileContentInString);
            _logger.LogDebug("Exiting");
            // The id returned is the one the data item service gives the new item.
            return await this._newDataItemService.CreateNewFormItem(this._finxContext, LibraryId, solutionId, formName, formXmlString, description, SolutionName);
        }

        /// <summary>
        /// Saves unsubmitted form XML as a new item and registers a draft that points to it. The
        /// steps run in this order: draft sanity check, XML presence check, control processing,
        /// description, encryption, naming, save, draft record. The description is read before
        /// encryption, so it comes from the plain field values, and encryption happens before
        /// SaveFormData, so the stored XML holds the encrypted fields.
        /// </summary>
        public async Task<ServiceResponse<DraftModel>> CreateDraft(Guid procDefId, FormItemCreationModel draftCreationModel)
        {
            _logger.LogDebug("Entering");
            var draftCreated = new ServiceResponse<DraftModel>();
            try
            {
                await _draftService.ValidateDraftSanity(procDefId);

                _logger.LogDebug("Validated draft sanity");
                string formXml = draftCreationModel.FormXml;
                // Empty or whitespace XML is rejected with Required_FormXml before the process
                // definition is fetched.
                if (string.IsNullOrWhiteSpace(formXml))
                {
                    _logger.LogError("Form Xml not found");
                    throw new WorkflowException("Required_FormXml", "Form Xml not found");
                }

                _logger.LogInformation("Received formxml");
                // The process definition supplies the solution, library, name and description used
                // by the steps below.
                WFProcDefModel currentProcDef = await this._procDefService.GetProcDef(procDefId);
                string currentDraftName = draftCreationModel.Name;

                XmlDocument formXmlDocument = new XmlDocument();
                // Malformed XML throws XmlException here; it is not a WorkflowException, so it
                // leaves the method.
                formXmlDocument.LoadXml(formXml);

                XmlNamespaceManager namespaceManager = this.LoadXmlNamespace(formXmlDocument);


                string formDescription = string.Empty;
                // Metadata for the view the user is on; when the response is null, control
                // processing, description and encryption are all skipped and the description stays
                // empty.
                ServiceResponse<FormFileZombie> serviceResponseZombie = await this._formService.GetFormZombiebyProcDefIDAsync(procDefId, "fz", draftCreationModel.CurrentViewName);
                if (serviceResponseZombie != null)
                {
                    // Called with no process, assignment or item, isFormLaunch false and an empty
                    // JObject; because the JObject is non-null, HandleControls also runs the
                    // process-level performer step, whose result is not used here.
                    await HandleControls(string.Empty, string.Empty, string.Empty, currentProcDef, serviceResponseZombie.Result.FormContentZombie, formXmlDocument, namespaceManager, serviceResponseZombie.Result.Version, false, false, draftCreationModel.BaseUrl, currentProcDef.Description, new JObject());
                    formDescription = this._formNameControlService.GetFormDescription(serviceResponseZombie.Result.FormContentZombie, formXmlDocument, namespaceManager, currentProcDef.Description);

                    FormZombie formZombie = serviceResponseZombie.Result.FormContentZombie;
                    EncryptedField theEncryptedFieldsObject = formZombie.EncryptFields;
                    XmlNamespaceManager theNamespaceManager = this.LoadXmlNamespace(formXmlDocument);
                    if (theEncryptedFieldsObject != null)
                    {
                        List<string> theFields = theEncryptedFieldsObject.GetFieldsByViewName(draftCreationModel.CurrentViewName);
                        if (theFields != null && theFields.Count > 0)
                        {
                            // Encrypts in place the fields listed for the current view, so the XML
                            // saved below carries them encrypted.
                            this._encryption.InternalProcessData(formXmlDocument, theNamespaceManager, theFields, EncryptionOperation.Encrypt, false, WorkflowConstants.EncryptionKey);
                        }
                    }
                }

                // When the caller gives no name, one is derived from the form and the definition
                // name through the name control service.
                if (string.IsNullOrWhiteSpace(currentDraftName))
                {
                    _logger.LogDebug("Not received draft name");
                    currentDraftName = this.GetFormName(formXmlDocument, namespaceManager, serviceResponseZombie.Result.FormContentZombie, currentProcDef.Name);
                }

                // LibraryId is nullable; .Value throws InvalidOperationException when the
                // definition has none, and that is not caught as a WorkflowException.
                Guid dataItemId = await SaveFormData(procDefId, currentProcDef.SolutionId, currentDraftName, formXmlDocument, namespaceManager, formDescription, currentProcDef.LibraryId.Value, currentProcDef.Name);

                // The draft record references the data item id just created; the name on the
                // returned model is set here, after the draft service returns.
                draftCreated = await this._draftService.CreateDraft(procDefId, currentProcDef.Name, dataItemId);
                draftCreated.Result.Name = currentDraftName;
                _logger.LogInformation("Generated draft with name:" + currentDraftName);
            }
            catch (WorkflowException workflowEx)
            {

                _logger.LogError(workflowEx, "Received error in CreateDraft");
                draftCreated.ResponseStatus = ResponseStatus.Error;
                draftCreated.Errors = workflowEx.Errors;
            }

            _logger.LogDebug("Exiting");
            return draftCreated;

        }

        /// <summary>
        /// Creates a stored item from submitted XML without the draft sanity check or a draft
        /// record, and returns the new id and name together with the control processing result. The
        /// description is read before HandleControls rewrites the document, and ParticipantsInfo is
        /// passed as the request keys, so the process-level performer step runs when it is
        /// non-null. No field encryption is applied on this path.
        /// </summary>
        public async Task<ServiceResponse<FormItemResponseModel>> CreateNewFormItem(Guid procDefId, string processId, string assignmentId, FormItemCreationModel itemCreationModel)
        {
            _logger.LogDebug("Entering");
            var itemCreated = new ServiceResponse<FormItemResponseModel>();
            try
            {
                string formXml = itemCreationModel.FormXml;
                if (string.IsNullOrWhiteSpace(formXml))
                {
                    _logger.LogError("Form Xml not found");
                    throw new WorkflowException("Required_FormXml", "Form Xml not found");
                }

                _logger.LogInformation("Received formxml");
                // Fetched before the XML is parsed, so an unknown definition fails before any XML
                // work.
                WFProcDefModel currentProcDef = await this._procDefService.GetProcDef(procDefId);
                string currentDraftName = itemCreationModel.Name;

                XmlDocument formXmlDocument = new XmlDocument();
                formXmlDocument.LoadXml(formXml);

                XmlNamespaceManager namespaceManager = this.LoadXmlNamespace(formXmlDocument);
                ServiceResponse<FormFileZombie> serviceResponseZombie = await this._formService.GetFormZombiebyProcDefIDAsync(procDefId, "fz", itemCreationModel.CurrentViewName);
                FormZombie formZombie = serviceResponseZombie.Result.FormContentZombie;


                string formDescription = string.Empty;

                // Computed from the submitted XML as received, before the control services change
                // it.
                formDescription = this._formNameControlService.GetFormDescription(serviceResponseZombie.Result.FormContentZombie, formXmlDocument, namespaceManager, currentProcDef.Description);

                // processId and assignmentId are passed through so HandleControls can load the
                // process and assignment; the item id is empty because the item does not exist
                // yet.
                FormControlsProcessingInfo controlsResult = await HandleControls(processId, assignmentId, string.Empty, currentProcDef, formZombie, formXmlDocument, namespaceManager, serviceResponseZombie.Result.Version, false, false, itemCreationModel.BaseUrl, formDescription, itemCreationModel.ParticipantsInfo);


                // The name fallback runs on the document after HandleControls, so it sees the
                // values the controls wrote.
                if (string.IsNullOrWhiteSpace(currentDraftName))
                {
                    _logger.LogDebug("Not received form name");
                    currentDraftName = this.GetFormName(formXmlDocument, namespaceManager, formZombie, currentProcDef.Name);
                }


                Guid dataItemId = await SaveFormData(procDefId, currentProcDef.SolutionId, currentDraftName, formXmlDocument, namespaceManager, formDescription, currentProcDef.LibraryId.Value, currentProcDef.Name);
                // ControlsProcessingResult lets the caller see the incomplete performers and date
                // field XPaths found while processing.
                FormItemResponseModel responseModel = new FormItemResponseModel
                {
                    ItemId = dataItemId,
                    ItemName = currentDraftName,
                    ControlsProcessingResult = controlsResult
                };

                itemCreated.Result = responseModel;
                _logger.LogInformation("Generated item with id:" + dataItemId.ToString());
            }
            catch (WorkflowException workflowEx)
            {
                _logger.LogError(workflowEx, "Received error in Save new form item");
                itemCreated.ResponseStatus = ResponseStatus.Error;
                itemCreated.Errors = workflowEx.Errors;
            }
            _logger.LogDebug("Exiting");
            return itemCreated;
        }

        /// <summary>
        /// Rewrites an existing item's stored XML and metadata. A locked task aborts before
        /// anything else, and drafts (no AssignmentId) also pass the sanity check. When FormXml is
        /// given it goes through HandleControls, the description is recomputed and the XML is
        /// merged into the template; when it is empty, UpdateFormItem receives an empty XML string
        /// together with the listed fields. Both WorkflowException and FinxException become error
        /// responses.
        /// </summary>
        public async Task<ServiceResponse<FormItemResponseModel>> UpdateFormData(Guid procDefId, Guid dataItemId, FormUpdateModel formUpdateModel, string updatableFields)
        {
            _logger.LogDebug("Entering");
            ServiceResponse<FormItemResponseModel> updateResult = new ServiceResponse<FormItemResponseModel>();
            try
            {
                updateResult.Result = new FormItemResponseModel();
                // The lock check runs only when both ProcessId and AssignmentId are non-blank, and
                // both must then be Guid strings; otherwise the update goes on without a lock
                // check.
                bool isTaskLocked = !string.IsNullOrWhiteSpace(formUpdateModel.ProcessId) && !string.IsNullOrWhiteSpace(formUpdateModel.AssignmentId) && _assignmentService.isCurrentTaskLocked(new Guid(formUpdateModel.ProcessId), new Guid(formUpdateModel.AssignmentId), formUpdateModel.InternalTag);
                if (isTaskLocked) {
                  var taskLockedByUser = _assignmentService.FetchLockingUser(new Guid(formUpdateModel.ProcessId),formUpdateModel.InternalTag); 
                  throw new WorkflowException("Task is locked by " + taskLockedByUser, "Task is locked by " + taskLockedByUser);
                }
                List<string> updatableFieldsList = new List<string>();
                // updatableFields is a comma list split as is, without trimming, e.g.
                // "Title,Description" gives two clean entries but "Title, Description" gives "
                // Description".
                if (!string.IsNullOrWhiteSpace(updatableFields))
                {
                    updatableFieldsList.AddRange(updatableFields.Split(','));
                }
                // Only drafts, which have no assignment, are checked by ValidateDraftSanity.
                if (string.IsNullOrWhiteSpace(formUpdateModel.AssignmentId))
                {
                    await _draftService.ValidateDraftSanity(procDefId);
                }
                _logger.LogDebug("Validated draft sanity.");
                // The template is fetched even when no XML is sent, though it is only used when
                // there is.
                ServiceResponse<FormFileStringData> formDataTemplate = await this._formService.GetFormFilebyProcDefIDAsync(procDefId, "xml", "template");
                string formXml = string.Empty;
                XmlDocument formXmlDocument = new XmlDocument();
                XmlNamespaceManager namespaceManager = null;
                // Empty FormXml skips control processing and merging, leaving formXml as an empty
                // string.
                if (!string.IsNullOrEmpty(formUpdateModel.FormXml))
                {
                    ServiceResponse<FormFileZombie> serviceResponseZombie = await this._formService.GetFormZombiebyProcDefIDAsync(procDefId, "fz", formUpdateModel.CurrentView);
                    if (updateResult != null)
                    {
                        WFProcDefModel currentProcDef = await this._procDefService.GetProcDef(procDefId);
                        // The stored description is read so the recomputed one below can be
                        // compared with it.
                        dynamic receivedForm = await GetFormItemByIdAsync(dataItemId);
                        string formDescription = receivedForm.GetType().GetProperty("Description").GetValue(receivedForm).ToString();
                        formXmlDocument.LoadXml(formUpdateModel.FormXml);

                        namespaceManager = this.LoadXmlNamespace(formXmlDocument);

                        // The processId argument is empty here; HandleControls falls back to
                        // loading the process through AssignmentId when one is given.
                        updateResult.Result.ControlsProcessingResult = await HandleControls(string.Empty, formUpdateModel.AssignmentId, dataItemId.ToString(), currentProcDef, serviceResponseZombie.Result.FormContentZombie, formXmlDocument, namespaceManager, serviceResponseZombie.Result.Version, false, false, formUpdateModel.BaseUrl, formDescription, formUpdateModel.ParticipantsInfo);

                        string newDescription = this._formNameControlService.GetFormDescription(serviceResponseZombie.Result.FormContentZombie, formXmlDocument, namespaceManager, formDescription);
                        // Only a changed description is written: it replaces the model's value and
                        // Description is added to the updatable fields, e.g. stored "Request A"
                        // against computed "Request B" triggers the update, while equal strings
                        // leave the caller's values as they are.
                        if (!newDescription.Equals(formDescription))
                        {
                            formUpdateModel.Description = newDescription;
                            updatableFieldsList.Add("Description");
                        }

                        // The processed document is merged into a fresh copy of the template and
                        // cleaned before saving.
                        formXml = PrepareFormXmlForSave(formXmlDocument, namespaceManager, formDataTemplate.Result.FileContentInString);
                        _logger.LogDebug("Prepared form xml");
                    }
                }
                // formUpdateModel.Description is whatever the caller sent unless it was replaced
                // above.
                await this._newDataItemService.UpdateFormItem(this._finxContext, dataItemId, formXml, formUpdateModel.Description, updatableFieldsList);
                _logger.LogDebug("Updated form");
                updateResult.ResponseStatus = ResponseStatus.Success;
                updateResult.Result.ItemId = dataItemId;
            }
            catch (WorkflowException workflowEx)
            {
                _logger.LogError(workflowEx, "Received error in UpdateDraftFormData");
                updateResult.ResponseStatus = ResponseStatus.Error;
                updateResult.Errors = workflowEx.Errors;
            }
            catch (FinxException workflowEx)
            {
                _logger.LogError(workflowEx, "Received error in UpdateDraftFormData");
                updateResult.ResponseStatus = ResponseStatus.Error;
                updateResult.Errors = workflowEx.Errors;
            }

            _logger.LogDebug("Exiting");
            return updateResult;
        }


        /// <summary>
        /// Deletes the draft record first and uses the DataItemId it returns to delete the form
        /// item, only when deleteData is true; if that second call throws, the draft record is
        /// already gone.
        /// </summary>
        public async Task<ServiceResponse<DraftModel>> DeleteDraft(Guid draftId, bool deleteData)
        {
            _logger.LogDebug("Entering");
            ServiceResponse<DraftModel> updateResult = new ServiceResponse<DraftModel>();
            try
            {
                DraftModel draftModel = await _draftService.DeleteDraft(draftId);
                _logger.LogDebug("Deleted Draft Metadata.");
                if (deleteData)
                {
                    await this._newDataItemService.DeleteFormItem(this._finxContext, draftModel.DataItemId);
                    _logger.LogDebug("Deleted Draft Form Item.");
                }
                updateResult.ResponseStatus = ResponseStatus.Success;
                updateResult.Result = draftModel;
            }
            catch (WorkflowException workflowEx)
            {
                _logger.LogError(workflowEx, "Received error in DeleteDraftWithData");
                updateResult.ResponseStatus = ResponseStatus.Error;
                updateResult.Errors = workflowEx.Errors;
            }

            _logger.LogDebug("Exiting");
            return updateResult;
        }


        /// <summary>
        /// Collects what the form shows around its body: task lock state, action buttons,
        /// attachments markup, process and participant controls, and process history. An
        /// assignment, when given, is checked against the logged-in user; if
        /// ValidateAssigneeAndStatus returns null, no buttons are built and Result is left unset.
        /// Lock handling can abort with a "Task is locked by" error or lock the task before the
        /// buttons are chosen. Button settings come from the process definition, falling back to
        /// configuration defaults.
        /// </summary>
        public async Task<ServiceResponse<WFExtendedControls>> GetExtendedControls(Guid solutionId, Guid procDefId, Guid assignmentId, Guid dataItemId, byte assignmentType, string formView, bool isReadOnly, string processId)
        {
            _logger.LogDebug("Entering");
            WFExtendedControls extendedControls = new WFExtendedControls();
            ServiceResponse<WFExtendedControls> updateResult = new ServiceResponse<WFExtendedControls>();
            List<WFButtonProps> currentButtons = new List<WFButtonProps>();
            try
            {
                WFAssignmentModel currentAssignment = null;
                // Metadata for the displayed view feeds the attachment, process, participant and
                // history controls below.
                ServiceResponse<FormFileZombie> serviceResponseZombie = await this._formService.GetFormZombiebyProcDefIDAsync(procDefId, "fz", formView);
                FormZombie formZombie = serviceResponseZombie.Result.FormContentZombie;
                WFProcDefModel procDef = await _procDefService.GetProcDef(procDefId);

                // A fresh context copies only user, teamspace and tenant from the request context
                // for the configuration lookup.
                SVConfigurationContext configurationContext = new SVConfigurationContext(new FinxContext() { LoggedInUserId = _finxContext.LoggedInUserId, TeamspaceId = _finxContext.TeamspaceId, TenantId = _finxContext.TenantId }, _loggerFactory);
                IConfiguration currentConfiguration = this._configurationFactoryDefaultImpl.GetConfiguration(configurationContext);
                WFActivityDefModel currentActivityToCheckLockedTask = null;
                // ForProcessInstanceSettings means the performer defers to the TaskLock
                // configuration; it stays the value when there is no assignment.
                WFLockType lockinSwimLane = WFLockType.ForProcessInstanceSettings;
                bool hasLockedTask = false;
                var isValidAssignment = true;
                // Read once up front, but used only when the performer defers to instance
                // settings.
                var lockType = currentConfiguration.GetValue("TaskLock");
                // Guid.Empty means no assignment; the lock state then stays
                // ForProcessInstanceSettings and the buttons are those for starting a process.
                if (assignmentId != Guid.Empty)
                {
                    currentAssignment = await this._assignmentService.ValidateAssigneeAndStatus(this._finxContext.LoggedInUserId.Value, assignmentId);
                    // A null result from ValidateAssigneeAndStatus marks the assignment invalid;
                    // no lock handling or buttons follow.
                    if (currentAssignment == null) {
                      isValidAssignment = false;
                    } else {
                      if (currentAssignment != null) {
                        // The activity is matched by InternalTag; SingleOrDefault throws if two
                        // activities share a tag.
                        currentActivityToCheckLockedTask = procDef.WFActivityDef.Where(a => a.InternalTag == currentAssignment.InternalTag).SingleOrDefault();
                      }    
                      // The performer is matched by the activity's Performer name, taking the
                      // first match.
                      WFPerformerDefModel performerDef = procDef.WFPerformerDef.FirstOrDefault(a => a.Name == currentActivityToCheckLockedTask.Performer);
                      lockinSwimLane = performerDef.LockingType;
                      var ReleaseTime = DateTime.UtcNow;
                      // When the performer defers to instance settings, TaskLock is parsed into
                      // the enum; if parsing fails, TryParse sets the value to the enum's default.
                      if (lockinSwimLane == WFLockType.ForProcessInstanceSettings) {
                        Enum.TryParse(lockType, out lockinSwimLane);
                      }
                      if (lockinSwimLane != WFLockType.ForProcessInstanceSettings) {
                        // A release date still in the future aborts with the locking user's name;
                        // processId must then be a Guid string.
                        if (currentAssignment.TaskReleaseDate > DateTime.UtcNow)
                        {
                            var lockedByUser = _assignmentService.FetchLockingUser(new Guid(processId),currentAssignment.InternalTag);
                            throw new WorkflowException("Task is locked by " + lockedByUser, "Task is locked by " + lockedByUser);
                        }
                        else if (lockinSwimLane == WFLockType.Task){
                            double lockDuration;
                            double.TryParse(performerDef.LockDuration.ToString(), out lockDuration);
                            if (performerDef.LockDurationUnit == "Minute")
                            {
                              ReleaseTime = ReleaseTime.AddMinutes(lockDuration);
                            }
                            else{
                             ReleaseTime = ReleaseTime.AddHours(lockDuration);
                            }
                            var alreadyLocked = (await this._assignmentService.LockTask(new Guid(processId),assignmentId,currentAssignment.InternalTag,true)).Result;                                 
                            extendedControls.TaskReleaseDateForLockedTasks = ReleaseTime;
                        }
                        hasLockedTask = this._assignmentService.HasLockedTasks(new Guid(processId),assignmentId, currentAssignment.InternalTag); //Checks whether current Task is locked
                      }                 
                    }
                }
                if(isValidAssignment){
                string formDefaultButtons = string.Empty;
                string processStartButtons = string.Empty;
                string assignmentCompletionButtons = string.Empty;

                formDefaultButtons = procDef.FormDefaultButtons;
                assignmentCompletionButtons = procDef.AssignmentCompletionButtons;
                processStartButtons = procDef.ProcessStartButtons;

                // An empty definition value falls back to configuration, which defaults to
                // YesButtonProp.
                if (string.IsNullOrWhiteSpace(formDefaultButtons))
                {
                    formDefaultButtons = currentConfiguration.GetValue(Constants.FormDefaultButtons, Constants.YesButtonProp);
                }

                bool shouldDoButtons = false;
                // Values that are neither affirmative nor negative are treated as a comma list of
                // view names, and buttons appear only on listed views, compared after trimming,
                // e.g. "Review, Approve" with formView "Approve" matches. With no formView the
                // list is ignored and buttons are shown.
                if (!SVUtility.IsAffirmative(formDefaultButtons) && !SVUtility.IsNegative(formDefaultButtons))
                {
                    shouldDoButtons = true;
                    if (formView != null && formView.Length > 0)
                    {
                        shouldDoButtons = false;
                        string[] theViews = formDefaultButtons.Split(',');
                        for (int i = 0; i < theViews.Length; i++)
                        {
                            if (formView == theViews[i].Trim())
                            {
                                shouldDoButtons = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // An affirmative value shows buttons on every view, a negative one on none.
                    shouldDoButtons = SVUtility.IsAffirmative(formDefaultButtons);
                }

                // Read-only forms never get buttons, whatever the settings.
                if (shouldDoButtons && !isReadOnly)
                {
                    if (assignmentId != Guid.Empty)
                    {
                        // AssignmentCompletionButtons is either exactly AllButtonProp or a list
                        // searched, after lowercasing, for the save and cancel markers as
                        // substrings.
                        if (string.IsNullOrWhiteSpace(assignmentCompletionButtons))
                        {
                            assignmentCompletionButtons = currentConfiguration.GetValue(Constants.AssignmentCompletionButtons, Constants.AllButtonProp);
                        }
                        // Approval tasks always get Approve and Reject, then an optional Cancel
                        // and Save, then Lock or Unlock only when the lock type is None; the order
                        // here is the order of the returned buttons.
                        if (assignmentType == (byte)WFActivityType.Approval)
                        {
                            // Cancel is shown for AllButtonProp or when the lowercased setting
                            // contains CancelButtonProp.
                            bool useAssignmentCancel = assignmentCompletionButtons == Constants.AllButtonProp || (assignmentCompletionButtons.ToLower().IndexOf(Constants.CancelButtonProp) != -1);
                            string approveButtonLabel = currentConfiguration.GetValue(Constants.ButtonLabelApprove);
                            currentButtons.Add(new WFButtonProps()
                            {
                                ButtonText = approveButtonLabel,
                                ButtonType = WFButtonType.Approve
                            });
                            string rejectButtonLabel = currentConfiguration.GetValue(Constants.ButtonLabelReject);
                            currentButtons.Add(new WFButtonProps()
                            {
                                ButtonText = rejectButtonLabel,
                                ButtonType = WFButtonType.Reject
                            });
                            string cancelButtonLabel = string.Empty;
                            if (useAssignmentCancel)
                            {
                                cancelButtonLabel = currentConfiguration.GetValue(Constants.ButtonLabelCancel);
                                currentButtons.Add(new WFButtonProps()
                                {
                                    ButtonText = cancelButtonLabel,
                                    ButtonType = WFButtonType.Cancel
                                });
                            }
                            // Save follows the same rule with SaveButtonProp.
                            bool useAssignmentSave = assignmentCompletionButtons == Constants.AllButtonProp || (assignmentCompletionButtons.ToLower().IndexOf(Constants.SaveButtonProp) != -1);
                            if(useAssignmentSave)
                            {
                              string assignmentSaveLabel = currentConfiguration.GetValue(Constants.ButtonLabelSave);
                              currentButtons.Add(new WFButtonProps()
                              {   ButtonText = assignmentSaveLabel,
                                  ButtonType = WFButtonType.Save
                              });
                            }
                            // With lock type None the user locks by hand: Lock appears when
                            // HasLockedTasks reported no lock, Unlock when it reported one.
                            if (lockinSwimLane == WFLockType.None)
                            {
                                if (!hasLockedTask)
                                {  
                                   string lockLabel = currentConfiguration.GetValue(Constants.LockButtonProp);
                                    currentButtons.Add(new WFButtonProps()
                                    {   ButtonText = lockLabel,
                                        ButtonType = WFButtonType.Lock
                                    });
                                }
                                else
                                {                            
                                    string lockLabel = currentConfiguration.GetValue(Constants.UnlockButtonProp);
                                    currentButtons.Add(new WFButtonProps()
                                    {    ButtonText = lockLabel,
                                        ButtonType = WFButtonType.Unlock
                                    });
                                }
                            }


                        }
                        else if (assignmentType == (byte)WFActivityType.Activity)
                        {
                            string continueButtonLabel = currentConfiguration.GetValue(Constants.ButtonLabelContinue);
                            currentButtons.Add(new WFButtonProps()
                            {
                                ButtonText = continueButtonLabel,
                                ButtonType = WFButtonType.Acknowledgment
                            });
                            string cancelButtonLabel = string.Empty;

                            bool useAssignmentCancel = assignmentCompletionButtons == Constants.AllButtonProp || (assignmentCompletionButtons.ToLower().IndexOf(Constants.CancelButtonProp) != -1);
                            if (useAssignmentCancel)
                            {
                                cancelButtonLabel = currentConfiguration.GetValue(Constants.ButtonLabelCancel);
                                currentButtons.Add(new WFButtonProps()
                                {
                                    ButtonText = cancelButtonLabel,
                                    ButtonType = WFButtonType.Cancel
                                });
                            }
                            bool useAssignmentSave = assignmentCompletionButtons == Constants.AllButtonProp || (assignmentCompletionButtons.ToLower().IndexOf(Constants.SaveButtonProp) != -1);
                            if (useAssignmentSave)
                            {
                                string assignmentSaveLabel = currentConfiguration.GetValue(Constants.ButtonLabelSave);
                                currentButtons.Add(new WFButtonProps()
                                {
                                    ButtonText = assignmentSaveLabel,
                                    ButtonType = WFButtonType.Save
                                });
                            }
                            if (lockinSwimLane == WFLockType.None)
                            {
                                if (!hasLockedTask)
                                {  
                                   string lockLabel = currentConfiguration.GetValue(Constants.LockButtonProp);
                                    currentButtons.Add(new WFButtonProps()
                                    {   ButtonText = lockLabel,
                                        ButtonType = WFButtonType.Lock
                                    });
                                }
                                else
                                {                            
                                    string lockLabel = currentConfiguration.GetValue(Constants.UnlockButtonProp);
                                    currentButtons.Add(new WFButtonProps()
                                    {    ButtonText = lockLabel,
                                        ButtonType = WFButtonType.Unlock
                                    });
                                }
                            }
                        }
                    }

                    else
                    {
                        // Without an assignment the form starts a process: Route always, then Save
                        // and Cancel according to ProcessStartButtons, whose configuration default
                        // is AllButtonProp.
                        if (string.IsNullOrWhiteSpace(processStartButtons))
                        {
                            processStartButtons = currentConfiguration.GetValue(Constants.ProcessStartButtons, Constants.AllButtonProp);
                        }
                        string routeButtonLabel = currentConfiguration.GetValue(Constants.ButtonLabelRoute);
                        string cancelButtonLabel = string.Empty;
                        string saveButtonLabel = string.Empty;
                        bool useProcessSave = processStartButtons == Constants.AllButtonProp || (processStartButtons.ToLower().IndexOf(Constants.SaveButtonProp) != -1);
                        bool useProcessCancel = processStartButtons == Constants.AllButtonProp || (processStartButtons.ToLower().IndexOf(Constants.CancelButtonProp) != -1);
                        currentButtons.Add(new WFButtonProps()
                        {
                            ButtonText = routeButtonLabel,
                            ButtonType = WFButtonType.Route
                        });
                        if (useProcessSave)
                        {
                            saveButtonLabel = currentConfiguration.GetValue(Constants.ButtonLabelSave);
                            currentButtons.Add(new WFButtonProps()
                            {
                                ButtonText = saveButtonLabel,
                                ButtonType = WFButtonType.Save
                            });
                        }
                        if (useProcessCancel)
                        {
                            cancelButtonLabel = currentConfiguration.GetValue(Constants.ButtonLabelCancel);
                            currentButtons.Add(new WFButtonProps()
                            {
                                ButtonText = cancelButtonLabel,
                                ButtonType = WFButtonType.Cancel
                            });
                        }
                    }
                  }

                 // Result is assigned only on the valid-assignment path; the attachment, process
                 // and history data below are still added to the same extendedControls object.
                 extendedControls.ExtendedButtons = currentButtons;
                updateResult.Result = extendedControls;
                }

                // RepeatingAttachmentSupport counts as off when it is not configured.
                bool isRepeatingAttachmentSupported = SVUtility.IsAffirmative(currentConfiguration.GetValue(Constants.RepeatingAttachmentSupport, bool.FalseString));

                string attachmentXml = string.Empty;
                string formXml = string.Empty;
                // Without a data item both XML strings stay empty for the attachment and control
                // services.
                if (dataItemId != Guid.Empty)
                {
                    // The existing item supplies both the attachment XML and the form XML, read by
                    // reflection from the dynamic object.
                    dynamic formExisting = await this.GetFormItemByIdAsync(dataItemId);
                    attachmentXml = formExisting.GetType().GetProperty("AttachmentXml").GetValue(formExisting).ToString();
                    formXml = formExisting.GetType().GetProperty("FormXml").GetValue(formExisting).ToString();
                }

                extendedControls.Attachments = _attachmentControlService.GetAttachmentsMarkup(formZombie, attachmentXml, isRepeatingAttachmentSupported);
                string processName = string.Empty;
                WFProcessModel currentProcess = null;
                // An explicit processId wins; the assignment's own process is the fallback below.
                if (!string.IsNullOrWhiteSpace(processId))
                {
                    currentProcess = await this._processService.GetProcess(new Guid(processId));
                    processName = currentProcess.Name;
                }
                if (currentProcess == null && currentAssignment != null)
                {
                    currentProcess = currentAssignment.WFProcess;
                }

                WFActivityDefModel currentActivity = null;
                if (currentAssignment != null)
                {
                    // The activity is matched by InternalTag, as in the lock step.
                    currentActivity = procDef.WFActivityDef.Where(a => a.InternalTag == currentAssignment.InternalTag).SingleOrDefault();
                }

                UserModel currentUser = (await this._userService.GetById(_finxContext.LoggedInUserId.Value)).Result;
                // The process, participant and history services all receive the same process,
                // activity, assignment and stored XML, so they describe the same instance.
                extendedControls.ProcessControl = await this._processAssignmentParticipantControlService.GetProcessControlInfo(formZombie, procDef, currentProcess, currentUser, currentActivity, currentAssignment, dataItemId, formXml, attachmentXml, true);
                extendedControls.WorkflowParticipantControls = await this._participantControlService.GetParticipantControlInfo(formZombie, procDef, currentProcess, dataItemId, currentUser, currentActivity, currentAssignment, formXml);
                // Reports the resolved lock type, after any TaskLock configuration override.
                extendedControls.LockType = lockinSwimLane; //Lock Type
                extendedControls.ProcessHistoryControls = await this._processHistoryControlService.GetProcessHistoryInfo(formZombie, procDef, currentProcess);
            }
            catch (WorkflowException workflowEx)
            {
                _logger.LogError(workflowEx, "Received error in DeleteDraftWithData");
                updateResult.ResponseStatus = ResponseStatus.Error;
                updateResult.Errors = workflowEx.Errors;
            }

            _logger.LogDebug("Exiting");
            return updateResult;
        }

        /// <summary>
        /// Refreshes a single control identified by its binding, either a workflow participant or a
        /// workflow history control; any other control type returns an empty WFExtendedControls.
        /// Optional ids arrive as strings and become Guid.Empty when blank.
        /// </summary>
        public async Task<ServiceResponse<WFExtendedControls>> GetControlFromBinding(WFControlParameters controlInfo, Guid procDefId)
        {
            ServiceResponse<WFExtendedControls> updateResult = new ServiceResponse<WFExtendedControls>();
            updateResult.Result = new WFExtendedControls();
            try
            {
                if (controlInfo.ControlType == WFControlType.WorkflowParticipant)
                {
                    // A fresh list holds the single refreshed control.
                    updateResult.Result.WorkflowParticipantControls = new List<WorkflowParticipantInfo>();

                    Guid theAssignmentId = Guid.Empty;
                    if (!string.IsNullOrWhiteSpace(controlInfo.AssignmentId))
                    {
                        theAssignmentId = new Guid(controlInfo.AssignmentId);
                    }
                    Guid theItemId = Guid.Empty;
                    if (!string.IsNullOrWhiteSpace(controlInfo.DataItemId))
                    {
                        theItemId = new Guid(controlInfo.DataItemId);
                    }
                    // Even when the helper swallowed an error, the empty WorkflowParticipantInfo
                    // it returns is added.
                    updateResult.Result.WorkflowParticipantControls.Add(await GetParticipantControlFromBinding(controlInfo.Binding, procDefId, theAssignmentId, theItemId, controlInfo.ViewName, controlInfo.ProcessId, controlInfo.FormXml));
                }
                else if (controlInfo.ControlType == WFControlType.WorkflowHistory)
                {
                    // The assignment's process is preferred over ProcessId; without a process no
                    // history control is added.
                    WFProcessModel currentProcess = null;
                    if (!string.IsNullOrWhiteSpace(controlInfo.AssignmentId))
                    {
                        currentProcess = await this._processService.GetProcessByAssignmentId(new Guid(controlInfo.AssignmentId));
                    }
                    else if (!string.IsNullOrWhiteSpace(controlInfo.ProcessId))
                    {
                        currentProcess = await this._processService.GetProcess(new Guid(controlInfo.ProcessId));
                    }
                    if (currentProcess != null)
                    {
                        ServiceResponse<FormFileZombie> serviceResponseZombie = await this._formService.GetFormZombiebyProcDefIDAsync(procDefId, "fz", controlInfo.ViewName);
                        FormZombie formZombie = serviceResponseZombie.Result.FormContentZombie;
                        WFProcDefModel currentProcDef = await this._procDefService.GetProcDef(procDefId);
                        updateResult.Result.ProcessHistoryControls = new List<ProcessHistoryControlInfo>();
                        // Only a non-null control is added, so an unmatched binding leaves the
                        // list empty.
                        ProcessHistoryControlInfo currentControl = await this._processHistoryControlService.GetProcessHistoryFromBinding(formZombie, currentProcDef, currentProcess, controlInfo.Binding);
                        if (currentControl != null)
                        {
                            updateResult.Result.ProcessHistoryControls.Add(currentControl);
                        }
                    }
                }
            }
            catch (WorkflowException workflowEx)
            {
                _logger.LogError(workflowEx, "Received error in UpdateDraftFormData");
                updateResult.ResponseStatus = ResponseStatus.Error;
                updateResult.Errors = workflowEx.Errors;
            }
            catch (FinxException workflowEx)
            {
                _logger.LogError(workflowEx, "Received error in UpdateDraftFormData");
                updateResult.ResponseStatus = ResponseStatus.Error;
                updateResult.Errors = workflowEx.Errors;
            }

            return updateResult;
        }

        /// <summary>
        /// Resolves the process, assignment and activity the same way GetExtendedControls does and
        /// asks the participant service for the one bound control. A WorkflowException is only
        /// logged, so the caller then receives an empty WorkflowParticipantInfo.
        /// </summary>
        private async Task<WorkflowParticipantInfo> GetParticipantControlFromBinding(string binding, Guid procDefId, Guid assignmentId, Guid dataItemId, string formView, string processId, string formXml)
        {
            _logger.LogDebug("Entering");
            WorkflowParticipantInfo updateResult = new WorkflowParticipantInfo();
            List<WFButtonProps> currentButtons = new List<WFButtonProps>();
            try
            {
                WFAssignmentModel currentAssignment = null;
                ServiceResponse<FormFileZombie> serviceResponseZombie = await this._formService.GetFormZombiebyProcDefIDAsync(procDefId, "fz", formView);
                FormZombie formZombie = serviceResponseZombie.Result.FormContentZombie;
                WFProcDefModel procDef = await _procDefService.GetProcDef(procDefId);

                SVConfigurationContext configurationContext = new SVConfigurationContext(new FinxContext() { LoggedInUserId = _finxContext.LoggedInUserId, TeamspaceId = _finxContext.TeamspaceId, TenantId = _finxContext.TenantId }, _loggerFactory);
                IConfiguration currentConfiguration = this._configurationFactoryDefaultImpl.GetConfiguration(configurationContext);

                // Guid.Empty skips the assignment lookup.
                if (assignmentId != Guid.Empty)
                {
                    currentAssignment = await this._assignmentService.ValidateAssigneeAndStatus(this._finxContext.LoggedInUserId.Value, assignmentId);
                }
                WFProcessModel currentProcess = null;

                // processId wins over the assignment's process, as in GetExtendedControls.
                if (!string.IsNullOrWhiteSpace(processId))
                {
                    currentProcess = await this._processService.GetProcess(new Guid(processId));
                }
                if (currentProcess == null && currentAssignment != null)
                {
                    currentProcess = currentAssignment.WFProcess;
                }
                WFActivityDefModel currentActivity = null;
                if (currentAssignment != null)
                {
                    currentActivity = procDef.WFActivityDef.Where(a => a.InternalTag == currentAssignment.InternalTag).SingleOrDefault();
                }
                UserModel currentUser = (await this._userService.GetById(_finxContext.LoggedInUserId.Value)).Result;
                updateResult = await this._participantControlService.GetParticipantControlInfoFromBinding(binding, formZombie, procDef, currentProcess, dataItemId, currentUser, currentActivity, currentAssignment, formXml);


            }
            catch (WorkflowException workflowEx)
            {
                _logger.LogError(workflowEx, "Received error in DeleteDraftWithData");
            }
            _logger.LogDebug("Exiting");
            return updateResult;
        }


        /// <summary>
        /// Copies a draft's item into a new item and draft. The stored XML is run through
        /// HandleControls with resubmit true, using the pre-process view when the definition has
        /// one and the default view otherwise; the rewritten document only feeds GetFormName, while
        /// the copy itself is made by CloneFormItem from the stored item. A name already used in
        /// the library is replaced through SVUtility.GetDefaultFormName.
        /// </summary>
        public async Task<ServiceResponse<DraftModel>> CloneDraft(Guid draftId, Guid composerPackageId)
        {
            _logger.LogDebug("Entering");
            var draftCreated = new ServiceResponse<DraftModel>();
            try
            {
                // A null draft becomes a Draft_NotFound error.
                DraftModel existingDraft = await _draftService.GetDraft(draftId);
                if (existingDraft == null)
                {
                    _logger.LogError("Draft not found");
                    throw new WorkflowException("Draft_NotFound", "Draft not found");
                }
                _logger.LogDebug("Received existing draft");

                // Sanity is checked against the original draft's process definition.
                await _draftService.ValidateDraftSanity(existingDraft.ProcDefId);
                _logger.LogDebug("Validated draft sanity");



                dynamic receivedForm = await GetFormItemByIdAsync(existingDraft.DataItemId);
                string dataXml = receivedForm.GetType().GetProperty("FormXml").GetValue(receivedForm).ToString();

                WFProcDefModel procDefModel = await this._procDefService.GetProcDef(existingDraft.ProcDefId);
                string viewName = string.Empty;
                if (procDefModel.HasZenteVexPreProcessView)
                {
                    viewName = WorkflowProps.ZenteVexPreProcessView;
                }
                else
                {
                    viewName = procDefModel.DefaultViewName;
                }
                ServiceResponse<FormFileZombie> serviceResponseZombie = await this._formService.GetFormZombiebyProcDefIDAsync(existingDraft.ProcDefId, "fz", viewName);
                FormZombie formZombie = serviceResponseZombie.Result.FormContentZombie;

                XmlDocument formXmlDocument = new XmlDocument();
                formXmlDocument.LoadXml(dataXml);

                XmlNamespaceManager namespaceManager = this.LoadXmlNamespace(formXmlDocument);
                // formDescription is given the draft's process definition name; this is the only
                // call here that passes resubmit as true.
                await HandleControls(string.Empty, string.Empty, string.Empty, procDefModel, serviceResponseZombie.Result.FormContentZombie, formXmlDocument, namespaceManager, serviceResponseZombie.Result.Version, false, true, string.Empty, existingDraft.ProcDefName, new JObject());

                string newName = GetFormName(formXmlDocument, namespaceManager, formZombie, procDefModel.Name);
                _logger.LogDebug("Generated new name:" + newName);
                // The duplicate check is against the definition's library; LibraryId must have a
                // value.
                bool isDuplicate = await this._newDataItemService.IsDuplicateTitle(this._finxContext, procDefModel.LibraryId.Value, newName);
                if (isDuplicate)
                {
                    newName = SVUtility.GetDefaultFormName(newName);
                }
                // composerPackageId and the possibly adjusted name are passed to the clone.
                Guid newItemId = await this._newDataItemService.CloneFormItem(this._finxContext, existingDraft.DataItemId, composerPackageId, newName);
                _logger.LogDebug("Created new item.");
                draftCreated = await this._draftService.CreateDraft(existingDraft.ProcDefId, existingDraft.ProcDefName, newItemId);
                _logger.LogDebug("Created new draft.");
                draftCreated.Result.Name = newName;
            }
            catch (WorkflowException workflowEx)
            {
                draftCreated.ResponseStatus = ResponseStatus.Error;
                draftCreated.Errors = workflowEx.Errors;
                _logger.LogError(workflowEx, "Received error in CloneDraft");
            }
            _logger.LogDebug("Exiting");
            return draftCreated;
        }



        /// <summary>
        /// Runs the control services over formXmlDoc in place, in a fixed order: current user,
        /// comments, form name, assignment, performers, app users, app user map. It resolves the
        /// process, assignment and activity itself, so callers pass ids rather than models.
        /// isFormLaunch is true only when GenerateFormMarkup renders a form; the save and clone
        /// paths pass false, which turns on the performer steps. Date field XPaths from the current
        /// user and assignment controls are collected into the result.
        /// </summary>
        private async Task<FormControlsProcessingInfo> HandleControls(string processId, string assignmentId, string itemId, WFProcDefModel procDef, FormZombie formZombie, XmlDocument formXmlDoc, XmlNamespaceManager theNamespaceManager, int formFileVersion, bool isFormLaunch, bool resubmit, string baseUrl, string formDescription, JObject currentRequestKeys)
        {
            FormControlsProcessingInfo controlProcessResult = new FormControlsProcessingInfo();
            // The definition has external content when a "js" file named svexternalcontent exists,
            // i.e. the response carries a non-null Result.
            ServiceResponse<MelriTro.SharedInfra.Models.FormFileStringData> result = await this._formService.GetFormFilebyProcDefIDAsync(procDef.ID, "js", "svexternalcontent");
            bool hasExternalContent = false;
            if (result.Result != null)
            {
                hasExternalContent = true;
            }
            WFProcessState currentProcessState = WFProcessState.Running;
            WFProcessModel currentProcess = null;
            // LibraryId is nullable; ToString gives an empty string when it has no value.
            string libraryId = procDef.LibraryId.ToString();
            string scriptSolutionId = string.Empty;
            // processId wins over assignmentId; with neither, no process is loaded and the state
            // stays Running.
            if (!string.IsNullOrEmpty(processId))
            {
                currentProcess = await this._processService.GetProcess(new Guid(processId));
            }
            else if (!string.IsNullOrEmpty(assignmentId))
            {
                currentProcess = await this._processService.GetProcessByAssignmentId(new Guid(assignmentId));
            }
            WFAssignmentModel currentAssignment = null;
            WFActivityDefModel currentActivity = null;
            if (!string.IsNullOrEmpty(assignmentId))
            {
                // The assignment must pass ValidateAssigneeAndStatus for the logged-in user;
                // otherwise currentAssignment and currentActivity stay null.
                currentAssignment = await this._assignmentService.ValidateAssigneeAndStatus(this._finxContext.LoggedInUserId.Value, new Guid(assignmentId));
                if (currentAssignment != null)
                {
                    currentActivity = procDef.WFActivityDef.Where(a => a.InternalTag == currentAssignment.InternalTag).SingleOrDefault();

                }
            }



            if (currentProcess != null)
            {
                currentProcessState = currentProcess.Status;
                scriptSolutionId = currentProcess.SolutionId_LibraryId.ToString();
                // processId is set to the loaded process's id, so a process found only through the
                // assignment still reaches the form name control.
                processId = currentProcess.ID.ToString();
            }
            // Running processes show the status view when defined and completed ones the
            // post-process view, each falling back to the default view.
            string runningProcessView = procDef.DefaultViewName;
            string completedProcessView = procDef.DefaultViewName;
            if (procDef.HasZenteVexPostProcessView)
            {
                completedProcessView = WorkflowProps.ZenteVexPostProcessView;
            }
            if (procDef.HasZenteVexProcessStatusView)
            {
                runningProcessView = WorkflowProps.ZenteVexProcessStatusView;
            }

            // The current user is fetched once and shared by the control services below.
            UserModel currentUser = (await this._userService.GetById(this._finxContext.LoggedInUserId.Value)).Result;

            controlProcessResult.DateFieldsXPath = new List<string>();

            // The current user control gets resubmit and the current activity and assignment, and
            // returns date field XPaths.
            List<string> resultDateXPaths = this._currentUserControlService.UpdateXml(formZombie, resubmit, formXmlDoc, theNamespaceManager, currentUser, currentActivity, currentAssignment);
            controlProcessResult.DateFieldsXPath.AddRange(resultDateXPaths);

            this._commentControlService.UpdateFormXml(formZombie, formXmlDoc, theNamespaceManager, isFormLaunch);



            // Receives all process identity and view data; processId here may have been filled
            // from the assignment's process.
            this._formNameControlService.UpdateFormXml(procDef.SolutionId, libraryId, scriptSolutionId, procDef.ID.ToString(), processId, itemId, procDef.Name, procDef.Version.ToString(), runningProcessView, completedProcessView, hasExternalContent, currentProcessState, formFileVersion.ToString(), formZombie, formXmlDoc, theNamespaceManager, isFormLaunch, baseUrl, formDescription);

            resultDateXPaths = await this._assignmentControlService.UpdateFormXml(procDef, currentProcess, formZombie, formXmlDoc, theNamespaceManager);
            controlProcessResult.DateFieldsXPath.AddRange(resultDateXPaths);

            // The process-level performer step needs request keys; CreateDraft and CloneDraft pass
            // an empty JObject, CreateNewFormItem and UpdateFormData the caller's
            // ParticipantsInfo.
            if (!isFormLaunch && currentRequestKeys != null)
            {
                // Gets a serialized snapshot of the document as it stands after the earlier
                // control updates.
                controlProcessResult.IncompletePerformers = await this._processAssignmentParticipantControlService.ProcessPerformers(procDef, currentProcess, currentAssignment, currentUser, currentActivity, formXmlDoc.OuterXml, currentRequestKeys);
            }
            if (!isFormLaunch)
            {
                var incompleteWorkflowParticipants = await this._participantControlService.ProcessPerformers(formZombie, procDef, currentProcess, currentAssignment, currentActivity, formXmlDoc, theNamespaceManager);
                // The participant control results are appended, creating the list when the
                // process-level step did not run or returned null.
                if (controlProcessResult.IncompletePerformers == null)
                {
                    controlProcessResult.IncompletePerformers = new List<WFPerformerModel>();
                }
                controlProcessResult.IncompletePerformers.AddRange(incompleteWorkflowParticipants);
            }

            // itemId and baseUrl reach the app users control; an empty string and a new JObject
            // fill the remaining parameters.
            await this._appUsersControlService.UpdateXml(formZombie, itemId, currentUser, formXmlDoc, theNamespaceManager, baseUrl, string.Empty, new JObject(), isFormLaunch);
            await this._appUsersMapControlService.UpdateXml(formZombie, formXmlDoc, theNamespaceManager);



            return controlProcessResult;
        }


        /// <summary>
        /// Returns the item as dynamic; callers read FormXml, Description, Title or AttachmentXml
        /// from it by reflection.
        /// </summary>
        public async Task<dynamic> GetFormItemByIdAsync(Guid ItemId)
        {
            _logger.LogDebug("Entering and Exiting");
            return (await this._newDataItemService.GetFormItemDbObject(ItemId)).Result;
        }

        #region private members

        /// <summary>
        /// Merges the document into the template and then removes c="1" markers from opening tags,
        /// e.g. &lt;my:f c="1"&gt;x&lt;/my:f&gt; becomes &lt;my:f&gt;x&lt;/my:f&gt;.
        /// </summary>
        private string PrepareFormXmlForSave(XmlDocument formXml, XmlNamespaceManager nm, string templateXml)
        {
            _logger.LogDebug("Entering");
            string theResultString = GetFormXml(formXml, nm, templateXml);
            _logger.LogDebug("Exiting");
            return FixFormXml(theResultString);
        }

        /// <summary>
        /// Replaces in the destination each second-level element named by a child of the
        /// prototype's root with a deep copy from the source. The path is built as /root/child from
        /// the prototype's names, so nodes are matched by qualified name and only the first match
        /// is taken. Nothing happens for names missing in either the source or the destination, or
        /// when the prototype has no root.
        /// </summary>
        private void CopyXmlDocument(XmlDocument thePrototype, XmlDocument theXmlDocumentSource, XmlDocument theXmlDocumentDestination)
        {
            _logger.LogDebug("Entering");
            XmlNode theRootNode = thePrototype.DocumentElement;
            if (theRootNode != null)
            {
                XmlNamespaceManager theDestinationNamespace = this.LoadXmlNamespace(theXmlDocumentDestination);
                XmlNamespaceManager theSourceNamespace = this.LoadXmlNamespace(theXmlDocumentSource);
                int theNodeCount = theRootNode.ChildNodes.Count;
                for (int theIndex = 0; theIndex < theNodeCount; theIndex++)
                {
                    XmlNode theNode = theRootNode.ChildNodes[theIndex];
                    string theXPath = "/" + theRootNode.Name + "/" + theNode.Name;
                    // theNode is reused: first the prototype child that names the path, then the
                    // source node found by that path.
                    theNode = theXmlDocumentSource.SelectSingleNode(theXPath, theSourceNamespace);
                    if (theNode != null)
                    {
                        XmlNode theExistingNode = theXmlDocumentDestination.SelectSingleNode(theXPath, theDestinationNamespace);
                        if (theExistingNode?.ParentNode != null)
                        {
                            // ImportNode is needed because a node from one XmlDocument cannot be
                            // inserted into another; true copies the whole subtree.
                            XmlNode theImportedNode = theXmlDocumentDestination.ImportNode(theNode, true);
                            theExistingNode.ParentNode.ReplaceChild(theImportedNode, theExistingNode);
                        }
                    }
                }
            }
            _logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Copies every xd:DataConnection element found anywhere in the source into the
        /// destination's my:myFields element, after its existing children. The source manager must
        /// declare xd, since an undeclared prefix makes SelectNodes throw, and the destination
        /// manager must declare my; a destination without my:myFields leaves thePropertyNode null
        /// and AppendChild then throws.
        /// </summary>
        private void MergeDataConnections(XmlDocument sourceDocument, XmlDocument destinationDocument, XmlNamespaceManager sourceNamespace, XmlNamespaceManager destinationNamespace)
        {
            _logger.LogDebug("Entering");
            XmlNodeList dataConnections = sourceDocument.SelectNodes("//xd:DataConnection", sourceNamespace);
            if (dataConnections != null && dataConnections.Count > 0)
            {
                // Registers the xd, dfs and d prefixes on the destination manager so later XPath
                // queries against the merged document can use them.
                destinationNamespace.AddNamespace("xd", "http://schemas.microsoft.com/office/infopath/2003");
                destinationNamespace.AddNamespace("dfs", "http://schemas.microsoft.com/office/infopath/2003/dataFormSolution");
                destinationNamespace.AddNamespace("d", "http://schemas.microsoft.com/office/infopath/2009/WSSList/dataFields");
                foreach (XmlNode dataConnection in dataConnections)
                {
                    XmlNode importedDataconnection = destinationDocument.ImportNode(dataConnection, true);
                    XmlNode thePropertyNode = destinationDocument.SelectSingleNode("//my:myFields", destinationNamespace);
                    thePropertyNode.AppendChild(importedDataconnection);
                }
            }
            _logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Recursively copies values from the source tree into the destination's structure. For
        /// each child of the destination it selects same-named children under both nodes; when the
        /// source has more, the first destination instance is cloned until the counts match, then
        /// the pairs are merged by position. A destination node with no children, or whose first
        /// child is text, takes the source's InnerText, so only text moves and attributes stay as
        /// in the destination.
        /// </summary>
        private void MergeNodes(XmlNode sourceDocument, XmlNode destinationElement, XmlNamespaceManager sourceNamespace, XmlNamespaceManager destinationNamespace)
        {
            _logger.LogDebug("Entering");
            if (destinationElement.HasChildNodes)
            {
                // Only the first child decides between element recursion and text copy, so mixed
                // content whose first child is text is overwritten whole.
                if (destinationElement.ChildNodes[0].NodeType != XmlNodeType.Text)
                {
                    XmlNodeList nodeListSubChildren = destinationElement.ChildNodes;
                    int nodeCount = nodeListSubChildren.Count;
                    // nodeCount is taken before any cloning, and clones are appended after the
                    // existing children, so this loop never revisits them; they are handled
                    // through the re-selected list instead.
                    for (int currentNodeIndex = 0; currentNodeIndex < nodeCount; currentNodeIndex++)
                    {
                        XmlNode currentNode = nodeListSubChildren[currentNodeIndex];

                        // A relative ./name path with the node's qualified name; its prefix must
                        // be declared in both managers.
                        string xPath = "./" + currentNode.Name;
                        XmlNodeList prototypeSubChildrenList = sourceDocument.SelectNodes(xPath, sourceNamespace);
                        XmlNodeList dataSubChildrenList = destinationElement.SelectNodes(xPath, destinationNamespace);

                        int prototypeRepeatingSections = 0;
                        int dataRepeatingSections = 0;

                        if (prototypeSubChildrenList != null && prototypeSubChildrenList.Count > 0)
                        {
                            prototypeRepeatingSections = prototypeSubChildrenList.Count;
                        }

                        // Children absent from the source are left as they are in the destination,
                        // keeping the template's defaults.
                        if (prototypeRepeatingSections > 0)
                        {
                            if (dataSubChildrenList != null && dataSubChildrenList.Count > 0)
                            {
                                dataRepeatingSections = dataSubChildrenList.Count;
                            }

                            // Example: a template with one row and data with three rows gives a
                            // difference of 2, so two clones of the first row are appended and the
                            // list is re-selected to three entries.
                            int difference = prototypeRepeatingSections - dataRepeatingSections;
                            if (difference > 0)
                            {
                                for (int i = 0; i < difference; i++)
                                {
                                    // Clones carry the first destination instance's template
                                    // values; the recursive merge then overwrites them from the
                                    // matching source instance.
                                    dataSubChildrenList[0].ParentNode.AppendChild(dataSubChildrenList[0].Clone());
                                }
                                dataSubChildrenList = destinationElement.SelectNodes(xPath, destinationNamespace);
                            }

                            int currentCount = dataSubChildrenList.Count;
                            for (int j = 0; j < currentCount; j++)
                            {
                                // Pairs by position: the j-th source instance fills the j-th
                                // destination instance.
                                MergeNodes(prototypeSubChildrenList[j], dataSubChildrenList[j], sourceNamespace, destinationNamespace);
                            }
                        }
                    }
                }
                else
                {
                    destinationElement.InnerText = sourceDocument.InnerText;
                }
            }
            else
            {
                // Empty destination elements also take the source text, e.g. template <my:a/> and
                // data <my:a>5</my:a> give <my:a>5</my:a>.
                destinationElement.InnerText = sourceDocument.InnerText;
            }
            _logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Builds a manager from xmlns:prefix declarations on the root only, e.g. xmlns:my
        /// registers prefix my; the default xmlns and declarations on inner elements are not added.
        /// Returns null for a null document or one without a root element, and the prefix test
        /// ignores case.
        /// </summary>
        private XmlNamespaceManager LoadXmlNamespace(XmlDocument xmlDoc)
        {
            _logger.LogDebug("Entering");
            XmlNamespaceManager nm = null;
            if (xmlDoc?.DocumentElement != null)
            {
                nm = new XmlNamespaceManager(xmlDoc.NameTable);
                foreach (XmlAttribute att in xmlDoc.DocumentElement.Attributes)
                {
                    if (att != null && att.Name.IndexOf("xmlns:", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // 6 is the length of "xmlns:", so the rest of the attribute name is the
                        // prefix.
                        string prefix = att.Name.Substring(6);
                        nm.AddNamespace(prefix, att.Value);
                    }
                }
            }

            _logger.LogDebug("Exiting");
            return nm;
        }

        /// <summary>
        /// Serializes a node with XmlTextWriter, indented only when asked; closing the writer
        /// flushes it before the text is read.
        /// </summary>
        private string GetString(XmlNode theNode, bool theIndent)
        {
            _logger.LogDebug("Entering");
            StringWriter sw = new StringWriter();
            XmlTextWriter xtw = new XmlTextWriter(sw)
            {
                Formatting = theIndent ? Formatting.Indented : Formatting.None
            };
            theNode.WriteTo(xtw);
            xtw.Close();
            _logger.LogDebug("Exiting");
            return sw.ToString();
        }

        /// <summary>
        /// Loads a fresh copy of the template on each call, merges the new document into it with
        /// MergeNodes and serializes the result unindented, so the saved XML always has the
        /// template's structure.
        /// </summary>
        private string GetFormXml(XmlDocument newXml, XmlNamespaceManager nm, string templateXml)
        {
            _logger.LogDebug("Entering");
            XmlDocument templateXmlDocument = new XmlDocument();
            templateXmlDocument.LoadXml(templateXml);

            XmlNamespaceManager theNamespaceManager = this.LoadXmlNamespace(templateXmlDocument);
            MergeNodes(newXml, templateXmlDocument, nm, theNamespaceManager);

            _logger.LogDebug("Exiting");
            // Serialized with the shared SVCoreUtility helper rather than the local GetString.
            return SVCoreUtility.GetString(templateXmlDocument, false);
        }

        /// <summary>
        /// Plain text replacement of the attribute in both quote styles; it only matches when the
        /// attribute is last before the closing &gt;, so a self-closing tag such as &lt;a
        /// c="1"/&gt; keeps it.
        /// </summary>
        private string FixFormXml(string formXml)
        {
            _logger.LogDebug("Entering");
            _logger.LogDebug("Exiting");
            return formXml.Replace(" c=\"1\">", ">").Replace(" c='1'>", ">");
        }

        #endregion

        /// <summary>
        /// Delegates to the name control service; the save and clone paths here use it when no name
        /// is supplied.
        /// </summary>
        public string GetFormName(XmlDocument formXml, XmlNamespaceManager nm, FormZombie fz, string procDefName)
        {
            return _formNameControlService.GetFormName(fz, procDefName, formXml, nm);
        }


        /// <summary>
        /// Caching is expressed only through CacheDays: 364 when shouldCache is set, -1 otherwise;
        /// callers set ContentType afterwards.
        /// </summary>
        private WFFile GetFile(string fileContent, bool shouldCache)
        {
            _logger.LogDebug("Entering");
            int cacheDays = -1;
            if (shouldCache)
            {
                cacheDays = 364;
            }
            _logger.LogInformation($"Returning file with cache days: {cacheDays}");
            _logger.LogDebug("Exiting");
            return new WFFile()
            {
                CacheDays = cacheDays,
                FileContent = fileContent
            };
        }

        /// <summary>
        /// Builds the render XML by merging the data into a fresh template, appending data
        /// connections produced from the sample data and manifest, then running HandleControls with
        /// isFormLaunch true. The sample document, not the item data, is the source of the data
        /// connections. FormId is a new Guid on each call, and the XSL returned is the stored "xsl"
        /// file for the view.
        /// </summary>
        private async Task<ServiceResponse<FormMarkup>> GenerateFormMarkup(string dataXml, string sampleDataXml, WFProcDefModel procDefModel, string processId, string assignmentId, string itemId, string viewName, FormFileStringData sampleFormFile, string baseUrl, string formDescription)
        {
            _logger.LogDebug("Entering");
            ServiceResponse<FormMarkup> formResponse = new ServiceResponse<FormMarkup>();
            try
            {
                // The template, data and sample documents are loaded separately; only the template
                // is changed and returned.
                ServiceResponse<MelriTro.SharedInfra.Models.FormFileStringData> formDataTemplate = await this._formService.GetFormFilebyProcDefIDAsync(procDefModel.ID, "xml", "template");
                string templateXml = formDataTemplate.Result.FileContentInString;
                XmlDocument xmlDocumentTemplate = new XmlDocument();
                xmlDocumentTemplate.LoadXml(templateXml);

                XmlDocument xmlDocumentData = new XmlDocument();
                xmlDocumentData.LoadXml(dataXml);

                XmlDocument sampleXmlDocumentData = new XmlDocument();
                sampleXmlDocumentData.LoadXml(sampleDataXml);

                _logger.LogDebug("Loaded template and data xmls");
                XmlNamespaceManager sourceNamespace = this.LoadXmlNamespace(xmlDocumentData);
                XmlNamespaceManager templateNamespace = this.LoadXmlNamespace(xmlDocumentTemplate);
                XmlNamespaceManager sampleDataNamespace = this.LoadXmlNamespace(sampleXmlDocumentData);
                _logger.LogDebug("Loaded respective namespaces");

                // The manifest ("xsf" file named manifest) is handed to the data connection
                // processor together with the sample data.
                ServiceResponse<MelriTro.SharedInfra.Models.FormFileStringData> manifestmData = await this._formService.GetFormFilebyProcDefIDAsync(procDefModel.ID, "xsf", "manifest");
                string manifestData = manifestmData.Result.FileContentInString;
                XmlDocument xmlDocumentManifest = new XmlDocument();
                xmlDocumentManifest.LoadXml(manifestData);
                XmlNamespaceManager manifestNamespace = this.LoadXmlNamespace(xmlDocumentManifest);

                // MergeDataConnections reads the sample document after this call, so whatever this
                // step writes into it is what gets merged.
                await _dataConnectionProcessor.ProcessForSyncDataConnections(sampleXmlDocumentData, xmlDocumentManifest, sampleDataNamespace, manifestNamespace);

                _logger.LogDebug("Processed data connections");

                // Data first, then connections: MergeNodes walks the template's existing children,
                // so the appended connections are not part of the data merge.
                MergeNodes(xmlDocumentData, xmlDocumentTemplate, sourceNamespace, templateNamespace);
                MergeDataConnections(sampleXmlDocumentData, xmlDocumentTemplate, sampleDataNamespace, templateNamespace);
                ServiceResponse<FormFileZombie> serviceResponseZombie = await this._formService.GetFormZombiebyProcDefIDAsync(procDefModel.ID, "fz", viewName);

                // The version passed comes from the sampledata file, not from the view metadata as
                // on the save paths.
                FormControlsProcessingInfo controlInfo = await HandleControls(processId, assignmentId, itemId, procDefModel, serviceResponseZombie.Result.FormContentZombie, xmlDocumentTemplate, templateNamespace, sampleFormFile.Version, true, false, baseUrl, formDescription, new JObject());

                // Serialized after HandleControls so the control values are in the returned XML.
                string xmlData = GetString(xmlDocumentTemplate, false);
                _logger.LogDebug("Merged controls and dataconnections and generated xml");

                ServiceResponse<MelriTro.SharedInfra.Models.FormFileStringData> formViewXsl = await this._formService.GetFormFilebyProcDefIDAsync(procDefModel.ID, "xsl", viewName);
                string xslData = formViewXsl.Result.FileContentInString;

                formResponse.Result = new FormMarkup()
                {
                    FormXml = xmlData,
                    FormXsl = xslData,
                    FormId = Guid.NewGuid().ToString().Replace(" - ", "_"),
                    DateFieldsXPath = controlInfo.DateFieldsXPath
                };
                formResponse.ResponseStatus = ResponseStatus.Success;

                _logger.LogDebug("Returning xsl:" + xslData);



            }
            catch (WorkflowException workflowEx)
            {
                _logger.LogError(workflowEx, "Received error in GenerateFormMarkup");
                formResponse.ResponseStatus = ResponseStatus.Error;
                formResponse.Errors = workflowEx.Errors;
            }
            _logger.LogDebug("Exiting");
            return formResponse;
        }

        /// <summary>
        /// Throws Duplicate_Item_Name when EnforceUniqueFormName is affirmative (default "yes") and
        /// the library already has the title; a negative setting skips the lookup entirely.
        /// </summary>
        public async Task ValidateName(Guid libraryId, string title)
        {
            _logger.LogDebug("Entering");
            SVConfigurationContext configurationContext = new SVConfigurationContext(this._finxContext, _loggerFactory);
            string validateDuplicacy = this._configurationFactoryDefaultImpl.GetConfiguration(configurationContext).GetValue(Constants.EnforceUniqueFormName, "yes");
            if (SVUtility.IsAffirmative(validateDuplicacy))
            {
                bool isDuplicate = await this._newDataItemService.IsDuplicateTitle(this._finxContext, libraryId, title);
                if (isDuplicate)
                {
                    throw new WorkflowException("Duplicate_Item_Name", "Item with same name already exists");
                }

            }
            _logger.LogDebug("Exiting");
        }


        /// <summary>
        /// Deletes the named attachments first, then adds the new files. Attachment controls whose
        /// AllowReplacement is not "-1" have their bindings passed as bindings not to replace. New
        /// files are added only when the view's metadata was found; without it they are skipped.
        /// FileNamesToDelete and FilesToAdd must be non-null, and an empty list skips its step.
        /// </summary>
        public async Task HandleAttachments(Guid procDefId, Guid itemId, FormAttachmentsModel formAttachmentsModel)
        {
            if (formAttachmentsModel.FileNamesToDelete.Count > 0)
            {
                await this._newDataItemService.DeleteFormAttachments(itemId, formAttachmentsModel.FileNamesToDelete);
            }
            if (formAttachmentsModel.FilesToAdd.Count > 0)
            {
                ServiceResponse<FormFileZombie> serviceResponseZombie = await this._formService.GetFormZombiebyProcDefIDAsync(procDefId, "fz", formAttachmentsModel.ViewName);
                List<string> dontReplaceBindings = new List<string>();
                if (serviceResponseZombie.Result != null && serviceResponseZombie.Result.FormContentZombie != null)
                {
                    foreach (Hashtable attachment in serviceResponseZombie.Result.FormContentZombie.AttachmentControls)
                    {
                        // AllowReplacement is read as a string from the control's Hashtable; any
                        // value other than "-1", including a missing one, adds the binding.
                        if ((string)attachment["AllowReplacement"] != "-1")
                        {
                            dontReplaceBindings.Add((string)attachment["xd:binding"]);
                        }
                    }
                    await this._newDataItemService.AddFormItemAttachments(itemId, formAttachmentsModel.FilesToAdd, dontReplaceBindings);
                }
            }
        }

        /// <summary>
        /// Runs form validators named by pairs of assembly and class names at the same index and
        /// returns their results in order. Each type must load, be non-abstract (which also
        /// excludes interfaces) and be assignable to IFormValidator; otherwise the pair is logged
        /// and skipped. Activator.CreateInstance with nonPublic false needs a public parameterless
        /// constructor.
        /// </summary>
        public ServiceResponse<List<FormValidatorResult>> ValidateForm(FormValidationModel formValidationModel)
        {
            _logger.LogDebug("Entering");
            ServiceResponse<List<FormValidatorResult>> response = new ServiceResponse<List<FormValidatorResult>>();
            response.Result = new List<FormValidatorResult>();
            try
            {
                SVConfigurationContext configurationContext = new SVConfigurationContext(this._finxContext, _loggerFactory);
                string validateDuplicacy = this._configurationFactoryDefaultImpl.GetConfiguration(configurationContext).GetValue(Constants.EnforceUniqueFormName, "yes");
                // ClassNames is indexed by the same i, so it needs at least as many entries as
                // AssemblyNames.
                for (int i = 0; i < formValidationModel.AssemblyNames.Count; i++)
                {
                    string theAssemblyName = formValidationModel.AssemblyNames[i];
                    string theClassName = formValidationModel.ClassNames[i];

                    Assembly theAssembly;
                    try
                    {
                        this._logger.LogInformation("Attempting to use Assembly.Load().");
                        // Load failures are caught and logged so one bad assembly does not stop
                        // the remaining validators.
                        theAssembly = Assembly.Load(theAssemblyName);
                    }
                    catch (Exception err)
                    {
                        this._logger.LogWarning("Exception thrown (continuing): {0}", err.ToString());
                        theAssembly = null;
                    }
                    if (theAssembly != null)
                    {
                        this._logger.LogInformation("Loaded Assembly.About to get type.");
                        // GetType returns null for an unknown class name, which is only logged.
                        Type theType = theAssembly.GetType(theClassName);
                        if (theType == null)
                            this._logger.LogInformation("Returned Type was null.");
                        else if (theType.IsAbstract || !typeof(IFormValidator).IsAssignableFrom(theType))
                            this._logger.LogError("Returned Type does not implement IFormValidator.");
                        else
                        {
                            this._logger.LogInformation("Got type.");
                            this._logger.LogInformation("About to create instance.");
                            // Exceptions from creating or running a validator are not caught per
                            // validator; they end the loop, and only a WorkflowException reaching
                            // the outer catch becomes an error response.
                            IFormValidator theInstance = (IFormValidator)Activator.CreateInstance(theType, false);
                            this._logger.LogInformation("Created instance.");
                            if (theInstance == null)
                                this._logger.LogError("Created IFormValidator was null.");
                            else
                                response.Result.Add(theInstance.ValidateForm(formValidationModel.FormXml));
                        }
                    }
                }
            }
            catch (WorkflowException w)
            {
                this._logger.LogError("Exception thrown: {0}", w.ToString());
                response.ResponseStatus = ResponseStatus.Error;
                response.Errors = w.Errors;
            }
            _logger.LogDebug("Exiting");
            return response;
        }
    }
}
