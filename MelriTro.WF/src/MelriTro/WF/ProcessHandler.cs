/*
 * Runs workflow operations for the caller described by the injected context: starting process
 * instances, listing reassignment candidates, and completing, reassigning, force-completing,
 * cancelling and bulk-reassigning assignments. The state-changing operations mostly follow one
 * path: load the process by assignment or process id, check the caller against the assignment
 * actor or a permission, open a workflow context for the data item, attach a VariablesFRImpl to
 * the process, and then call the process service inside a transaction from BeginTransaction.
 * Commit and rollback happen only when the transaction handle reports OwnTransaction.
 * CompleteAssignment, StartProcess and ReAssignment rethrow failures, while ForcedComplete,
 * CancelProcess and UpdateProcessSubStatus turn exceptions into an Error response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.Auth;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SVRemotable;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;

namespace MelriTro.WF
{
    /// <summary>
    /// Serves both the IProcessHandler and the IProcess contracts. The explicit IProcess members
    /// only adapt their arguments and forward them to the public StartProcess and
    /// CompleteAssignment.
    /// </summary>
    public class ProcessHandler : MelriTro.Workflow.Interfaces.IProcessHandler, IProcess
    {
        #region Declarations
        private readonly ILogger<ProcessHandler> logger = null;
        /// <summary>
        /// Loads process definitions by id, name, data-file library or solution id, and creates new
        /// process instances in StartProcess.
        /// </summary>
        private readonly IProcDefService procDefService = null;
        /// <summary>
        /// Central process store. It looks up processes by id or assignment id, opens transactions,
        /// and runs the start, complete, reassign, forced-complete, cancel and sub-status steps.
        /// </summary>
        private readonly IProcessService processService = null;
        // Needed by the FR Library Variables implementation
        private readonly IFilePropertiesService FilePropertiesService = null;
        /// <summary>
        /// Turns a role-resolution key and its arguments into an IPerformerResolutionManager. It is
        /// used both to list candidates and to resolve performers at start.
        /// </summary>
        private readonly IPerformerResolutionManagerFactory performerResolutionManagerFactory = null;
        /// <summary>
        /// Stores performer rows during StartProcess. BulkReassignmentAsync instead uses
        /// performerService, a separately injected instance of the same interface.
        /// </summary>
        private readonly IPerformerService perfService = null;
        private readonly IUserService userService = null;
        private readonly ILoggerFactory logFactory = null;
        private readonly GlobalConfigurationFactory globalConfigurationFactory = null;
        /// <summary>
        /// Supplies the option set whose ProcessOwner value and common entries feed performer
        /// resolution in StartProcess.
        /// </summary>
        private readonly ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl = null;
        /// <summary>
        /// Opens the WFContext for a data item or teamspace id before each process service call
        /// that takes one.
        /// </summary>
        private readonly WFContextHelper wfContextHelper = null;
        /// <summary>
        /// Context of the caller. Its LoggedInUserId, TeamspaceId and TenantId are read with
        /// .Value, so they must hold values for most operations here.
        /// </summary>
        private readonly FinxContext bradadorContext;
        private readonly IFileProcessingService fileProcessingService = null;
        private readonly INewDataItemService iDataFileService = null;
        private readonly ISolutionService iScriptFileService = null;
        private readonly IAuthorizationService authorizationService = null;
        /// <summary>
        /// Listener that AddDefaultContextImplementations places on a context.
        /// </summary>
        private readonly IWorkflowListener workflowListenerTaskListImpl = null;
        private readonly IUserRepository userRepository = null;
        private readonly IPerformerService performerService = null;
        /// <summary>
        /// Used only to find the performer definition name tied to an assignment during bulk
        /// reassignment.
        /// </summary>
        private readonly IProcessQueryRepository processRep = null;
        #endregion
        /// <summary>
        /// Only stores the injected dependencies and makes no calls. A null dependency therefore
        /// surfaces as a NullReferenceException when a method first uses it.
        /// </summary>
        public ProcessHandler(IProcDefService procDefService,
            IProcessService processService,
            IPerformerResolutionManagerFactory performerResolutionManagerFactory,
            IPerformerService perfService,
            IUserService userService,
            ILogger<ProcessHandler> logger,
            ILoggerFactory logFactory,
            GlobalConfigurationFactory globalConfigurationFactory,
            ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl,
            WFContextHelper wfContextHelper,
            FinxContext bradadorContext,
            IFileProcessingService fileProcessingService,
            IFilePropertiesService FilePropertiesService,
            INewDataItemService iDataFileService,
            ISolutionService iScriptFileService,
            IAuthorizationService authorizationService,
            IWorkflowListener workflowListenerTaskListImpl,
            IUserRepository userRepository,
            IPerformerService performerService,
            IProcessQueryRepository processRep)
        {
            this.iDataFileService = iDataFileService;
            this.iScriptFileService = iScriptFileService;
            this.procDefService = procDefService;
            this.processService = processService;
            this.performerResolutionManagerFactory = performerResolutionManagerFactory;
            this.perfService = perfService;
            this.userService = userService;
            this.logger = logger;
            this.logFactory = logFactory;
            this.globalConfigurationFactory = globalConfigurationFactory;
            this.configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            this.wfContextHelper = wfContextHelper;
            this.bradadorContext = bradadorContext;
            this.fileProcessingService = fileProcessingService;
            this.FilePropertiesService = FilePropertiesService;
            this.authorizationService = authorizationService;
            this.workflowListenerTaskListImpl = workflowListenerTaskListImpl;
            this.userRepository = userRepository;
            this.performerService = performerService;
            this.processRep = processRep;
        }

        #region Public Members

      
        /// <summary>
        /// Hands out a transaction handle from the process service. The methods here commit or roll
        /// back through such handles only when OwnTransaction is set.
        /// </summary>
        public IFinxDBTransactionManager BeginTran()
        {
            return processService.BeginTransaction();
        }

        public bool ValidateAssignment(string theCurrentUserName, WFAssignmentModel assignmentModel)
        {

            // Returns true when the assignment has no actor (null or empty), or when the actor
            // matches the user name ignoring case. For example, actor "USER1" with current name
            // "user1" passes, while "user2" fails.
            if (!String.IsNullOrEmpty(assignmentModel.Actor))
            {
                if (!theCurrentUserName.Equals(assignmentModel.Actor, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        public async Task<UserModel> GetUserDetails(Guid UserId)
        {
            logger.LogDebug("Entering");

            // Loads the user from the context's LoggedInUserId. A Failed response status throws
            // WorkflowException with the service errors; any other status falls through and
            // returns the response's Result.
            var userResponse = await userService.GetById(bradadorContext.LoggedInUserId.Value);
            if (userResponse != null && userResponse.ResponseStatus == ResponseStatus.Failed)
            {
                throw new WorkflowException(userResponse.Errors);
            }

            var user = userResponse.Result;

            logger.LogDebug("Exiting");

            return user;
        }

        public async Task<List<PoolUsersModel>> GetReassignees(Guid assignmentId)
        {

            logger.LogDebug("Entering");


            List<PoolUsersModel> users = new List<PoolUsersModel>();

            // The current user name feeds the actor check below and is passed into the pool
            // context along with includeSelf.
            var userResponse = await GetUserDetails(bradadorContext.LoggedInUserId.Value);
            var theCurrentUserName = userResponse.UserName;
            var processModel = await processService.GetProcessByAssignmentId(assignmentId);

            // Throws InvalidAssignment when no process was found or the assignment id is not in
            // its list, before any actor check.
            WFAssignmentModel assignmentModel = ValidateAndGetAssignment(processModel, assignmentId);

            // Only the assignment's actor may list reassignees here. Unlike CompleteAssignment and
            // ReAssignment, there is no Manage_Data_File permission fallback.
            if (!ValidateAssignment(theCurrentUserName, assignmentModel))
            {
                string theProcessMessageString = "Corresponding assignment does not belong to logged in user or user does not have managed permission.";
                logger.LogError(theProcessMessageString);
                throw new MelriTro.Workflow.Shared.Exceptions.WorkflowException("InvalidAssignmentUser", theProcessMessageString);
            }

            // The loaded definition is stored on the process model, which is itself passed into
            // the pool context.
            var procDefModel = await procDefService.GetProcDef(processModel.DefId);
            processModel.WFProcDefModel = procDefModel;


            //find performer resolution manager using activity definition object
            var activityDefModel = procDefModel.WFActivityDef.FirstOrDefault(x => x.InternalTag == assignmentModel.InternalTag);
            // The activity is matched on the assignment's InternalTag, and its Performer name then
            // selects the performer definition by Name.
            var thePerformer = procDefModel.WFPerformerDef.FirstOrDefault(x => x.Name == activityDefModel.Performer);
            // SelfIncluded from the performer definition is forwarded unchanged to the pool
            // context as includeSelf.
            var includeSelf = thePerformer.SelfIncluded;
            #region --Find Performer Resolution Manager

            // Built from the performer's RoleResolution, falling back to SelectFromGroup when that
            // is empty.
            IPerformerResolutionManager thePerformerResolutionManager = GetPerformerResolutionManager(assignmentModel, thePerformer);

            // Invoke the Resolver's Method to find performer
            if (thePerformerResolutionManager != null)
            {
                logger.LogDebug("Got the Workflow Participant Resolver: {0}", thePerformerResolutionManager.ToString());

                // The pool context bundles the process, the assignment, all performer definitions,
                // the solution-library id, the teamspace and tenant from the caller context, the
                // current user name, the self flag and the matched performer and activity
                // definitions. The fifth argument is passed as null.
                var thePoolContext = new PerformerResolutionManagerGetPoolContext(processModel, assignmentModel, procDefModel.WFPerformerDef,
                    processModel.SolutionId_LibraryId, null,
                    bradadorContext.TeamspaceId.Value,
                    bradadorContext.TenantId.Value,
                    theCurrentUserName, includeSelf, thePerformer, activityDefModel);
                var userModels = thePerformerResolutionManager.GetPool(thePoolContext);

                // Each resolved user is copied into a PoolUsersModel carrying only id, user name,
                // first name, last name and email. When no manager was found, the list returned
                // stays empty.
                foreach (var user in userModels)
                {
                    PoolUsersModel userModel = new PoolUsersModel
                    {
                        UserId = user.UserId,
                        UserName = user.UserName,
                        FirstName = user.FirstName,
                        LastName = user.LastName,
                        Email = user.Email
                    };
                    users.Add(userModel);
                }
            }

            #endregion

            logger.LogDebug("Exiting");

            return users;
        }

        public bool IsProcessRunning(Guid ReferenceId, Guid itemid)
        {
            logger.LogDebug("Entering");

            // Forwards the reference id and item id unchanged; the process service decides what
            // counts as running.
            return processService.IsProcessRunning(ReferenceId, itemid);
        }

        public async Task<WFProcDefModel> GetDataFileProcessDef(string docLibName)
        {
            logger.LogDebug("Entering");
            // This lookup and the two below only log and forward to the process definition
            // service.
            return await procDefService.GetDataFileProcessDef(docLibName);
        }


        public async Task<WFProcDefModel> GetProcessDefByName(string docLibName)
        {
            logger.LogDebug("Entering");
            return await procDefService.GetProcessDefByName(docLibName);
        }

        public async Task<WFProcDefModel> GetProcessDefByExcelSolutionId(Guid ExcelSolutionId)
        {
            logger.LogDebug("Entering");
            return await procDefService.GetProcessDefByExcelSolutionId(ExcelSolutionId);
        }

        /// <summary>
        /// Instead of passing listeners to the procdef service, we'll do it this way.
        /// </summary>
        /// <param name="theContext"></param>
        public void AddDefaultContextImplementations(WFContext theContext)
        {
            // Sets only the Listener on the given context, replacing whatever it held.
            // StartProcess and ForcedComplete use this method, while CompleteAssignment and
            // ReAssignment call SVUtility.AddDefaultContextImplementations instead.
            logger.LogDebug("Entering");

            theContext.Listener = this.workflowListenerTaskListImpl;
            logger.LogDebug("Exiting");
        }

        public WFAssignmentModel ValidateAndGetAssignment(WFProcessModel theProcess, Guid assignmentId)
        {
            logger.LogDebug("Entering");

            // A null process means the assignment id matched no process, so the message names the
            // id.
            if (theProcess == null)
            {
                var msg = "Invalid Assignment Id:" + Convert.ToString(assignmentId);
                logger.LogError(msg);
                throw new WorkflowException("InvalidAssignment", msg);
            }

            // SingleOrDefault returns null for no match and throws InvalidOperationException if
            // two assignments share the id. The message for null covers both an unknown id and one
            // that has been reassigned.
            var theAssignment = theProcess.WFAssignment.Where(x => x.ID == assignmentId).SingleOrDefault();
            if (theAssignment == null)
            {
                string theMessage = "Either the assignment is invalid or has already been reassigned.";
                logger.LogError(theMessage);
                throw new WorkflowException("InvalidAssignment", theMessage);
            }

            logger.LogDebug("Exiting");


            return theAssignment;
        }


        #region CompleteAssignment

        /// <summary>
        /// IProcess (WFServiceController): starts a process for the caller in the caller's teamspace; with no
        /// process definition given, StartProcess starts none.
        /// </summary>
        Task IProcess.Start(FinxContext finxContext)
        {
            // TeamspaceId fills both TeamspaceGuid and ReferenceId, and LoggedInUserId becomes
            // CurrentUserId. All three must have values or .Value throws
            // InvalidOperationException.
            return StartProcess(new StartProcessContext { TenantId = finxContext.TenantId.Value, TeamspaceGuid = finxContext.TeamspaceId.Value, ReferenceId = finxContext.TeamspaceId.Value, CurrentUserId = finxContext.LoggedInUserId.Value });
        }

        Task<bool> IProcess.CompleteAssignment(Guid assignmentId, bool approve, string note)
        {
            // Maps true to Approved and false to Rejected, and passes null metadata, so the
            // metadata update block is skipped.
            return CompleteAssignment(assignmentId, approve ? Decision.Approved : Decision.Rejected, note, null);
        }

        public async Task<bool> CompleteAssignment(Guid assignmentId, Decision decision, string theNote, string FileMetadata)
        {
            logger.LogDebug("Entering");

            // status becomes true only after the transaction path finishes, and every failure path
            // rethrows. The method therefore either returns true or throws.
            bool status = false;
            bool theDecision = false; //approved

            try
            {

                var theProcess = await this.processService.GetProcessByAssignmentId(assignmentId);
                // The logged-in user is resolved once and used for the actor check, the permission
                // fallback and the reassignment step further down.
                var user =  await GetUserDetails(bradadorContext.LoggedInUserId.Value);
                WFAssignmentModel theAssignment = ValidateAndGetAssignment(theProcess, assignmentId);
                var theUserName = user.UserName;
                // A caller who is not the actor may still proceed with Manage_Data_File permission
                // on the process's data file at DataItem level. The permission task is waited on
                // synchronously through Result.
                if (!ValidateAssignment(theUserName, theAssignment))
                {
                    if (!this.userService.CheckPermissionOnParameter(theUserName, bradadorContext.LoggedInUserId, bradadorContext.TeamspaceId, bradadorContext.TenantId, (int)SolutionAuthLevel.DataItem, theProcess.DataFileId.ToString(), Enum.GetName(typeof(EnumAuthorization), EnumAuthorization.Manage_Data_File)).Result)
                    {
                        string theProcessMessageString = "Corresponding assignment does not belong to logged in user or user does not have managed permission.";
                        logger.LogError(theProcessMessageString);
                        throw new WorkflowException("InvalidAssignmentUser", theProcessMessageString);
                    }
                }
                // The context is opened for the process's data file. A variables implementation,
                // built from the process ids and the item type cast to LibraryType, is attached to
                // the process before the transaction starts.
                var theContext = this.wfContextHelper.GetOpenContext(this.bradadorContext, theProcess.DataFileId);
                IWFVariables theVariablesImpl = new VariablesFRImpl(theProcess.TeamspaceId, theProcess.TenantId, theProcess.DataFileId, theProcess.SolutionId_LibraryId, theContext, FilePropertiesService, (LibraryType)theProcess.ProcessDataItemType, bradadorContext, userService, new Logger<VariablesFRImpl>(logFactory));
                theProcess.IVariablesImpl = theVariablesImpl;

                // The metadata update and the assignment completion share one transaction. When
                // this call owns it, a version mismatch or a completion failure rolls back both.
                using (var tran = this.processService.BeginTransaction())
                {
                    try
                    {
                        #region Update Metadata
                        // FileMetadata is read as JSON holding a Properties object of string
                        // values and an optional base64 FileContents entry. A missing Properties
                        // key makes the indexer throw KeyNotFoundException, which rolls back and
                        // rethrows.
                        if (!string.IsNullOrEmpty(FileMetadata))
                        {
                            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<object, object>>(Convert.ToString(FileMetadata));

                            Dictionary<string, string> dictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(Convert.ToString(result["Properties"]));

                            // Updates run only when Properties holds more than one entry or file
                            // contents are present. For example, Properties of just
                            // {"Version":"3"} with no FileContents changes nothing, while Version
                            // plus one field, or any FileContents, goes ahead.
                            if ((result.Count > 0 && dictionary.Count > 1) || (result.Count > 0 && result.ContainsKey("FileContents")))
                            {
                                Guid Libraryid = theProcess.SolutionId_LibraryId;
                                Guid Itemid = theProcess.DataFileId;
                                ProcessDataItemType FileType = theProcess.ProcessDataItemType;
                                // The data item type picks the update path. The three script-like
                                // types send the dictionary as given to the solution service,
                                // DataFile goes through file properties with a version check, and
                                // any other type updates nothing.
                                switch (FileType)
                                {
                                    case ProcessDataItemType.Transaction:
                                    case ProcessDataItemType.KnowledgeDoc:
                                    case ProcessDataItemType.Query:
                                        await this.iScriptFileService.UpdateTaskScriptMetadata(Libraryid, Itemid, dictionary);
                                        break;
                                    case ProcessDataItemType.DataFile:
                                        // File properties are loaded by blocking on a Task.Run,
                                        // with the item type parsed by name into LibraryType. If
                                        // no LibraryType has that name, TryParse leaves the
                                        // default value.
                                        FileProperties fileProperties = Task.Run(async () =>
                                        {
                                            Enum.TryParse(FileType.ToString(), out LibraryType libraryType);

                                            return await this.FilePropertiesService.GetFileProperties(this.bradadorContext, Libraryid, libraryType, Itemid);
                                        }).Result;

                                        // Custom fields for the library are fetched so that keys
                                        // given as field runtime ids can be renamed to field
                                        // names.
                                        var customfields = await this.iScriptFileService.GetCustomFieldsForFieldViewtype(this.bradadorContext, Libraryid, null);

                                        if (customfields.Result != null)
                                        {
                                            // If FileMetadata JSON contains field runtime ids (instead of field names)
                                            foreach (var item in dictionary.ToList())
                                            {
                                                // Iterating a ToList snapshot lets the dictionary
                                                // change inside the loop. For example, {"rt7":"X"}
                                                // with a field whose RuntimeId is "rt7" and name
                                                // "Amount" becomes {"Amount":"X"}. If that name is
                                                // already a key, Add throws ArgumentException.
                                                foreach (var pp in customfields.Result.Where(x => ((PutPPF)x).RuntimeId == item.Key))
                                                {
                                                    dictionary.Remove(item.Key);
                                                    dictionary.Add(pp.name, item.Value);
                                                }
                                            }
                                        }

                                        if (dictionary.ContainsKey("Version"))
                                        {
                                            // Version must parse as a 16-bit integer. Text, or a
                                            // number above 32767, throws from Convert.ToInt16 and
                                            // aborts the completion.
                                            short dataFileVersion = Convert.ToInt16(dictionary["Version"]);

                                            // check whether data file version and version in FileMetadata paramter are same, otherwise
                                            // throw exception as data file may have been concurently updated by the other user outside of workflow
                                            var dataFileInfo = (DAL.Entities.FR_FileInfo_DataFiles)fileProperties.DbObject;
                                            // The stored version comes from the DbObject cast to
                                            // the data-file entity. Any difference, for example
                                            // stored 4 against supplied 3, throws InvalidVersion
                                            // before anything is written.
                                            if (dataFileInfo.Version != dataFileVersion)
                                            {
                                                this.logger.LogError("Invalid Version");
                                                throw new FinxException("InvalidVersion", "Invalid Version");
                                            }
                                        }

                                        // Assing paramter metadata to FileProperties.
                                        foreach (var item in dictionary)
                                        {
                                            // Every key other than Version must exist in
                                            // fileProperties, because the indexer's result is
                                            // dereferenced to set Value.
                                            if (item.Key != "Version") fileProperties[item.Key].Value = item.Value;
                                        }

                                        //File Content
                                        byte[] arielContent = null;

                                        if (result.ContainsKey("FileContents"))
                                        {
                                            // FileContents is base64-decoded; invalid base64
                                            // throws FormatException and rolls back the
                                            // transaction.
                                            arielContent = Convert.FromBase64String(result["FileContents"].ToString());
                                        }

                                        // Update Data file and suppress Task JSON so that we won't update metadata directly.
                                        var updateResult = await this.iDataFileService.UpdateDataFileProperties(fileProperties, false, arielContent);
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }

                        #endregion

                        #region Setup the theContext.Listener

                        this.logger.LogInformation("About to set the XML source.");

                        this.logger.LogInformation("About to set the default context implementations.");
                        // Default implementations come from SVUtility here, after the metadata
                        // step and before the assignment is completed.
                        MelriTro.Workflow.SVUtility.AddDefaultContextImplementations(theContext);
                        this.logger.LogInformation("Set the default context implementations.");

                        #endregion

                        #region CompleteAssignment and Create new tasks as necessary

                        this.logger.LogInformation("About to complete the assignment.");

                        // A Submited decision skips both reassignment and completion, so only the
                        // metadata update is committed.
                        if (decision != Decision.Submited)
                        {
                            if (!user.UserName.Equals(theAssignment.Actor)) //If assignment is not reassigned and owner is resolving return back then do  not reassign it again.
                            {
                                //perform assignment reassignment first for user specific performers
                                theAssignment = await this.processService.ReAssignment(theContext, theProcess, assignmentId, user.UserName, user.UserId, theNote);
                                if (theAssignment != null)
                                {
                                    assignmentId = theAssignment.ID.Value;
                                }
                            }
                            // Approved maps to true; every other non-Submited decision, such as
                            // Rejected, maps to false.
                            theDecision = (decision == Decision.Approved) ? true : false;

                            // Completion is skipped when ReAssignment returned null. The -1 and
                            // empty-string arguments are the same on every call.
                            if (theAssignment != null)
                                await this.processService.CompleteAssignment(theContext, theProcess, -1, assignmentId, theDecision, theNote, string.Empty);

                        }

                        this.logger.LogInformation("Completed the assignment.");

                        #endregion

                        #region Process the  item-level permissions

                        this.logger.LogInformation("About to process the item-level permissions.");

                        #endregion

                        // Commits only when this handle owns the transaction. status is set
                        // afterwards, so a failing commit reaches the catch and triggers a
                        // rollback.
                        if (tran.OwnTransaction) tran.CommitTran();
                        status = true;
                    }
                    catch (Exception e)
                    {
                        logger.LogError("Exception thrown: {0}", e.ToString());
                        // Rollback follows the same ownership rule. The exception is rethrown to
                        // the outer catch, which logs it a second time and rethrows again.
                        if (tran.OwnTransaction) tran.RollbackTran();
                        status = false;
                        throw;
                    }
                }

                logger.LogDebug("Exiting");
                return status;
            }
            catch (Exception ex)
            {
                logger.LogError("Exception thrown: {0}", ex.ToString());
                throw;
            }
        }



        #endregion

        /// <summary>
        /// Instantiates a performer resolution manager
        /// </summary>
        /// <param name="assignmentModel"></param>
        /// <param name="thePerformer"></param>
        /// <returns></returns>
        public IPerformerResolutionManager GetPerformerResolutionManager(WFAssignmentModel assignmentModel, WFPerformerDefModel thePerformer)
        {
            // The configuration context is always null here, unlike StartProcess, which resolves
            // with merged option sets. GetReassignees handles a null manager by returning no
            // users.
            logger.LogDebug("Entering");


            var thePerformerResolutionKey = thePerformer.RoleResolution;
            // An empty or null RoleResolution falls back to the SelectFromGroup key. The arguments
            // are passed as stored, even when null.
            if ((thePerformerResolutionKey == null) || (thePerformerResolutionKey.Length == 0))
                thePerformerResolutionKey = "SelectFromGroup";
            var thePerformerResolutionArguments = thePerformer.RoleResolutionArguments;

            SVConfigurationContext theConfigurationContext = null;

            IPerformerResolutionManager thePerformerResolutionManager = this.performerResolutionManagerFactory.GetPerformerResolutionManager(thePerformerResolutionKey, thePerformerResolutionArguments, logFactory, theConfigurationContext, this.globalConfigurationFactory);

            logger.LogDebug("Exiting");

            return thePerformerResolutionManager;
        }
        #endregion

        #region StartProcess


        public async Task<bool> StartProcess(MelriTro.Workflow.StartProcessContext theArguments, List<WFPerformerModel> wFPerformerModels = null, bool ResolvePerformer = true)
        {
            logger.LogDebug("Entering");

            WFContext theContext = null;
            // Supplies the TenantId and TeamSpaceId used when reading the ProcessOwner option.
            SVConfigurationContext theConfigurationContext = new SVConfigurationContext(this.bradadorContext, this.logFactory);
            string theTaskName = theArguments.TaskItemTitle;

            bool ok = false;
            SVDateTime theProcessDueDate = null;
            // ReferenceId serves as the teamspace id for opening the context and creating the
            // instance, while TeamspaceGuid goes to the variables and performer contexts.
            // IProcess.Start passes the same value for both.
            var teamSpaceId = theArguments.ReferenceId;
            var itemId = theArguments.ItemId;

            #region Setup User Info
            // The starting user comes from CurrentUserId in the arguments, not from the caller
            // context. A Failed response throws WorkflowException.
            var resSvcCurrentUser = await this.userService.GetById(theArguments.CurrentUserId);

            if (resSvcCurrentUser != null && resSvcCurrentUser.ResponseStatus == ResponseStatus.Failed)
            {
                throw new WorkflowException(resSvcCurrentUser.Errors);
            }

            var userInfo = resSvcCurrentUser.Result;

            var theCurrentUserName = userInfo.UserName;
            #endregion
            // The context is opened before the definition check. A call with no ProcessDefinition
            // still opens one and then returns false without creating anything.
            theContext = this.wfContextHelper.GetOpenContext(this.bradadorContext, teamSpaceId);
            var theProcDefModel = theArguments.ProcessDefinition;
            if (theProcDefModel != null)
            {
                #region Setup Model Objects associated with Process Definition

                string theProcessOriginator = theCurrentUserName;

                // For a child process, the originator name is taken from the parent when the
                // parent is found; otherwise the current user is the originator.
                if (theArguments.ParentProcessId != null && theArguments.ParentProcessId != Guid.Empty)
                {
                    var parentProcessModel = await this.processService.GetProcess(theArguments.ParentProcessId.Value);
                    if (parentProcessModel != null)
                    {
                        theProcessOriginator = parentProcessModel.Originator;
                    }
                }
                #endregion

                #region Create the new instance of the workflow for the process definition

                // Probably this data won't be sent from DataFile, but just in case, we'll need it here.
                byte[] theProcessXMLSource = null;
                string theProcessXMLSourceFilePath = null;
                IEnumerable<WFPerformerDefModel> theWFPerformerDefModelCollection = theProcDefModel.WFPerformerDef;

                #region Initiate Transaction

                // Instance creation, performer storage and process start share one transaction.
                // When this call owns it, a resolver failure leaves no partly created instance
                // behind.
                using (var tran = this.processService.BeginTransaction())
                {
                    try
                    {
                        string CommonFormData = string.Empty;
                        // The listener is placed on the context before both CreateInstance and
                        // start receive it.
                        this.AddDefaultContextImplementations(theContext);
                        // CreateInstance gets empty form data and a null XML source and path,
                        // along with the parent process id, the parent assignment id and the task
                        // title.
                        var theProcessModel = this.procDefService.CreateInstance(theContext, theProcDefModel, theArguments.ProcessDataItemType, theArguments.ProcessName, theProcessOriginator, teamSpaceId, itemId, theArguments.SolutionLibraryId, CommonFormData, theProcessXMLSourceFilePath, theProcessXMLSource, theArguments.ParentProcessId, null, theArguments.ParentAssignmentId,theTaskName);
                        // Variables use TeamspaceGuid, ItemId and ReferenceId from the arguments,
                        // plus the data item type of the created instance.
                        IWFVariables theVariablesImpl = new VariablesFRImpl(theArguments.TeamspaceGuid, theArguments.TenantId, theArguments.ItemId, theArguments.ReferenceId, theContext, FilePropertiesService, (LibraryType)theProcessModel.ProcessDataItemType, bradadorContext, userService, new Logger<VariablesFRImpl>(logFactory));

                        theProcessModel.IVariablesImpl = theVariablesImpl;

                        // Each new instance gets a disposition implementation of the
                        // LibraryDenyReadWriteUpdate type.
                        theProcessModel.IDispositionImpl = new DispositionImpl((int)DispositionType.LibraryDenyReadWriteUpdate, new Logger<DispositionImpl>(logFactory));

                        #region Setup the Performers Property, Resolve the Performers

                        string thePerformerKey = null;
                        string thePerformerValue = null;

                        // Resolution runs only when the definition has a performer collection and
                        // ResolvePerformer is true. Otherwise a warning is logged, and only the
                        // originator, the owner and any supplied performers are stored.
                        if (theWFPerformerDefModelCollection != null && ResolvePerformer)
                        {
                            logger.LogInformation("About to process the workflow participant resolvers.");
                            var theOptions = configurationFactoryDefaultImpl.GetConfiguration(theConfigurationContext);

                            // ProcessOwner is read with an empty default; a non-empty value later
                            // decides who is stored as process owner.
                            thePerformerValue = theOptions.GetValue("ProcessOwner", "", theConfigurationContext.TenantId, theConfigurationContext.TeamSpaceId, teamSpaceId);
                            var theCommonOptionsSet = theOptions.GetHashtable();

                            //run all the performer defs through the resolvers
                            foreach (var thePerformerDefModel in theWFPerformerDefModelCollection)
                            {
                                // Optimize DB Calls, sending all values tp the perf. manager process method instead of reading each of them one performing a DB call
                                var perfDefModel = thePerformerDefModel;
                                // Per-performer options are merged with the common option set. A
                                // PerformerResolutionManager entry in the merged set then replaces
                                // RoleResolution and leaves the resolution arguments null.
                                var theOptionsSet = MelriTro.Workflow.SVUtility.MergeHashtables(theCommonOptionsSet, perfDefModel.GetOptionsHashtable());
                                string thePerformerResolutionKey = null;
                                string thePerformerResolutionArguments = null;
                                if (theOptionsSet["PerformerResolutionManager"] != null)
                                {
                                    thePerformerResolutionKey = theOptionsSet["PerformerResolutionManager"].ToString();
                                }
                                else
                                {
                                    thePerformerResolutionKey = perfDefModel.RoleResolution;
                                    if ((thePerformerResolutionKey == null) || (thePerformerResolutionKey.Length == 0))
                                        thePerformerResolutionKey = "SelectFromGroup";
                                    thePerformerResolutionArguments = perfDefModel.RoleResolutionArguments;
                                }

                                //associate the resolved values with the equivelent performer model since we need to maintain the original ordering
                                if (theArguments.WFSwimlaneParams != null && theArguments.WFSwimlaneParams.ContainsKey(thePerformerDefModel.Name) && theArguments.WFSwimlaneParams[thePerformerDefModel.Name] != null)
                                {
                                    // A swimlane parameter keyed by the performer name supplies a
                                    // user id string that bypasses resolution. A malformed id
                                    // makes new Guid throw FormatException, and an unknown user
                                    // stores nothing for that performer.
                                    Guid theUserId = new Guid(theArguments.WFSwimlaneParams[thePerformerDefModel.Name]);
                                    var user = this.userService.GetById(theUserId).Result.Result;
                                    if (user != null)
                                    {
                                        WFPerformerModel theWFPerformerModel = new WFPerformerModel(theProcessModel.ID,
                                            perfDefModel.Name, user.UserName, user.UserId, user.Email, user.DisplayName, user.UserName);
                                        theWFPerformerModel.ID = Guid.NewGuid();
                                        // The explicit performer gets a fresh id and is stored
                                        // directly under the new process id.
                                        this.perfService.Store(theWFPerformerModel);
                                    }
                                }
                                else
                                {
                                    SVConfigurationContext thePerformerConfigurationContext = null;
                                    IPerformerResolutionManager thePerformerResolutionManager = null;
                                    // With no swimlane value, the resolver chosen by key processes
                                    // the performer definition with the merged options.
                                    // thePerformerKey and the configuration context are passed as
                                    // null.
                                    thePerformerResolutionManager = this.performerResolutionManagerFactory.GetPerformerResolutionManager(thePerformerResolutionKey, thePerformerResolutionArguments, logFactory, thePerformerConfigurationContext, this.globalConfigurationFactory);
                                    var thePerformerContext = new PerformerResolutionManagerProcessContext(theProcessModel, perfDefModel, theArguments.TeamspaceGuid, theCurrentUserName, theOptionsSet, thePerformerKey, null, true, theProcessDueDate, theArguments.TenantId);
                                    thePerformerResolutionManager.Process(thePerformerContext);
                                }

                            }

                            logger.LogInformation("Processed the workflow participant resolvers.");
                        }
                        else
                        {
                            this.logger.LogWarning("No WFPerformerDefs found associated with the process definition.");
                        }
                        #endregion

                        logger.LogInformation("About to store the actors.");

                        // An Originator row is stored for every started process, using the
                        // originator name together with the current user's id, email and display
                        // name.
                        var theOriginatorPerformerModel = new WFPerformerModel(theProcessModel.ID, "Originator", theProcessOriginator, userInfo.UserId, userInfo.Email, userInfo.DisplayName, theProcessOriginator);
                        theOriginatorPerformerModel.ID = Guid.NewGuid();
                        this.perfService.Store(theOriginatorPerformerModel);
                        var poSet = false;
                        //the owner of the process by default will be the originator
                        if (thePerformerValue != null && thePerformerValue.Length > 0)
                        {
                            // The configured owner is looked up by name, blocking on the task. If
                            // no user has that name, poSet stays false and the originator becomes
                            // owner.
                            var thePoUser = this.userService.GetByName(thePerformerValue).Result.Result;
                            if (thePoUser != null)
                            {
                                var theOwnerPerformerModel = new WFPerformerModel(theProcessModel.ID, "ProcessOwner", thePoUser.UserName, thePoUser.UserId, thePoUser.Email, thePoUser.DisplayName, thePoUser.UserName);
                                theOwnerPerformerModel.ID = Guid.NewGuid();
                                this.perfService.Store(theOwnerPerformerModel);
                                poSet = true;
                            }

                        }
                        // For example, with ProcessOwner unset or naming no user, the Originator
                        // row and the ProcessOwner row both carry the originator's name.
                        if (!poSet)
                        {
                            var theOwnerPerformerModel = new WFPerformerModel(theProcessModel.ID, "ProcessOwner", theProcessOriginator, userInfo.UserId, userInfo.Email, userInfo.DisplayName, theProcessOriginator);
                            theOwnerPerformerModel.ID = Guid.NewGuid();
                            this.perfService.Store(theOwnerPerformerModel);
                        }

                        // Supplied performers are rebound to the new process through both ProcId
                        // and OriginalProcId before storing.
                        if (wFPerformerModels != null)
                        {
                            foreach (var perf in wFPerformerModels)
                            {
                                perf.ProcId = theProcessModel.ID;
                                perf.OriginalProcId = theProcessModel.ID;
                                this.perfService.Store(perf);
                            }
                        }

                        logger.LogInformation("Stored the actors.");

                        logger.LogInformation("About to start the process.");

                        // start runs only after all performer rows are stored, and it receives the
                        // arguments' Comments.
                        this.processService.start(theContext, theProcessModel, theArguments.Comments);
                        if (tran.OwnTransaction)
                        {
                            tran.CommitTran();
                        }
                        logger.LogInformation("Started the process.");

                        ok = true;
                    }
                    catch (Exception ex)
                    {
                        // A failure anywhere in the block rolls back when the transaction is
                        // owned, then is logged and rethrown.
                        if (tran.OwnTransaction)
                        {
                            tran.RollbackTran();
                        }
                        logger.LogError("Threw exception:" + ex.ToString());
                        throw;
                    }
                }

                #endregion

                #endregion

            }
            logger.LogDebug("Exiting");

            // ok is true only when a definition was supplied and start completed; with no
            // definition it stays false.
            return ok;

        }

        #endregion
        #region IsAssignmentUserValid


        public bool IsAssignmentUserValid(WFAssignmentModel assignModel, string UserName)
        {
            logger.LogDebug("Entering");

            bool retVal = true;
            // Validate assignment is not already assigned to the given user
            if (assignModel.Actor.Equals(UserName, StringComparison.InvariantCultureIgnoreCase))
            {
                retVal = false;
            }

            logger.LogDebug("Exiting");

            return retVal;
        }

        #endregion
        #region ReAssignment

        public async Task<ServiceResponse<string>> ReAssignment(Guid assignmentId, Guid ActorId, string theNote)
        {
            try
            {
                logger.LogDebug("Entering");//DataFIleReassignment

                // The context, the variables and the process definition are attached to the
                // process before the actor check runs.
                var theProcess = await this.processService.GetProcessByAssignmentId(assignmentId);
                var theContext = this.wfContextHelper.GetOpenContext(this.bradadorContext, theProcess.DataFileId );
                IWFVariables theVariablesImpl = new VariablesFRImpl(theProcess.TeamspaceId, theProcess.TenantId, theProcess.DataFileId, theProcess.SolutionId_LibraryId, theContext, FilePropertiesService, (LibraryType)theProcess.ProcessDataItemType, bradadorContext, userService, new Logger<VariablesFRImpl>(logFactory));
                theProcess.IVariablesImpl = theVariablesImpl;

                // Get the Activity def model to figure out task description
                WFProcDefModel procDefModel = await procDefService.GetProcDef(theProcess.DefId);
                theProcess.WFProcDefModel = procDefModel;

                WFAssignmentModel assignModel = ValidateAndGetAssignment(theProcess, assignmentId);

                var user = await GetUserDetails(bradadorContext.LoggedInUserId.Value);
                // A non-actor needs Manage_Data_File permission on the data file to reassign. This
                // rejection is logged only by the outer catch.
                if (!ValidateAssignment(user.UserName, assignModel))
                {
                    if (!this.userService.CheckPermissionOnParameter(user.UserName, bradadorContext.LoggedInUserId, bradadorContext.TeamspaceId, bradadorContext.TenantId, (int)SolutionAuthLevel.DataItem, theProcess.DataFileId.ToString(), Enum.GetName(typeof(EnumAuthorization), EnumAuthorization.Manage_Data_File)).Result)
                    {
                        string theProcessMessageString = "Corresponding assignment does not belong to logged in user.";
                        throw new WorkflowException("InvalidAssignmentUser", theProcessMessageString);
                    }
                }

                // The performer definition is found through the activity whose InternalTag matches
                // the assignment's.
                var perfDefModel = procDefModel.WFPerformerDef.Where(x => x.Name == procDefModel.WFActivityDef.Where(y => y.InternalTag == assignModel.InternalTag).FirstOrDefault().Performer).FirstOrDefault();

                using (var tran = processService.BeginTransaction())
                {
                    try
                    {
                        var performer = theProcess.WFPerformer.Where(x => x.PerformerDefName == perfDefModel.Name).FirstOrDefault();

                        // The target user is loaded by ActorId. A Failed response throws
                        // WorkflowException inside the transaction, so any work already done rolls
                        // back.
                        var theActorUserResponse = await this.userService.GetById(ActorId);

                        if (theActorUserResponse != null && theActorUserResponse.ResponseStatus == ResponseStatus.Failed)
                        {
                            throw new WorkflowException(theActorUserResponse.Errors);
                        }

                        var theActorUser = theActorUserResponse.Result;

                        // Reassigning to the user who already holds the assignment throws
                        // AssignmentUserInvalid.
                        if (!IsAssignmentUserValid(assignModel, theActorUser.UserName))
                        {
                            // Validate Assignment

                            string theMess = "Assignment is already assigned to User: " + theActorUser.UserName;
                            throw new WorkflowException("AssignmentUserInvalid", theMess);
                        }

                        MelriTro.Workflow.SVUtility.AddDefaultContextImplementations(theContext);

                        #region Simple Pending Task

                        //Update metadata in file properties

                        Dictionary<string, string> ouptPutValues = new Dictionary<string, string>();
                        // The data file metadata records the new reviewer's id under ReviewerId
                        // before the process is reassigned. A non-Success response aborts with
                        // FileMetadata_NotSaved.
                        ouptPutValues.Add("ReviewerId", ActorId.ToString());

                        Guid libraryId = theProcess.SolutionId_LibraryId;
                        Guid itemId = theProcess.DataFileId; 
                        ProcessDataItemType FileType = theProcess.ProcessDataItemType;
                        // The item type is parsed into LibraryType by name; if no LibraryType has
                        // that name, TryParse leaves the default value.
                        Enum.TryParse(FileType.ToString(), out LibraryType libraryType);
                        var res = await this.fileProcessingService.UpdateTaskDataFileMetadata(libraryId, itemId, libraryType, ouptPutValues);

                        if (res.ResponseStatus != ResponseStatus.Success)
                        {
                            throw new WorkflowException("FileMetadata_NotSaved", "File Metadata could not be updated");
                        }


                        // Reassignment runs after the metadata write, so both commit or roll back
                        // together, using the target's user name and id with the note.
                        var theReassignedAssignment = await this.processService.ReAssignment(theContext, theProcess, assignmentId, theActorUser.UserName, theActorUser.UserId, theNote);

                        if (tran.OwnTransaction) tran.CommitTran();
                        #endregion

                        // Success is reported as the string "True" from true.ToString(), and only
                        // on this path; failures rethrow instead of returning a response.
                        ServiceResponse<string> reassignResponse = new ServiceResponse<string>();
                        reassignResponse.Result = true.ToString();
                        reassignResponse.ResponseStatus = ResponseStatus.Success;
                        return reassignResponse;
                    }
                    catch (Exception ex)
                    {
                        logger.LogError("Exception thrown: {0}", ex.ToString());
                        logger.LogDebug("Exiting");
                        // Rolls back only an owned transaction, then rethrows to the outer catch,
                        // which logs the exception again.
                        if (tran.OwnTransaction)
                        {
                            tran.RollbackTran();
                        }

                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Exception thrown: {0}", ex.ToString());
                logger.LogDebug("Exiting");
                throw;
            }
        }
        #endregion
        #region ForcedComplete


        public async Task<ServiceResponse<bool>> ForcedComplete(Guid libraryid, Guid solutionid, Guid dataitemid, Guid processid, bool isApproved, string theNote)
        {
            logger.LogDebug("Entering");//DataFIleReassignment
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            using (var tran = processService.BeginTransaction())
            {
                try
                {
                    // The process must match all three given ids (library, solution-library and
                    // data item) before anything changes. A mismatch returns Invalid with Result
                    // false.
                    var theProcess = await processService.GetProcess(processid);
                    if (theProcess.LibraryId == libraryid && theProcess.SolutionId_LibraryId == solutionid && theProcess.DataFileId == dataitemid)
                    {
                        var user = await this.userService.GetById(this.bradadorContext.LoggedInUserId.Value);
                        // The display name, not the user name, is handed to ForcedComplete as the
                        // acting user's name.
                        var userName = user.Result.DisplayName;
                        var theContext = this.wfContextHelper.GetOpenContext(this.bradadorContext, theProcess.DataFileId);
                        IWFVariables theVariablesImpl = new VariablesFRImpl(theProcess.TeamspaceId, theProcess.TenantId, theProcess.DataFileId, theProcess.SolutionId_LibraryId, theContext, FilePropertiesService, (LibraryType)theProcess.ProcessDataItemType, bradadorContext, userService, new Logger<VariablesFRImpl>(logFactory));
                        theProcess.IVariablesImpl = theVariablesImpl;
                        // Uses this class's own AddDefaultContextImplementations, which sets only
                        // the listener.
                        AddDefaultContextImplementations(theContext);
                        await this.processService.ForcedComplete(theContext, theProcess, isApproved, userName, theNote);

                        serviceResponse.Result = true;
                        serviceResponse.ResponseStatus = ResponseStatus.Success;

                    }
                    else
                    {
                        serviceResponse.ResponseStatus = ResponseStatus.Invalid;
                        serviceResponse.Result = false;
                    }

                    // The commit runs on both the success path and the mismatch path whenever the
                    // transaction is owned.
                    if (tran.OwnTransaction) tran.CommitTran();
                }
                catch (Exception ex)
                {

                    logger.LogError("Exception thrown: {0}", ex.ToString());

                    if (tran.OwnTransaction)
                    {
                        tran.RollbackTran();

                    }
                    // Exceptions are not rethrown; the response carries Error, Result false and
                    // the exception message.
                    serviceResponse.ResponseStatus = ResponseStatus.Error;
                    serviceResponse.Result = false;
                    serviceResponse.Errors.Add(new ErrorModel { Message = ex.Message });

                }
            }
            return serviceResponse;
        }
        #endregion
        #region Cancel Process


        public async Task<ServiceResponse<bool>> CancelProcess(Guid libraryid, Guid solutionid, Guid dataitemid, Guid processid, string theNote)
        {
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            using (var tran = processService.BeginTransaction())
            {
                try
                {
                    var theProcess = await processService.GetProcess(processid);
                    // As in ForcedComplete, the library, solution-library and data item ids must
                    // all match the loaded process, or the response is Invalid.
                    if (theProcess.LibraryId == libraryid && theProcess.SolutionId_LibraryId == solutionid && theProcess.DataFileId == dataitemid)
                    {
                        var user = await this.userService.GetById(this.bradadorContext.LoggedInUserId.Value);
                        // The originator, compared ignoring case, may always cancel, and the ||
                        // skips the permission check for them. Anyone else needs Cancel_A_Task
                        // permission on the data file at DataItem level, checked by blocking on
                        // Result.
                        if (user.Result.UserName.Equals(theProcess.Originator, StringComparison.InvariantCultureIgnoreCase) || this.userService.CheckPermissionOnParameter(user.Result.UserName, this.bradadorContext.LoggedInUserId, this.bradadorContext.TeamspaceId, this.bradadorContext.TenantId, (int)SolutionAuthLevel.DataItem, theProcess.DataFileId.ToString(), Enum.GetName(typeof(EnumAuthorization), EnumAuthorization.Cancel_A_Task)).Result)
                        {
                            var userName = user.Result.DisplayName;
                            var theContext = this.wfContextHelper.GetOpenContext(this.bradadorContext, theProcess.DataFileId);
                            IWFVariables theVariablesImpl = new VariablesFRImpl(theProcess.TeamspaceId, theProcess.TenantId, theProcess.DataFileId, theProcess.SolutionId_LibraryId, theContext, FilePropertiesService, (LibraryType)theProcess.ProcessDataItemType, bradadorContext, userService, new Logger<VariablesFRImpl>(logFactory));
                            theProcess.IVariablesImpl = theVariablesImpl;

                            await this.processService.CancelProcess(theContext, theProcess, userName, theNote);

                            serviceResponse.Result = true;
                            serviceResponse.ResponseStatus = ResponseStatus.Success;

                        }
                        else
                        {
                            // A caller without rights gets Restricted with an UNAUTHORIZED_ACCESS
                            // error, and nothing is cancelled.
                            serviceResponse.ResponseStatus = ResponseStatus.Restricted;
                            serviceResponse.AddError("UNAUTHORIZED_ACCESS", "User : {0} does not have access to this app");
                            serviceResponse.Result = false;
                        }
                    }
                    else
                    {
                        serviceResponse.ResponseStatus = ResponseStatus.Invalid;
                        serviceResponse.Result = false;

                    }

                    if (tran.OwnTransaction) tran.CommitTran();
                }
                catch (Exception ex)
                {

                    logger.LogError("Exception thrown: {0}", ex.ToString());

                    if (tran.OwnTransaction)
                    {
                        tran.RollbackTran();

                    }
                    // Exceptions are not rethrown; the response carries Error, Result false and
                    // the exception message.
                    serviceResponse.ResponseStatus = ResponseStatus.Error;
                    serviceResponse.Result = false;
                    serviceResponse.Errors.Add(new ErrorModel { Message = ex.Message });

                }
            }
            return serviceResponse;
        }
        #endregion

        public async Task<ServiceResponse<bool>> UpdateProcessSubStatus(Guid processid, WFProcessSubState processSubStatus)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            try
            {
                // Result is whatever the process service returns. An exception instead yields an
                // Error response with Result false and the message.
                serviceResponse.Result = await processService.UpdateProcessSubStatus(processid, processSubStatus);
                serviceResponse.ResponseStatus = ResponseStatus.Success;

            }
            catch (Exception ex)
            {

                logger.LogError("Exception thrown: {0}", ex.ToString());
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.Result = false;
                serviceResponse.Errors.Add(new ErrorModel { Message = ex.Message });

            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }
        public async Task<ServiceResponse<bool>> BulkReassignmentAsync(FinxContext bradadorContext, BulkReassingmentModel JsonData)
        {
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            // All three users are looked up only among users not in Deleted state. The acting
            // user's display name and user name go into the note on each reassigned task.
            var bulkReassignmentPerformer = await userRepository.GetSingle(x => x.UserId == bradadorContext.LoggedInUserId && x.State != (short)MelriTro.UG.UserState.Deleted);
            var assignToUser = await userRepository.GetSingle(x => x.UserId == JsonData.ToUser && x.State != (short)MelriTro.UG.UserState.Deleted);
            var fromUser = await userRepository.GetSingle(x => x.UserId == JsonData.FromUser && x.State != (short)MelriTro.UG.UserState.Deleted);


            // Assignments are handled in list order. Each one gets its performer definition name
            // from the query repository and its process loaded by assignment id.
            for (int i = 0; i < JsonData.TaskAssignments.Count; i++)
            {

                string thePerformer = processRep.GetPerfomerForBulkReassignment(JsonData.TaskAssignments[i]);
                var theProcess = await processService.GetProcessByAssignmentId(JsonData.TaskAssignments[i]);
                // The passed-in context's TeamspaceId is overwritten for each task, so the opened
                // context matches that process's teamspace. The caller's object keeps the last
                // process's value afterwards.
                bradadorContext.TeamspaceId = theProcess.TeamspaceId;
                var theContext = this.wfContextHelper.GetOpenContext(bradadorContext, theProcess.DataFileId);


                //Store performer first

                WFPerformerModel WFPerformerModelobj = new WFPerformerModel();
                // A performer row for the target user, under the same definition name, is stored
                // before reassignment. Both LookupKey and Name carry the user name.
                WFPerformerModelobj.ProcId = theProcess.ID;
                WFPerformerModelobj.PerformerDefName = thePerformer;
                WFPerformerModelobj.LookupKey = assignToUser.UserName;
                WFPerformerModelobj.UserId = assignToUser.UserId;
                WFPerformerModelobj.Name = assignToUser.UserName;
                WFPerformerModelobj.Email = assignToUser.Email;
                WFPerformerModelobj.FullName = assignToUser.DisplayName;
                WFPerformerModelobj.OriginalProcId = theProcess.ID;
                performerService.Store(WFPerformerModelobj);


                //Reassign Task
                var result = await processService.ReAssignment(theContext, theProcess, JsonData.TaskAssignments[i], assignToUser.UserName, assignToUser.UserId, "Bulk Resignment performed by " + bulkReassignmentPerformer.DisplayName + " (" + bulkReassignmentPerformer.UserName + ")");

            }

            //Change Performer Name for BUsiness processes.

            for (int i = 0; i < JsonData.Processes.Count; i++)
            {
              
                var theProcess = await processService.GetProcess(JsonData.Processes[i]);
                // For each listed process, every performer row of fromUser is fetched to be
                // replaced by a row for the assignee.
                IEnumerable<WFPerformerModel> thePerformerObjects = performerService.GetPerformersByProcessIdAndUserId(JsonData.Processes[i], fromUser.UserId);
                foreach (var thePerformer in thePerformerObjects)
                {
                    string thePerformerDefName = thePerformer.PerformerDefName;
                    // Detaches the old row by clearing ProcId to Guid.Empty and updating it. A
                    // replacement row with a new id is then stored under the same definition name.
                    thePerformer.ProcId = Guid.Empty;
                    performerService.Update(thePerformer);

                    WFPerformerModel WFPerformerModelobj = new WFPerformerModel();
                    WFPerformerModelobj.ProcId = theProcess.ID;
                    WFPerformerModelobj.PerformerDefName = thePerformerDefName;
                    WFPerformerModelobj.LookupKey = assignToUser.UserName;
                    WFPerformerModelobj.UserId = assignToUser.UserId;
                    WFPerformerModelobj.Name = assignToUser.UserName;
                    WFPerformerModelobj.Email = assignToUser.Email;
                    WFPerformerModelobj.FullName = assignToUser.DisplayName;
                    WFPerformerModelobj.ID = Guid.NewGuid();
                    WFPerformerModelobj.OriginalProcId = theProcess.ID;
                    performerService.Store(WFPerformerModelobj);
                }
            }

            // Success is returned once both loops finish; any exception from the lookups or stores
            // propagates to the caller.
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = true;
            return serviceResponse;
        }
    }


}
