/*
 * Deploys a workflow solution and answers related configuration and validation queries. Deploy
 * wraps ProcessPackage in a managed transaction. ProcessPackage loads the latest solution file,
 * parses its XML into one XmlDocument and hands that same document to each step, and each step
 * edits it in place: property promotion fields are saved, a deployment profile is chosen and
 * stamped onto the Process node, the file may be copied to another teamspace, then scripts, the
 * process definition and form files are published and name templates saved. Every return of
 * ProcessPackage goes through PrepareDeployResult, which turns the Guid response into a
 * DeployResult. ValidateSolution checks swimlane groups and users, and the server configuration
 * methods read the tenant's active plugin, participant resolver and form control entries.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using MelriTro.Workflow.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.Workflow.Interfaces;
using System.Drawing;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Constant;
using Newtonsoft.Json;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using MelriTro.SharedInfra.IServices.WF;
using MelriTro.Workflow.Shared.Models;
using AutoMapper;
using MelriTro.DAL;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.SharedInfra.Services;

namespace MelriTro.Workflow.Services
{
    public class WorkflowService : IWorkflowService
    {
        private readonly IComposerPackageService composerPackageService = null;
        private readonly IFormFileService formFileService = null;
        private readonly IProcDefService processDefService = null;
        private readonly IServerConfiguration serverconfiguration = null;
        private readonly IUserService userService = null;
        private readonly IGroupService groupService = null;
        private readonly ILogger<WorkflowService> Logger;
        /// <summary>
        /// The injected context is read by PublishWorkflowSolution,
        /// UpdateSolutionFileAsPerTeamspace, SaveNameTemplates, GetPlugins and GetPluginByName.
        /// Deploy, ProcessPackage and GetServerConfiguration take their own finxContext parameter,
        /// which shadows this field inside them. ProcessPackage does not pass its parameter on to
        /// the helpers it calls, so those helpers read this field.
        /// </summary>
        private readonly FinxContext finxContext = null;
        private readonly IPublishWebService publishWebService = null;
        private readonly IFormPackageing formPackageService = null;
        /// <summary>
        /// Supplies both the transaction that Deploy opens and the script record whose property
        /// promotion metadata SavePropertySolutionFields rewrites.
        /// </summary>
        private readonly IFileInfoScriptRepository fileInfoScriptRepository;
        private readonly INameTemplateRepository nameTemplateRepo;
        private readonly ILoggerFactory LoggerSvDateTime;

        public WorkflowService(IComposerPackageService composerPackageService,
                                IProcDefService procdef,
                                IServerConfiguration serverconf,
                                IUserService userserv,
                                IGroupService groupService,
                                ILogger<WorkflowService> logger, FinxContext finxContext,
                                IFormFileService formFile, IPublishWebService publishWeb, IFormPackageing formPackageing,
                                IFileInfoScriptRepository fileInfoScriptRepository,
                                INameTemplateRepository nameTemplateRepo,
                                ILoggerFactory LoggerSvDateTime)
        {
            this.composerPackageService = composerPackageService;
            this.processDefService = procdef;
            this.serverconfiguration = serverconf;
            this.userService = userserv;
            this.groupService = groupService;
            this.Logger = logger;
            this.finxContext = finxContext;
            formFileService = formFile;
            this.publishWebService = publishWeb;
            this.formPackageService = formPackageing;
            this.fileInfoScriptRepository = fileInfoScriptRepository;
            this.nameTemplateRepo = nameTemplateRepo;
            this.LoggerSvDateTime = LoggerSvDateTime;
        }

        /// <summary>
        /// Reads the group JSON as a Roles object and looks its name up through the group service.
        /// Any error on that response, whatever its cause, yields a single message naming the group
        /// and the swimlane; otherwise the returned list is empty.
        /// </summary>
        private async Task<List<string>> validateGroup(string name, string group)
        {
            Logger.LogDebug("Entering");
            List<string> errors = new List<string>();

            var ser = JsonConvert.DeserializeObject<Roles>(group);
            string grpname = ser.name;

            var groups = await this.groupService.GetByName(grpname, false);

            if (groups.Errors.Count > 0)
                errors.Add(string.Format("Group '{0}'  does not exist for swimlane: {1}", grpname, name));

            Logger.LogDebug("Exiting");
            return errors;
        }

        /// <summary>
        /// Same shape as validateGroup, but the user JSON's id field is the key passed to
        /// userService.GetByName. Returns one message when the lookup reports errors, else an empty
        /// list.
        /// </summary>
        private async Task<List<string>> validateUser(string name, string user)
        {
            Logger.LogDebug("Entering");
            List<string> errors = new List<string>();

            var ser = JsonConvert.DeserializeObject<MelriTro.Workflow.Shared.User>(user);
            string username = ser.id;

            var users = await this.userService.GetByName(username);

            if (users.Errors.Count > 0)
            {
                errors.Add(string.Format("User '{0}' does not exist for swimlane {1}", username, name));
            }
            Logger.LogDebug("Exiting");
            return errors;
        }

        /// <summary>
        /// Runs ProcessPackage inside the transaction handed out by fileInfoScriptRepository. Any
        /// exception thrown by ProcessPackage is turned into an Error response with code
        /// Deploy_Failure, so callers get a response instead of that exception.
        /// </summary>
        public async Task<ServiceResponse<DeployResult>> Deploy(FinxContext finxContext, MelriTro.SharedInfra.Models.SolutionModelWithGraph solution)
        {
            bool ownTransaction = false;
            ServiceResponse<DeployResult> packageResult = null;
            Logger.LogDebug("Entering");
            // OwnTransaction tells whether this call started the transaction. When an outer caller
            // already holds one, this method neither commits nor rolls back and leaves both to
            // that caller; the using block still disposes the manager on every path.
            using (var dBTransactionManager = fileInfoScriptRepository.BeginTransManaged())
            {
                try
                {
                    packageResult = await this.ProcessPackage(finxContext, solution);
                    if (dBTransactionManager.OwnTransaction)
                    {
                        // A Success status commits; any other status returned by ProcessPackage,
                        // such as NotFound or Error, rolls the transaction back.
                        if (packageResult.ResponseStatus == ResponseStatus.Success)
                        {
                            if (dBTransactionManager.OwnTransaction) dBTransactionManager.CommitTran();
                        }
                        else
                        {
                            if (dBTransactionManager.OwnTransaction) dBTransactionManager.RollbackTran();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Exception occured while deploying solution");
                    packageResult = new ServiceResponse<DeployResult>().AddError("Deploy_Failure", ex.Message);
                    packageResult.ResponseStatus = ResponseStatus.Error;
                    if (dBTransactionManager.OwnTransaction)
                    {
                        dBTransactionManager.RollbackTran();
                    }
                }
            }
            Logger.LogDebug("Exiting");
            return packageResult;
        }

        /// <summary>
        /// Runs each requested check and gathers messages into a dictionary with the keys "errors"
        /// and "warnings". The status is Success even when errors were found, so callers must read
        /// the errors list. Nothing here adds to warnings, so that list comes back empty.
        /// </summary>
        public async Task<ServiceResponse<Dictionary<string, List<string>>>> ValidateSolution(ValidateSolutionRequest solnReq)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<Dictionary<string, List<string>>> response = new ServiceResponse<Dictionary<string, List<string>>>();

            List<string> errors = new List<string>();
            List<string> warnings = new List<string>();

            foreach (var v in solnReq.validations)
            {
                // A validation without a "name" key reports its swimlane as an empty string in any
                // message.
                string name = v.ContainsKey("name") ? v["name"] : "";
                // Only the checks spGroup and spUser do anything; any other check value falls
                // through and is only logged. spGroup reads the "group" entry of the same
                // validation and spUser reads the "user" entry.
                switch ((v["check"]))
                {
                    case "spGroup":
                        List<string> addErrorsGrp = await this.validateGroup(name, v["group"]);
                        errors.AddRange(addErrorsGrp);
                        break;

                    case "spUser":
                        List<string> addErrorUser = await this.validateUser(name, v["user"]);
                        errors.AddRange(addErrorUser);
                        break;
                } // switch
                Logger.LogDebug("v.check is: " + v["check"]);
            }

            Dictionary<string, List<string>> ret = new Dictionary<string, List<string>>();
            ret.Add("errors", errors);
            ret.Add("warnings", warnings);
            response.Result = ret;
            response.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return response; //output
        }

        /// <summary>
        /// Carries one deployment from the stored solution file to a DeployResult. Errors are
        /// collected on a ServiceResponse&lt;Guid&gt; whose Result ends up as the form id from
        /// publishing. Each early return passes that response to PrepareDeployResult with the
        /// status set by the failing step.
        /// </summary>
        public async Task<ServiceResponse<DeployResult>> ProcessPackage(FinxContext finxContext, MelriTro.SharedInfra.Models.SolutionModelWithGraph sol)
        {
#region Logging Step - 0
            Logger.LogDebug("Entering");
#endregion
            ServiceResponse<Guid> serviceResponse = new ServiceResponse<Guid>();
            ServiceResponse<SolutionFile> responseSolFile = null;

            // Excel solutions are fetched by name, library id and solution id; any other workflow
            // type is fetched by name alone. UpdateSolutionFileAsPerTeamspace repeats the same
            // choice.
            if (sol.WorkflowType == LibraryType.ExcelSolution)
            {
                #region Logging Step - 1
                Logger.LogDebug("Workflow Type is Excel Solution");
                #endregion
                responseSolFile = composerPackageService.GetLatestSolutionFileAsync(finxContext, sol.SolutionName, sol.LibraryId, sol.SolutionId);
            }
            else
            {
                #region Logging Step - 2
                Logger.LogDebug("Workflow Type is Form Solution");
                #endregion
                responseSolFile = composerPackageService.GetLatestSolutionFileAsync(finxContext, sol.SolutionName);
            }

            #region Solution File Part
            // On a failed fetch there is no document yet, so PrepareDeployResult gets null and the
            // result carries no script mappings.
            if (responseSolFile.Errors.Count > 0)
            {
                #region Logging Step - 3
                Logger.LogDebug($"Error while extracting solution File from  Teamspace: {finxContext.TeamspaceId}");
                #endregion
                serviceResponse.ResponseStatus = responseSolFile.ResponseStatus;
                serviceResponse.Errors = responseSolFile.Errors;
                return PrepareDeployResult(sol.WorkflowType == LibraryType.FormSolution, null, serviceResponse);
            }
            #region Logging Step - 4
            Logger.LogDebug("solution File extracted from Teamspace: {0}", finxContext.TeamspaceId);
            #endregion
            SolutionFile solFile = responseSolFile.Result;

            XmlDocument theDocument = new XmlDocument();
            // LoadXml throws on malformed content; when called through Deploy, that exception
            // becomes a Deploy_Failure response.
            theDocument.LoadXml(solFile.FileContent);

            // These values are copied onto the fetched file before anything reads it.
            // SavePropertyPromotionFields picks its script key from ExcelSolutionID,
            // SaveNameTemplates keys on it, and PublishWorkflowSolution publishes Excel solutions
            // under it.
            solFile.WorkflowType = sol.WorkflowType;
            solFile.LibraryID = sol.LibraryId;
            solFile.ExcelSolutionID = sol.SolutionId;

            // Save DP Fields
            SavePropertyPromotionFields(solFile, theDocument);

            // Find deployment profile
            DeploymentProfile deploymentProfile = this.FindActiveDeploymentProfile(theDocument, sol.DeploymentProfile);
            // Two cases end here, answered with NotFound and the NO_Active_DP error: no profile
            // matches by name, or the active index is missing or out of range.
            if (deploymentProfile == null)
            {
                #region Logging Step - 5
                Logger.LogDebug("No Active Deployment profile specified in solution.");
                #endregion
                serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                serviceResponse.AddError("NO_Active_DP", "No Active Deployment profile specified in solution.");

                return PrepareDeployResult(sol.WorkflowType == LibraryType.FormSolution, theDocument, serviceResponse);
            }
            // Set deployment profile on the workflow node
            XmlNode procNode = theDocument.SelectSingleNode("/SolutionModel/HomeNet/Process");
            string processName = procNode.Attributes["Name"].Value;

            // Plugin required attributes: "CC" & "BCC" for Workflow level CC/BCC for email plugin
            if (deploymentProfile.DeploymentVariants.ContainsKey("CC"))
                ((XmlElement)procNode).SetAttribute("CC", deploymentProfile.DeploymentVariants["CC"].GetValue());
            if (deploymentProfile.DeploymentVariants.ContainsKey("BCC"))
                ((XmlElement)procNode).SetAttribute("BCC", deploymentProfile.DeploymentVariants["BCC"].GetValue());

            ((XmlElement)procNode).SetAttribute("Status", (solFile.Status == MelriTro.FR.Constant.SolutionStatus.Production ? WFDefinitionState.Released : WFDefinitionState.Draft).ToString());
            ((XmlElement)procNode).SetAttribute("SPDoc", sol.SolutionName);

            // The Status attribute set above is Released only when the stored file is in
            // Production status, otherwise Draft. The context's teamspace is the default publish
            // target, and the cast requires TeamspaceId to be set; the next step may replace it
            // with the deployment profile's Teamspace variant.
            Guid teamSpaceGuid = (Guid) finxContext.TeamspaceId;

            // Handle the change in teamspace
            bool result;
            (result, teamSpaceGuid) = await UpdateSolutionFileAsPerTeamspace(deploymentProfile, solFile, sol, teamSpaceGuid, serviceResponse);
            // False only for an empty teamspace Guid in the profile; the NotFound error is already
            // on serviceResponse.
            if (!result)// Some Error
                return PrepareDeployResult(sol.WorkflowType == LibraryType.FormSolution, theDocument, serviceResponse);
            #endregion

            // Publish solution
            result = await PublishWorkflowSolution(teamSpaceGuid, solFile, theDocument, sol, deploymentProfile, serviceResponse);
            // On failure, PublishWorkflowSolution has already copied its status and errors onto
            // serviceResponse.
            if (!result)// Some Error, so return error response
                return PrepareDeployResult(sol.WorkflowType == LibraryType.FormSolution, theDocument, serviceResponse);

            // Runs only after a successful publish. SaveNameTemplates has no await inside, so it
            // finishes before the success status is set. Its per-template exceptions are caught
            // inside it and do not change the deploy status.
            SaveNameTemplates(solFile, theDocument, sol.ForceUpdateNT);

            #region Logging Step - 14
            Logger.LogDebug("Process Package completed successfully");
            #endregion

            // Successful deployment
            serviceResponse.ResponseStatus = ResponseStatus.Success;

            #region Logging Step - 15
            Logger.LogDebug("Exiting");
            #endregion
            return PrepareDeployResult(sol.WorkflowType == LibraryType.FormSolution, theDocument, serviceResponse);
        }

        /// <summary>
        /// Publishes scripts, the process definition and the form files for the solution. It
        /// returns false after writing the errors into publishSolResponse; on success that object
        /// receives the new form id.
        /// </summary>
        private async Task<bool> PublishWorkflowSolution(Guid teamSpaceGuid, SolutionFile solFile, XmlDocument theDocument, SolutionModelWithGraph sol, 
            DeploymentProfile deploymentProfile, ServiceResponse<System.Guid> publishSolResponse)
        {
            #region Logging Step - 7
            Logger.LogDebug("Entering");
            #endregion
            // This local shadows the publishWebService field. It stays null when the solution has
            // no script or web service nodes, and null is treated below as success, so a solution
            // without scripts goes straight to publishing the process definition.
            ServiceResponse<Object> publishWebService = null;
            // Transaction scripts, query scripts and web services are looked up as direct children
            // of SolutionModel; any one of them triggers script publishing.
            XmlNodeList txScriptsNodes = theDocument.SelectNodes("/SolutionModel/TransactionScript");
            XmlNodeList qyScriptsNodes = theDocument.SelectNodes("/SolutionModel/QueryScript");
            XmlNodeList wsScriptsNodes = theDocument.SelectNodes("/SolutionModel/WebService");
            bool statusUpdate = false;
            bool result = false;

            // ProcessForm is given the temporary directory from Utils. The form files it leaves
            // there are read back after the process definition is published and stored one by one
            // as FormFile records.
            string tmpDir = SharedInfra.Services.Utils.GetTemporarytmpDir();
            SolutionViewsInfo solutionViews = formPackageService.ProcessForm(theDocument, tmpDir, sol);
            if (txScriptsNodes.Count > 0 || qyScriptsNodes.Count > 0 || wsScriptsNodes.Count > 0)
            {
                bool isRepublishRequired = sol.republishScripts;
                publishWebService = await this.publishWebService.publishScriptsWebServices(theDocument, isRepublishRequired);
                // On success the document's current XML is written back into the stored solution
                // file, so the Process node attributes set in ProcessPackage are saved with it.
                // statusUpdate then records that this update was made with the flag set, which
                // skips the separate UpdateSolutionFileStatusAsync call further down.
                if (publishWebService != null && publishWebService.ResponseStatus == ResponseStatus.Success)
                {
                    solFile.FileContent = theDocument.InnerXml;
                    statusUpdate = true;
                    ServiceResponse<SolutionFile> updatedSolutionFileResponse = await composerPackageService.UpdateSolutionFileAsync(solFile, solFile.ComposerPkgID, statusUpdate);
                }                                
            }

            // The HomeNet node is handed to image building, variant processing, argument decoding
            // and Publish; the edits below change it in place before Publish reads it.
            XmlNode theWorkflowNode = theDocument.SelectSingleNode("/SolutionModel/HomeNet");

            // Entered when no scripts were published or when publishing succeeded; a failed script
            // publish goes to the else branch with its status and errors.
            if (publishWebService == null || publishWebService.ResponseStatus == ResponseStatus.Success)
            {
                #region Logging Step - 8
                Logger.LogDebug("Publish Web Service Response Success");
                #endregion

                // An empty array makes GetWGWorkflow build a workflow with no graphs but still
                // with swimlanes.
                WFGraphData[] graphImages = new WFGraphData[0];
                if (sol.GraphData != null)
                {
                    graphImages = sol.GraphData;
                }

                // The image XML is taken before processWorkflowVariants and fixPluginArguments
                // edit the HomeNet node. GetWGWorkflow reads only node geometry, activity names,
                // types and owners, and participant names and descriptions, none of which those
                // two methods change.
                string theWorkflowImageXml = Serialize(typeof(Talberen.Composer.WGWorkflow), this.GetWGWorkflow(theWorkflowNode, graphImages));
                this.processWorkflowVariants(theWorkflowNode, deploymentProfile.DeploymentVariants);
                this.fixPluginArguments(theWorkflowNode);

                if (sol.WorkflowType == LibraryType.ExcelSolution)
                {
                    // The returned Guid becomes the form id used for every form file below. Excel
                    // solutions publish under ExcelSolutionID, which ProcessPackage set from the
                    // request's solution id; form solutions publish under the file's SolutionID.
                    publishSolResponse.Result = (await processDefService.Publish(finxContext, theWorkflowNode, theWorkflowImageXml, (Guid)solFile.ExcelSolutionID, teamSpaceGuid,
                                                                         solutionViews, solFile.LibraryID, sol.WorkflowType)).Result;
                }
                else
                {
                    publishSolResponse.Result = (await processDefService.Publish(finxContext, theWorkflowNode, theWorkflowImageXml, solFile.SolutionID, teamSpaceGuid,
                                                                         solutionViews, solFile.LibraryID, sol.WorkflowType)).Result;
                }
                // Runs only when scripts were not republished through UpdateSolutionFileAsync
                // above; a failure here returns false with the status set to Error.
                if (!statusUpdate)
                {
                    ServiceResponse<SolutionFile> updatedFileResponse = await composerPackageService.UpdateSolutionFileStatusAsync(solFile, (short)MelriTro.FR.Constant.SolutionStatus.Production);
                    if (updatedFileResponse.Errors.Count > 0)
                    {
                        #region Logging Step - 11
                        Logger.LogDebug("Error occurred: unable to update solution file status to production");
                        #endregion
                        publishSolResponse.ResponseStatus = ResponseStatus.Error;
                        publishSolResponse.Errors.AddRange(updatedFileResponse.Errors);
                        return result;
                    }
                }
                // Awaited before the form files are written, and every one of those files
                // references the form id just published.
                await this.processDefService.SaveChangesAsync();

                Guid formID = publishSolResponse.Result;

                // Each file in the directory becomes one FormFile record carrying the form id,
                // solution, teamspace, tenant and version of this deploy.
                string[] files = Directory.GetFiles(tmpDir);
                for (var i = 0; i < files.Length; i++)
                {
                    var fileInfo = new FileInfo(files[i]);
                    var formFile = new FormFile();
                    formFile.FormId = formID;
                    // Only files whose extension is exactly ".fz" are deflate-compressed before
                    // storage. The comparison is case-sensitive, so ".FZ" takes the text path,
                    // where the file is read as text and stored as UTF-8 bytes.
                    if (fileInfo.Extension == ".fz")
                    {
                        #region Logging Step - 12
                        Logger.LogDebug("File found with extension .fz");
                        #endregion
                        using (Stream input = System.IO.File.OpenRead(files[i]))
                        {
                            input.Seek(0, System.IO.SeekOrigin.Begin);
                            using (var output = new MemoryStream())
                            using (var deflateStream = new System.IO.Compression.DeflateStream(output, System.IO.Compression.CompressionMode.Compress))
                            {
                                // Closing the DeflateStream flushes its last compressed block into
                                // the MemoryStream. ToArray is called afterwards, so the stored
                                // bytes hold the complete raw deflate data with no gzip or zlib
                                // header.
                                input.CopyTo(deflateStream);
                                deflateStream.Close();
                                formFile.FileContent = output.ToArray();
                            }
                        }

                    }
                    else
                    {
                        formFile.FileContent = Encoding.UTF8.GetBytes(Shared.Utils.ReadFile(files[i]));
                    }
                    formFile.SolutionID = (Guid)solFile.SolutionID;
                    // Teamspace and tenant come from the injected context, not from the teamspace
                    // chosen by UpdateSolutionFileAsPerTeamspace.
                    formFile.TeamspaceId = (Guid)finxContext.TeamspaceId;
                    formFile.TenantId = (Guid)finxContext.TenantId;
                    // Type is the extension without its dot and FileName the full name, so
                    // "main.fz" is stored with Type "fz" and FileName "main.fz".
                    formFile.Type = fileInfo.Extension.TrimStart('.');
                    formFile.FileName = fileInfo.Name;
                    formFile.Version = (int)solFile.Version;

                    var publishformResponse = await formFileService.SaveFormFileAsync(formFile);
                }
            }
            else
            {
                #region Logging Step - 13
                Logger.LogDebug("Publish Web Service is null or response is failure");
                #endregion
                // Reached only when script publishing returned a non-Success status; that status
                // and its errors become the deploy's.
                publishSolResponse.ResponseStatus = publishWebService.ResponseStatus;
                publishSolResponse.Errors.AddRange(publishWebService.Errors);
                return result;
            }

            // After a successful publish, ExcelSolutionID is overwritten with SolutionID on the
            // same object ProcessPackage holds. SaveNameTemplates, called next, therefore keys its
            // templates on SolutionID.
            solFile.ExcelSolutionID = solFile.SolutionID;

            result = true;
            #region Logging Step - 16
            Logger.LogDebug("Exiting");
            #endregion
            return result;
        }

        /// <summary>
        /// When the profile names a different teamspace, this saves the solution file into it,
        /// either by creating a new package or by updating the one already there. It returns the
        /// teamspace to publish to, and false only when the profile's Teamspace value is the empty
        /// Guid.
        /// </summary>
        private async Task<(bool, Guid)> UpdateSolutionFileAsPerTeamspace(DeploymentProfile deploymentProfile, SolutionFile solFile, SolutionModel sol, 
            Guid teamSpaceGuid, ServiceResponse<Guid> serviceResponse)
        {
            Logger.LogDebug("Entering");
            bool result = false;

            // Without a Teamspace variant, the context teamspace is returned unchanged together
            // with true.
            if (deploymentProfile.DeploymentVariants.ContainsKey("Teamspace"))
            {
                // The variant's value is JSON holding a Teamspace object, whose value field is the
                // target Guid.
                var dpTeamspace = JsonConvert.DeserializeObject<Teamspace>(deploymentProfile.DeploymentVariants["Teamspace"].GetValue());
                if (dpTeamspace.value == default(Guid))
                {
                    #region Logging Step - 10
                    Logger.LogDebug("No teamspace found.");
                    #endregion
                    serviceResponse.AddError("No_WS_TS_Found", "No teamspace found.");
                    serviceResponse.ResponseStatus = ResponseStatus.NotFound;
                    return (result, teamSpaceGuid);
                }
                // The caller publishes with the solution file object it passed in, which the
                // branches below change in place; the file the service answers stays local.
                teamSpaceGuid = (Guid)dpTeamspace.value;

                ServiceResponse<SolutionFile> responseSolFileDeploy = null;

                // A profile naming the current teamspace needs no copy; only a different teamspace
                // causes a save.
                if (finxContext.TeamspaceId != teamSpaceGuid)
                {
                    if (sol.WorkflowType == MelriTro.SharedInfra.Constant.LibraryType.ExcelSolution)
                    {
                        responseSolFileDeploy = composerPackageService.GetLatestSolutionFileAsync(finxContext, sol.SolutionName, sol.LibraryId, sol.SolutionId);
                    }
                    else
                    {
                        responseSolFileDeploy = composerPackageService.GetLatestSolutionFileAsync(finxContext, sol.SolutionName);
                    }

                    // An error together with NoContent is read as no package existing yet. The
                    // file then gets a new ComposerPkgID, the target teamspace, the logged-in user
                    // as creator and modifier, UTC timestamps and the request's solution id, and
                    // is saved as new. Any other outcome updates the package found by the lookup.
                    if (responseSolFileDeploy.Errors.Count > 0 && responseSolFileDeploy.ResponseStatus == ResponseStatus.NoContent)
                    {
                        solFile.TeamspaceID = teamSpaceGuid;
                        solFile.ComposerPkgID = Guid.NewGuid();
                        // The casts require LoggedInUserId to be set on the context.
                        solFile.ModifiedBy = (Guid)finxContext.LoggedInUserId;
                        solFile.CreatedBy = (Guid)finxContext.LoggedInUserId;
                        solFile.CreatedDate = DateTime.UtcNow;
                        solFile.ModifiedDate = DateTime.UtcNow;
                        solFile.ExcelSolutionID = sol.SolutionId;

                        responseSolFileDeploy = await composerPackageService.SaveSolutionFileAsync(solFile);
                    }
                    else
                    {
                        solFile.ModifiedBy = (Guid)finxContext.LoggedInUserId;
                        solFile.ModifiedDate = DateTime.UtcNow;
                        // The update targets the package id returned by the lookup, not the
                        // ComposerPkgID already on solFile.
                        responseSolFileDeploy = await composerPackageService.UpdateSolutionFileAsync(solFile, responseSolFileDeploy.Result.ComposerPkgID, false);
                    }
                    solFile = responseSolFileDeploy.Result;
                }
            }
            result = true;
            #region Logging Step - 9
            Logger.LogDebug("Teamspace updated successfully");
            Logger.LogDebug("Exiting");
            #endregion
            return (result, teamSpaceGuid);
        }

        /// <summary>
        /// Chooses the deployment profile in two stages: first an exact name match among the
        /// DeploymentProfile nodes, then the profile at the position given by
        /// ActiveDeploymentProfile. Returns null when there are no profiles or neither stage finds
        /// one.
        /// </summary>
        private DeploymentProfile FindActiveDeploymentProfile(XmlDocument theDocument, String deploymentProfileName)
        {
            #region Entering Function - 1
            Logger.LogDebug("Entering");
            Logger.LogDebug("Deployment Profile name being searched: " + deploymentProfileName);
            #endregion
            DeploymentProfile deploymentProfile = null;
            XmlNodeList dpNodes = theDocument.SelectNodes("/SolutionModel/DeploymentProfile");
            if (dpNodes == null || dpNodes.Count == 0)
            {
                #region See inside function mentioned
                Logger.LogDebug("No Deployment profiles in solution.");
                #endregion
                return deploymentProfile;
            }

            deploymentProfile = findDeploymentProfile(dpNodes, deploymentProfileName);
            if (deploymentProfile == null)
            {

                XmlNode activeDpNode = theDocument.SelectSingleNode("/SolutionModel/ActiveDeploymentProfile");
                if (activeDpNode == null)
                {
                    #region See inside function mentioned
                    Logger.LogDebug("No Active Deployment profile specified in solution.");
                    #endregion
                    return deploymentProfile;
                }

                // The active index is zero-based over DeploymentProfile nodes in document order,
                // so a value of "1" selects the second profile. int.Parse throws on non-numeric
                // text, and an index past the end makes Item return null, which is handled below.
                int activeDpIndex = int.Parse(activeDpNode.FirstChild.Value);
                XmlNode activeDp = dpNodes.Item(activeDpIndex);

                if (activeDp == null)
                {
                    #region See inside function mentioned
                    Logger.LogDebug("No Active Deployment profile specified in solution.");
                    #endregion
                    return deploymentProfile;
                }
                // Each profile node holds its JSON as the text of its first child.
                deploymentProfile = JsonConvert.DeserializeObject<DeploymentProfile>(activeDp.FirstChild.Value);
            }

            #region Entering Functon - 2
            Logger.LogDebug("FindActiveDeploymentProfile Deployment Profile found successfully");
            Logger.LogDebug("Exiting");
            #endregion
            return deploymentProfile;
        }

        /// <summary>
        /// Reads the SolutionPropertyFields JSON and passes it to SavePropertySolutionFields under
        /// the solution's script key. Nothing is saved when the element is absent.
        /// </summary>
        private async void SavePropertyPromotionFields(MelriTro.SharedInfra.Models.SolutionFile responseSolFile, XmlDocument theDocument)
        {
            #region Logging Step - 17
            Logger.LogDebug("Entering");
            #endregion
            XmlNode PropertyFilelds = theDocument.SelectSingleNode("/SolutionModel/SolutionPropertyFields");
            if (PropertyFilelds != null)
            {
                #region Logging Step - 18
                Logger.LogDebug("Property Fields exist");
                #endregion
                List<PropertyPromotionFields> NewPPF = JsonConvert.DeserializeObject<List<PropertyPromotionFields>>(PropertyFilelds.InnerText);
                if (NewPPF != null && NewPPF.Count() > 0)
                {
                    if (Logger.IsEnabled(LogLevel.Debug))
                    {
                        #region Logging Step - 19
                        Logger.LogDebug($"New propertyPromotion Fields {PropertyFilelds.InnerText} ");
                        #endregion
                    }
                    // Only user-defined, active fields are kept, so SavePropertySolutionFields
                    // never sees the others.
                    NewPPF = NewPPF.Where(db => db.type == SharedInfra.Enums.ComposerFieldType.UserDefined && db.status == SharedInfra.Enums.ComposerFieldStatus.Active).ToList();

                    if (NewPPF != null && NewPPF.Count != 0)
                    {
                        Logger.LogDebug("Active Promotion fields: " + NewPPF.Count);
                    }
                }
                // ExcelSolutionID, set by ProcessPackage from the request, is used as the key when
                // present; SolutionID is used only when it is null.
                if (responseSolFile.ExcelSolutionID.HasValue)
                {

                    await this.SavePropertySolutionFields(NewPPF, (Guid)responseSolFile.ExcelSolutionID);
                }
                else
                {
                    await this.SavePropertySolutionFields(NewPPF, responseSolFile.SolutionID);
                }
            }
            #region Logging Step - 20
            Logger.LogDebug("Exiting");
            #endregion
        }

        /// <summary>
        /// Stores each NameTemplate node of the document. A template is inserted when no type 1
        /// record with its name exists for the solution, teamspace and tenant. An existing one is
        /// overwritten only when forceUpdateNT is true and is otherwise left untouched.
        /// </summary>
        private async void SaveNameTemplates(SolutionFile responseSolFile, XmlDocument theDocument, bool forceUpdateNT)
        {
            Logger.LogDebug("Entering");

            XmlNodeList ntNodes = theDocument.SelectNodes("/SolutionModel/NameTemplate");
            if (ntNodes != null && ntNodes.Count > 0)
            {
                Logger.LogDebug("Processing name templates");

                for (int j = 0; j < ntNodes.Count; j++)
                {
                    // Each node's inner text is JSON for an SVNameGenModel; the fields used are
                    // Name, Template and LastValue.
                    string ntJSON = ntNodes.Item(j).InnerText;
                    MelriTro.Workflow.Shared.Models.SVNameGenModel nt = JsonConvert.DeserializeObject<MelriTro.Workflow.Shared.Models.SVNameGenModel>(ntJSON);
                    string name = nt.Name;
                    int updateresult = 0;
                    ServiceResponse<string> response = new ServiceResponse<string>();
                    try
                    {
                        List<string> template_prop_list = new List<string>();
                        // The lookup uses the context's teamspace and tenant, while the insert and
                        // update below write the solution file's TeamspaceID. The final argument 1
                        // is the same type value written as Type.
                        template_prop_list = nameTemplateRepo.GetNameTemplate(name, responseSolFile.ExcelSolutionID, finxContext.TeamspaceId, finxContext.TenantId, 1);
                        if (template_prop_list.Count == 0)
                        {
                            // A new template starts from the model's LastValue as its seed. TStamp
                            // holds the ASCII bytes of the local time formatted as
                            // yyyyMMddHHmmssffff, so it is always 18 bytes long.
                            response.Result = nameTemplateRepo.saveNameTemplate(new SVNameGen()
                            {
                                Name = name,
                                SeedValue = nt.LastValue,
                                Template = nt.Template,
                                SolutionId = responseSolFile.ExcelSolutionID,
                                TeamSpaceId = responseSolFile.TeamspaceID,
                                TenantID = finxContext.TenantId,
                                TStamp = new System.Data.SqlTypes.SqlBinary(System.Text.Encoding.ASCII.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssffff"))),
                                Type = 1

                            });
                        }
                        else
                        {
                            // The update writes a TStamp in the same format; TenantId.Value
                            // requires the context's tenant to be set.
                            if (forceUpdateNT)
                                updateresult = nameTemplateRepo.updateNameTemplate(nt.Name, nt.Template, nt.LastValue, new System.Data.SqlTypes.SqlBinary(System.Text.Encoding.ASCII.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmssffff"))), 1, finxContext.TenantId.Value, responseSolFile.ExcelSolutionID, responseSolFile.TeamspaceID);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from one template are caught and only stored in a local
                        // response, so the loop moves on to the next template and nothing reaches
                        // the caller.
                        response.Result = ex.Message.ToString();
                    }
                }
            }
            Logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Merges the incoming property promotion fields into the stored metadata of the latest
        /// script record for scriptId. It then writes two JSON strings onto that record: the merged
        /// field list and a list of RuntimeId and value pairs.
        /// </summary>
        public async Task SavePropertySolutionFields(List<MelriTro.SharedInfra.Models.PropertyPromotionFields> NewPPF, Guid scriptId)
        {
            #region Logging Step - 21
            Logger.LogDebug("Entering");
            #endregion

            List<MelriTro.SharedInfra.Models.PropertyPromotionFields> UpdatedPPF = new List<MelriTro.SharedInfra.Models.PropertyPromotionFields>();

            // IsLatest true selects the current version of the script record, which must exist
            // because its metadata is read at once.
            var ScriptFile = await this.fileInfoScriptRepository.GetSingle(x => x.ScriptId == scriptId && x.IsLatest == true);
            string ExistingPPF = ScriptFile.PropertyPromotionMetadata;

            if (!string.IsNullOrEmpty(ExistingPPF))
            {
                List<PropertyPromotionFields> ScriptPPF = JsonConvert.DeserializeObject<List<PropertyPromotionFields>>(ExistingPPF);
                foreach (var item in NewPPF)
                {
                    // Matching is by designId. SingleOrDefault throws if the stored list holds two
                    // entries with the same designId.
                    MelriTro.SharedInfra.Models.PropertyPromotionFields Sf = ScriptPPF.Where(db => db.designId == item.designId).SingleOrDefault();
                    if (Sf == null)
                    {
                        // A field new to the stored metadata gets a RuntimeId made of its name
                        // followed by the string from RandomString(5); entries already stored keep
                        // theirs.
                        item.RuntimeId = item.name + SharedInfra.CommonFunctions.CommonFunctions.RandomString(5);
                        UpdatedPPF.Add(item);
                    }
                    else
                    {
                        // Only these seven properties are copied from the incoming field; the
                        // stored entry keeps its RuntimeId, designId and type.
                        Sf.name = item.name;
                        Sf.maxLength = item.maxLength;
                        Sf.status = item.status;
                        Sf.sync = item.sync;
                        Sf.value = item.value;
                        Sf.displayTask = item.displayTask;
                        Sf.displayContent = item.displayContent;
                        UpdatedPPF.Add(Sf);
                    }
                }
                    
                
            }
            else
            {
                // With no stored metadata, each incoming field gets a new RuntimeId and the list
                // is saved as given.
                foreach (var item in NewPPF)
                {
                    item.RuntimeId = item.name + SharedInfra.CommonFunctions.CommonFunctions.RandomString(5);
                }
                UpdatedPPF.AddRange(NewPPF);
            }
            // Stored entries whose designId is not in the incoming list never reach UpdatedPPF, so
            // they are dropped from the saved metadata.
            var NewPropertyPromotionMetaData = JsonConvert.SerializeObject(UpdatedPPF);

            // The default-value list pairs each RuntimeId with its value, in the same order as the
            // merged list.
            List<RuntimePPFDefaultValues> runtimes = UpdatedPPF
                .Select(var => new RuntimePPFDefaultValues()
                {
                    RuntimeId = var.RuntimeId,
                    value = var.value
                }).ToList();

            var RuntimeFieldsDefaultValue = JsonConvert.SerializeObject(runtimes);

            // Both properties are set on the record GetSingle returned; this method issues no save
            // of its own.
            ScriptFile.PropertyPromotionMetadata = NewPropertyPromotionMetaData;
            ScriptFile.PPFDefaultValue = RuntimeFieldsDefaultValue;

            #region Logging Step - 22
            Logger.LogDebug("Exiting");
            #endregion
        }

        
#region  --------------SV SERVER CONF-------------------------
        /// <summary>
        /// Builds three dictionaries from the tenant's active server configuration entries, stored
        /// under the keys PluginRegistry, ParticipantResolvers and FormControls. Each dictionary is
        /// keyed by the entry's Name attribute.
        /// </summary>
        public async Task<ServiceResponse<Dictionary<string, Dictionary<string, PluginDetails>>>> GetServerConfiguration(FinxContext finxContext)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<Dictionary<string, Dictionary<string, PluginDetails>>> response = new ServiceResponse<Dictionary<string, Dictionary<string, PluginDetails>>>();
            Logger.LogDebug("Fetch server configuration started");
            
            // The TenantId cast requires the context's tenant to be set. The single query serves
            // all three sections, which are then split by Type.
            ServiceResponse<List<DAL.ServerConfiguration>> serverConfig = await serverconfiguration.GetServerConfiguration(x => x.TenantId == (Guid)finxContext.TenantId && x.Status == DAL.ServerConfigurationStatus.Active);
            Logger.LogDebug("server configuration fetched successfully");
            Dictionary<string, Dictionary<string, PluginDetails>> retObj = new Dictionary<string, Dictionary<string, PluginDetails>>();

            #region -----------FILTER PLUGINS USING LINQ FILTERS BY CONFIGURATION TYPES-------------------

            Logger.LogDebug("filter plugins started");
            // Name, Assembly and Class must be present on every plugin entry; the other attributes
            // default to an empty string. Plugins are sorted by Name, so PluginRegistry is filled
            // in name order.
            var plugins = serverConfig.Result.Where(x => x.Type == DAL.ServerConfigurationType.Plugin).Select(x => new ServerConfigurationModel()
            {
                Name = x.XmlMetaData.Attribute("Name").Value,
                Assembly = x.XmlMetaData.Attribute("Assembly").Value,
                Class = x.XmlMetaData.Attribute("Class").Value,
                ParamNames = x.XmlMetaData.Attribute("ParmNames") == null ? "" : x.XmlMetaData.Attribute("ParmNames").Value,
                ValidatorClass = x.XmlMetaData.Attribute("ValidatorClass") == null ? "" : x.XmlMetaData.Attribute("ValidatorClass").Value,
                Description = x.XmlMetaData.Attribute("Description") == null ? "" : x.XmlMetaData.Attribute("Description").Value,
                Variants = x.XmlMetaData.Attribute("Variants") == null ? "" : x.XmlMetaData.Attribute("Variants").Value,
                HelpLink = x.XmlMetaData.Attribute("HelpLink") == null ? "" : x.XmlMetaData.Attribute("HelpLink").Value,
                ValidatorArguments = x.XmlMetaData.Attribute("ValidatorArguments") == null ? "" : x.XmlMetaData.Attribute("ValidatorArguments").Value,
                Parameters = x.XmlMetaData.Descendants("Parameters")
            }).ToList().OrderBy(a => a.Name);
            Dictionary<string, PluginDetails> pluginReg = new Dictionary<string, PluginDetails>();
            foreach (ServerConfigurationModel plugin in plugins)
            {
                PluginDetails pd = new PluginDetails();
                pd.name = plugin.Name;
                pd.parameters = new Dictionary<string, PluginParameter>();

                // Elements() over the Parameters collection yields the child elements of every
                // Parameters element found among the entry's descendants.
                IEnumerable<XElement> parameters = plugin.Parameters.Elements();
                if (parameters != null)
                {
                    foreach (XElement parameterNodes in parameters)
                    {
                        var pp = new PluginParameter();
                        // Name, Occurrence, Description, Datatype, Required and EditableName are
                        // required on each parameter, and ListOfValues defaults to "". Required
                        // and EditableName go through Convert.ToBoolean, which accepts "true" or
                        // "false" in any letter case and throws otherwise.
                        pp.name = parameterNodes.Attribute("Name").Value;
                        pp.occurrence = parameterNodes.Attribute("Occurrence").Value;
                        pp.description = parameterNodes.Attribute("Description").Value;
                        pp.dataType = parameterNodes.Attribute("Datatype").Value;
                        pp.listOfValues = parameterNodes.Attribute("ListOfValues") == null ? "" : parameterNodes.Attribute("ListOfValues").Value;
                        pp.required = Convert.ToBoolean(parameterNodes.Attribute("Required").Value);
                        pp.editableName = Convert.ToBoolean(parameterNodes.Attribute("EditableName").Value);

                        // A parameter is added to pd.parameters only when it has a Validators
                        // element; parameters without one are read but left out.
                        XElement validators = parameterNodes.Element("Validators");
                        if (validators != null)
                        {

                            // Only the first Validator element under Validators is read, and each
                            // of its child elements gives one message and one regular expression.
                            XElement validatorNodes = validators.Element("Validator");
                            pp.validators = new List<PluginParameterValidator>();
                            if (validatorNodes != null)
                            {
                                foreach (XElement validator in validatorNodes.Elements())
                                {
                                    var val = new PluginParameterValidator();
                                    val.message = validator.Attribute("Message").Value;
                                    val.regex = validator.Attribute("RegularExpression").Value;
                                    pp.validators.Add(val);
                                }
                            }
                            pd.parameters.Add(pp.name, pp);
                        }
                    }
                    pd.parameterNames = plugin.ParamNames != null ? plugin.ParamNames : "";
                    pd.variants = plugin.Variants != null ? plugin.Variants : "";
                    pd.validatorClass = plugin.ValidatorClass != null ? plugin.ValidatorClass : "";
                    pd.validatorArguments = plugin.ValidatorArguments != null ? plugin.ValidatorArguments : "";
                    pd.helpLink = plugin.HelpLink != null ? plugin.HelpLink : "";

                    // Plugin names must be unique for the tenant, because Add throws on a repeated
                    // key.
                    pluginReg.Add(pd.name, pd);
                }
            }

            Logger.LogDebug("About to add pluginregistry to collection");
            retObj.Add("PluginRegistry", pluginReg);
            #endregion


            #region    FILTER PARTICIPANTRESOLVERS USING LINQ FILTERS BY CONFIGURATION TYPE-------------------

            Logger.LogDebug("About to filter prs");
            // Participant resolvers need Name and ParmNames; Variants defaults to "".
            var prs = serverConfig.Result.Where(x => x.Type == DAL.ServerConfigurationType.PR).Select(x => new ServerConfigurationModel()
            {
                Name = x.XmlMetaData.Attribute("Name").Value,
                ParamNames = x.XmlMetaData.Attribute("ParmNames").Value,
                Variants = x.XmlMetaData.Attribute("Variants") == null ? "" : x.XmlMetaData.Attribute("Variants").Value,
            }).ToList().OrderBy(a => a.Name);
            Logger.LogDebug("About to iterate prs");
            Dictionary<string, PluginDetails> partResolvers = new Dictionary<string, PluginDetails>();
            foreach (ServerConfigurationModel pr in prs)
            {
                PluginDetails pd = new PluginDetails();
                pd.name = pr.Name;
                pd.parameterNames = pr.ParamNames;
                pd.variants = pr.Variants != null ? pr.Variants : "";
                // A repeated resolver name keeps the first entry in name order and skips the later
                // ones, unlike plugins and form controls.
                if (!partResolvers.ContainsKey(pd.name))
                {
                    partResolvers.Add(pd.name, pd);
                }
            }
            Logger.LogDebug("About to add participantresolvers to collection");
            retObj.Add("ParticipantResolvers", partResolvers);
            #endregion

            #region FILTER FORMCONTROLS USING LINQ FILTERS BY CONFIGURATION TYPES-------------------

            Logger.LogDebug("About to fetch formcontrols");
            // Form controls need Name and ClsId and keep the order returned by the service. A
            // repeated name makes Add below throw.
            var formcontrols = serverConfig.Result.Where(x => x.Type == DAL.ServerConfigurationType.FormControl).Select(x => new ServerConfigurationModel()
            {
                Name = x.XmlMetaData.Attribute("Name").Value,
                ClsId = x.XmlMetaData.Attribute("ClsId").Value,
                Variants = x.XmlMetaData.Attribute("Variants") == null ? "" : x.XmlMetaData.Attribute("Variants").Value
            }).ToList();

            Dictionary<string, PluginDetails> formControls = new Dictionary<string, PluginDetails>();
            Logger.LogDebug("About to iterate formcontrols");
            foreach (ServerConfigurationModel frmctrl in formcontrols)
            {
                PluginDetails fc = new PluginDetails();
                fc.name = frmctrl.Name;
                fc.clsId = frmctrl.ClsId;
                fc.variants = frmctrl.Variants;
                formControls.Add(fc.name, fc);
            }
            Logger.LogDebug("About to add formcontrols to collection");
            retObj.Add("FormControls", formControls);

            #endregion
            response.Result=retObj;
            Logger.LogDebug("Exiting");
            return response;
        }
        /// <summary>
        /// Same projection as the plugin part of GetServerConfiguration, but filtered by type in
        /// the query, unsorted, and using the injected context's tenant. Parameters are left as raw
        /// XElements.
        /// </summary>
        public async Task<ServiceResponse<List<ServerConfigurationModel>>> GetPlugins()
        {
            Logger.LogDebug("Entering");
            ServiceResponse<List<ServerConfigurationModel>> serviceResponse=new ServiceResponse<List<ServerConfigurationModel>>();
            ServiceResponse<List<DAL.ServerConfiguration>> serverConfig = await serverconfiguration.GetServerConfiguration(x => x.TenantId == (Guid)finxContext.TenantId && x.Status == DAL.ServerConfigurationStatus.Active && x.Type == DAL.ServerConfigurationType.Plugin);
            serviceResponse.Result = serverConfig.Result.Select(x => new ServerConfigurationModel()
            {
                Name = x.XmlMetaData.Attribute("Name").Value,
                Assembly = x.XmlMetaData.Attribute("Assembly").Value,
                Class = x.XmlMetaData.Attribute("Class").Value,
                ParamNames = x.XmlMetaData.Attribute("ParmNames") == null ? "" : x.XmlMetaData.Attribute("ParmNames").Value,
                ValidatorClass = x.XmlMetaData.Attribute("ValidatorClass") == null ? "" : x.XmlMetaData.Attribute("ValidatorClass").Value,
                Description = x.XmlMetaData.Attribute("Description") == null ? "" : x.XmlMetaData.Attribute("Description").Value,
                Variants = x.XmlMetaData.Attribute("Variants") == null ? "" : x.XmlMetaData.Attribute("Variants").Value,
                HelpLink = x.XmlMetaData.Attribute("HelpLink") == null ? "" : x.XmlMetaData.Attribute("HelpLink").Value,
                ValidatorArguments = x.XmlMetaData.Attribute("ValidatorArguments") == null ? "" : x.XmlMetaData.Attribute("ValidatorArguments").Value,
                Parameters = x.XmlMetaData.Descendants("Parameters")
            }).ToList();
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
        /// <summary>
        /// Returns the first active plugin with the given name for the injected context's tenant,
        /// or a null Result when none matches. Unlike GetPlugins it also reads ASyncAllowed, which
        /// is false when the attribute is absent.
        /// </summary>
        public async Task<ServiceResponse<ServerConfigurationModel>> GetPluginByName(string name)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<ServerConfigurationModel> serviceResponse = new ServiceResponse<ServerConfigurationModel>();
            ServiceResponse<List<DAL.ServerConfiguration>> serverConfig = await serverconfiguration.GetServerConfiguration(x => x.Name == name && x.TenantId == (Guid)finxContext.TenantId && x.Status == DAL.ServerConfigurationStatus.Active && x.Type == DAL.ServerConfigurationType.Plugin);
            serviceResponse.Result = serverConfig.Result.Select(x => new ServerConfigurationModel()
            {
                Name = x.XmlMetaData.Attribute("Name").Value,
                Assembly = x.XmlMetaData.Attribute("Assembly").Value,
                Class = x.XmlMetaData.Attribute("Class").Value,
                ParamNames = x.XmlMetaData.Attribute("ParmNames") == null ? "" : x.XmlMetaData.Attribute("ParmNames").Value,
                ValidatorClass = x.XmlMetaData.Attribute("ValidatorClass") == null ? "" : x.XmlMetaData.Attribute("ValidatorClass").Value,
                Description = x.XmlMetaData.Attribute("Description") == null ? "" : x.XmlMetaData.Attribute("Description").Value,
                Variants = x.XmlMetaData.Attribute("Variants") == null ? "" : x.XmlMetaData.Attribute("Variants").Value,
                HelpLink = x.XmlMetaData.Attribute("HelpLink") == null ? "" : x.XmlMetaData.Attribute("HelpLink").Value,
                ValidatorArguments = x.XmlMetaData.Attribute("ValidatorArguments") == null ? "" : x.XmlMetaData.Attribute("ValidatorArguments").Value,
                Parameters = x.XmlMetaData.Descendants("Parameters"),
                ASyncAllowed = x.XmlMetaData.Attribute("ASyncAllowed") !=null ? Convert.ToBoolean(x.XmlMetaData.Attribute("ASyncAllowed").Value) : false
            }).FirstOrDefault();
            Logger.LogDebug("Exiting");
            return serviceResponse;
        }
#endregion

        #region Workflow From comparison API
        /// <summary>
        /// StringWriter keeps its text after Close, so ToString still returns the serialized XML.
        /// </summary>
        private string Serialize(Type theType, object o)
        {
            #region Entering Function - 1
            Logger.LogDebug("Entering");
            #endregion

            XmlSerializer oXmlSerializer = new XmlSerializer(theType);
            TextWriter textWriter = new StringWriter();

            oXmlSerializer.Serialize(textWriter, o);
            textWriter.Close();

            #region Exiting Function - 1
            Logger.LogDebug("Exiting");
            #endregion
            return textWriter.ToString();
        }

        /// <summary>
        /// Builds the image description of the workflow. It holds one graph per entry of
        /// graphImages, with that entry's decoded image and the pixel rectangles of the nodes it
        /// owns, plus one fixed-height swimlane per participant.
        /// </summary>
        private Talberen.Composer.WGWorkflow GetWGWorkflow(XmlNode theXmlDocument, MelriTro.SharedInfra.Models.WF.WFGraphData[] graphImages)
        {
            #region Entering Function - 1
            Logger.LogDebug("Entering");
            #endregion
            ArrayList graphs = new ArrayList();
            int maxColumnCount = 0;
            float maxRightExtentOfForm = 0;

            // An XPath starting with "//" searches the whole owning document, not just the HomeNet
            // node passed in; the same holds for the Node and Participant queries below.
            XmlNodeList formElementNodes = theXmlDocument.SelectNodes("//Node");
            if (formElementNodes != null)
            {
                foreach (XmlNode formElementNode in formElementNodes)
                {
                    maxRightExtentOfForm = (float)Math.Max(maxRightExtentOfForm, (Convert.ToSingle(formElementNode.Attributes["Left"].Value, CultureInfo.InvariantCulture) + Convert.ToSingle(formElementNode.Attributes["Width"].Value, CultureInfo.InvariantCulture)));
                }
                Point formPixelPoint = ConvertPoint(new PointF(maxRightExtentOfForm, 0));
                maxColumnCount = formPixelPoint.X;
            }

            foreach (MelriTro.SharedInfra.Models.WF.WFGraphData graphImage in graphImages)
            {
                string ownerId = graphImage.ownerId;
                string ownerName = graphImage.graphName;
                string parentName = graphImage.parentName;

                System.Drawing.Size imageSize = new System.Drawing.Size(graphImage.dataSize.Width, graphImage.dataSize.Height);
                // The data URL is decoded to bytes at the size given by the graph entry.
                byte[] imageBytes = Shared.Utils.getImageBytesFromDataURL(graphImage.dataURL, imageSize);

                #region Logging Step - 27
                Logger.LogDebug("graph size is: " + imageSize.ToString());
                #endregion

                ArrayList nodes = new ArrayList();
                // ToXPathLiteral quotes the owner id, so ids with quote characters still form a
                // valid predicate. A node is included when any of its Activity children has this
                // Owner.
                XmlNodeList nodeNodes = theXmlDocument.SelectNodes("//Node[Activity/@Owner=" + ToXPathLiteral(ownerId) + "]");
                if (nodeNodes != null)
                {
                    foreach (XmlNode nodeNode in nodeNodes)
                    {
                        float left = Convert.ToSingle(nodeNode.Attributes["Left"].Value, CultureInfo.InvariantCulture);
                        float top = Convert.ToSingle(nodeNode.Attributes["Top"].Value, CultureInfo.InvariantCulture);
                        float width = Convert.ToSingle(nodeNode.Attributes["Width"].Value, CultureInfo.InvariantCulture);
                        float height = Convert.ToSingle(nodeNode.Attributes["Height"].Value, CultureInfo.InvariantCulture);

                        // Geometry is in points and becomes pixels through ConvertPoint. The end
                        // corner is the last point inside the box, so width is end minus start
                        // plus one. Left 72 and Width 36 give start 96 and end round(107 × 4/3) =
                        // 143, a width of 48, which equals 36 × 4/3.
                        Point pixelStartPoint = ConvertPoint(new PointF(left, top));
                        Point pixelEndPoint = ConvertPoint(new PointF(left + width - 1, top + height - 1));
                        int pixelLeft = pixelStartPoint.X;
                        int pixelTop = pixelStartPoint.Y;
                        int pixelWidth = pixelEndPoint.X - pixelStartPoint.X + 1;
                        int pixelHeight = pixelEndPoint.Y - pixelStartPoint.Y + 1;

                        // Each node needs an Activity child with Name and Type attributes.
                        XmlNode activityNode = nodeNode.SelectSingleNode("Activity");
                        nodes.Add(new Talberen.Composer.WGNode(activityNode.Attributes["Name"].Value, activityNode.Attributes["Type"].Value, pixelLeft, pixelTop, pixelWidth, pixelHeight));
                    }
                }

                Talberen.Composer.WGGraph graph = new Talberen.Composer.WGGraph(ownerName, parentName, imageBytes, (Talberen.Composer.WGNode[])nodes.ToArray(typeof(Talberen.Composer.WGNode)));
                graphs.Add(graph);
            }

            formElementNodes = theXmlDocument.SelectNodes("//Participant");
            ArrayList swimlanes = new ArrayList();
            // Swimlanes are laid out in participant document order with a fixed height of 135
            // pixels, at Y positions 0, 135, 270 and so on. Description defaults to "".
            int swimLaneHeightInPixels = 135;
            if (formElementNodes != null)
            {
                int swimLaneY = 0;
                foreach (XmlNode formElementNode in formElementNodes)
                {
                    string name = formElementNode.Attributes["Name"].Value;
                    string description = formElementNode.Attributes["Description"] != null ? formElementNode.Attributes["Description"].Value : "";
                    swimlanes.Add(new Talberen.Composer.WGSwimlane(name, description, swimLaneY, swimLaneHeightInPixels));
                    swimLaneY += swimLaneHeightInPixels;
                }
            }

            Talberen.Composer.WGWorkflow wfWorkFlow = new Talberen.Composer.WGWorkflow((Talberen.Composer.WGGraph[])graphs.ToArray(typeof(Talberen.Composer.WGGraph)), (Talberen.Composer.WGSwimlane[])swimlanes.ToArray(typeof(Talberen.Composer.WGSwimlane)));

            #region Entering Function - 3
            Logger.LogDebug("Exiting");
            #endregion
            return wfWorkFlow;
        }

        /// <summary>
        /// XPath 1.0 string literals have no escape character, so the quote type is chosen to fit.
        /// A value without single quotes is wrapped in them, one with only single quotes gets
        /// double quotes, and one with both becomes a concat call. For example, a'b"c turns into
        /// concat('a',"'",'b"c'), and null becomes ''.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            value = value ?? "";
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Converts points to pixels at 96 per inch, a factor of 96/72 = 4/3, so 9 points give 12
        /// pixels. Math.Round uses its default to-even rounding: 0.375 points (0.5 pixels) gives 0,
        /// and 1.125 points (1.5 pixels) gives 2.
        /// </summary>
        private Point ConvertPoint(PointF thePoint)
        {
            #region Entering Function - 1
            Logger.LogDebug("Entering");
            #endregion
            Point p = new Point
                (
                    Convert.ToInt32(Math.Round((thePoint.X * 96d / 72d)), CultureInfo.InvariantCulture),
                    Convert.ToInt32(Math.Round((thePoint.Y * 96d / 72d)), CultureInfo.InvariantCulture)
                );

            #region Entering Function - 2
            Logger.LogDebug("Exiting");
            #endregion
            return p;
        }

        /// <summary>
        /// Deserializes each DeploymentProfile node in order until one's Name equals the requested
        /// name exactly, including case; when names repeat, the first match wins. A null name
        /// matches nothing, which sends FindActiveDeploymentProfile to the ActiveDeploymentProfile
        /// fallback.
        /// </summary>
        private DeploymentProfile findDeploymentProfile(XmlNodeList dpNodes, string name)
        {
            #region Entering Function
            Logger.LogDebug("Entering");
            #endregion
            for (int i = 0; i < dpNodes.Count; i++)
            {
                DeploymentProfile dp = JsonConvert.DeserializeObject<DeploymentProfile>(dpNodes[i].FirstChild.Value);
                if (dp.Name.Equals(name)) return dp;
            }
            #region Exiting Function
            Logger.LogDebug("Exiting");
            #endregion
            return null;
        }

        /// <summary>
        /// Applies each deployment variant to the HomeNet node. A variant's Signature, once
        /// HTML-decoded, has the form xpath&gt;target: the xpath locates a node relative to
        /// workflowNode, and the target names what to set on it.
        /// </summary>
        private void processWorkflowVariants(XmlNode workflowNode, Dictionary<string, DeploymentVariant> variants)
        {
            #region Entering Function
            Logger.LogDebug("Entering");
            #endregion
            foreach (KeyValuePair<string, DeploymentVariant> entry in variants)
            {
                Logger.LogDebug("Workflow Variant being processed: {0}", entry.Key);

                string xpath = null;
                string rest = null;
                DeploymentVariant depVar = entry.Value;

                string variantSignature = System.Web.HttpUtility.HtmlDecode(depVar.Signature);

                // Variants whose signature has no '>' are skipped. With more than one '>', only
                // the text before the first and the text between the first and second are used.
                if (variantSignature.Contains(">"))
                {
                    var split = variantSignature.Split(new char[] { '>' });
                    xpath = split[0];
                    rest = split[1];
                }
                else
                {
                    continue;
                }

                // Sources starting with "Workflow" edit one plugin argument, and the source
                // "Swimlane" exactly sets Role, User or one role resolution argument. Any other
                // source is ignored, as is a variant whose xpath matches no node.
                if (depVar.Source.StartsWith("Workflow"))
                {
                    #region Logging Step - A
                    Logger.LogDebug("Deployment Variant starts with Workflow");
                    #endregion
                    XmlNode xmlNode = workflowNode.SelectSingleNode(xpath);
                    if (xmlNode != null)
                    {
                        // The greedy capture takes everything between "PlugInArgs[" and the final
                        // "]", so "PlugInArgs[Subject]" edits the Subject argument.
                        Regex pluginArg = new Regex("^PlugInArgs\\[(.*)\\]$");
                        Match thePluginArg = pluginArg.Match(rest);
                        if (thePluginArg.Success && thePluginArg.Groups[1].Captures.Count == 1)
                        {
                            string theExistingPlugInArgs = ((XmlElement)xmlNode).GetAttribute("PlugInArgs");
                            #region Logging Step - v2
                            Logger.LogDebug("Setting W/F Plugin Argument Deployment Variant: " + thePluginArg.Groups[1].Captures[0].Value + "=" + depVar.GetValue());
                            #endregion
                            // Only an argument already present in PlugInArgs is changed;
                            // substitutePluginArgument never adds one.
                            string theVariantPlugInArgs = substitutePluginArgument(theExistingPlugInArgs, thePluginArg.Groups[1].Captures[0].Value, depVar.GetValue());
                            ((XmlElement)xmlNode).SetAttribute("PlugInArgs", theVariantPlugInArgs);
                        }
                    }
                }
                else if (depVar.Source.Equals("Swimlane"))
                {
                    #region Logging Step -E
                    Logger.LogDebug("Deployment Variant is Swimlane");
                    #endregion
                    XmlNode xmlNode = workflowNode.SelectSingleNode(xpath);
                    if (xmlNode != null)
                    {
                        // Role and User replace the whole attribute with the variant's value.
                        if (rest.Equals("Role"))
                        {
                            #region Logging Step - F
                            Logger.LogDebug("Setting S/L Deployment Variant: " + depVar);
                            #endregion
                            ((XmlElement)xmlNode).SetAttribute("Role", depVar.GetValue());
                        }
                        else if (rest.Equals("User"))
                        {
                            #region Logging Step - G
                            Logger.LogDebug("Setting S/L Deployment Variant: " + depVar);
                            #endregion
                            ((XmlElement)xmlNode).SetAttribute("User", depVar.GetValue());
                        }
                        else
                        {
                            // RoleResolutionArgs[name] targets the attribute
                            // RoleResolutionArguments and uses the same substitution as plugin
                            // arguments.
                            Regex roleResArg = new Regex("^RoleResolutionArgs\\[(.*)\\]$");
                            Match theRoleResArg = roleResArg.Match(rest);
                            if (theRoleResArg.Success && theRoleResArg.Groups[1].Captures.Count == 1)
                            {
                                string theExistingRoleResolutionArgs = ((XmlElement)xmlNode).GetAttribute("RoleResolutionArguments");
                                #region Logging Step - i1
                                Logger.LogDebug("Setting S/L Role Resolution Argument Variant: " + theRoleResArg.Groups[1].Captures[0].Value + " = " + depVar.GetValue());
                                #endregion
                                string theVariantRoleResArg = substitutePluginArgument(theExistingRoleResolutionArgs, theRoleResArg.Groups[1].Captures[0].Value, depVar.GetValue());
                                ((XmlElement)xmlNode).SetAttribute("RoleResolutionArguments", theVariantRoleResArg);
                            }
                        }
                    }
                }
            }
            #region Exiting Function
            Logger.LogDebug("Exiting");
            #endregion
        }

        /// <summary>
        /// Rewrites one name=value pair in a comma-separated list of double-quoted pairs and
        /// returns the whole list.
        /// </summary>
        private string substitutePluginArgument(string plugInArgs, string argument, string value)
        {
            #region Entering Function
            Logger.LogDebug("Entering");
            #endregion
            // Splits on a plain comma, so an argument value that holds a literal comma would be
            // split apart. Such commas are kept as &#44; until fixPluginArguments decodes them,
            // and that method runs after this substitution.
            string[] theArgs = plugInArgs.Split(new char[] { ',' });
            for (int i = 0; i < theArgs.Length; i++)
            {
                // Surrounding double quotes are stripped before splitting on '='. Only pieces with
                // exactly one '=' are rebuilt and requoted; pieces with no '=' or several stay as
                // they were.
                string[] theArg = theArgs[i].Trim(new char[] { '\"' }).Split(new char[] { '=' });
                if (theArg.Length == 2)
                {
                    if (theArg[0].Equals(argument))
                    {
                        theArg[1] = value;
                    }
                    // Example: for the pairs To=x and Cc=y, each in double quotes, with argument
                    // Cc and value z, the list becomes To=x and Cc=z, both quoted. An argument
                    // that is not present adds nothing, but every valid pair is still requoted, so
                    // an unquoted To=x comes back in double quotes.
                    theArgs[i] = "\"" + String.Join("=", theArg) + "\"";
                }
            }

            #region Exiting Function
            Logger.LogDebug("Exiting");
            #endregion
            return String.Join(",", theArgs);
        }

        /// <summary>
        /// Decodes &amp;#61;, &amp;#44; and &amp;#38; back into '=', ',' and '&amp;' in every
        /// participant's RoleResolutionArguments and in every Action activity's PlugInArgs.
        /// </summary>
        private void fixPluginArguments(XmlNode workflowNode)
        {
            #region Entering Function
            Logger.LogDebug("Entering");
            #endregion
            // The "//" queries cover the whole document, not only the subtree under workflowNode.
            XmlNodeList participantNodes = workflowNode.SelectNodes("//Participant");
            if (participantNodes.Count > 0)
            {
                foreach (XmlNode participantNode in participantNodes)
                {
                    if (((XmlElement)participantNode).HasAttribute("RoleResolutionArguments"))
                    {
                        string roleResolutionArguments = ((XmlElement)participantNode).Attributes["RoleResolutionArguments"].Value;
                        #region Logging Step - p
                        Logger.LogDebug("role resolution arguments node (BEFORE): " + roleResolutionArguments);
                        #endregion
                        // The entity codes are decoded only after processWorkflowVariants has run,
                        // so encoded '=' and ',' inside values did not break the name=value and
                        // comma splitting done there. '&' is decoded last so that a literal
                        // "&#38;61;" turns into "&#61;" rather than "=".
                        roleResolutionArguments = roleResolutionArguments.Replace("&#61;", "=");
                        roleResolutionArguments = roleResolutionArguments.Replace("&#44;", ",");
                        roleResolutionArguments = roleResolutionArguments.Replace("&#38;", "&");
                        ((XmlElement)participantNode).SetAttribute("RoleResolutionArguments", roleResolutionArguments);
                        #region Logging Step - q
                        Logger.LogDebug("role resolution arguments node (AFTER): " + ((XmlElement)participantNode).Attributes["RoleResolutionArguments"].Value);
                        #endregion
                    }
                }
            }
            XmlNodeList actionNodes = workflowNode.SelectNodes("//Activity[@Type='Action']");
            if (actionNodes.Count > 0)
            {
                foreach (XmlNode actionNode in actionNodes)
                {
                    if (((XmlElement)actionNode).HasAttribute("PlugInArgs"))
                    {
                        string pluginArguments = ((XmlElement)actionNode).Attributes["PlugInArgs"].Value;

                        // Same decoding order as for participants, with '&' last.
                        pluginArguments = pluginArguments.Replace("&#61;", "=");
                        pluginArguments = pluginArguments.Replace("&#44;", ",");
                        pluginArguments = pluginArguments.Replace("&#38;", "&");
                        ((XmlElement)actionNode).SetAttribute("PlugInArgs", pluginArguments);

                        #region Logging Step - r
                        Logger.LogDebug("plugin arguments node (AFTER): " + ((XmlElement)actionNode).Attributes["PlugInArgs"].Value);
                        #endregion
                    }
                }
            }
            #region Exiting Function
            Logger.LogDebug("Exiting");
            #endregion
        }

        #endregion

        #region
        /// <summary>
        /// Wraps the process definition service's lookup and sets the status to Success without
        /// checking the returned value.
        /// </summary>
        public async Task<ServiceResponse<ProcDef>> GetWorkflwoVersionBySolutionIdAsync(FinxContext finxContext, Guid solutionId)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<ProcDef> response = new ServiceResponse<ProcDef>();
            var version = await processDefService.GetWorkflwoVersionBySolutionId(solutionId);
            response.Result = version;
            response.ResponseStatus= ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return response; //output
        }
        #endregion

        /// <summary>
        /// Converts the Guid response into a DeployResult response, copying status and errors; the
        /// errors list is shared, not copied. Only on Success are PackageResultId and, for form
        /// solutions with a document, the script mappings filled. Otherwise Result is an empty
        /// DeployResult rather than null.
        /// </summary>
        private ServiceResponse<DeployResult> PrepareDeployResult(bool isFormsSolution, XmlDocument solutionDoc, ServiceResponse<Guid> packageResult)
        {
            var result = new ServiceResponse<DeployResult>();
            result.Errors = packageResult.Errors;
            result.ResponseStatus = packageResult.ResponseStatus;

            DeployResult theResult = new DeployResult();
            if (result.ResponseStatus == ResponseStatus.Success)
            {
                Guid pkgResultId = packageResult.Result;
                theResult.PackageResultId = packageResult.Result;

                if (isFormsSolution && solutionDoc != null)
                {
                    //Map Script Mapping name & Service ID for Forms Solution.
                    List<ServiceIdMapping> ServiceIdMappings = new List<ServiceIdMapping>();
                    // ".//" from the document searches every element, so ScriptMapping elements
                    // anywhere are collected. Each one gives its name attribute and the
                    // wsdlServiceId property of its JSON text.
                    var scriptMappings = solutionDoc.SelectNodes(".//ScriptMapping");
                    if (scriptMappings != null && scriptMappings.Count>0)
                    {
                        foreach (XmlElement node in scriptMappings)
                        {
                            string mappingName = node.GetAttribute("name");
                            var jsonDerserialized = Newtonsoft.Json.Linq.JObject.Parse(node.InnerText);
                            ServiceIdMappings.Add(new ServiceIdMapping { MappingName = mappingName, ServiceId = jsonDerserialized["wsdlServiceId"].ToString() });
                        }
                    }
                    theResult.MappingResult = ServiceIdMappings;
                }
            }
            result.Result = theResult;
            return result;
        }
    }
}
