/*
 * Turns a workflow design held as XML into a stored process definition, and serves read-only
 * lookups over stored definitions, process instances and solutions for the current tenant and
 * teamspace. Publish hands the design to ProcessDefinition, which streams it with an XmlTextReader
 * and builds the definition, participant, activity and transition rows through the repository. It
 * then rewrites "otherwise" branch conditions, archives the previous matching definition and bumps
 * the version. Lookups filter on the injected FinxContext and map entities to WFProcDefModel
 * through WFMap.mapper. CreateInstance adds a running process row inside a managed transaction,
 * and GetTalberenWebServices reads web-service settings back out of a design string.
 */
namespace MelriTro.Workflow
{
    #region Using Directives

    using global::AutoMapper;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using System.Xml;
    using MelriTro.DAL;
    using MelriTro.DAL.Entities;
    using MelriTro.FR.Constant;
    using MelriTro.SharedInfra;
    using MelriTro.SharedInfra.Constant;
    using MelriTro.SharedInfra.Models;
    using MelriTro.SharedInfra.Models.WF;
    using MelriTro.SVRemotable;
    using MelriTro.Workflow.Interfaces;
    using MelriTro.Workflow.Shared;
    #endregion

    /// <summary>
    /// Implements IProcDefService over three repositories plus a file-info script repository. The
    /// injected FinxContext supplies the tenant, teamspace and user for every filter that does not
    /// take its own context.
    /// </summary>
    public class ProcDefService : IProcDefService
    {
        private readonly IProcDefRepository procDefRepository = null;
        private readonly IProcessRepository processRepository = null;
        private readonly IComposerPackageRepository composerPackageRepository = null;

        private readonly IFileInfoScriptRepository fileInfoScriptRepository = null;

        private readonly ILogger Logger = null;
        /// <summary>
        /// Shared request context. Methods that also take a finxContext parameter see the parameter
        /// under that name. ProcessDefinition writes this.finxContext explicitly when it sets the
        /// creator and tenant, so those two values come from the injected context even when a
        /// different one is passed in.
        /// </summary>
        private readonly FinxContext finxContext = null;
        /// <summary>
        /// Field length given to a web-service field mapping whose FieldLength attribute is absent,
        /// in both the input and the output loops of GetTalberenWebServices.
        /// </summary>
        private readonly int intDefaultFieldLength = 512;

        /// <summary>
        /// Stores the injected dependencies. Every method dereferences them without null checks, so
        /// each one must be supplied.
        /// </summary>
        public ProcDefService(IProcDefRepository processDefRep,
                             IProcessRepository processRepository,
                             FinxContext finxContext,
                             ILogger<ProcDefService> Logger,
                              IComposerPackageRepository composerPackageRepository,
                              IFileInfoScriptRepository fileInfoScriptRepository)
        {
            this.procDefRepository = processDefRep;
            this.processRepository = processRepository;
            this.finxContext = finxContext;
            this.Logger = Logger;
            this.fileInfoScriptRepository = fileInfoScriptRepository;
            this.composerPackageRepository = composerPackageRepository;
        }

        /// <summary>
        /// Commits pending changes through the process-definition repository. ProcessDefinition
        /// adds and updates definition rows but never calls a save on that repository itself, so
        /// callers of Publish rely on this call to persist them.
        /// </summary>
        public async Task SaveChangesAsync()
        {
            await procDefRepository.SaveChangesAsync();
        }


        /// <summary>
        /// Passes straight through to the repository, so callers can tell whether a transaction is
        /// already open before starting their own.
        /// </summary>
        public bool IsTransactionRunning()
        {
            return procDefRepository.IsTransactionRunning();
        }
        /// <summary>
        /// Returns the repository's managed transaction. CreateInstance uses the same pattern on
        /// the process repository and commits only when the manager owns the transaction.
        /// </summary>
        public IFinxDBTransactionManager BeginTran()
        {
            return procDefRepository.BeginTransManaged();
        }

        /// <summary>
        /// Finds the published definition attached to a document or form library name within the
        /// current teamspace. No ordering is applied, so if several published rows match, whichever
        /// the query returns first wins.
        /// </summary>
        public async Task<MelriTro.Workflow.Shared.WFProcDefModel> GetDataFileProcessDef(string docLibName)
        {
            Logger.LogDebug("Entering");
            // Matches DocOrForm, which publishing fills from the SPDoc attribute or, when present,
            // from DataFilesList.
            DAL.ProcDef result = await procDefRepository.Get(x => x.DocOrForm == docLibName && x.Context == finxContext.TeamspaceId && x.Status == (byte)WFDefinitionState.Published).FirstOrDefaultAsync();
            WFProcDefModel procDef = WFMap.mapper.Map<MelriTro.DAL.ProcDef, WFProcDefModel>(result);
            Logger.LogDebug("Exiting");
            return procDef;
        }

        /// <summary>
        /// Returns the Process Definition by name.
        /// </summary>
        public async Task<MelriTro.Workflow.Shared.WFProcDefModel> GetProcessDefByName(string processName)
        {
            Logger.LogDebug("Entering");
            // Restricts to system workflows of the current tenant in Published state, without a
            // teamspace filter. A definition created by ProcessDefinition always has
            // SystemWorkflow false, so that path never produces a row this method can find.
            DAL.ProcDef result = await procDefRepository.Get(x => x.Name == processName && x.SystemWorkflow == true && x.TenantId == finxContext.TenantId && x.Status == (byte)WFDefinitionState.Published).FirstOrDefaultAsync();
            WFProcDefModel procDef = WFMap.mapper.Map<MelriTro.DAL.ProcDef, WFProcDefModel>(result);
            Logger.LogDebug("Exiting");
            return procDef;
        }

        /// <summary>
        /// Delegates the teamspace, library and name join to the repository and maps the single
        /// result.
        /// </summary>
        public WFProcDefModel GetProcessDefinationByName(string teamspaceName, string libraryName, string Name)
        {
            Logger.LogDebug("Entering");
            // The explicit cast of the nullable TenantId throws InvalidOperationException when the
            // context has no tenant, rather than passing null to the repository.
            DAL.ProcDef result = procDefRepository.GetProcessDefinationByName((Guid)finxContext.TenantId, teamspaceName, libraryName, Name);
            WFProcDefModel procDef = WFMap.mapper.Map<MelriTro.DAL.ProcDef, WFProcDefModel>(result);
            Logger.LogDebug("Exiting");
            return procDef;
        }


        /// <summary>
        /// Returns the Excel solution Process Definition by solution id.
        /// </summary>
        public async Task<MelriTro.Workflow.Shared.WFProcDefModel> GetProcessDefByExcelSolutionId(Guid ExcelSolutionId)
        {
            Logger.LogDebug("Entering");

            WFProcDefModel result = null;

            System.Linq.Expressions.Expression<Func<FR_FileInfo_ComposerPkg, Guid>> projSolStudio = x => x.ComposerPkgID;
            var SolStudioResult = await composerPackageRepository.Get(x => x.ExcelSolutionId == ExcelSolutionId &&
                                                                            x.IsLatest == true &&
                                                                          x.Status == (short)SolutionStatus.Production &&
                                                                          x.Locked == false).Select(projSolStudio).FirstOrDefaultAsync();

            // The definition itself is looked up by tenant, solution id and Published state only.
            // The composer-package query above does not feed into it.
            var proDef = await procDefRepository.Get(x => x.TenantId == finxContext.TenantId && x.SolutionId == ExcelSolutionId && x.Status == (byte)WFDefinitionState.Published).FirstOrDefaultAsync();
            result = WFMap.mapper.Map<MelriTro.DAL.ProcDef, WFProcDefModel>(proDef);
            Logger.LogDebug("Exiting");
            return result;
        }

        /// <summary>
        /// Saves a new process definition
        /// </summary>
        /// <param name="node">Process definition design to save</param>
        public async Task<ServiceResponse<Guid>> Publish(FinxContext finxContext, XmlNode node, string theWorkflowImageXml, Guid solutionId, Guid deploymentProfileTeamspace,
           SolutionViewsInfo solutionViewsInfo,Guid? LibraryId,LibraryType libraryType)
        {
            // Thin public entry over ProcessDefinition. The new definition's id is returned in the
            // response's Result.
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<Guid>();
            response = await ProcessDefinition(finxContext,node, theWorkflowImageXml, solutionId,deploymentProfileTeamspace, solutionViewsInfo,LibraryId,libraryType);
            Logger.LogDebug("Exiting");
            return response;
        }

        public async Task<WFProcDefModel> GetProcDef(Guid id)
        {
            Logger.LogDebug("Entering");
            // Fetches by primary key in any state, with no tenant filter, and maps the entity to
            // the model.
            var procdef = await procDefRepository.Get(x => x.ID == id).FirstOrDefaultAsync();

            Logger.LogDebug("Exiting");
            return WFMap.mapper.Map<MelriTro.DAL.ProcDef, WFProcDefModel>(procdef);
        }

        public ServiceResponse<IQueryable<FormSolutionModel>> GetFormSolutions(FinxContext finxContext)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<IQueryable<FormSolutionModel>>();

            // Keeps only non-Excel, non-system, published definitions of the current tenant and
            // teamspace, as seen through the permission view rows for the logged-in user.
            Expression<Func<ProcDefWithPermissionView, bool>> filter = x => x.TenantId == finxContext.TenantId &&
                                                                            x.Context == finxContext.TeamspaceId &&
                                                                            x.IsExcelWorkflow == false &&
                                                                            x.SystemWorkflow == false &&
                                                                            x.Status == (byte)WFDefinitionState.Published &&
                                               x.UserId == finxContext.LoggedInUserId;

            // Builds a deferred query, so nothing runs until the caller enumerates it.
            // HasExternalFile is true whenever FileName is non-null. Favorite compares the row's
            // Favorite value with the logged-in user id, and reading .Value throws if the context
            // has no user.
            response.Result = procDefRepository.GetFormSolutionQuery(filter)
                .Select(defProc => new FormSolutionModel
                {
                    CreationDate = defProc.CreationDate,
                    DefaultViewName = defProc.DefaultViewName,
                    Description = defProc.Description,
                    HasZenteVexPreProcessView = defProc.HasZenteVexPreProcessView,
                    ProcDefId = defProc.ID,
                    Name = defProc.Name,
                    HasExternalFile = defProc.FileName != null,
                    ComposerPkgId = defProc.ComposerPkgId,
                    SolutionId = defProc.SolutionId,
                    LibraryId = defProc.LibraryId,
                    Favorite = defProc.Favorite == finxContext.LoggedInUserId.Value ? true : false
                }).AsQueryable();
            response.ResponseStatus = SharedInfra.ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Streams the design XML element by element and fills one new ProcDef plus its child rows.
        /// After the loop it fixes else-branch conditions, copies view flags, adds the definition,
        /// archives any older matching definition and sets the new version. Many attributes are
        /// converted without a null check (Duration, Status, LastCount, AssignmentStyle, Version on
        /// Process; Tag, Duration, Owner, Reminder, VoteCount, LoopType, ApprovalType, Type, Team,
        /// DispositionType, PlugInArgs, Sync on Activity). If any of them is missing, the
        /// XmlConvert, Enum.Parse or Trim call throws and publishing stops.
        /// </summary>
        private async Task<ServiceResponse<Guid>> ProcessDefinition(FinxContext finxContext,XmlNode node, string theWorkflowImageXml, Guid solutionId, Guid deploymentProfileTeamspace,
           SolutionViewsInfo solutionViewsInfo, Guid? LibraryId,LibraryType libraryType)
        {
            Logger.LogDebug("Entering");
            var response = new ServiceResponse<Guid>();
            // Serialises the node back to a string. The same text is both parsed here and stored
            // whole in procDef.Design.
            var theDesign = Shared.Utils.GetString(node, true);

            DAL.ProcDef procDef = new DAL.ProcDef();
            // The id is generated up front so the participant, activity and transition rows added
            // during parsing can be attached to this definition before it is itself added.
            procDef.ID = Guid.NewGuid();

            DAL.PerformerDef performerDef = null;
            DAL.ActDef activityDef = null;
            DAL.TransDef tDef = null;
            // Holds the process-level unit across the whole read. An Activity with no DurationUnit
            // of its own falls back to it, so the Process element must come before the Activity
            // elements for that fallback to apply.
            Shared.WFDurationType processDurationUnit = WFDurationType.Hours;
            Shared.WFDurationType durationUnit = WFDurationType.Hours;

            StringReader theReader = new StringReader(theDesign);
            using (XmlTextReader xmlReader = new XmlTextReader(theReader))
            {
                // A null resolver keeps the reader from resolving external entities or DTDs
                // referenced by the design text.
                xmlReader.XmlResolver = null;
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        // Only element starts are handled. Attribute values are read with
                        // GetAttribute while the reader is positioned on the element itself.
                        string theName = xmlReader.Name;

                        switch (theName)
                        {
                            case "Process":
                                Logger.LogDebug("About to add ProcDef :" + xmlReader.GetAttribute("Name"));
                                procDef.Name = xmlReader.GetAttribute("Name");
                                if (theWorkflowImageXml != null)
                                {
                                    procDef.WorkflowGraphicPackage = theWorkflowImageXml;
                                }
                                procDef.SolutionId = solutionId;
                                procDef.LibraryId = LibraryId;
                                // Duration is read as a raw number here and converted to hours
                                // below once the unit is known.
                                procDef.Duration = XmlConvert.ToInt32(xmlReader.GetAttribute("Duration"));
                                // Status must be an exact, case-sensitive WFDefinitionState name
                                // or number, because Enum.Parse is called with ignoreCase false.
                                procDef.Status = System.Convert.ToByte(Enum.Parse(typeof(Shared.WFDefinitionState), xmlReader.GetAttribute("Status"), false));
                                procDef.Description = xmlReader.GetAttribute("Description");
                                procDef.Author = xmlReader.GetAttribute("Author");
                                procDef.LastActivityCount = XmlConvert.ToInt32(xmlReader.GetAttribute("LastCount"));
                                procDef.DocOrForm = xmlReader.GetAttribute("SPDoc");
                                procDef.GroupName = xmlReader.GetAttribute("GroupName");
                                procDef.Context = deploymentProfileTeamspace;
                                // Reading .Value throws InvalidOperationException when the
                                // injected context has no logged-in user or tenant.
                                procDef.CreatedBy = this.finxContext.LoggedInUserId.Value;
                                procDef.TenantId = this.finxContext.TenantId.Value;

                                if (xmlReader.GetAttribute("DurationUnit") != null)
                                {
                                    processDurationUnit = (Shared.WFDurationType)Enum.Parse(typeof(Shared.WFDurationType), xmlReader.GetAttribute("DurationUnit"), false);
                                }

                                // Stores all durations in hours. For example, Duration="3" with
                                // DurationUnit="Days" gives 3 * 24 = 72, while Hours leaves 3
                                // unchanged.
                                switch (processDurationUnit)
                                {
                                    case Shared.WFDurationType.Days:
                                        procDef.Duration = XmlConvert.ToInt32(xmlReader.GetAttribute("Duration")) * 24;
                                        break;
                                    case Shared.WFDurationType.Hours:
                                        break;
                                }

                                if (xmlReader.GetAttribute("OverrideDuration") != null)
                                {
                                    procDef.OverrideDuration = xmlReader.GetAttribute("OverrideDuration");
                                }

                                if (xmlReader.GetAttribute("AssignmentByEmail") != null)
                                {
                                    procDef.AssignByEmail = XmlConvert.ToBoolean(xmlReader.GetAttribute("AssignmentByEmail"));
                                }
                                // AssignmentStyle is mandatory. A missing attribute makes
                                // Enum.Parse throw ArgumentNullException.
                                procDef.AssignStyle = Convert.ToByte(Enum.Parse(typeof(Shared.WFAssignmentStyle), xmlReader.GetAttribute("AssignmentStyle"), false));

                                procDef.CreationDate = DateTime.UtcNow;

                                // This value from the XML is temporary: the version is recomputed
                                // from the previous definition after parsing and overwritten
                                // further down.
                                procDef.Version = XmlConvert.ToInt32(xmlReader.GetAttribute("Version"));

                                procDef.Design = theDesign;

                                if (xmlReader.GetAttribute("EMailApproval") != null)
                                    procDef.EMailEnable = XmlConvert.ToBoolean(xmlReader.GetAttribute("EMailApproval"));


                                // StrictEvaluation true selects engine version 3 and false selects
                                // 2. When the attribute is absent, EngineVersion keeps whatever
                                // value the new entity already had.
                                if (xmlReader.GetAttribute("StrictEvaluation") != null)
                                {
                                    bool strictEval = System.Xml.XmlConvert.ToBoolean(xmlReader.GetAttribute("StrictEvaluation"));
                                    if (strictEval)
                                        procDef.EngineVersion = 3;
                                    else
                                        procDef.EngineVersion = 2;
                                }

                                if (xmlReader.GetAttribute("Signature") != null)
                                    procDef.SignatureEnabled = XmlConvert.ToBoolean(xmlReader.GetAttribute("Signature"));

                                if (xmlReader.GetAttribute("ChallengeOnApproval") != null)
                                    procDef.ChallengeOnApproval = XmlConvert.ToBoolean(xmlReader.GetAttribute("ChallengeOnApproval"));

                                if (xmlReader.GetAttribute("AutoLaunchOnCreate") != null)
                                {
                                    procDef.AutoLaunchOnCreate = XmlConvert.ToBoolean(xmlReader.GetAttribute("AutoLaunchOnCreate"));
                                }

                                if (xmlReader.GetAttribute("AutoLaunchOnEdit") != null)
                                {
                                    procDef.AutoLaunchOnEdit = XmlConvert.ToBoolean(xmlReader.GetAttribute("AutoLaunchOnEdit"));
                                }

                                if (xmlReader.GetAttribute("AutoLaunchOnEditColumns") != null)
                                {
                                    string autoLaunchOnEditColumns = xmlReader.GetAttribute("AutoLaunchOnEditColumns");
                                    procDef.AutoLaunchOnEditColumns = autoLaunchOnEditColumns;
                                    autoLaunchOnEditColumns = null;
                                }


                                if (xmlReader.GetAttribute("AutoLaunchOnCheckIn") != null)
                                {
                                    procDef.AutoLaunchOnCheckIn = XmlConvert.ToBoolean(xmlReader.GetAttribute("AutoLaunchOnCheckIn"));
                                }

                                if (xmlReader.GetAttribute("EMailAssignmentSubject") != null)
                                {
                                    procDef.AssignSubject = xmlReader.GetAttribute("EMailAssignmentSubject");
                                }

                                if (xmlReader.GetAttribute("DefaultApprovalSubject") != null)
                                {
                                    procDef.DefaultApprovalSubject = xmlReader.GetAttribute("DefaultApprovalSubject");
                                }

                                if (xmlReader.GetAttribute("EMailPastDueSubject") != null)
                                {
                                    procDef.PastDueSubject = xmlReader.GetAttribute("EMailPastDueSubject");
                                }

                                if (xmlReader.GetAttribute("EMailExceptionSubject") != null)
                                {
                                    procDef.ExceptionSubject = xmlReader.GetAttribute("EMailExceptionSubject");
                                }

                                if (xmlReader.GetAttribute("EMailCancellationSubject") != null)
                                {
                                    procDef.CancellationSubject = xmlReader.GetAttribute("EMailCancellationSubject");
                                }

                                if (xmlReader.GetAttribute("EMailReminderSubject") != null)
                                {
                                    procDef.ReminderSubject = xmlReader.GetAttribute("EMailReminderSubject");
                                }

                                if (xmlReader.GetAttribute("AssignmentCompletionButtons") != null)
                                {
                                    procDef.AssignmentCompletionButtons = xmlReader.GetAttribute("AssignmentCompletionButtons");
                                }
                                if (xmlReader.GetAttribute("ProcessStartButtons") != null)
                                {
                                    procDef.ProcessStartButtons = xmlReader.GetAttribute("ProcessStartButtons");
                                }
                                if (xmlReader.GetAttribute("FormDefaultButtons") != null)
                                {
                                    procDef.FormDefaultButtons = xmlReader.GetAttribute("FormDefaultButtons");
                                }

                                // DataFilesList, when present, replaces the SPDoc value stored in
                                // DocOrForm. The definition is marked as an Excel workflow only
                                // when both this attribute exists and the target library is an
                                // Excel solution.
                                if (xmlReader.GetAttribute("DataFilesList") != null)
                                {
                                    procDef.DocOrForm = xmlReader.GetAttribute("DataFilesList");
                                    if (libraryType == LibraryType.ExcelSolution)
                                    {
                                        procDef.IsExcelWorkflow = true;
                                    }
                                    else
                                    {
                                        procDef.IsExcelWorkflow = false;
                                    }
                                }

                                else
                                {
                                    procDef.IsExcelWorkflow = false;
                                }

                                // Definitions created here are never system workflows, which keeps
                                // them out of GetProcessDefByName.
                                procDef.SystemWorkflow = false;
                               
                                if (xmlReader.GetAttribute("DataFileColumnsSync") != null)
                                {
                                    procDef.LinkedDataFileSyncColumns = xmlReader.GetAttribute("DataFileColumnsSync");
                                }

                                // && binds tighter than ||, so this reads as (Archived and not
                                // FormWorkflow) or DataWorkflow. In either case the definition is
                                // saved as Published. ProcessType is not assigned anywhere in this
                                // method, so the test sees the entity's existing value.
                                if (procDef.Status == Convert.ToByte(WFDefinitionState.Archived) && procDef.ProcessType != Convert.ToByte(ProcessType.FormWorkflow)
                                    || procDef.ProcessType == Convert.ToByte(ProcessType.DataWorkflow))
                                {
                                    procDef.Status = Convert.ToByte(WFDefinitionState.Published);
                                }

                                break;
                            //--
                            //-- Create a Participant
                            //--
                            case "Participant":
                                Logger.LogDebug("About to add participant to ProcDef :" + xmlReader.GetAttribute("Name"));
                                // Each Participant element produces a fresh performer row with its
                                // own id, attached to the definition through AddPerformer.
                                performerDef = new DAL.PerformerDef();
                                performerDef.ID = Guid.NewGuid();
                                performerDef.Name = xmlReader.GetAttribute("Name");

                                performerDef.Type = Convert.ToByte(Enum.Parse(typeof(Shared.WFPerformerType), xmlReader.GetAttribute("Type"), false));
                                // Role and User hold JSON objects. Only the role's name and the
                                // user's id are kept, and an empty string is stored when the
                                // attribute is missing or empty, so these columns are never null.
                                if (!string.IsNullOrEmpty(xmlReader.GetAttribute("Role")))
                                {
                                    var theRole = JsonConvert.DeserializeObject<Roles>(xmlReader.GetAttribute("Role")).name;
                                    performerDef.RoleID = theRole;
                                    theRole = null;
                                }
                                else
                                {
                                    performerDef.RoleID = "";
                                }

                                if (!string.IsNullOrEmpty(xmlReader.GetAttribute("User")))
                                {
                                    var theUser = JsonConvert.DeserializeObject<Shared.User>(xmlReader.GetAttribute("User")).id;
                                    performerDef.UserID = theUser;
                                    theUser = null;
                                }
                                else
                                {
                                    performerDef.UserID = "";
                                }

                                if (xmlReader.GetAttribute("IncludeSelf") != null)
                                {
                                    performerDef.SelfIncluded = XmlConvert.ToBoolean(xmlReader.GetAttribute("IncludeSelf"));
                                }

                                // LockingType is parsed only when it is present and is neither
                                // "NaN" nor empty, so those values leave the column at its
                                // default.
                                if (xmlReader.GetAttribute("LockingType") != null && xmlReader.GetAttribute("LockingType") != "NaN" && xmlReader.GetAttribute("LockingType") != "")
                                {
                                    performerDef.LockingType = (byte)Enum.Parse(typeof(WFLockType), xmlReader.GetAttribute("LockingType"), false);
                                }
                                // Only "NaN" is screened here. An empty LockDuration still reaches
                                // XmlConvert.ToInt32, which throws FormatException.
                                if (xmlReader.GetAttribute("LockDuration") != null && xmlReader.GetAttribute("LockDuration") != "NaN")
                                {
                                    performerDef.LockDuration = XmlConvert.ToInt32(xmlReader.GetAttribute("LockDuration"));
                                }

                                // The unit is stored as raw text without conversion, unlike the
                                // activity durations, which are converted to hours.
                                if (xmlReader.GetAttribute("LockDurationUnit") != null && xmlReader.GetAttribute("LockDuration") != "NaN")
                                {
                                    performerDef.LockDurationUnit = xmlReader.GetAttribute("LockDurationUnit");
                                }

                                if (xmlReader.GetAttribute("RoleResolution") != null)
                                {
                                    performerDef.RoleResolution = xmlReader.GetAttribute("RoleResolution");
                                }
                                if (xmlReader.GetAttribute("RoleResolutionArguments") != null)
                                {
                                    performerDef.RoleResolutionArguments = xmlReader.GetAttribute("RoleResolutionArguments");
                                }

                                if (xmlReader.GetAttribute("Description") != null)
                                {
                                    performerDef.Description = xmlReader.GetAttribute("Description");
                                }

                                // Attached before the Process element's values are complete is
                                // fine, because procDef is the same in-memory object throughout
                                // the read.
                                procDefRepository.AddPerformer(procDef, performerDef);
                                break;

                            // ReadElementString consumes the element's text content and moves the
                            // reader past its end tag. These six text bodies are stored on the
                            // definition as plain strings.
                            case "AssignText":
                                procDef.AssignText = xmlReader.ReadElementString();
                                break;
                            case "DefaultApprovalText":
                                procDef.DefaultApprovalText = xmlReader.ReadElementString();
                                break;
                            case "ReminderText":
                                procDef.ReminderText = xmlReader.ReadElementString();
                                break;
                            case "PastDueText":
                                procDef.PastDueText = xmlReader.ReadElementString();
                                break;
                            case "CancellationText":
                                procDef.CancellationText = xmlReader.ReadElementString();
                                break;
                            case "ExceptionText":
                                procDef.ExceptionText = xmlReader.ReadElementString();
                                break;
                            //--
                            //-- Create new Activity Definition
                            //--
                            case "Activity":
                                Logger.LogDebug("About to add activity to ProcDef :" + xmlReader.GetAttribute("Name"));
                                // Each Activity element becomes a new ActDef. All numeric timing
                                // fields end up in hours after the unit switch below.
                                activityDef = new DAL.ActDef();
                                activityDef.ID = Guid.NewGuid();
                                activityDef.isApproval = false;
                                activityDef.Name = xmlReader.GetAttribute("Name");

                                activityDef.HiddenFields = xmlReader.GetAttribute("HiddenFields");

                                if (xmlReader.GetAttribute("HiddenFieldType") != null)
                                {
                                    activityDef.HiddenFieldType = (byte)Enum.Parse(typeof(Shared.WFHiddenFieldType), xmlReader.GetAttribute("HiddenFieldType"), false);
                                }

                                activityDef.FormView = xmlReader.GetAttribute("FormView");
                                activityDef.Description = xmlReader.GetAttribute("Description");
                                activityDef.Performer = xmlReader.GetAttribute("Participant");
                                // Tag is stored as InternalTag, and Owner is stored as BlockID.
                                // getStartNode later uses a negative BlockID to pick the top-level
                                // start activity.
                                activityDef.InternalTag = XmlConvert.ToInt32(xmlReader.GetAttribute("Tag"));
                                activityDef.Duration = XmlConvert.ToInt32(xmlReader.GetAttribute("Duration"));
                                activityDef.BlockID = XmlConvert.ToInt32(xmlReader.GetAttribute("Owner"));
                                activityDef.Reminder = XmlConvert.ToInt32(xmlReader.GetAttribute("Reminder"));
                                activityDef.Condition = xmlReader.GetAttribute("Condition");

                                activityDef.VoteCount = XmlConvert.ToInt32(xmlReader.GetAttribute("VoteCount"));
                                // LoopType, ApprovalType, Type and DispositionType are all
                                // mandatory, case-sensitive enum names or numbers.
                                activityDef.LoopType = (byte)Enum.Parse(typeof(Shared.LoopType), xmlReader.GetAttribute("LoopType"), false);
                                activityDef.ApprovalType = (byte)Enum.Parse(typeof(Shared.ApprovalType), xmlReader.GetAttribute("ApprovalType"), false);
                                activityDef.Type = (byte)Enum.Parse(typeof(Shared.WFActivityType), xmlReader.GetAttribute("Type"), false);

                                activityDef.isTeam = XmlConvert.ToBoolean(xmlReader.GetAttribute("Team"));

                                activityDef.Disposition = (byte)Enum.Parse(typeof(Shared.DispositionType), xmlReader.GetAttribute("DispositionType"), false);

                                activityDef.NotificationMessage = xmlReader.GetAttribute("Message");

                                activityDef.PluginName = xmlReader.GetAttribute("PlugInName");
                                activityDef.PluginAssembly = xmlReader.GetAttribute("PlugInAssembly");
                                activityDef.PluginClass = xmlReader.GetAttribute("PlugInClass");
                                // PlugInArgs must be present even on non-plugin activities,
                                // because Trim on a missing attribute throws
                                // NullReferenceException.
                                activityDef.PluginArgs = xmlReader.GetAttribute("PlugInArgs").Trim();

                                activityDef.PluginMode = XmlConvert.ToBoolean(xmlReader.GetAttribute("Sync"));
                                activityDef.isApproval = false;


                                // Missing disposition attributes are turned into empty strings
                                // before trimming, so ApproveDispText and RejectDispText are never
                                // null for these two types. Other types leave them untouched.
                                if (activityDef.Type == 4) //plugin
                                {
                                    string approveDisp = xmlReader.GetAttribute("ApproveDisposition");
                                    if (approveDisp == null) approveDisp = "";

                                    string rejectDisp = xmlReader.GetAttribute("RejectDisposition");
                                    if (rejectDisp == null) rejectDisp = "";

                                    activityDef.ApproveDispText = approveDisp.Trim();
                                    activityDef.RejectDispText = rejectDisp.Trim();
                                    approveDisp = null;
                                    rejectDisp = null;
                                }
                                else if (activityDef.Type == 3) //script
                                {
                                    string completeDisp = xmlReader.GetAttribute("CompleteDisposition");
                                    if (completeDisp == null) completeDisp = "";

                                    activityDef.ApproveDispText = completeDisp.Trim();
                                    completeDisp = null;
                                }

                                // The subject is copied only when present, so an absent attribute
                                // leaves the entity default rather than writing null.
                                string notificationSubject = xmlReader.GetAttribute("NotificationSubject");
                                if (notificationSubject != null)
                                {
                                    activityDef.NotificationSubject = notificationSubject;
                                }

                                if (xmlReader.GetAttribute("LinkOption") != null)
                                {
                                    activityDef.LinkOption = XmlConvert.ToBoolean(xmlReader.GetAttribute("LinkOption"));
                                }

                                if (xmlReader.GetAttribute("MainPageLinkOption") != null)
                                {
                                    activityDef.MainPageLinkOption = XmlConvert.ToBoolean(xmlReader.GetAttribute("MainPageLinkOption"));
                                }

                                if (xmlReader.GetAttribute("AssignmentCompletionLinkOption") != null)
                                {
                                    activityDef.AssignmentCompletionLinkOption = XmlConvert.ToBoolean(xmlReader.GetAttribute("AssignmentCompletionLinkOption"));
                                }

                                if (xmlReader.GetAttribute("MainPageLinkText") != null)
                                {
                                    activityDef.MainPageLinkText = xmlReader.GetAttribute("MainPageLinkText");
                                }

                                if (xmlReader.GetAttribute("ItemLinkText") != null)
                                {
                                    activityDef.ItemLinkText = xmlReader.GetAttribute("ItemLinkText");
                                }

                                if (xmlReader.GetAttribute("AssignmentCompletionLinkText") != null)
                                {
                                    activityDef.AssignmentCompletionLinkText = xmlReader.GetAttribute("AssignmentCompletionLinkText");
                                }

                                if (xmlReader.GetAttribute("FormAttachmentFormat") != null)
                                {
                                    activityDef.FormAttachmentFormat = xmlReader.GetAttribute("FormAttachmentFormat");
                                }

                                if (xmlReader.GetAttribute("HistoryOption") != null)
                                {
                                    activityDef.HistoryOption = XmlConvert.ToBoolean(xmlReader.GetAttribute("HistoryOption"));
                                }

                                if (xmlReader.GetAttribute("UseFormQueue") != null)
                                {
                                    activityDef.UseFormQueue = XmlConvert.ToBoolean(xmlReader.GetAttribute("UseFormQueue"));
                                }

                                if (xmlReader.GetAttribute("SetParms") != null)
                                {
                                    activityDef.SetParms = xmlReader.GetAttribute("SetParms");
                                }

                                if (xmlReader.GetAttribute("AllowReassignment") != null)
                                {
                                    activityDef.AllowReassign = XmlConvert.ToBoolean(xmlReader.GetAttribute("AllowReassignment"));
                                }

                                // AllowAddTeam takes priority. AllowTeamAddition is read only as
                                // an alternative name when the first attribute is absent.
                                if (xmlReader.GetAttribute("AllowAddTeam") != null)
                                {
                                    activityDef.AllowAddTeam = XmlConvert.ToBoolean(xmlReader.GetAttribute("AllowAddTeam"));
                                }
                                else if (xmlReader.GetAttribute("AllowTeamAddition") != null)
                                {
                                    activityDef.AllowAddTeam = XmlConvert.ToBoolean(xmlReader.GetAttribute("AllowTeamAddition"));
                                }

                                if (xmlReader.GetAttribute("AllowReplacement") != null)
                                {
                                    activityDef.AllowReplace = XmlConvert.ToBoolean(xmlReader.GetAttribute("AllowReplacement"));
                                }

                                if (xmlReader.GetAttribute("AllowBulkApproval") != null)
                                {
                                    activityDef.AllowBulkApproval = XmlConvert.ToBoolean(xmlReader.GetAttribute("AllowBulkApproval"));
                                }

                                // Defaulting these optional integers to 0 first means the Days
                                // multiplication below always works on a defined number.
                                activityDef.DefaultPeriod = 0;
                                if (xmlReader.GetAttribute("DefaultPeriod") != null)
                                {
                                    activityDef.DefaultPeriod = XmlConvert.ToInt32(xmlReader.GetAttribute("DefaultPeriod"));
                                }

                                activityDef.SendDelay = 0;
                                if (xmlReader.GetAttribute("SendDelay") != null)
                                {
                                    activityDef.SendDelay = XmlConvert.ToInt32(xmlReader.GetAttribute("SendDelay"));
                                }

                                if (xmlReader.GetAttribute("RequireReview") != null)
                                {
                                    activityDef.RequireReview = XmlConvert.ToBoolean(xmlReader.GetAttribute("RequireReview"));
                                }

                                if (xmlReader.GetAttribute("CommentRequirement") != null)
                                {
                                    activityDef.CommentRequirement = (byte)Enum.Parse(typeof(Shared.WFCommentType), xmlReader.GetAttribute("CommentRequirement"), false);
                                }

                                if (xmlReader.GetAttribute("LinkOrder") != null)
                                {
                                    activityDef.LinkOrder = (byte)Enum.Parse(typeof(Shared.WFLinkOrder), xmlReader.GetAttribute("LinkOrder"), false);
                                }

                                // Parsing and calling ToString normalises the value to the enum's
                                // name. For example, a numeric string becomes the matching name. A
                                // later ItemLevelPermissions attribute, if present, overwrites
                                // this value with raw text.
                                if (xmlReader.GetAttribute("ItemLevelPermissionsType") != null)
                                {
                                    activityDef.ItemLevelPermissions = Enum.Parse(typeof(Shared.WFItemLevelPermissionsType), xmlReader.GetAttribute("ItemLevelPermissionsType"), false).ToString();
                                }

                                if (xmlReader.GetAttribute("EMailApproval") != null)
                                    activityDef.EMailEnable = XmlConvert.ToBoolean(xmlReader.GetAttribute("EMailApproval"));

                                if (xmlReader.GetAttribute("EmailFormattingType") != null)
                                {
                                    activityDef.EmailFormattingType = (byte)Enum.Parse(typeof(Shared.WFEmailFormattingType), xmlReader.GetAttribute("EmailFormattingType"), false);
                                }

                                activityDef.OverdueReminderFrequency = 0;
                                if (xmlReader.GetAttribute("OverdueReminderFrequency") != null)
                                {
                                    activityDef.OverdueReminderFrequency = XmlConvert.ToInt32(xmlReader.GetAttribute("OverdueReminderFrequency"));
                                }

                                if (xmlReader.GetAttribute("SendReminderEmail") != null)
                                {
                                    activityDef.SendReminderEmail = XmlConvert.ToBoolean(xmlReader.GetAttribute("SendReminderEmail"));
                                }

                                if (xmlReader.GetAttribute("SendDefaultApprovalEmail") != null)
                                {
                                    activityDef.SendDefaultApprovalEmail = XmlConvert.ToBoolean(xmlReader.GetAttribute("SendDefaultApprovalEmail"));
                                }

                                if (xmlReader.GetAttribute("SendPastDueEmail") != null)
                                {
                                    activityDef.SendPastDueEmail = XmlConvert.ToBoolean(xmlReader.GetAttribute("SendPastDueEmail"));
                                }

                                if (xmlReader.GetAttribute("PastDueEmailCC") != null)
                                {
                                    activityDef.PastDueEmailCC = xmlReader.GetAttribute("PastDueEmailCC");
                                }

                                if (xmlReader.GetAttribute("SendCancellationEmail") != null)
                                {
                                    activityDef.SendCancellationEmail = XmlConvert.ToBoolean(xmlReader.GetAttribute("SendCancellationEmail"));
                                }

                                if (xmlReader.GetAttribute("SendAssignmentEmail") != null)
                                {
                                    activityDef.SendAssignmentEmail = XmlConvert.ToBoolean(xmlReader.GetAttribute("SendAssignmentEmail"));
                                }

                                if (xmlReader.GetAttribute("IncludeDataFile") != null)
                                {
                                    activityDef.IncludeDataFile = (byte)Enum.Parse(typeof(Shared.EmailDataFile), xmlReader.GetAttribute("IncludeDataFile"), false);
                                }

                                if (xmlReader.GetAttribute("IncludeItem") != null)
                                {
                                    activityDef.IncludeItem = XmlConvert.ToBoolean(xmlReader.GetAttribute("IncludeItem"));
                                }

                                if (xmlReader.GetAttribute("ItemLevelPermissions") != null)
                                {
                                    activityDef.ItemLevelPermissions = xmlReader.GetAttribute("ItemLevelPermissions");
                                }

                                if (xmlReader.GetAttribute("AllowOverrideDuration") != null)
                                {
                                    activityDef.OverrideDurarion = xmlReader.GetAttribute("AllowOverrideDuration");
                                }

                                if (xmlReader.GetAttribute("OverrideSendDelay") != null)
                                {
                                    activityDef.OverrideSendDelay = xmlReader.GetAttribute("OverrideSendDelay");
                                }

                                if (xmlReader.GetAttribute("RestrictAssignee") != null)
                                {
                                    activityDef.RestrictAssignee = xmlReader.GetAttribute("RestrictAssignee");
                                }

                                if (xmlReader.GetAttribute("ScriptName") != null)
                                {
                                    activityDef.ScriptName = xmlReader.GetAttribute("ScriptName");
                                }

                                // An activity's own unit wins; otherwise the most recently parsed
                                // process unit applies, which is Hours if no Process element set
                                // one.
                                if (xmlReader.GetAttribute("DurationUnit") != null)
                                {
                                    durationUnit = (Shared.WFDurationType)Enum.Parse(typeof(Shared.WFDurationType), xmlReader.GetAttribute("DurationUnit"), false);
                                }
                                else
                                    durationUnit = processDurationUnit;    // default to process defn unit.

                                // Converts five fields together. With Days, Duration 2, Reminder
                                // 1, DefaultPeriod 0, SendDelay 1 and OverdueReminderFrequency 3
                                // become 48, 24, 0, 24 and 72 hours.
                                switch (durationUnit)
                                {
                                    case Shared.WFDurationType.Days:
                                        activityDef.Duration = activityDef.Duration * 24;
                                        activityDef.Reminder = activityDef.Reminder * 24;
                                        activityDef.DefaultPeriod = activityDef.DefaultPeriod * 24;
                                        activityDef.SendDelay = activityDef.SendDelay * 24;
                                        activityDef.OverdueReminderFrequency = activityDef.OverdueReminderFrequency * 24;
                                        break;
                                    case Shared.WFDurationType.Hours:
                                        break;
                                }

                                // Added to the definition's activity collection.
                                // fixUpElseCondition later reads only the transitions, not the
                                // activities.
                                procDefRepository.AddActivity(procDef, activityDef);
                                break;
                            //--
                            //-- Create a new Transtion Definition
                            //--
                            case "Transition":
                                Logger.LogDebug("About to add transition to ProcDef FromTag:" + xmlReader.GetAttribute("FromTag") + " ToTag :" + xmlReader.GetAttribute("ToTag"));
                                // Transitions carry integer FromTag and ToTag values.
                                // fixUpElseCondition groups transitions by FromTag to rewrite the
                                // "otherwise" branches.
                                tDef = new DAL.TransDef();
                                tDef.ID = Guid.NewGuid();

                                tDef.Name = xmlReader.GetAttribute("Name");
                                tDef.Condition = xmlReader.GetAttribute("Condition");
                                // Both tags are mandatory integers. XmlConvert.ToInt32 throws on a
                                // missing or non-numeric value.
                                tDef.FromTag = XmlConvert.ToInt32(xmlReader.GetAttribute("FromTag"));
                                tDef.ToTag = XmlConvert.ToInt32(xmlReader.GetAttribute("ToTag"));

                                // Must go through the definition's WFTransDef collection, because
                                // fixUpElseCondition iterates procDef.WFTransDef after the read.
                                procDefRepository.AddTrans(procDef, tDef);

                                break;
                        }

                        theName = null;
                    }
                }
            }

            // Estblish right Cond for else branches
            fixUpElseCondition(procDef);
            // Introduce view related info at the process level instead of activity level Start
            procDef.DefaultViewName = solutionViewsInfo.DefaultViewName;
            // solutionViewsInfo must be non-null here. Its view name and flags apply to the whole
            // definition rather than to individual activities.
            procDef.HasZenteVexPostProcessView = solutionViewsInfo.HasZenteVexPostProcessView;
            procDef.HasZenteVexPreProcessView = solutionViewsInfo.HasZenteVexPreProcessView;
            procDef.HasZenteVexProcessStatusView = solutionViewsInfo.HasZenteVexProcessStatusView;
            procDef.HasZenteVexResubmitView = solutionViewsInfo.HasZenteVexResubmitView;
            // Introduce view related info at the process level instead of activity level End
            procDefRepository.Add(procDef);

            // Stays 0 when no earlier definition matches, so a first publication gets version 1.
            int versionToCheck = 0;
            DAL.ProcDef oldProcDef = null;
            // When DocOrForm has non-blank content, the previous definition must also match on it.
            // Otherwise only name, teamspace context, status and process type are compared.
            if ((procDef.DocOrForm != null) && (procDef.DocOrForm.Trim().Length > 0))
            {
                oldProcDef = (await procDefRepository.GetAllAsync(x => (x.Name == procDef.Name) && (x.DocOrForm == procDef.DocOrForm) && (x.Context == procDef.Context) && (x.Status == procDef.Status) && (x.ProcessType == procDef.ProcessType))).FirstOrDefault();
            }
            else
            {
                oldProcDef = (await procDefRepository.GetAllAsync(x => (x.Name == procDef.Name) && (x.Context == procDef.Context) && (x.Status == procDef.Status) && (x.ProcessType == procDef.ProcessType))).FirstOrDefault();
            }

            // The matched older definition is set to Archived and updated, so only the new one
            // keeps the shared status. Its version seeds the new number: an old version 4 makes
            // the new one 5.
            if (oldProcDef != null)
            {
                versionToCheck = oldProcDef.Version;

                // Set the status of the older procdef to archived
                oldProcDef.Status = Convert.ToByte(WFDefinitionState.Archived);
                procDefRepository.Update(oldProcDef);
            }
            // Replaces the Version read from the XML, so the stored version always follows the
            // previous matching definition rather than the designer's value.
            procDef.Version = versionToCheck + 1;

            // Looks for the latest composer package of the solution in any status. Only its
            // ComposerPkgID is used below.
            var solutionFile = await composerPackageRepository.Get(x => x.ExcelSolutionId == solutionId && x.IsLatest == true).Select(y => new SolutionFile() { ComposerPkgID = y.ComposerPkgID, FileContentByteArray = y.FR_FileBlob_SolutionFiles.FileContent, Status = (SolutionStatus)y.Status }).FirstOrDefaultAsync();
            if (solutionFile != null)
            {
                // Uses the finxContext parameter, not the injected field, to find the latest
                // file-info script whose ScriptId equals the solution id. That script is then
                // pointed at the package and saved at once through its own repository.
                var fileInfoData= await fileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.ScriptId == solutionId && x.IsLatest == true).FirstOrDefaultAsync();
                if(fileInfoData!=null)
                {
                    fileInfoData.ComposerPkgID = solutionFile.ComposerPkgID;
                    await fileInfoScriptRepository.SaveChangesAsync();
                }
               

            }

            // The returned id is the one generated before parsing. Callers need it, plus
            // SaveChangesAsync, to use the new definition.
            response.Result = procDef.ID;
            response.ResponseStatus = ResponseStatus.Success;
            Logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Rewrites every "otherwise" transition so its condition becomes the conjunction of the
        /// negated conditions of its siblings, meaning the other transitions with the same FromTag.
        /// Every transition's Condition must be non-null, because Trim is called on it.
        /// </summary>
        private void fixUpElseCondition(DAL.ProcDef procDef)
        {
            Logger.LogDebug("Entering");
            foreach (DAL.TransDef transDef in procDef.WFTransDef)
            {
                // The match ignores case and surrounding spaces, so " Otherwise " counts. After
                // the rewrite, the condition no longer reads "otherwise", so a later pass over the
                // same group skips it.
                if (transDef.Condition.Trim().ToLower() == "otherwise")
                {
                    string condStr = "";
                    System.Collections.ArrayList elseList = new System.Collections.ArrayList();
                    int fromNode = transDef.FromTag;
                    // Siblings are found from the in-memory collection, so this works before
                    // anything is saved.
                    var nodes = procDef.WFTransDef.Where(x => x.FromTag == fromNode);
                    foreach (DAL.TransDef td in nodes)
                    {
                        if (td.Condition.Trim().ToLower() == "otherwise")
                        {
                            elseList.Add(td);
                        }
                        else
                        {
                            // Tracing the siblings "a>1", "" and "otherwise": after "a>1" the
                            // string is "!(a>1) ". The empty condition adds " && !(true)", giving
                            // "!(a>1)  && !(true)". That final string becomes the otherwise
                            // condition.
                            if (condStr.Length > 0)
                                condStr = condStr + " && ";
                            // A blank sibling condition counts as always true, so it is negated to
                            // "!(true)". An otherwise with no non-otherwise siblings ends up with
                            // an empty condition.
                            if (td.Condition.Trim().Length > 0)
                                condStr = condStr + "!(" + td.Condition.Trim() + ") ";
                            else
                                condStr = condStr + "!(true)";
                        }
                    }

                    // All otherwise transitions from the same node receive the identical combined
                    // condition.
                    foreach (DAL.TransDef td in elseList)
                    {
                        td.Condition = condStr;
                    }
                }
            }
            Logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Searchces for a process definition given the search criteria
        /// </summary>
        /// <param name="context">Context to use</param>
        /// <param name="processname">process name to find</param>
        /// <returns>Found process</returns>
        public async Task<WFProcDefModel> Query(WFContext context, string processname, SVDateTime svDT, bool includeAll = true)
        {
            Logger.LogDebug("Entering");
            // With includeAll true, the activity, performer and transition collections are loaded
            // together with the definition. With false, only the definition row is fetched.
            List<Expression<Func<DAL.ProcDef, object>>> includes = new List<System.Linq.Expressions.Expression<Func<DAL.ProcDef, object>>>();
            if (includeAll == true)
            {
                includes.Add(x => x.WFActivityDef);
                includes.Add(x => x.WFPerformerDef);
                includes.Add(x => x.WFTransDef);
            }

            // Name, status and the current tenant filter this lookup. Teamspace is not applied.
            DAL.ProcDef procdef = await procDefRepository.Get(x => x.Name == processname && x.Status == 1 && x.TenantId == finxContext.TenantId, includes).FirstOrDefaultAsync();
            // Mapping happens before the design is trimmed, so only the returned model's Design
            // changes and the entity keeps the full text.
            WFProcDefModel defObj = WFMap.mapper.Map<MelriTro.DAL.ProcDef, WFProcDefModel>(procdef);

            if (procdef != null)
            {
                // Removes the body of the SharePointUsers element from the design returned to the
                // caller.
                if (context.RemoveSharePointUsers == true)
                {
                    string theDesign = procdef.Design;
                    // The search includes the trailing space, so it matches only an opening tag
                    // that has attributes.
                    int theStartIndex = theDesign.IndexOf("<SharePointUsers ");

                    if (theStartIndex != -1)
                    {
                        int theEndIndex = theDesign.IndexOf("</SharePointUsers>");

                        if (theEndIndex != -1)
                        {
                            // The number 17 is the length of "<SharePointUsers " including its
                            // space. For example, <SharePointUsers Count="3">…</SharePointUsers>
                            // becomes <SharePointUsers Count="0">, then a newline and four spaces,
                            // then </SharePointUsers>. Any other attributes on the opening tag are
                            // dropped.
                            theDesign = theDesign.Substring(0, theStartIndex + 17) + "Count=\"0\">\n    " + theDesign.Substring(theEndIndex);
                            defObj.Design = theDesign;
                        }
                    }
                }
            }

            Logger.LogDebug("Exiting");

            // Both branches return defObj's value, which is null when no definition was found.
            if (defObj != null)
                return defObj;
            else
                return null;
        }

        // Find starting node
        public WFActivityDefModel getStartNode(WFProcDefModel defObj)
        {
            Logger.LogDebug("Entering");
            // Picks the first activity of type Start whose BlockID is negative, and returns null
            // when none exists. The stored BlockID comes from the Owner attribute at publish time.
            WFActivityDefModel startNode = defObj.WFActivityDef.Where(x => ((x.Type == WFActivityType.Start) && (x.BlockID < 0))).FirstOrDefault();
            Logger.LogDebug("Exiting");
            return startNode;
        }

        /// <summary>
        /// Creates a new process instance
        /// </summary>
        /// <param name="context">Context to use</param>
        /// <param name="procDefModel">Definition which this process instance conforms to</param>
        /// <param name="name">Name of this process instance</param>
        /// <param name="originator">Originator of the process</param>
        /// <param name="miscInfo">Miscellanous information required for this process instance. </param>
        /// <param name="theSignature">Signature provided for this process instance</param>
        /// <returns>WFProcess: The created process instance.</returns>
        public WFProcessModel CreateInstance(WFContext context, WFProcDefModel procDefModel, ProcessDataItemType ProcessDataItemType,
          string name, string originator, Guid referenceId, Guid itemId, Guid SolutionLibraryId,
          string miscInfo, string theSignature, byte[] theSalt, Guid? theParentProcessId, string theInheritanceLabel,
          Guid? theParentAssignmentId, string taskItemTitle = "taskItemTitleDefault")
        {
            Logger.LogDebug("Entering");
            // If an outer transaction is already running, the manager does not own it. In that
            // case this method neither commits nor rolls back, and the outer caller decides.
            using (var transManager = processRepository.BeginTransManaged())
            {
                try
                {
                    WFProcessModel processModel = new WFProcessModel();

                    processModel.ID = Guid.NewGuid();
                    processModel.TenantId = finxContext.TenantId.Value;
                    processModel.TeamspaceId = finxContext.TeamspaceId.Value;
                    processModel.Name = name;
                    processModel.CreationDate = DateTime.UtcNow;
                    processModel.Originator = originator;
                    processModel.DefId = procDefModel.ID;
                    processModel.DefName = procDefModel.Name;
                    processModel.Status = WFProcessState.Running;
                    processModel.SolutionId_LibraryId = referenceId;
                    processModel.DataFileId = itemId;
                    processModel.ProcessDataItemType = ProcessDataItemType;
                    processModel.MiscInfo = miscInfo;
                    processModel.TaskItemTitle = taskItemTitle;
                    processModel.Salt = theSalt;
                    processModel.ParentProcessId = theParentProcessId;
                    processModel.InheritanceLabel = theInheritanceLabel;

                    processModel.Signature = theSignature;
                    processModel.IsForced = "No";
                    processModel.WFProcDefModel = procDefModel;
                    processModel.SolutionLibraryId = SolutionLibraryId;
                    processModel.ParentAssignmentId = theParentAssignmentId;
                    // The mapped entity's ProcessDataItemType is set explicitly to the enum's byte
                    // value, so the stored column does not depend on how the mapper converts it.
                    DAL.WF_Process process = WFMap.mapper.Map<WFProcessModel, DAL.WF_Process>(processModel);
                    process.ProcessDataItemType = (Byte)processModel.ProcessDataItemType;
                    processRepository.AddProcess(process);

                    // The listener is told about the new process only after a successful add and,
                    // when this method owns the transaction, after the commit.
                    if (transManager.OwnTransaction)
                    {
                        transManager.CommitTran();
                    }

                    if (context.Listener != null)
                    {
                        context.Listener.ProcessStarted(context, processModel);
                    }

                    Logger.LogDebug("Exiting");
                    return processModel;
                }
                catch (Exception)
                {
                    // Rolls back only a transaction this method opened, then rethrows so the
                    // caller sees the original exception.
                    if (transManager.OwnTransaction)
                    {
                        transManager.RollbackTran();
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Returns List of solutions
        /// </summary>
        public ServiceResponse<IQueryable<ExcelSolutionModel>> GetExcelSolutions(FinxContext finxContext)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<IQueryable<ExcelSolutionModel>> excelsolutionresponse = new ServiceResponse<IQueryable<ExcelSolutionModel>>();

            // Returns a deferred query over Excel solutions for the passed context's tenant and
            // teamspace. It is evaluated only when the caller enumerates Result.
            excelsolutionresponse.Result = procDefRepository.GetExcelSolutionQuery(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId).Select(tsk => new ExcelSolutionModel
            {
                DataFileLibraryName = tsk.DataFileLibraryName,
                SolutionId = tsk.SolutionId,
                SolutionName = tsk.SolutionName,
                DataFileLibraryId = tsk.DataFileLibraryId
            });
            Logger.LogDebug("Exiting");
            return excelsolutionresponse;
               

        }

        public MelriTro.SVRemotable.TalberenWebServiceDataCollection GetTalberenWebServices(string workflowDesign)
        {
            Logger.LogDebug("Entering");
            TalberenWebServiceDataCollection collection = new TalberenWebServiceDataCollection();
            // A null or empty design yields an empty collection. Any other text must be
            // well-formed XML, or LoadXml throws.
            if (workflowDesign != null && workflowDesign.Length > 0)
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver stops the document from resolving external entities while
                // loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(workflowDesign);

                // Only WebService elements under /HomeNet/Process/TalberenWebServices are read. A
                // design with a different root produces an empty collection.
                XmlNodeList actionNodeList = xmlDoc.SelectNodes("/HomeNet/Process/TalberenWebServices/WebService");

                if (actionNodeList != null && actionNodeList.Count > 0)
                {
                    for (int i = 0, cnt = actionNodeList.Count; i < cnt; i++)
                    {
                        XmlNode actionNode = actionNodeList[i];
                        TalberenWebServiceData item = new TalberenWebServiceData
                        {
                            Name = GetAttribute(actionNode, "Name"),
                            Description = GetAttribute(actionNode, "Description"),
                            Wsdl = GetAttribute(actionNode, "Wsdl"),
                            GroupName = GetAttribute(actionNode, "XmlGroupName"),
                            Username = GetAttribute(actionNode, "Username"),
                            Password = GetAttribute(actionNode, "Password"),
                            Domain = GetAttribute(actionNode, "Domain"),
                            IsWindowsAuthentication = GetAttributeBool(actionNode, "WindowsAuthentication"),
                            UseSAPCredentials = GetAttributeBool(actionNode, "SAPAuthentication"),
                            Validate = GetAttributeBool(actionNode, "Validate"),
                            ScriptName = GetAttribute(actionNode, "ScriptName"),
                            IsRepeating = GetAttributeBool(actionNode, "Repeating"),
                            OperationName = GetAttribute(actionNode, "OperationName"),
                            IsThirdPartyWSDL = GetAttributeBool(actionNode, "IsThirdPartyWebService"),
                            ThirdPartyServiceName = GetAttribute(actionNode, "ThirdPartyServiceName"),
                            ServerURL = GetAttribute(actionNode, "ThirdPartyServerURL"),
                            IsAsyncService = GetAttributeBool(actionNode, "AsyncService"),
                            IsBulkUpload = GetAttributeBool(actionNode, "IsBulkUpload"),
                        };

                        // Input mappings index the DataType, FormField, WebServiceField and
                        // Repeating attributes directly. A missing one throws
                        // NullReferenceException, and a Repeating value other than true or false,
                        // in any case, makes Boolean.Parse throw.
                        XmlNodeList inputMappingNodeList = actionNode.SelectNodes("InputFieldMappings/InputFieldMapping");
                        if (inputMappingNodeList != null && inputMappingNodeList.Count > 0)
                        {
                            for (int j = 0, mapCnt = inputMappingNodeList.Count; j < mapCnt; j++)
                            {
                                XmlNode fieldMappingNode = inputMappingNodeList[j];
                                string formType = string.Empty;
                                if (fieldMappingNode.Attributes["FormType"] != null)
                                {
                                    formType = fieldMappingNode.Attributes["FormType"].Value;
                                }

                                // FieldLength falls back to 512. A present but non-numeric value
                                // makes Convert.ToInt32 throw FormatException.
                                int fieldLength = intDefaultFieldLength;
                                if (fieldMappingNode.Attributes["FieldLength"] != null)
                                {
                                    fieldLength = Convert.ToInt32(fieldMappingNode.Attributes["FieldLength"].Value);
                                }

                                // Each mapping is added in document order to the item's input
                                // list. The constructor arguments follow the order data type, form
                                // field, web-service field, repeating flag, form type, field
                                // length.
                                item.InputMappingItems.Add(
                                    new TalberenMappingData(
                                        fieldMappingNode.Attributes["DataType"].Value,
                                        fieldMappingNode.Attributes["FormField"].Value,
                                        fieldMappingNode.Attributes["WebServiceField"].Value,
                                        Boolean.Parse(fieldMappingNode.Attributes["Repeating"].Value),
                                        formType,
                                        fieldLength
                                        ));
                            }
                        }

                        // The same variable is reused for output mappings. They follow the same
                        // FormType and FieldLength rules as input mappings.
                        inputMappingNodeList = actionNode.SelectNodes("OutputFieldMappings/OutputFieldMapping");
                        if (inputMappingNodeList != null && inputMappingNodeList.Count > 0)
                        {
                            for (int j = 0, mapCnt = inputMappingNodeList.Count; j < mapCnt; j++)
                            {
                                XmlNode fieldMappingNode = inputMappingNodeList[j];
                                string formType = string.Empty;
                                if (fieldMappingNode.Attributes["FormType"] != null)
                                {
                                    formType = fieldMappingNode.Attributes["FormType"].Value;
                                }

                                int fieldLength = intDefaultFieldLength;
                                if (fieldMappingNode.Attributes["FieldLength"] != null)
                                {
                                    fieldLength = Convert.ToInt32(fieldMappingNode.Attributes["FieldLength"].Value);
                                }

                                // Unlike input mappings, output mappings read through the helpers,
                                // so a missing attribute becomes an empty string or false instead
                                // of throwing.
                                item.OutputMappingItems.Add(
                                    new TalberenMappingData(
                                        GetAttribute(fieldMappingNode, "DataType"),
                                        GetAttribute(fieldMappingNode, "FormField"),
                                        GetAttribute(fieldMappingNode, "WebServiceField"),
                                        GetAttributeBool(fieldMappingNode, "Repeating"),
                                        formType,
                                        fieldLength
                                        ));
                            }
                        }

                        collection.Add(item);
                    }
                }
            }
            Logger.LogDebug("Exiting");
            return collection;
        }

        /// <summary>
        /// Returns the attribute's value, or an empty string when the attribute is absent. The
        /// exception from indexing a missing attribute is caught and discarded.
        /// </summary>
        private String GetAttribute(System.Xml.XmlNode theNode, String AttributeName)
        {
            Logger.LogDebug("Entering");
            string theAttribute = "";

            try
            {
                theAttribute = theNode.Attributes[AttributeName].Value;
            }
            catch { } // do nothing if it is not found.
            Logger.LogDebug("Exiting");
            return theAttribute;
        }

        /// <summary>
        /// Converts with Convert.ToBoolean, which accepts "True" or "False" in any case. A missing
        /// attribute gives an empty string, and values such as "1" fail to parse; both return
        /// false.
        /// </summary>
        private bool GetAttributeBool(System.Xml.XmlNode theNode, String AttributeName)
        {
            Logger.LogDebug("Entering");
            Boolean theAttribute = false;

            try
            {
                theAttribute = Convert.ToBoolean(GetAttribute(theNode, AttributeName));
            }
            catch { } // do nothing if it is not found.
            Logger.LogDebug("Exiting");
            return theAttribute;
        }

        public async Task<DAL.ProcDef> GetWorkflwoVersionBySolutionId(Guid excelSolutionId)
        {
            // No status filter is applied, so archived and published rows compete. Only the
            // version number decides which row is returned.
            Logger.LogDebug("Entering");
            // Definitions for the solution in any state are grouped by version. The first row of
            // the highest version group is taken, and null when there is none.
            var proDef = await procDefRepository.Get(x => x.TenantId == finxContext.TenantId && x.SolutionId == excelSolutionId).GroupBy(x => x.Version).OrderByDescending(g => g.Key).Select(g => g.OrderByDescending(c => c.Version).First()).FirstOrDefaultAsync();
            Logger.LogDebug("Exiting");
            return proDef;
        }
    }
}
