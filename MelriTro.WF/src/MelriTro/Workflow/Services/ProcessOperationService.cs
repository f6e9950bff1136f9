/*
 * Turns workflow process requests into calls on the process handler, query services and
 * integration server: JSON actions become approve, reject, cancel or abort operations, and their
 * failures become ServiceResponse errors. Many list and history queries first read the
 * ColorWarningThreshold settings from configuration and convert days to hours. The OData process
 * listing builds a runtime entity type from a solution's promoted properties, maps it to a SQL
 * view chosen by permission and applies the request's query options. It then rewrites the
 * generated SQL to compute due status, process time and promoted JSON columns. Performer
 * reassignment diffs old and new user lists, and the lifecycle view projects future task
 * completion times.
 */
using Newtonsoft.Json.Linq;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.CommonFunctions;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.Workflow.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.Workflow.Services
{

    public class ProcessOperationService : IProcessOperationService
    {
        private readonly ILogger<ProcessOperationService> logger = null;
        /// <summary>
        /// Context injected with the service. StartFormProcess, GetProcessHistoryByProcessId,
        /// getallprocessesForSolutionForSite and GetProcessLockedTaskCount read this field, while
        /// methods that take a finxContext parameter use that parameter instead, because it shadows
        /// the field.
        /// </summary>
        private readonly SharedInfra.FinxContext finxContext;
        private readonly IProcDefService _procDefService;
        private readonly IProcessHandler processHandler = null;
        private readonly IProcessQueryService processQueryService = null;
        private readonly IProcessService processService = null;
        private readonly IAuthorizationService authorizationService = null;
        /// <summary>
        /// Each threshold or flag lookup wraps a context and logFactory in a new
        /// SVConfigurationContext and asks this factory for the configuration to read.
        /// </summary>
        private readonly ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl = null;
        private readonly ILoggerFactory logFactory = null;
        private readonly IPerformerService performerService = null;
        private readonly IFileInfoScriptRepository fileInfoScriptRepository = null;
        private readonly IFileInfoDataFileRepository fileInfoDataFileRepository = null;
        private readonly IUserService userService = null;
        private readonly IAuditLog AuditLogger = null;
        private readonly IApplicationDefaultsService ApplicationDefaultsService = null;
        private readonly ITeamSpaceService teamSpaceService = null;
        private readonly SharedInfra.IServices.IS.IIntegrationServerService integrationServerService = null;
        private readonly IProcessLifeCycleRepository processLifeCycleRepository = null;
        private readonly ISchedulerService schedulerService = null;
    

        /// <summary>
        /// Only stores the injected dependencies; no service is called here, so a null dependency
        /// shows up at its first use.
        /// </summary>
        public ProcessOperationService(SharedInfra.FinxContext finxContext,
            IProcessHandler processHandler,
            ILogger<ProcessOperationService> logger,
            IProcessQueryService processQuery,
            ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl,
            ILoggerFactory logFactory,
            IAuthorizationService authService,
            IPerformerService perfService,
            IProcDefService procDefService,
            IFileInfoDataFileRepository fileInfoDataFileRepository,
            IFileInfoScriptRepository fileInfoScriptRepository, IAuditLog auditLogger,
            IUserService userService, IApplicationDefaultsService ApplicationDefaultsService,
            ITeamSpaceService teamSpaceService,
            SharedInfra.IServices.IS.IIntegrationServerService integrationServerService,
            IProcessService processService,
            IProcessLifeCycleRepository procLifeCycleRepository,
            ISchedulerService schedulerService)
        {
            this.finxContext = finxContext;
            this.logger = logger;
            this.processHandler = processHandler;
            this.processQueryService = processQuery;
            this.configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            this.logFactory = logFactory;
            this.authorizationService = authService;
            this.performerService = perfService;
            this._procDefService = procDefService;
            this.fileInfoScriptRepository = fileInfoScriptRepository;
            this.fileInfoDataFileRepository = fileInfoDataFileRepository;
            this.AuditLogger = auditLogger;
            this.userService = userService;
            this.ApplicationDefaultsService = ApplicationDefaultsService;
            this.teamSpaceService = teamSpaceService;
            this.processService = processService;
            this.integrationServerService = integrationServerService;
            this.processLifeCycleRepository = procLifeCycleRepository;
            this.schedulerService = schedulerService;
        }

        /// <summary>
        /// Translates the request's Action into an approval flag and passes it, with the optional
        /// Comment as note, to the handler. Example: Action Approve with Comment ok calls the
        /// handler with isApproved true and note ok; Action Reject, or no Action key at all, calls
        /// it with isApproved false.
        /// </summary>
        public async Task<ServiceResponse<bool>> ForcedComplete(JObject JsonData, Guid libraryid, Guid solutionid,
            Guid dataitemid, Guid processid)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();

            try
            {
                bool isApproved = false;
                string Note = "";
                if (JsonData.ContainsKey("Action"))
                {
                    // Enum.Parse is case-sensitive and throws on an unknown name, which the catch
                    // turns into an Error response; a numeric string parses even when it names no
                    // member and then falls to the default branch.
                    ProcessAction action =
                        (ProcessAction)Enum.Parse(typeof(ProcessAction), JsonData["Action"].ToString());

                    switch (action)
                    {
                        case ProcessAction.Approve:
                            isApproved = true;
                            break;
                        case ProcessAction.Reject:
                            isApproved = false;
                            break;
                        // Any parsed action other than Approve or Reject returns Failure at once,
                        // without calling the handler.
                        default:
                            serviceResponse.Result = false;
                            serviceResponse.AddError("Invalid_Data", string.Format("Invalid Action {0}", action));
                            serviceResponse.ResponseStatus = ResponseStatus.Failure;
                            logger.LogDebug("Exiting");
                            return serviceResponse;
                    }
                }

                if (JsonData.ContainsKey("Comment"))
                {
                    Note = JsonData["Comment"].ToString();
                    logger.LogInformation(Note);
                }

                // The handler's response replaces the local one, so its status, result and errors
                // are what the caller receives.
                serviceResponse = await processHandler.ForcedComplete(libraryid, solutionid, dataitemid, processid, isApproved, Note);
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown: the caller gets Error status, a false result and
                // the exception message as the added error.
                logger.LogError("Exception thrown: {0}", ex);
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.Result = false;
                serviceResponse.Errors.Add(new ErrorModel() { Message = ex.Message });
            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Only the Cancel action reaches the handler, with the optional Comment as note. With no
        /// Action key the method returns the response as constructed, with no status, result or
        /// error set here.
        /// </summary>
        public async Task<ServiceResponse<bool>> CancelProcess(JObject JsonData, Guid libraryid, Guid solutionid, Guid dataitemid, Guid processid)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();

            try
            {
                string Note = "";
                if (JsonData.ContainsKey("Action"))
                {
                    ProcessAction action =
                        (ProcessAction)Enum.Parse(typeof(ProcessAction), JsonData["Action"].ToString());

                    switch (action)
                    {
                        case ProcessAction.Cancel:
                            if (JsonData.ContainsKey("Comment"))
                            {
                                Note = JsonData["Comment"].ToString();
                            }
                            serviceResponse = await processHandler.CancelProcess(libraryid, solutionid, dataitemid, processid, Note);
                            break;
                        // Every other parsed action is refused with Failure and an Invalid_Data
                        // error, and the handler is not called.
                        default:
                            serviceResponse.AddError("Invalid_Data", string.Format("Invalid Action {0}", action));
                            serviceResponse.ResponseStatus = ResponseStatus.Failure;
                            logger.LogWarning("Data doesnot contain key for Action");
                            serviceResponse.Result = false;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Exception thrown: {0}", ex);
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.Result = false;
                serviceResponse.Errors.Add(new ErrorModel() { Message = ex.Message });
            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Reads the warning threshold, defaulting to 30 with unit percentage, and passes it with
        /// its unit to the query service. Days are converted to hours: a setting of 2 days becomes
        /// 48. A non-numeric threshold makes Convert.ToInt32 throw, and nothing in this method
        /// catches it.
        /// </summary>
        public ServiceResponse<IQueryable<ProcessModelOData>> GetAllProcesses(SharedInfra.FinxContext finxContext)
        {
            logger.LogDebug("Entering");

            ServiceResponse<IQueryable<ProcessModelOData>> serviceResponse = new ServiceResponse<IQueryable<ProcessModelOData>>();

            var svConfigurationContext =
                new SVConfigurationContext(finxContext, logFactory);
            var configuration = configurationFactoryDefaultImpl.GetConfiguration(svConfigurationContext);

            int Threshold = Convert.ToInt32(configuration.GetValue("ColorWarningThreshold", "30"));
            ThresholdUnits thresholdUnits;
            // This Enum.TryParse overload is case-sensitive; when parsing fails, thresholdUnits
            // receives the default value of ThresholdUnits.
            Enum.TryParse(configuration.GetValue("ColorWarningThresholdUnits", "percentage"),out thresholdUnits);
            if(thresholdUnits == ThresholdUnits.days) {
                Threshold *= 24;
                logger.LogInformation("Threshold value is: {0}", Threshold);
            }
            serviceResponse = processQueryService.GetAllProcesses(finxContext, Threshold, thresholdUnits);

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Returns the due-date threshold in hours, with its own defaults of 7 and days. Any unit
        /// other than hours, compared case-insensitively, is multiplied by 24, so the defaults give
        /// 168, while a unit of HOURS with a value of 12 gives 12.
        /// </summary>
        private int GetDueDateThreshold(FinxContext finxContext)
        {
            var svConfigurationContext =
                new SVConfigurationContext(finxContext, logFactory);
            var configuration = configurationFactoryDefaultImpl.GetConfiguration(svConfigurationContext);

            int Threshold = Convert.ToInt32(configuration.GetValue("ColorWarningThreshold", "7"));
            string thresholdUnits = configuration.GetValue("ColorWarningThresholdUnits", "days");
            if (String.Compare("hours", thresholdUnits, true) != 0)
            {
                Threshold *= 24;
                logger.LogInformation("Threshold value is: {0}", Threshold);
            }

            return Threshold;
        }


        /// <summary>
        /// Reads the threshold as GetAllProcesses does. The last query flag then depends on whether
        /// the current user holds DataItemManage on the library: false when the check succeeds,
        /// true when it does not.
        /// </summary>
        public async Task<ServiceResponse<IQueryable<ProcessModelOData>>> GetSolutionProcesses(SharedInfra.FinxContext finxContext, Guid LibraryId, Guid SoluionId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<IQueryable<ProcessModelOData>> serviceResponse = new ServiceResponse<IQueryable<ProcessModelOData>>();

            var svConfigurationContext =
                new SVConfigurationContext(finxContext, logFactory);
            var configuration = configurationFactoryDefaultImpl.GetConfiguration(svConfigurationContext);

            int theThreshold = Convert.ToInt32(configuration.GetValue("ColorWarningThreshold", "30"));
            ThresholdUnits theThresholdUnits;
            Enum.TryParse(configuration.GetValue("ColorWarningThresholdUnits", "percentage"), out theThresholdUnits);
            if (theThresholdUnits == ThresholdUnits.days)
            {
                theThreshold *= 24;
                logger.LogInformation("Threshold value is: {0}", theThreshold);
            }

            // The cast throws when the context carries no logged-in user id. If the user lookup
            // fails, the name stays empty and is still passed to the permission check.
            var userResponse = await userService.GetById((Guid)finxContext.LoggedInUserId);
            string theCurrentUserName = string.Empty;

            if (userResponse != null && userResponse.ResponseStatus == ResponseStatus.Success)
            {
                theCurrentUserName = userResponse.Result.UserName;
            }

            var hasPerm = userService.CheckPermissionOnParameter(theCurrentUserName, finxContext.LoggedInUserId, finxContext.TeamspaceId, finxContext.TenantId, 0, LibraryId.ToString(), Enum.GetName(typeof(Auth.EnumAuthorization), Auth.EnumAuthorization.DataItemManage));

            if (hasPerm.Result)
            {
                serviceResponse = processQueryService.GetSolutionProcesses(finxContext, LibraryId, SoluionId, theThreshold, theThresholdUnits, false);
            }
            else {
                serviceResponse = processQueryService.GetSolutionProcesses(finxContext, LibraryId, SoluionId, theThreshold, theThresholdUnits, true);
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }


        /// <summary>
        /// Returns four flags for a process on a data item: cancel, manage operation, abort and job
        /// edit. Cancel and manage come from the user's permission masks for the item; cancel also
        /// needs the CancelEnabled setting, default true, resolved for tenant, teamspace and
        /// solution.
        /// </summary>
        public async Task<ServiceResponse<object>> GetProcessActionsByDataItem(FinxContext finxContext, Guid libraryid, Guid solutionid, Guid DataItemId, Guid processid)
        {
            logger.LogDebug("Entering");
            ServiceResponse<object> serviceResponse = new ServiceResponse<object>();
            SVConfigurationContext svConfigurationContext = new SVConfigurationContext(finxContext, logFactory);
            var configuration = configurationFactoryDefaultImpl.GetConfiguration(svConfigurationContext);
            // Value on the nullable tenant and teamspace ids throws when the context lacks them,
            // and Convert.ToBoolean throws on a setting that is neither true nor false.
            bool cancelenabled = Convert.ToBoolean(configuration.GetValue("CancelEnabled", "true", finxContext.TenantId.Value, finxContext.TeamspaceId.Value, solutionid));

            #region Cancel

            List<long> Mask = await authorizationService.GetPermissionMasksOfDataItemByUser((Guid)finxContext.TenantId,
                (Guid)finxContext.TeamspaceId, (Guid)finxContext.LoggedInUserId, libraryid, DataItemId);

            // A single mask must carry both the Cancel and DataItemManage bits; masks are not
            // combined. Example: one mask with only Cancel and another with only DataItemManage
            // leave ActionCancel false.
            bool ActionCancel = Mask.Exists(x =>
                ((x & (long)Auth.EnumAuthorization.Cancel) == (long)Auth.EnumAuthorization.Cancel) &&
                (x & (long)Auth.EnumAuthorization.DataItemManage) == (long)(Auth.EnumAuthorization.DataItemManage)) &&
                cancelenabled;
            #endregion


            #region Manage

            // Same single-mask rule with the ManageOperation bit; the CancelEnabled setting plays
            // no part here.
            bool ActionManageOperation = Mask.Exists(x =>
                ((x & (long)Auth.EnumAuthorization.ManageOperation) == (long)Auth.EnumAuthorization.ManageOperation) &&
                (x & (long)Auth.EnumAuthorization.DataItemManage) == (long)(Auth.EnumAuthorization.DataItemManage));
            #endregion

            
            #region CanAbort
            // Result blocks the calling thread until the abort check completes.
            bool canAbort = processQueryService.CanAbortProcess(processid).Result;
            #endregion

            var canEditJob = schedulerService.CanEditJob(processid);

            var result = new
            {
                ActionCancel = ActionCancel,
                ActionManageOperation = ActionManageOperation,
                ActionAbort = canAbort,
                canEdit = canEditJob
            };
            serviceResponse.Result = result;
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Thin pass-through to the query service; unlike the methods around it, it logs no Exiting
        /// message.
        /// </summary>
        public bool GetChildProcesssExists(Guid processId)
        {
            logger.LogDebug("Entering");
            return processQueryService.GetChildProcesssExists(processId);
        }

        /// <summary>
        /// Returns the query service's assignment list for the process; the finxContext parameter
        /// shadows the field.
        /// </summary>
        public ServiceResponse<IQueryable<AssignmentViewModel>> GetAllAssignmentsByProcessId(SharedInfra.FinxContext finxContext, Guid ProcessId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<IQueryable<AssignmentViewModel>> serviceResponse = new ServiceResponse<IQueryable<AssignmentViewModel>>();

            var svConfigurationContext =
                new SVConfigurationContext(finxContext, logFactory);
            var configuration = configurationFactoryDefaultImpl.GetConfiguration(svConfigurationContext);

            int Threshold = Convert.ToInt32(configuration.GetValue("ColorWarningThreshold", "30"));
            ThresholdUnits thresholdUnits;
            Enum.TryParse(configuration.GetValue("ColorWarningThresholdUnits", "percentage"), out thresholdUnits);
            if (thresholdUnits == ThresholdUnits.days)
            {
                Threshold *= 24;
                logger.LogInformation("Threshold value is: {0}", Threshold);
            }
            serviceResponse = processQueryService.GetAllAssignmentsByProcessId(finxContext, ProcessId);

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        public ServiceResponse<IList<SwimlaneListModel>> GetAllPerformersByProcessId(Guid ProcessId)
        {

            logger.LogDebug("Entering");
            ServiceResponse<IList<SwimlaneListModel>> serviceResponse = new ServiceResponse<IList<SwimlaneListModel>>();


            serviceResponse = processQueryService.GetAllPerformersByProcessId(ProcessId);

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Reconciles a performer definition's users for a process and writes the change in one
        /// bulk call: rows of users who stay are updated, rows of dropped users are deleted, and
        /// new users get fresh rows. Any exception, including one from null user lists, yields
        /// Error with a ReassignTask_Failure error.
        /// </summary>
        public async Task<ServiceResponse<bool>> ReassignPerformer(ReassignPerformerData JsonData, Guid processId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();
            InsertUpdatePerformerData insertUpdatePerformerData = new InsertUpdatePerformerData()
            {
                addUsers = new List<WFPerformerModel>(),
                deleteUsers = new List<WFPerformerModel>(),
                updateUsers = new List<WFPerformerModel>()
            };
            try
            {

                List<Guid> oldUsers = JsonData.oldUsers;
                List<Guid> newUsers = JsonData.newUsers;
                string performerDefName = JsonData.performerDefName;
                string oldValues = string.Empty;
                // Worked example: old {A,B} and new {B,C} give intersection {B}, insert set {C}
                // and delete set {A}.
                IEnumerable<Guid> IntersectionSet = newUsers.Intersect(oldUsers);
                List<Guid> theInsertSet = newUsers.Except(IntersectionSet).ToList<Guid>();
                List<Guid> theDeleteSet = oldUsers.Except(IntersectionSet).ToList<Guid>();
                // Existing performer rows for this definition name and process; updates and
                // deletes are chosen from these rows, not from the request's lists alone.
                IEnumerable<WFPerformerModel> res = performerService.queryByPerformerNameAndKeyWithOriginalProcId(performerDefName, null, processId);
                // Every existing row whose user is in the new list is updated, including a user
                // such as C who was not listed as old but already has a row.
                IEnumerable<WFPerformerModel> updateUsers = res.Where(s => newUsers.Contains(s.UserId)).ToList();
                insertUpdatePerformerData.updateUsers.AddRange(updateUsers);
                IEnumerable<WFPerformerModel> result = res.Where(s => theDeleteSet.Contains(s.UserId)).ToList();
                insertUpdatePerformerData.deleteUsers.AddRange(result);
                // Users who already have a row are dropped from the insert set, so no second row
                // is added; in the example, if C already had a row, nothing is inserted.
                theInsertSet = theInsertSet.Except(updateUsers.Select(x => x.UserId)).ToList<Guid>();
                foreach (Guid userID in theInsertSet)
                {
                    // A user id the user service cannot resolve gives a null model and is skipped
                    // without an error; the reassignment still reports success.
                    var userResponse = await userService.GetById(userID);
                    var userModel = userResponse.Result;
                    if (userModel != null)
                    {
                        // Each new row gets a fresh Guid, and the user name fills both the third
                        // and the last constructor arguments.
                        WFPerformerModel perfModel = new WFPerformerModel(processId, performerDefName, userModel.UserName, userModel.UserId, userModel.Email, userModel.DisplayName, userModel.UserName)
                        {
                            ID = Guid.NewGuid()
                        };
                        insertUpdatePerformerData.addUsers.Add(perfModel);
                    }
                }

                // Adds, updates and deletes go in one call; the method's result is true only if
                // this call returns without throwing.
                performerService.BulkInsertOrUpdate(insertUpdatePerformerData);

                serviceResponse.Result = true;
                serviceResponse.ResponseStatus = ResponseStatus.Success;
            }
            catch (Exception ex)
            {
                logger.LogError("Exception thrown: {0}", ex);
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.Result = false;
                serviceResponse.AddError("ReassignTask_Failure", ex.Message);
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Serializes performers as a JSON array of name and userId pairs, for example
        /// [{"name":"X","userId":"..."}], with userId taken from the projection's ID.
        /// </summary>
        private string GetAuditPerformerValues(List<MelriTro.DAL.WFPerformerProjection> Performer)
        {
            var result = Performer.Select(per => new { name = per.Name, userId = per.ID });
            return JsonConvert.SerializeObject(result);
        }


        /// <summary>
        /// Starts a process for a form item using the injected context, not a parameter. A blank
        /// item title falls back to SVUtility.GetDefaultFormName applied to the definition name.
        /// The final argument to StartProcess is true when no participants result, so an absent
        /// value and an empty array behave alike.
        /// </summary>
        public async Task StartFormProcess(FormProcessStartModel formProcessStartModel)
        {
            var processDefinition = await _procDefService.GetProcDef(formProcessStartModel.ProcDefId);
            var itemTitle = string.IsNullOrWhiteSpace(formProcessStartModel.ItemTitle) ? SVUtility.GetDefaultFormName(processDefinition.Name) : formProcessStartModel.ItemTitle;
            var processContext = new StartProcessContext()
            {
                ProcessDefinition = processDefinition,
                TeamspaceGuid = finxContext.TeamspaceId.Value,
                ReferenceId = formProcessStartModel.ListId,
                ItemId = formProcessStartModel.ItemId,
                CurrentUserId = finxContext.LoggedInUserId.Value,
                TenantId = finxContext.TenantId.Value,
                ProcessDataItemType = ProcessDataItemType.FormSolution,
                ProcessName = itemTitle,
                ParentProcessId = Guid.Empty,
                WFSwimlaneParams = new Dictionary<string, string>(),
                TaskItemTitle = itemTitle,
                SolutionLibraryId = formProcessStartModel.SolutionLibraryId,
                Comments = formProcessStartModel.Comments
            };

            List<WFPerformerModel> participants = null;

            // A ParticipantsInfo that is not a JArray, such as a JSON object, is ignored and
            // treated like no participants.
            if (formProcessStartModel.ParticipantsInfo != null && formProcessStartModel.ParticipantsInfo is JArray)
            {
                participants = new List<WFPerformerModel>();
                participants.AddRange(formProcessStartModel.ParticipantsInfo.ToObject<WFPerformerModel[]>());
            }
            await processHandler.StartProcess(processContext, participants, participants == null || participants.Count == 0);
        }

        /// <summary>
        /// Generate JSON object for ODATA Get process API
        /// </summary>
        /// <param name="httpRequestMessage"></param>
        /// <param name="LibraryId"></param>
        /// <param name="SolutionId"></param>
        /// <returns></returns>
        public async Task<ServiceResponse<JObject>> GetLibrarayProcessesExtendedAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId,
            System.Net.Http.HttpRequestMessage httpRequestMessage)
        {
            // Users with DataItemManage on the library are served from the _withoutPermission
            // view, where GetSolutionProcessesExtendedAsync also drops the UserId filter so every
            // row of the solution is returned. Other users get the _DataItemPermission view
            // filtered to their own user id. Thresholds are read as in GetAllProcesses.
            logger.LogDebug("Entering");
            ServiceResponse<JObject> serviceResponse = new ServiceResponse<JObject>();
            var userResponse = await userService.GetById((Guid)finxContext.LoggedInUserId);
            string theCurrentUserName = string.Empty;
            var svConfigurationContext =
                new SVConfigurationContext(finxContext, logFactory);
            var configuration = configurationFactoryDefaultImpl.GetConfiguration(svConfigurationContext);

            int theThreshold = Convert.ToInt32(configuration.GetValue("ColorWarningThreshold", "30"));
            ThresholdUnits theThresholdUnits;
            Enum.TryParse(configuration.GetValue("ColorWarningThresholdUnits", "percentage"), out theThresholdUnits);
            if (theThresholdUnits == ThresholdUnits.days)
            {
                theThreshold *= 24;
                logger.LogInformation("Threshold value is: {0}", theThreshold);
            }
            string ViewName = "ProcessDetailsViewExtend_withoutPermission";

            if (userResponse != null && userResponse.ResponseStatus == ResponseStatus.Success)
            {
                theCurrentUserName = userResponse.Result.UserName;
            }

            var hasPerm = userService.CheckPermissionOnParameter(theCurrentUserName, finxContext.LoggedInUserId, finxContext.TeamspaceId, finxContext.TenantId, 0, LibraryId.ToString(), Enum.GetName(typeof(Auth.EnumAuthorization), Auth.EnumAuthorization.DataItemManage));

            if (hasPerm.Result)
            {
                serviceResponse = await GetSolutionProcessesExtendedAsync(finxContext, LibraryId, SolutionId, httpRequestMessage, ViewName, theThreshold, theThresholdUnits);
            }
            else
            {
                ViewName = "ProcessDetailsViewExtend_DataItemPermission";
                serviceResponse = await GetSolutionProcessesExtendedAsync(finxContext, LibraryId, SolutionId, httpRequestMessage, ViewName, theThreshold, theThresholdUnits);
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Get Process List
        /// </summary>
        /// <param name="finxContext"></param>
        /// <param name="LibraryId"></param>
        /// <param name="SolutionId"></param>
        /// <returns></returns>
        private async Task<ServiceResponse<JObject>> GetSolutionProcessesExtendedAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, System.Net.Http.HttpRequestMessage httpRequestMessage, string ViewName, int Threshold, ThresholdUnits thresholdUnits)
        {
            // Builds and runs the OData listing. A runtime entity type is made from promoted
            // properties and ProcessModelOData, mapped to ViewName and filtered by
            // CreateDefaultQuery and the request's options. The resulting SQL is rewritten by
            // ManipulateQuery and run as raw SQL. The output is a JObject with @odata.context,
            // value and, when requested, @odata.count.
            logger.LogDebug("Entering");
            ServiceResponse<JObject> serviceResponse = new ServiceResponse<JObject>();
            var assignmentProperties = new Dictionary<string, Type>();
            Dictionary<string, PropertyCustomAttributeBuilderInfo> CustomAttributeset = null;
            

            ////Getting the existing scripts for solution.
            var scriptFile = await fileInfoScriptRepository.Get(
                        x => x.TenantId == finxContext.TenantId &&
                             x.TeamspaceId == finxContext.TeamspaceId &&
                             x.ScriptId == SolutionId &&
                             x.IsLatest == true)
                .Select(
                        x => new
                        {
                            PropertyPromotionMetadata = x.PropertyPromotionMetadata,
                            RowVersion = x.RowVersion
                        }
                        )
                    .SingleOrDefaultAsync();

            // Only the latest script row of the solution in the current tenant and teamspace is
            // read, and SingleOrDefaultAsync throws if more than one such row exists. Without a
            // row the call ends with Failure and ScriptFile_NOT_FOUND.
            if (scriptFile == null)
            {
                logger.LogError("Script File not found: {0}", SolutionId);
                serviceResponse.ResponseStatus = ResponseStatus.Failure;
                serviceResponse.AddError("ScriptFile_NOT_FOUND", "Script File does not exists");
                return serviceResponse;
            }

            // Builds a name part from the row version bytes written as decimal numbers and joined:
            // bytes 0,0,0,0,0,0,7,210 give 0000007210. The string starts null, which string
            // concatenation treats as empty.
            string rowVersion = null;
            var dataFileData = scriptFile.RowVersion;
            foreach (var @byte in dataFileData)
            {
                rowVersion += @byte;
            }

            // The type and entity set name joins the solution id without hyphens and that row
            // version string, so each change of the script row gives a new name.
            var modelName = string.Concat("DataFileView_", SolutionId.ToString().Replace("-", ""), rowVersion);
            var propPromotionMetadata = scriptFile.PropertyPromotionMetadata;
            JArray properties = null;
            string withclause = string.Empty;
            // Promoted-property metadata is a JSON array; an empty or null string leaves
            // properties null, which skips the promoted columns and the OPENJSON join.
            if (!string.IsNullOrEmpty(propPromotionMetadata))
            {
                properties = JArray.Parse(propPromotionMetadata);
            }
            if (properties != null && properties.Count() > 0)
            {
                // Each entry needs displayContent; entries shown on the report also need dataType,
                // RuntimeId and value. An absent key or a non-value token throws, and nothing in
                // this method catches it.
                foreach (JToken token in properties)
                {
                    var displayOnReport = ((JValue)token["displayContent"]).Value.ToString();
                    if (string.Equals(displayOnReport, "True", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // dataType is the integer of a ComposerDataType member; its name picks
                        // both the CLR property type and the SQL type of the OPENJSON column.
                        int dataType = int.Parse(((JValue)token["dataType"]).Value.ToString());
                        string tempType = ((MelriTro.SharedInfra.Enums.ComposerDataType)dataType).ToString();
                        // Dictionary.Add throws on a repeated RuntimeId here, and later on a
                        // RuntimeId equal to a ProcessModelOData property name.
                        assignmentProperties.Add(((JValue)token["RuntimeId"]).Value.ToString(), MelriTro.SharedInfra.CommonFunctions.CommonFunctions.TypeNameTOSystemType(tempType));
                        // A decimal uses the maximum SQL Server precision, with scale 2, so row
                        // values of any length fit. Values of length 1 fall back to the plain type.
                        var size = ((JValue)token["value"]).Value.ToString().Length;
                        if (string.Equals(tempType, "decimal", StringComparison.InvariantCultureIgnoreCase) && size > 1)
                        {
                            withclause = withclause + " " + QuoteIdentifier(((JValue)token["RuntimeId"]).Value.ToString()) + " " + CommonFunctions.SystemTypeToDbType(tempType) + "(38,2),";
                        }
                        else
                            withclause = withclause + " " + QuoteIdentifier(((JValue)token["RuntimeId"]).Value.ToString()) + " " + CommonFunctions.SystemTypeToDbType(tempType) + ",";

                    }
                }
                // Example: displayed properties A1 and B2 give " [A1] <type1>, [B2] <type2>" once
                // the trailing comma is trimmed; this string is the column list of the OPENJSON
                // WITH clause.
                withclause = withclause.TrimEnd(',');
            }
            // Marks the FileId property with [Key]; EF needs an entity key to map the type to the
            // view, and the OData convention builder needs one for the entity set.
            PropertyCustomAttributeBuilderInfo propertyCustomAttributeBuilderInfo = new PropertyCustomAttributeBuilderInfo(typeof(KeyAttribute));
            propertyCustomAttributeBuilderInfo.AttributeConstructorInfo = typeof(KeyAttribute).GetConstructor(new Type[0]);
            propertyCustomAttributeBuilderInfo.ConstructorParameters = new object[] { };
            propertyCustomAttributeBuilderInfo.Properties = new System.Reflection.PropertyInfo[] { };
            propertyCustomAttributeBuilderInfo.PropertyValues = new object[] { };
            List<Dictionary<string, PropertyCustomAttributeBuilderInfo>> LCustomAttributeset = new List<Dictionary<string, PropertyCustomAttributeBuilderInfo>>();
                CustomAttributeset = new Dictionary<string, PropertyCustomAttributeBuilderInfo>();
                CustomAttributeset.Add("FileId", propertyCustomAttributeBuilderInfo);
            

            // ProcessModelOData's properties are added after the promoted ones, so the runtime
            // type carries both; a name clash throws here.
            foreach (var p in typeof(SharedInfra.Models.ProcessModelOData).GetProperties())
            {
                assignmentProperties.Add(p.Name, p.PropertyType);
            }
            // For the unrestricted view UserId is removed from the type, and the flag keeps
            // CreateDefaultQuery from filtering on a property the type no longer has.
            bool excludeUserId = false;
            if (ViewName == "ProcessDetailsViewExtend_withoutPermission")
            {
                assignmentProperties.Remove("UserId");
                excludeUserId = true;
            }
            LCustomAttributeset.Add(CustomAttributeset);

            Type dynamicType = SharedInfra.DynamicTypeBuilder.Instance.BuildType(modelName, assignmentProperties, LCustomAttributeset, false);

            // A one-entity EDM model lets ODataQueryOptions parse the request's $filter, $orderby,
            // $top, $skip and $count against the runtime type.
            Microsoft.AspNet.OData.Builder.ODataConventionModelBuilder builder = new Microsoft.AspNet.OData.Builder.ODataConventionModelBuilder();
            var entity = builder.AddEntityType(dynamicType);
            builder.AddEntitySet(modelName, entity);
            var model = builder.GetEdmModel();
            var queryContext = new Microsoft.AspNet.OData.ODataQueryContext(model, dynamicType, new Microsoft.AspNet.OData.Routing.ODataPath());
            var queryOptions = new Microsoft.AspNet.OData.Query.ODataQueryOptions(queryContext, httpRequestMessage);
            // Entity<T> and ToTable are generic and T is known only at run time, so reflection
            // maps the runtime type onto the view named ViewName.
            System.Data.Entity.DbModelBuilder modelBuilder = new System.Data.Entity.DbModelBuilder(System.Data.Entity.DbModelBuilderVersion.Latest);
            var method = modelBuilder.GetType().GetMethod("Entity").MakeGenericMethod(dynamicType);
            var uCase = method.Invoke(modelBuilder, new object[] { });
            uCase.GetType().GetMethod("ToTable", new[] { typeof(string) }).Invoke(uCase, new object[] { ViewName });

            // A context built from this model exposes the runtime type as a set; the same context
            // later runs the raw SQL.
            System.Data.Entity.DbContext dbcontext = fileInfoDataFileRepository.CreateNewDBContext(modelBuilder);
            IQueryable dyn = dbcontext.Set(dynamicType);

            // The tenant, teamspace, solution, library and optional user filter is applied before
            // the request's options, so client filters can only narrow it.
            var processQuery = CreateDefaultQuery(finxContext, LibraryId, SolutionId, dyn, excludeUserId);
            dyn = dyn.Provider.CreateQuery(processQuery);
            // ApplyTo must still return an EF DbQuery for this cast; its Sql property is the
            // generated SQL text with parameter placeholders.
            var outputLoop = queryOptions.ApplyTo(dyn);
            var dbQuery = (System.Data.Entity.Infrastructure.DbQuery)outputLoop;
            string query = dbQuery.Sql;
            // The values for those placeholders sit behind the non-public EF fields _internalQuery
            // and then _objectQuery; if either name is not found, FirstOrDefault yields null and
            // the next GetValue throws.
            var qry = dbQuery.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(f => f.Name.Equals("_internalQuery")).FirstOrDefault();
            var qry1 = qry.GetValue(dbQuery);
            var field = qry1.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(f => f.Name.Equals("_objectQuery")).FirstOrDefault();
            var oq1 = field.GetValue(qry1) as System.Data.Entity.Core.Objects.ObjectQuery;

                var sqlQuery = query;
                // When the metadata holds no properties, the generated SQL runs unchanged and
                // ManipulateQuery's rewrites are not applied on this path.
                if (properties != null && properties.Count() > 0)
                {
                    sqlQuery = ManipulateQuery(properties, withclause, ViewName, query, Threshold, thresholdUnits);
                }
                // Database.SqlQuery takes raw SQL, so each EF parameter is copied into a
                // SqlParameter with the same name and value.
                var searchparam = new List<System.Data.SqlClient.SqlParameter>();
                foreach (var param in oq1.Parameters)
                {
                    searchparam.Add(new System.Data.SqlClient.SqlParameter(param.Name, param.Value));
                }
                // Result blocks until the rows are read; they are materialized as the query's
                // element type, then serialized and parsed back into a JArray for the output.
                var list = dbcontext.Database.SqlQuery(outputLoop.ElementType, sqlQuery, searchparam.ToArray()).ToListAsync().Result;
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(list);
            
            JArray jarray = JArray.Parse(json);

            JObject output = new JObject();
            // @odata.context is the request URI itself.
            output.Add("@odata.context", httpRequestMessage.RequestUri);



            // Count is set only when the request asks for $count. The flags in this ApplyTo
            // overload name options to ignore, so ordering and paging are left out and the count
            // covers every row matching the filters, not just the page. This path always runs
            // ManipulateQuery, which accepts null properties.
            if (queryOptions.Count != null)
            {
                var result = queryOptions.ApplyTo(dyn, Microsoft.AspNet.OData.Query.AllowedQueryOptions.OrderBy | Microsoft.AspNet.OData.Query.AllowedQueryOptions.Top | Microsoft.AspNet.OData.Query.AllowedQueryOptions.Skip);
                var dbQuery1 = (System.Data.Entity.Infrastructure.DbQuery)result;
                string query1 = dbQuery1.Sql;
                var internalQueryField = dbQuery1.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(f => f.Name.Equals("_internalQuery")).FirstOrDefault();
                var internalQuery = internalQueryField.GetValue(dbQuery1);
                var objectQueryField = internalQuery.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(f => f.Name.Equals("_objectQuery")).FirstOrDefault();
                var objectQuery = objectQueryField.GetValue(internalQuery) as System.Data.Entity.Core.Objects.ObjectQuery;

                    string rawQuery = ManipulateQuery(properties, withclause, ViewName, query1, Threshold, thresholdUnits);
                    // The text between the first SELECT and the first FROM [ is replaced with
                    // Count(1): SELECT [Extent1].[A], [Extent1].[B] FROM [dbo]... becomes SELECT
                    // Count(1) FROM [dbo].... Replace substitutes every occurrence of that text,
                    // not only the first.
                    string sQuery = rawQuery.Replace(rawQuery.Substring(rawQuery.IndexOf("SELECT") + 6, rawQuery.IndexOf("FROM [") - (rawQuery.IndexOf("SELECT") + 6)), " Count(1) ");
                    var countParameters = new List<System.Data.SqlClient.SqlParameter>();
                    foreach (var param in objectQuery.Parameters)
                    {
                        countParameters.Add(new System.Data.SqlClient.SqlParameter(param.Name, param.Value));
                    }
                    var countResult = dbcontext.Database.SqlQuery(typeof(int), sQuery, countParameters.ToArray()).ToListAsync().Result;
                
                // An empty count result gives FirstOrDefault null, which Convert.ToInt64 turns
                // into 0.
                output.Add("@odata.count", Convert.ToInt64(System.Linq.Enumerable.FirstOrDefault(countResult)));
            }
            output.Add("value", jarray);
            
            serviceResponse.ResponseStatus = ResponseStatus.Success;
            serviceResponse.Result = output;
            logger.LogDebug("Exiting");
            return serviceResponse;

        }

        /// <summary>
        /// Manipulate the query for property promotion
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="withclause"></param>
        /// <param name="DataFileViewName"></param>
        /// <param name="applyqueryOpts"></param>
        /// <returns></returns>
        private static string ManipulateQuery(JArray properties, string withclause, string DataFileViewName, string applyqueryOpts, int Threshold, ThresholdUnits thresholdUnits)
        {
            // Reads the alias EF gave the view from the pattern [View] AS [alias]. Example:
            // [ProcessDetailsViewExtend_DataItemPermission] AS [Extent1] WHERE yields [Extent1],
            // taken from just after AS up to and including the closing bracket. The SQL must
            // contain that pattern or the offsets are wrong.
            var alasName = applyqueryOpts.Substring(applyqueryOpts.IndexOf("[" + DataFileViewName + "] AS ") + ("[" + DataFileViewName + "] AS").Length + 1,
                applyqueryOpts.Substring(applyqueryOpts.IndexOf("[" + DataFileViewName + "] AS") + ("[" + DataFileViewName + "] AS").Length).IndexOf(']'));

            var SelectCaluse = applyqueryOpts;
            // Percentage rule: remaining hours as a share of the creation-to-due span, times 100,
            // is compared with Threshold. Example: a 100-hour span with 20 hours left gives 20,
            // below a threshold of 30, so the row is flagged.
            var thresholdCompQuery = "((CAST(DATEDIFF(hour, SysUtcDateTime(), " + alasName + ".[DueDate])AS real) / CAST(DATEDIFF(hour, " + alasName + ".[CreationDate], " + alasName + ".[DueDate])AS real)) * 100) < " + Threshold.ToString() + ") ";
            // Any other unit compares remaining hours directly; callers pass days already
            // multiplied by 24, so 2 days is 48 and a process due in 30 hours is flagged.
            if (thresholdUnits != ThresholdUnits.percentage)
            {
                thresholdCompQuery = "(DATEDIFF(hour, SysUtcDateTime(), " + alasName + ".[DueDate])) < " + Threshold.ToString() + ") ";
            }
            // ProcessDueStatus becomes 1 once DueDate has passed, 2 when the threshold rule holds,
            // otherwise 0; the overdue test comes first, so an overdue row is never 2.
            SelectCaluse = SelectCaluse.Replace(alasName + ".[ProcessDueStatus]", " CASE WHEN((DATEDIFF(second, SysUtcDateTime(), " + alasName + ".[DueDate])) < 0) THEN cast(1 as tinyint) WHEN (" + thresholdCompQuery + " THEN cast(2 as tinyint) ELSE cast(0 as tinyint) END");
            // ProcessTime becomes the seconds from CreationDate to CompletionDate, or to the
            // current time while CompletionDate is null.
            SelectCaluse = SelectCaluse.Replace(alasName + ".[ProcessTime]", "DATEDIFF(second, " + alasName + ".[CreationDate], CASE WHEN(" + alasName + ".[CompletionDate] IS NULL) THEN SysUtcDateTime() ELSE" + alasName + ".[CompletionDate] END)");

            // HasExternalFile becomes 1 when ExternalFileName is not null, else 0.
            SelectCaluse = SelectCaluse.Replace(alasName + ".[HasExternalFile]", "CASE WHEN(" + alasName + ".[ExternalFileName] IS NOT NULL) THEN cast(1 as bit) ELSE cast(0 as bit) END");
            // Joins the promoted JSON values of each row as the [Prop] source, using the typed
            // column list built by the caller. The alias is matched in upper case ("AS") and
            // rewritten in lower case, so this replacement does not match a second time. With an
            // empty column list no join is added.
            var query = string.IsNullOrWhiteSpace(withclause) ? SelectCaluse : SelectCaluse.Replace("[" + DataFileViewName + "] AS " + alasName, "[" + DataFileViewName + "] as " + alasName + " OUTER APPLY OPENJSON(PropPromotionValues) WITH(" + withclause + ") as [Prop]");
            if (properties != null && properties.Count() > 0)
            {
                // Alias-qualified promoted columns, wherever they appear in select, where or order
                // by, are redirected to the OPENJSON row: [Extent1].[A1] becomes [Prop].[A1], so
                // client filters on promoted fields read the JSON values.
                foreach (JToken token in properties)
                {
                    var runtimeColumn = QuoteIdentifier(((JValue)token["RuntimeId"]).Value.ToString());
                    query = query.Replace(alasName + "." + runtimeColumn, "[Prop]." + runtimeColumn);
                }
            }

            return query;

        }

        /// <summary>
        /// Brackets a name in SQL Server style, doubling each closing bracket: a]b becomes [a]]b].
        /// The same quoting builds the WITH list and matches columns in the generated SQL, so the
        /// two agree.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Create default query for user and its team space based on permission given
        /// </summary>
        /// <param name="finxContext"></param>
        /// <param name="LibraryId"></param>
        /// <param name="SolutionId"></param>
        /// <param name="dbset"></param>
        /// <param name="excludeUserId"> indicates whether to exclude userid from quering the data</param>
        /// <returns></returns>
        private static System.Linq.Expressions.MethodCallExpression CreateDefaultQuery(FinxContext finxContext, Guid LibraryId, Guid SolutionId, IQueryable dbset, bool excludeUserId)
        {
            // Builds s => s.TenantId == tenant & s.TeamspaceId == teamspace &
            // s.SolutionId_LibraryId == SolutionId & s.LibraryId == LibraryId, plus & s.UserId ==
            // current user unless excluded, and wraps it in a Queryable.Where call on the set's
            // expression. Each named property must exist on the runtime type with a type matching
            // its constant, or Expression.Property or Expression.Equal throws.
            System.Linq.Expressions.ParameterExpression param = System.Linq.Expressions.Expression.Parameter(dbset.ElementType, "s");
            System.Linq.Expressions.Expression prop1 = System.Linq.Expressions.Expression.Property(param, "TenantId");

            ////need a new constant everytime so that we do not get filter cache entries.
            System.Linq.Expressions.ConstantExpression constant1 = System.Linq.Expressions.Expression.Constant(finxContext.TenantId);
            System.Linq.Expressions.Expression equalExpression1 = System.Linq.Expressions.Expression.Equal(prop1, constant1);
            System.Linq.Expressions.Expression prop2 = System.Linq.Expressions.Expression.Property(param, "TeamspaceId");
            System.Linq.Expressions.ConstantExpression constant2 = System.Linq.Expressions.Expression.Constant(finxContext.TeamspaceId);
            System.Linq.Expressions.Expression equalExpression2 = System.Linq.Expressions.Expression.Equal(prop2, constant2);

            System.Linq.Expressions.Expression prop3 = System.Linq.Expressions.Expression.Property(param, "SolutionId_LibraryId");
            System.Linq.Expressions.ConstantExpression constant3 = System.Linq.Expressions.Expression.Constant(SolutionId);

            System.Linq.Expressions.Expression equalExpression3 = System.Linq.Expressions.Expression.Equal(prop3, constant3);
            System.Linq.Expressions.Expression prop4 = System.Linq.Expressions.Expression.Property(param, "LibraryId");
            System.Linq.Expressions.ConstantExpression constant4 = System.Linq.Expressions.Expression.Constant(LibraryId);
            System.Linq.Expressions.Expression equalExpression4 = System.Linq.Expressions.Expression.Equal(prop4, constant4);

            System.Linq.Expressions.Expression prop5;
            System.Linq.Expressions.ConstantExpression constant5;
            System.Linq.Expressions.Expression equalExpression5 = null;
            if (!excludeUserId)
            {
                prop5 = System.Linq.Expressions.Expression.Property(param, "UserId");
                constant5 = System.Linq.Expressions.Expression.Constant(finxContext.LoggedInUserId);
                equalExpression5 = System.Linq.Expressions.Expression.Equal(prop5, constant5);
            }
            // Expression.And is the non-short-circuit and; on these boolean comparisons it yields
            // the same truth value as a conditional and.
            System.Linq.Expressions.Expression andExpression = System.Linq.Expressions.Expression.And((System.Linq.Expressions.Expression.And(equalExpression1, equalExpression2)),
                    (System.Linq.Expressions.Expression.And(equalExpression3, equalExpression4)));
            if (equalExpression5 != null)
            {
                andExpression = System.Linq.Expressions.Expression.And(andExpression, equalExpression5);
            }

            System.Linq.Expressions.LambdaExpression lambda = System.Linq.Expressions.Expression.Lambda(andExpression,
                new System.Linq.Expressions.ParameterExpression[] { param });

            // Only the call expression is returned; the caller turns it into a query with the
            // set's provider.
            return System.Linq.Expressions.Expression.Call(typeof(System.Linq.Queryable), "Where",
                    new Type[] { dbset.ElementType }, dbset.Expression, lambda);
        }

        /// <summary>
        /// Uses the injected context, not a parameter, for the threshold and for two
        /// solution-scoped switches: IncludeImplicitlyCompletedHistoryItems, default true, and
        /// SortProcessHistoryByCompletionDate, default false. solutionId only selects which
        /// configuration applies; Id is the process passed to the query service.
        /// </summary>
        public ServiceResponse<List<ProcessHistoryModel>> GetProcessHistoryByProcessId(Guid solutionId, Guid Id,
            bool IncludeChild, Guid ParentAssignmentId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<List<ProcessHistoryModel>> serviceResponse = new ServiceResponse<List<ProcessHistoryModel>>();

            // get the threshold setting
            var svConfigurationContext =
                new SVConfigurationContext(finxContext, logFactory);
            var configuration = configurationFactoryDefaultImpl.GetConfiguration(svConfigurationContext);

            int Threshold = Convert.ToInt32(configuration.GetValue("ColorWarningThreshold", "30"));
            ThresholdUnits thresholdUnits;
            Enum.TryParse(configuration.GetValue("ColorWarningThresholdUnits", "percentage"), out thresholdUnits);
            if (thresholdUnits == ThresholdUnits.days)
            {
                Threshold *= 24;
                logger.LogInformation("Threshold value is: {0}", Threshold);
            }
            bool theimpItems = Convert.ToBoolean(configuration.GetValue("IncludeImplicitlyCompletedHistoryItems", "true", finxContext.TenantId.Value, finxContext.TeamspaceId.Value, solutionId));
            bool theSortByCompletionDate = Convert.ToBoolean(configuration.GetValue("SortProcessHistoryByCompletionDate", "false", finxContext.TenantId.Value, finxContext.TeamspaceId.Value, solutionId));
            serviceResponse = processQueryService.GetProcessHistoryByProcessId(Id, IncludeChild, Threshold, thresholdUnits, theimpItems, theSortByCompletionDate, ParentAssignmentId);

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// From a system app the search spans every teamspace GetTeamspaces returns; from any other
        /// teamspace it covers only the current one.
        /// </summary>
        public ServiceResponse<IQueryable<AssignmentViewModel>> GetAllUserAssignmentForBulkReassignment(SharedInfra.FinxContext finxContext, Guid UserId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<IQueryable<AssignmentViewModel>> serviceResponse = new ServiceResponse<IQueryable<AssignmentViewModel>>();

            bool isSystemApp = teamSpaceService.IsSystemApp((Guid)finxContext.TeamspaceId, (Guid)finxContext.TenantId);
            if (isSystemApp)
            {
                var teamspacesResponse = teamSpaceService.GetTeamspaces();
                List<SharedInfra.Models.TeamSpaceModel> teamspaces = new List<SharedInfra.Models.TeamSpaceModel>();
                teamspaces = teamspacesResponse.Result.ToList();
                List<Guid> teamspaceIds = new List<Guid>();
                teamspaceIds = teamspaces.Select(x => x.TeamspaceId).ToList();

                serviceResponse = processQueryService.GetAllUserAssignmentForBulkReassignment(finxContext, UserId, teamspaceIds);

            }
            else
            {
                List<Guid> teamspaceIds = new List<Guid>();
                teamspaceIds.Add((Guid)finxContext.TeamspaceId);

                serviceResponse = processQueryService.GetAllUserAssignmentForBulkReassignment(finxContext, UserId, teamspaceIds);

            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Same teamspace scoping as GetAllUserAssignmentForBulkReassignment, applied to running
        /// processes instead of assignments.
        /// </summary>
        public ServiceResponse<IQueryable<BulkReassignmentProcessModel>> GetAllRunningProcessOfUserForBulkReassignment(SharedInfra.FinxContext finxContext, Guid UserId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<IQueryable<BulkReassignmentProcessModel>> serviceResponse = new ServiceResponse<IQueryable<BulkReassignmentProcessModel>>();

            bool isSystemApp = teamSpaceService.IsSystemApp((Guid)finxContext.TeamspaceId, (Guid)finxContext.TenantId);
            if (isSystemApp)
            {
                var teamspacesResponse = teamSpaceService.GetTeamspaces();
                List<SharedInfra.Models.TeamSpaceModel> teamspaces = new List<SharedInfra.Models.TeamSpaceModel>();
                teamspaces = teamspacesResponse.Result.ToList();
                List<Guid> teamspaceIds = new List<Guid>();
                teamspaceIds = teamspaces.Select(x => x.TeamspaceId).ToList();
                serviceResponse = processQueryService.GetAllRunningProcessOfUserForBulkReassignment(finxContext, UserId, teamspaceIds);
            }
            else
            {
                List<Guid> teamspaceIds = new List<Guid>();
                teamspaceIds.Add((Guid)finxContext.TeamspaceId);
                serviceResponse = processQueryService.GetAllRunningProcessOfUserForBulkReassignment(finxContext, UserId, teamspaceIds);
            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Pass-through; status, result and errors all come from the handler.
        /// </summary>
        public async Task<ServiceResponse<bool>> BulkReassignmentAsync(FinxContext finxContext, BulkReassingmentModel JsonData)
        {
            return await processHandler.BulkReassignmentAsync(finxContext, JsonData);
        }

        /// <summary>
        /// The caller names the teamspace here, so no system-app check is made and only that
        /// teamspace is searched.
        /// </summary>
        public ServiceResponse<IQueryable<AssignmentViewModel>> GetAllUserOperationsAssignmentForBulkReassignment(SharedInfra.FinxContext finxContext, Guid UserId, Guid TeamSpaceId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<IQueryable<AssignmentViewModel>> serviceResponse = new ServiceResponse<IQueryable<AssignmentViewModel>>();

            List<Guid> teamspaceIds = new List<Guid>();
            teamspaceIds.Add((Guid)TeamSpaceId);

            serviceResponse = processQueryService.GetAllUserAssignmentForBulkReassignment(finxContext, UserId, teamspaceIds);
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        public ServiceResponse<IQueryable<BulkReassignmentProcessModel>> GetAllRunningOperationsProcessOfUserForBulkReassignment(SharedInfra.FinxContext finxContext, Guid UserId, Guid TeamSpaceId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<IQueryable<BulkReassignmentProcessModel>> serviceResponse = new ServiceResponse<IQueryable<BulkReassignmentProcessModel>>();

            List<Guid> teamspaceIds = new List<Guid>();
            teamspaceIds.Add((Guid)TeamSpaceId);
            serviceResponse = processQueryService.GetAllRunningProcessOfUserForBulkReassignment(finxContext, UserId, teamspaceIds);

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// ForceCompleteWithApprove, ForceCompleteWithCancel and Abort first set the process
        /// sub-status to System, then ask the integration server to abort with the action's numeric
        /// value; TerminateAndRestart skips the sub-status step. Other actions fail with
        /// Invalid_Data. Without an Action key the response returns as constructed.
        /// </summary>
        public async Task<ServiceResponse<bool>> Abort(JObject JsonData, Guid processid)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = new ServiceResponse<bool>();

            try
            {
                string Note = "";
                if (JsonData.ContainsKey("Action"))
                {
                    ProcessAction action =
                        (ProcessAction)Enum.Parse(typeof(ProcessAction), JsonData["Action"].ToString());
                    if (JsonData.ContainsKey("Comment"))
                    {
                        Note = JsonData["Comment"].ToString();
                    }
                    if (action == ProcessAction.ForceCompleteWithApprove || action == ProcessAction.ForceCompleteWithCancel || action == ProcessAction.Abort)
                    {
                        var processres = await processHandler.UpdateProcessSubStatus(processid, WFProcessSubState.System);
                        serviceResponse = processres;

                        // This response replaces the sub-status response, so only the integration
                        // server's outcome reaches the caller.
                        var response = await integrationServerService.AbortTask(processid, Note, (byte)action);
                        serviceResponse = response;
                    }
                    else if (action == ProcessAction.TerminateAndRestart)
                    {
                        var response = await integrationServerService.AbortTask(processid, Note, (byte)action);
                        serviceResponse = response;
                    }
                    else
                    {
                        serviceResponse.AddError("Invalid_Data", string.Format("Invalid Action {0}", action));
                        serviceResponse.ResponseStatus = ResponseStatus.Failure;
                        logger.LogWarning("Data doesnot contain key for Action");
                        serviceResponse.Result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Exception thrown: {0}", ex);
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.Result = false;
                serviceResponse.Errors.Add(new ErrorModel() { Message = ex.Message });
            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Uses GetDueDateThreshold, so the default is 168 hours, and scopes teamspaces as the
        /// bulk-reassignment lookups do. Only Result is set; the response status stays as
        /// constructed.
        /// </summary>
        public ServiceResponse<IQueryable<ProcessDueDateCountModel>> GetProcessWithDueDates(SharedInfra.FinxContext finxContext)
        {
            logger.LogDebug("Entering");

            ServiceResponse<IQueryable<ProcessDueDateCountModel>> serviceResponse = new ServiceResponse<IQueryable<ProcessDueDateCountModel>>();

            var Threshold = GetDueDateThreshold(finxContext);
            bool isSystemApp = teamSpaceService.IsSystemApp((Guid)finxContext.TeamspaceId, (Guid)finxContext.TenantId);
            if (isSystemApp)
            {
                var teamspacesResponse = teamSpaceService.GetTeamspaces();
                List<SharedInfra.Models.TeamSpaceModel> teamspaces = new List<SharedInfra.Models.TeamSpaceModel>();
                teamspaces = teamspacesResponse.Result.ToList();
                List<Guid> teamspaceIds = new List<Guid>();
                teamspaceIds = teamspaces.Select(x => x.TeamspaceId).ToList();

                serviceResponse.Result = processService.GetProcessWithDueDates(finxContext, Threshold, teamspaceIds);

            }
            else
            {
                List<Guid> teamspaceIds = new List<Guid>();
                teamspaceIds.Add((Guid)finxContext.TeamspaceId);

                serviceResponse.Result = processService.GetProcessWithDueDates(finxContext, Threshold, teamspaceIds);
            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// The threshold comes from GetDueDateThreshold on the injected context, while the
        /// teamspace to search is the teamSpaceId argument; no unit is passed, and that threshold
        /// is always in hours.
        /// </summary>
        public ServiceResponse<IQueryable<ProcessModelOData>> getallprocessesForSolutionForSite(Guid solutionId, Guid LibraryId, Guid teamSpaceId)
        {
            logger.LogDebug("Entering");

            ServiceResponse<IQueryable<ProcessModelOData>> serviceResponse = new ServiceResponse<IQueryable<ProcessModelOData>>();

            var Threshold = GetDueDateThreshold(finxContext);
            serviceResponse = processQueryService.GetSolutionProcessesForSite(finxContext, teamSpaceId, LibraryId, solutionId, Threshold);

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Returns a null Result when the repository finds nothing. Route is a comma-separated list
        /// of integer tags; an empty or non-numeric entry makes int.Parse throw, which this method
        /// does not catch.
        /// </summary>
        public async Task<ServiceResponse<ProcessLifeCycleViewModel>> GetProcessLifeCycleView(Guid processId, Guid solutionId, Guid procdefid)
        {
            logger.LogDebug("Entering");
            ServiceResponse<ProcessLifeCycleViewModel> serviceResponse = new ServiceResponse<ProcessLifeCycleViewModel>();
            var response = await processLifeCycleRepository.GetProcessLifeCycleView(processId, solutionId, procdefid);
            ProcessLifeCycleViewModel result = null;
            if (response != null)
            {
                result = new ProcessLifeCycleViewModel();
                result.ProcessId = response.ProcessId;
                result.ProcessName = response.ProcessName;
                result.CreationDate = response.CreationDate;
                result.ExpectedCompletionDate = response.CompletionDate;
                result.ProcessTime = response.ProcessTime;
                result.Route = response.Route;
                result.RouteWeightage = response.RouteWeightage;
                result.Variance = response.Variance;
                result.StandardDeviation = response.StandardDeviation;

                var values = result.Route.Split(',').Select(int.Parse).ToList();
                int seqId = 1;
                int ExpectedProcessTimeofFutureTasks = 0;
                List<ASSIGNMENTLifeCycleViewModel> ASSIGNMENTLifeCycleViewModelCollection = new List<ASSIGNMENTLifeCycleViewModel>();
                var FutureASSIGNMENTLifeCycleViewModelCollection = new List<ASSIGNMENTLifeCycleViewModel>();
                // The route is walked from its last tag to its first, so SeqID 1 goes to the last
                // tag. A tag with a completed assignment uses that record; otherwise its future
                // assignment is used, and one must exist or output.ProcessTime throws.
                for (int i = values.Count() - 1; i >= 0; i--)
                {
                    var output = response.Assignments.Where(x => x.InternalTag == values.ElementAt(i) && x.CompletedDate.HasValue).FirstOrDefault();
                    if (output == null)
                    {
                        output = response.FurtureAssignments.Where(x => x.InternalTag == values.ElementAt(i)).FirstOrDefault();
                        // Expected future times accumulate in walk order. Example: Route 3,5,8
                        // with tag 8 completed and future times 600 for tag 5 and 300 for tag 3
                        // gives completion dates of now plus 600 seconds for tag 5 and now plus
                        // 900 seconds for tag 3.
                        ExpectedProcessTimeofFutureTasks += (int)output.ProcessTime;
                        FutureASSIGNMENTLifeCycleViewModelCollection.Add(new ASSIGNMENTLifeCycleViewModel()
                        {
                            SeqID = seqId,
                            InternalTag = output.InternalTag,
                            AssignmentName = output.Name,
                            AssignedDate = output.AssignedDate,
                            CompletedDate = DateTime.UtcNow.AddSeconds((int)ExpectedProcessTimeofFutureTasks),
                            ProcessedAssignment = output.ProcessedAssignment,
                            ProcessTime = output.ProcessTime,
                            Actor = output.Actor,
                            ActorUserId = output.ActorUserId
                        });
                    }
                    else
                    {
                        ASSIGNMENTLifeCycleViewModelCollection.Add(new ASSIGNMENTLifeCycleViewModel()
                        {
                            SeqID = seqId,
                            InternalTag = output.InternalTag,
                            AssignmentName = output.Name,
                            AssignedDate = output.AssignedDate,
                            CompletedDate = output.CompletedDate,
                            ProcessedAssignment = output.ProcessedAssignment,
                            ProcessTime = output.ProcessTime,
                            Actor = output.Actor,
                            ActorUserId = output.ActorUserId
                        });
                    }

                    seqId++;
                }
                // When the stored completion date has passed, it moves to now plus all expected
                // future seconds, 900 in the example; ProcessTime is then recomputed as whole
                // seconds from creation to that date.
                result.ExpectedCompletionDate = response.CompletionDate < DateTime.UtcNow ? DateTime.UtcNow.AddSeconds(ExpectedProcessTimeofFutureTasks) : result.ExpectedCompletionDate;
                result.ProcessTime = (int)(result.ExpectedCompletionDate - result.CreationDate).TotalSeconds;
                result.Assignments = ASSIGNMENTLifeCycleViewModelCollection;
                result.FurtureAssignments = FutureASSIGNMENTLifeCycleViewModelCollection;
            }
            serviceResponse.Result = result;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Returns only the count; a thrown exception is logged and yields 0, the same value as a
        /// process with no locked tasks.
        /// </summary>
        public int GetProcessLockedTaskCount(Guid processid)
        {
            logger.LogDebug("Entering");
            var serviceResponse = new ServiceResponse<int>();
            try
            {
                serviceResponse = processQueryService.GetProcessLockedTaskCount(finxContext, processid);
            }
            catch (Exception ex)
            {
                logger.LogError("Exception thrown: {0}", ex);
                serviceResponse.ResponseStatus = ResponseStatus.Error;
                serviceResponse.Result = 0;
                serviceResponse.Errors.Add(new ErrorModel() { Message = ex.Message });
            }
            logger.LogDebug("Exiting");
            return serviceResponse.Result;
        }
    }

}
