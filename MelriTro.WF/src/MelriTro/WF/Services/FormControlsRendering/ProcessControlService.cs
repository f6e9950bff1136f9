/*
 * Builds the data a workflow form's process control shows, and applies the performer choices sent
 * back with a form. GetProcessControlInfo walks every swimlane of the process definition and asks
 * a performer resolution manager, picked by the swimlane's resolution type, for candidate users
 * and pools. It then adds comment history built from the process's assignments and, for a given
 * data item, process XML merged with attachment XML and paired with an XSL resource.
 * ProcessPerformers walks the same swimlanes to resolve or process performers. For the swimlane of
 * the current activity it also applies the reassignment and add-to-team requests read from the
 * request keys.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.IServices;
using MelriTro.Workflow;
using MelriTro.Workflow.Common;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models.Forms;
using MelriTro.WF.Interfaces;
using MelriTro.WF.Properties;

using Constants = MelriTro.Workflow.Shared.Constants;
using ProcessControlInfo = MelriTro.Workflow.Shared.Models.Forms.ProcessControlInfo;

namespace MelriTro.WF.Services.FormControlsRendering
{
    public class ProcessControlService: IProcessControlService
    {
        private readonly ILogger<ProcessControlService> _logger; 
        private readonly FinxContext _finxContext;
        /// <summary>
        /// Assigned only in the constructor; it supplies the configuration whose settings decide
        /// whether implicitly completed assignments appear in comment history.
        /// </summary>
        private ConfigurationFactoryDefaultImpl _configurationFactoryDefaultImpl;
        private readonly ILoggerFactory _loggerFactory;
        private readonly IPerformerResolutionManagerFactory _performerResolutionManagerFactory;
        private readonly GlobalConfigurationFactory _globalConfigurationFactory;
        private readonly IUserService _userService;
        private readonly ITaskService _taskService;
        private readonly IPerformerService _performerService;
        private readonly WFContextHelper _wFContextHelper;
        private readonly IProcessService _processService;
        private readonly IWorkflowXmlDataSource _workflowXmlDataSource;

        public ProcessControlService(FinxContext finxContext, ILogger<ProcessControlService> logger, ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl, WFContextHelper wFContextHelper,
            
            IProcessService processService, ILoggerFactory loggerFactory, IPerformerResolutionManagerFactory performerResolutionManagerFactory,
             GlobalConfigurationFactory globalConfigurationFactory, IUserService userService, ITaskService taskService, IPerformerService performerService, IWorkflowXmlDataSource workflowXmlDataSource)
        {
            this._logger = logger;
            this._finxContext = finxContext;
            this._configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            this._loggerFactory = loggerFactory;
            this._performerResolutionManagerFactory = performerResolutionManagerFactory;
            this._globalConfigurationFactory = globalConfigurationFactory;
            this._userService = userService;
            this._taskService = taskService;
            this._performerService = performerService;
            this._wFContextHelper = wFContextHelper;
            this._processService = processService;
            this._workflowXmlDataSource = workflowXmlDataSource;
        }

        /// <summary>
        /// A null process stands for a process not yet started: users are then resolved for every
        /// non-system swimlane. currentUser must be non-null and the context's TeamspaceId and
        /// TenantId must have values, since their Value is read for each non-system swimlane.
        /// </summary>
        public async Task<ProcessControlInfo> GetProcessControlInfo(FormZombie fz, WFProcDefModel procDefModel, WFProcessModel process,
            UserModel currentUser, WFActivityDefModel currentActivity, WFAssignmentModel currentAssignment, Guid dataItemId, string formXml, string attachmentXml, bool isBeginning)
        {
            // Materialized once so the same list can be walked here and handed to every pool
            // context.
            List<WFPerformerDefModel> allSwimlanes = procDefModel.WFPerformerDef.ToList();
            List<SwimlaneInfo> allSwimlanesPRInfo = new List<SwimlaneInfo>();
            // One configuration context is shared by all resolution managers built in the loop and
            // by the configuration read for comment history.
            var svConfigurationContext = new SVConfigurationContext(_finxContext, _loggerFactory);
            var configuration = _configurationFactoryDefaultImpl.GetConfiguration(svConfigurationContext);

            #region Populate the swimlanes

            foreach (WFPerformerDefModel swimlane in allSwimlanes)
            {
                SwimlaneInfo currentSwimlaneInfo = new SwimlaneInfo();
                string resolutionType = swimlane.RoleResolution;
                string resolutionArguments = swimlane.RoleResolutionArguments;
                currentSwimlaneInfo.Name = swimlane.Name;
                currentSwimlaneInfo.Description = swimlane.Description;
                string groupName = swimlane.RoleID;
                currentSwimlaneInfo.SwimlaneId = swimlane.ID;

                // A swimlane with no resolution type falls back to SelectFromGroup here.
                if (string.IsNullOrEmpty(resolutionType))
                {
                    resolutionType = "SelectFromGroup";
                }

                currentSwimlaneInfo.SwimlaneType = swimlane.Type;
                // The match is exact and case-sensitive. These two system swimlanes get no users,
                // pool or ResolutionType, so those stay at their defaults.
                if (currentSwimlaneInfo.Name.Equals("Originator") || currentSwimlaneInfo.Name.Equals("ProcessOwner"))
                {
                    currentSwimlaneInfo.IsSystemSwimlane = true;
                }
                else
                {
                    bool isIncomplete = false;
                    // A started process counts as incomplete for this swimlane when no performer
                    // is stored under its name, for example one defined but never resolved.
                    if (process != null)
                    {
                        var existingPerformers = this._performerService.QueryByPerformerName(swimlane.Name, process.ID);
                        if (existingPerformers == null || existingPerformers.ToList().Count == 0)
                        {
                            isIncomplete = true;
                        }
                    }

                    // The manager is built for every non-system swimlane, even when neither
                    // GetUsers nor GetPool ends up running for it.
                    IPerformerResolutionManager pr = this._performerResolutionManagerFactory.GetPerformerResolutionManager(resolutionType, resolutionArguments, this._loggerFactory, svConfigurationContext, this._globalConfigurationFactory);

                    // Trace: process null gives resolved users; process present with stored
                    // performers leaves Users and ResolverResultType unset; process present
                    // without them resolves again.
                    if (process == null || isIncomplete)
                    {
                        // Only the swimlane, definition, user, scope and data item are real inputs
                        // here; the hashtables are new and empty and the remaining string and Guid
                        // arguments are empty.
                        var prContext = new PerformerResolutionManagerGetMarkupContext(swimlane, procDefModel, new System.Collections.Hashtable(), new System.Collections.Hashtable(), currentUser.UserName,
                            _finxContext.TeamspaceId.Value, _finxContext.TenantId.Value, string.Empty, string.Empty, Guid.Empty, dataItemId, procDefModel.SolutionId, process, new System.Collections.Hashtable());
                        var usersResult = await pr.GetUsers(prContext);
                        currentSwimlaneInfo.Users = usersResult.Users;
                        currentSwimlaneInfo.ResolverResultType = usersResult.ResultType;
                    }

                    currentSwimlaneInfo.ResolutionType = resolutionType;

                    // The pool is built only for the swimlane that performs the current activity,
                    // matched by name, and only when both an assignment and an activity are
                    // supplied.
                    if (currentAssignment != null && currentActivity != null && currentActivity.Performer == swimlane.Name)
                    {
                        PerformerResolutionManagerGetPoolContext poolContext = new PerformerResolutionManagerGetPoolContext(process, currentAssignment, allSwimlanes, Guid.Empty, formXml, _finxContext.TeamspaceId.Value, _finxContext.TenantId.Value, currentUser.UserName, swimlane.SelfIncluded, swimlane, currentActivity);

                        currentSwimlaneInfo.PoolUsers = pr.GetPool(poolContext);
                    }
                    
                }

                allSwimlanesPRInfo.Add(currentSwimlaneInfo);
            }

            #endregion

            // A process not yet started yields an empty name rather than null.
            string processName = string.Empty;
            if (process != null)
            {
                processName = process.Name;
            }

            ProcessControlInfo controlInfo = new ProcessControlInfo
            {
                CommentLength = fz.commentLength,
                ProcessName = processName,
                ShowAssignments = fz.ShowAssignments,
                ShowComments = fz.ShowComments,
                ShowProcess = fz.ShowProcesses,
                Swimlanes = allSwimlanesPRInfo,
                ShowAttachments = fz.ShowAttachments,
                ProcDefName = procDefModel.Name
            };

            // History needs a started process; the attachment flag is passed on so attachment
            // names are gathered only when the form shows attachments.
            if (process != null && fz.ShowComments)
            {
                controlInfo.CommentHistory = await GetCommentsHistory(process, procDefModel, fz.ShowAttachments, attachmentXml, configuration);
            }

            if (fz.ShowAssignments)
            {
                // Both activity and assignment are needed; otherwise CurrentAssignmentInfo stays
                // unset even when assignments are shown.
                if (currentActivity != null && currentAssignment != null)
                {
                    controlInfo.CurrentAssignmentInfo = new ProcessControlAssignmentModel
                    {
                        AssignmentDate = currentAssignment.AssignedDate,
                        DueDate = currentAssignment.DueDate,
                        CurrentActivityDescription = currentActivity.Description,
                        CurrentActivityName = currentActivity.Name
                    };
                }
            }

            // Without a data item there is nothing to fetch, so ProcessXml and ProcessXsl stay
            // unset.
            if (fz.ShowProcesses && dataItemId != Guid.Empty)
            {
               await FillProcessXmlAndXsl(controlInfo,dataItemId, currentUser,attachmentXml);
            }

            return controlInfo;
        }

        /// <summary>
        /// Returns performers only when the process is null. For a started process it calls Process
        /// on swimlanes that have no stored performers and returns an empty list. currentUser and
        /// the context's TeamspaceId and TenantId must be set for every swimlane.
        /// </summary>
        public async Task<List<WFPerformerModel>> ProcessPerformers(WFProcDefModel wFProcDefModel,WFProcessModel wFProcessModel,WFAssignmentModel currentAssignment,UserModel currentUser,WFActivityDefModel currentActivity,string formXml, JObject currentRequestKeys)
        {
            List<WFPerformerModel> associatedPerformers = new List<WFPerformerModel>();
            List<WFPerformerDefModel> allSwimlanes = wFProcDefModel.WFPerformerDef.ToList();
            var svConfigurationContext = new SVConfigurationContext(_finxContext, _loggerFactory);
            // The request keys are wrapped once and shared by every performer context and by the
            // reassignment handling below.
            IKeyValuePairCollection keyValuePairCollection=new KeyValuePairCollectionJObjectImpl(currentRequestKeys);
            foreach (WFPerformerDefModel swimlane in allSwimlanes)
            {
                string resolutionType = swimlane.RoleResolution;
                string resolutionArguments = swimlane.RoleResolutionArguments;

                if (string.IsNullOrEmpty(resolutionType))
                {
                    // Here the default resolution type is SelectFromRole, not the SelectFromGroup
                    // used when building control info.
                    resolutionType = "SelectFromRole";
                }

                var performerContext = new PerformerResolutionManagerProcessContext(wFProcessModel, swimlane,
                    _finxContext.TeamspaceId.Value, currentUser.UserName, new Hashtable(), formXml, keyValuePairCollection, false,new SVDateTime(_loggerFactory),_finxContext.TenantId.Value);

                IPerformerResolutionManager pr = this._performerResolutionManagerFactory.GetPerformerResolutionManager(resolutionType, resolutionArguments,this._loggerFactory, svConfigurationContext, this._globalConfigurationFactory);
                // Set on the context after construction so the resolution manager can read the
                // process definition.
                performerContext.ProcDefModel = wFProcDefModel;
                if(wFProcessModel==null)
                {
                    associatedPerformers.AddRange(pr.GetPerformers(performerContext));
                }
                else
                {
                    bool isIncomplete = false;
                    if (wFProcessModel != null)
                    {
                        // Same completeness rule as in GetProcessControlInfo: a swimlane with
                        // stored performers is left as it is.
                        var existingPerformers = this._performerService.QueryByPerformerName(swimlane.Name, wFProcessModel.ID);
                        if (existingPerformers == null || existingPerformers.ToList().Count == 0)
                        {
                            isIncomplete = true;
                        }
                    }
                    if(isIncomplete)
                    {
                        pr.Process(performerContext);
                    }
                }


                // Performer must be non-null for the current activity, since Equals is called on
                // it whenever an assignment and an activity are supplied.
                if (currentActivity != null && currentAssignment != null && currentActivity.Performer.Equals(swimlane.Name) && wFProcessModel!=null)
                {
                    // Attaches the definition to the caller's process object when it is missing,
                    // before reassignment and team changes use that process.
                    if (wFProcessModel.WFProcDefModel == null)
                    {
                        wFProcessModel.WFProcDefModel = wFProcDefModel;
                    }

                    await HandleReassignmentAndAddToTeam(keyValuePairCollection, swimlane.ID, wFProcessModel, currentAssignment.ID, currentActivity.InternalTag, swimlane.Name);
                }
            }
            return associatedPerformers;
        }

        /// <summary>
        /// Builds one HistoryModel per shown assignment, in the order the process holds them. An
        /// assignment is shown when it has a note, or when it has an actor and is not a STEP, START
        /// or END entry. Implicitly completed ones are dropped only when the configuration setting
        /// is not affirmative; its default is "true".
        /// </summary>
        private async Task<List<HistoryModel>> GetCommentsHistory(WFProcessModel currentProcess, WFProcDefModel procDef, bool showAttachments, string attachmentXml, IConfiguration configuration)
        {
            bool useImplicitApprovals = SVUtility.IsAffirmative(configuration.GetValue(Constants.IncludeImplicitlyCompletedHistoryItems, "true"));
            List<HistoryModel> returnHistory = new List<HistoryModel>();

            if (currentProcess._WFAssignment != null)
            {
                // A blank attachmentXml leaves an empty document, so the XPath query below finds
                // no attachments. Malformed non-blank XML makes LoadXml throw and ends the whole
                // history build.
                XmlDocument attachmentXmlDoc = new XmlDocument();
                if (!string.IsNullOrWhiteSpace(attachmentXml))
                {
                    attachmentXmlDoc.LoadXml(attachmentXml);
                }

                foreach (var assignment in currentProcess._WFAssignment)
                {
                    if (!useImplicitApprovals && assignment.AutoApproved)
                    {
                        continue;
                    }

                    string userDisplayName = string.Empty;

                    //only displaying history where the actor is populated or the note is populated
                    // don't display STEP (unless there's a Note), START, END, or background tasks (which have an empty actor)

                    if (string.IsNullOrWhiteSpace(assignment.Note) && (string.IsNullOrWhiteSpace(assignment.Actor) || assignment.Status == WFAssignmentState.AS_STEP || assignment.Status == WFAssignmentState.AS_START || assignment.Status == WFAssignmentState.AS_END))

                    {
                        continue;
                    }

                    // A non-blank actor supplies the display name. Otherwise, which here means a
                    // note exists, the originator's name is used. An unknown user leaves the
                    // display name empty.
                    if (!string.IsNullOrWhiteSpace(assignment.Actor))
                    {
                        var user = await this._userService.GetByName(assignment.Actor);
                        if (user.Result != null)
                        {
                            userDisplayName = user.Result.DisplayName;
                        }
                    }
                    else
                    {
                        var user = await this._userService.GetByName(currentProcess.Originator);
                        if (user.Result != null)
                        {
                            userDisplayName = user.Result.DisplayName;
                        }
                    }

                    // Assignments of an Activity-type step are keyed by Guid.Empty's string form,
                    // others by their own ID. With no definition or no matching activity the key
                    // stays empty, so only attachments whose AssignmentId is empty would match.
                    string assignmentIdString = string.Empty;
                    if (procDef != null)
                    {
                        WFActivityDefModel assignmentActivity = procDef.WFActivityDef.FirstOrDefault(a => a.InternalTag == assignment.InternalTag);
                        if (assignmentActivity != null)
                        {
                            if (assignmentActivity.Type == WFActivityType.Activity)
                            {
                                assignmentIdString = Guid.Empty.ToString();
                            }
                            else
                                assignmentIdString = assignment.ID.ToString();
                        }
                    }

                    List<string> attachmentNames = new List<string>();
                    if (showAttachments)
                    {
                        // Finds Attachment elements at any depth whose AssignmentId equals the
                        // key. Only non-blank Name attributes become attachment names.
                        XmlNodeList selectedNodes = attachmentXmlDoc.SelectNodes($"//Attachment[@AssignmentId='{assignmentIdString}']");
                        if (selectedNodes != null && selectedNodes.Count > 0)
                        {
                            foreach (XmlNode attachmentNode in selectedNodes)
                            {
                                XmlAttribute nameAttribute = attachmentNode.Attributes["Name"];
                                if (nameAttribute != null && !string.IsNullOrWhiteSpace(nameAttribute.Value))
                                {
                                    attachmentNames.Add(nameAttribute.Value);
                                }
                            }
                        }
                    }

                    returnHistory.Add(new HistoryModel
                    {
                        Note = assignment.Note,
                        UserDisplayName = userDisplayName,
                        AttachmentNames = attachmentNames
                    });

                }
            }

            return returnHistory;
        }

        /// <summary>
        /// The reassignment key is "Reassignment_" followed by the swimlane ID in Guid's default
        /// hyphenated form. Its value, and each AddToTeamActor value, must parse as a Guid, or the
        /// Guid constructor throws FormatException. Both branches need an assignment ID.
        /// </summary>
        private async Task HandleReassignmentAndAddToTeam(IKeyValuePairCollection keyValuePairCollection, Guid currentSwimlaneId, WFProcessModel currentProcess,
            Guid? currentAssignmentId, int activityTag, string swimlaneName)
        {
            var reassignee = keyValuePairCollection.GetValue("Reassignment_" + currentSwimlaneId.ToString());
            var addToTeamParameter = keyValuePairCollection.GetValues("AddToTeamActor");
            if (!string.IsNullOrWhiteSpace(reassignee) && currentAssignmentId.HasValue)
            {
                // The submitted comment, or an empty note when no comment key is present, goes
                // with the reassignment.
                string note = keyValuePairCollection.GetValue("comment") ?? string.Empty;
                await _taskService.ReAssignment(currentAssignmentId.Value, new Guid(reassignee), note);
            }

            // check if user has any request for adding some user's to process team
            if (addToTeamParameter != null && addToTeamParameter.Length > 0 && currentAssignmentId.HasValue)
            {
                // Empty ids are skipped. Each found user is stored as a new performer with a fresh
                // ID under this swimlane's name before an assignment is inserted for the activity
                // tag.
                foreach (var userId in addToTeamParameter)
                {
                    if (!string.IsNullOrEmpty(userId))
                    {
                        var existingUser = await this._userService.GetById(new Guid(userId));
                        if (existingUser.Result != null)
                        {
                            WFPerformerModel theActor = new WFPerformerModel(currentProcess.ID, swimlaneName, existingUser.Result.UserName, existingUser.Result.UserId, existingUser.Result.Email, existingUser.Result.DisplayName, existingUser.Result.UserName);
                            theActor.ID = Guid.NewGuid();
                            _performerService.Store(theActor);
                        }
                        await this._processService.InsertAssignment(this._wFContextHelper.GetOpenContext(_finxContext), currentProcess, activityTag, existingUser.Result);
                    }
                }
            }
        }

        /// <summary>
        /// Sets ProcessXsl from the embedded resource and builds ProcessXml by filling a fixed
        /// wrapper with the attachment fragment and the data item's workflow XML.
        /// </summary>
        private async Task FillProcessXmlAndXsl(ProcessControlInfo controlInfo, Guid dataItemId,UserModel currentUser,string attachmentXml)
        {
            var theProcessXsl = Resource.ZenteVexProcessControl;
            controlInfo.ProcessXsl = theProcessXsl;
            var xmlReceived = await _workflowXmlDataSource.GetXml(dataItemId,this._wFContextHelper.GetOpenContext(this._finxContext), null, null, WorkflowXmlDataSourceReturnType.All, currentUser);
            // Not an interpolated string: the braces are literal placeholders that the Replace
            // calls below fill in.
            string externalFormXml = "<ExternalFormState><AttachmentUrlPrefix url=''/>{attachmentXml}{processXml}</ExternalFormState>";
            // Only the text from the first "<Attachments>" onward is kept. For
            // "<Attachments><Attachment/></Attachments>" the index is 0 and the whole string is
            // used. With no such tag, or empty input, the placeholder becomes empty.
            int attachmentsIndex = string.IsNullOrEmpty(attachmentXml) ? -1 : attachmentXml.IndexOf( "<Attachments>" );
            string attachmentsPart = attachmentsIndex >= 0 ? attachmentXml.Substring( attachmentsIndex ) : string.Empty;
            controlInfo.ProcessXml = externalFormXml.Replace( "{attachmentXml}", attachmentsPart ).Replace( "{processXml}" , xmlReceived );
        }
    }
}
