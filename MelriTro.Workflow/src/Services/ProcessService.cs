/*
 * Runs the lifecycle of workflow process instances over the process and assignment repositories.
 * It reads processes as models, starts them, completes, reassigns and inserts assignments, and
 * forces, cancels or finishes whole processes. Mutating operations load the WF_Process entity and
 * call InitializeVariables, which binds a variables implementation and keeps it in _iVariablesImpl
 * for later event building. They then hand per-assignment work to the assignment service, save
 * through the repositories, fire the events queued on the WFContext and run its post executors.
 * Writes spanning several saves run in a managed transaction that is committed or rolled back only
 * when OwnTransaction is true, and life-cycle records are written through methods that log
 * failures without rethrowing.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;
using System.Data.Entity;
using System.Data;

namespace MelriTro.Workflow.Services
{
    public class ProcessService : IProcessService
    {
        #region Dependency Injection Block

        private readonly INewDataItemService newDataItemService;
        private readonly IProcessRepository processRepository = null;
        private readonly IAssignmentRepository assignRepository = null;
        private readonly ILogger<ProcessService> logger = null;
        private readonly IAssignmentService assignmentService = null;
        private readonly IProcDefService procDefService = null;
        private Hashtable variableCache = new Hashtable();
        /// <summary>
        /// Set on every InitializeVariables call and read by frozenStateCheck and
        /// serviceExecutorError when they build FrozenProcess events; it stays null until
        /// InitializeVariables has run on this instance, and each later call replaces it.
        /// </summary>
        private IWFVariables _iVariablesImpl = null;
        /// <summary>
        /// Used only in start, where addBusinessDays turns CreationDate plus an hour count into the
        /// due date under the context's configuration.
        /// </summary>
        private readonly WFDateTime wfDateTime = null;
        private readonly ILoggerFactory logFactory = null;
        private readonly IFilePropertiesService FilePropertiesService = null;
        /// <summary>
        /// Supplies the tenant and teamspace filters in IsProcessRunning and is the context passed
        /// to the variables, item-name and file-property services.
        /// </summary>
        private readonly FinxContext finxContext = null;
        private readonly IUserService userService = null;
        private readonly ISVNameGenService SVNameGenService = null;
        private readonly ISchedulerManager schedulerManager = null;
        private readonly IProcessLifeCycleRepository processLifeCycleRepository = null;
        private readonly IAssignmentLifeCycleRepository assignmentLifeCycleRepository = null;

        /// <summary>
        /// Only stores the injected dependencies; nothing is validated here, so a null dependency
        /// first shows up where it is used.
        /// </summary>
        public ProcessService(IProcessRepository iProcessRepository, IProcDefService procDefService, IAssignmentService assignmentService, ILogger<ProcessService> Logger, ILoggerFactory logFactory,
            IFilePropertiesService FilePropertiesService, FinxContext finxContext, IUserService userService, IAssignmentRepository assignRepository, WFDateTime wfDateTime, ISVNameGenService SVNameGenService
            , INewDataItemService newDataItemService, ISchedulerManager schedulerManager
            , IProcessLifeCycleRepository processLifeCycleRepository, IAssignmentLifeCycleRepository assignmentLifeCycleRepository)
        {
            this.processRepository = iProcessRepository;
            this.assignmentService = assignmentService;
            this.procDefService = procDefService;
            this.logger = Logger;
            this.logFactory = logFactory;
            this.finxContext = finxContext;
            this.FilePropertiesService = FilePropertiesService;
            this.userService = userService;
            this.assignRepository = assignRepository;
            this.wfDateTime = wfDateTime;
            this.SVNameGenService = SVNameGenService;
            this.newDataItemService = newDataItemService;
            this.schedulerManager = schedulerManager;
            this.processLifeCycleRepository = processLifeCycleRepository;
            this.assignmentLifeCycleRepository = assignmentLifeCycleRepository;
        }
        #endregion

        #region read/write Process Model

        /// <summary>
        /// Uses the repository's own GetProcess lookup with no status or Inactive filter, then maps
        /// the entity to a model.
        /// </summary>
        public async Task<WFProcessModel> GetProcess(Guid processId)
        {
            logger.LogDebug("Entering");

            WF_Process process = await this.processRepository.GetProcess(processId);
            logger.LogDebug("Exiting");
            return WFMap.mapper.Map<WF_Process, WFProcessModel>(process);
        }

        /// <summary>
        /// Matches only an active (Inactive == 0) process whose Status is Running; when nothing
        /// matches, the null result is passed to the mapper as it is.
        /// </summary>
        public async Task<WFProcessModel> GetRunningProcess(Guid processId)
        {
            logger.LogDebug("Entering");

            WF_Process process = await this.processRepository.GetSingle(x => x.ID == processId && x.Status == (int)WFProcessState.Running && x.Inactive == 0);
            logger.LogDebug("Exiting");
            return WFMap.mapper.Map<WF_Process, WFProcessModel>(process);
        }

        /// <summary>
        /// Unlike GetRunningProcess, this filters on the caller's Inactive value and ignores
        /// Status, so passing 0 returns an active process in any state.
        /// </summary>
        public async Task<WFProcessModel> GetProcess(Guid processId, Int16 inactive)
        {
            logger.LogDebug("Entering");

            WF_Process process = await this.processRepository.GetSingle(x => x.ID == processId && x.Inactive == inactive);
            logger.LogDebug("Exiting");
            return WFMap.mapper.Map<WF_Process, WFProcessModel>(process);
        }

        /// <summary>
        /// Returns direct children only, those whose ParentProcessId is the given ID and that are
        /// active; grandchildren are not followed.
        /// </summary>
        public async Task<List<WFProcessModel>> GetChildProcess(Guid processId)
        {
            logger.LogDebug("Entering");
            List<WF_Process> process = await this.processRepository.Get(x => x.ParentProcessId == processId && x.Inactive == 0).ToListAsync();
            logger.LogDebug("Exiting");
            return WFMap.mapper.Map<List<WF_Process>, List<WFProcessModel>>(process);
        }

        /// <summary>
        /// Finds the process whose ID equals the ProcessId of the assignment with the given ID. It
        /// then splits the process's assignments by the History flag before mapping, so the model
        /// has open and historical assignments in separate lists.
        /// </summary>
        public async Task<WFProcessModel> GetProcessByAssignmentId(Guid assignmentId)
        {
            logger.LogDebug("Entering");
            WF_Process wf_process = await this.processRepository.GetSingle(x => x.ID == x._WFAssignment.Where(y => y.ID == assignmentId).FirstOrDefault().ProcessId);
            // A process that owns no such assignment is reported as an invalid assignment, not as
            // a missing process.
            if (wf_process == null)
            {
                string message = "Invalid assignment id: " + Convert.ToString(assignmentId);
                logger.LogError(message);
                throw new WorkflowException("InvalidAssignment", message);
            }
            // History 0 goes to WFAssignment and 1 to WFAssignmentHistory; an assignment with any
            // other History value lands in neither list.
            wf_process.WFAssignment = wf_process._WFAssignment.Where(x => x.History == 0).ToList();
            wf_process.WFAssignmentHistory = wf_process._WFAssignment.Where(x => x.History == 1).ToList();
            var ws_processModel = WFMap.mapper.Map<WF_Process, WFProcessModel>(wf_process);
            logger.LogDebug("Exiting");
            return ws_processModel;
        }

        /// <summary>
        /// Maps the model to a new entity, saves it, and maps the saved entity back, so the caller
        /// gets the entity's state after SaveChanges rather than its own input.
        /// </summary>
        public WFProcessModel AddProcess(WFProcessModel procModel)
        {
            logger.LogDebug("Entering");
            using (var transaction = this.BeginTransaction())
            {
                try
                {
                    WF_Process entity = WFMap.mapper.Map<WFProcessModel, WF_Process>(procModel);
                    this.processRepository.Add(entity);
                    this.processRepository.SaveChanges();

                    WFProcessModel returnValue = WFMap.mapper.Map<WF_Process, WFProcessModel>(entity);
                    // Commits only when this call opened the transaction; if an outer caller
                    // already holds one, the commit is left to that owner.
                    if (transaction.OwnTransaction)
                    {
                        transaction.CommitTran();
                    }
                    logger.LogDebug("Exiting");
                    return returnValue;
                }

                catch (Exception ex)
                {
                    // Rollback follows the same ownership rule, and the exception is always
                    // rethrown so an outer owner can roll back as well.
                    if (transaction.OwnTransaction)
                    {
                        transaction.RollbackTran();
                    }
                    logger.LogError(ex, "Error occurred while adding process.");
                    throw;
                }
            }
        }

        /// <summary>
        /// Wraps the repository's managed transaction; every caller in this class checks
        /// OwnTransaction before committing or rolling back.
        /// </summary>
        public IFinxDBTransactionManager BeginTransaction()
        {
            logger.LogDebug("Entering");
            var transaction = this.processRepository.BeginTransManaged();
            logger.LogDebug("Exiting");
            return transaction;
        }

        /// <summary>
        /// Answers whether a data file already has a workflow running under the given solution or
        /// library ID. The query counts all matches and the result is true for a count of one or
        /// more.
        /// </summary>
        public bool IsProcessRunning(Guid ReferenceId, Guid itemid)
        {
            logger.LogDebug("Entering");
            // Only running processes count, scoped to the current tenant and teamspace.
            int iCount = this.processRepository.Get(x => x.SolutionId_LibraryId == ReferenceId && x.DataFileId == itemid && x.Status == (int)WFProcessState.Running && x.TenantId == this.finxContext.TenantId && x.TeamspaceId == this.finxContext.TeamspaceId).Count();
            logger.LogDebug("Exiting");
            return iCount > 0;
        }
        #endregion

        #region Process start, Assignment Complete actions
        /// <summary>
        /// Start the  process and also to insert the assignment of ActivityType.Start 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="procModel"></param>
        public void start(WFContext context, WFProcessModel processModel, string note)
        {
            // The incoming model must already be in Running state; any other state is rejected
            // before the entity is loaded or anything is written.
            logger.LogDebug("Entering");

            if (processModel.Status != WFProcessState.Running)
            {
                logger.LogError("WF - Can start a {0} process", processModel.Status);
                string errMsg = string.Format("Cannot Cannot start a process in the state '{0}'", processModel.Status);
                throw new WorkflowException("ProcessStartError", errMsg);
            }

            // A definition without a start node cannot produce the first assignment, so the method
            // fails here before the entity is touched.
            WFActivityDefModel startNodeModel = this.procDefService.getStartNode(processModel.WFProcDefModel);
            if (startNodeModel == null)
            {
                logger.LogError("The process definition is missing a 'Start' node");
                throw new WorkflowException("The process definition is missing a 'Start' node.", "The process definition is missing a 'Start' node.");
            }

            // Blocks on the async repository call through Task.Run; the loaded entity, not the
            // incoming model, is what gets changed and saved.
            WF_Process processEntity = Task.Run(async () => await this.processRepository.GetProcess(processModel.ID)).Result;
            // Variables are bound before the start assignment is created, because
            // InitializeVariables also hands the binding to the assignment service.
            this.InitializeVariables(processEntity, processModel, processModel.WFProcDefModel);

            // create the first assignment of type ActivityType.Start 
            // We want to keep the start process assignment in the database since each subsequent sub process may copy some
            // of the variables they are interested in.
            WF_Assignment assignEntity = this.assignmentService.createInstance(startNodeModel, processEntity);
            this.assignRepository.AddAssignment(processEntity, assignEntity);

            // CreationDate is stamped in UTC and is the base for every due-date calculation that
            // follows.
            processEntity.CreationDate = DateTime.UtcNow;
            // status records whether OverrideDuration produced a due date; it stays false when the
            // override is empty or cannot be read, and false selects the definition's Duration
            // fallback.
            bool status = false;
            // An override is tried only when it is non-null and has a length above zero.
            if (processModel.WFProcDefModel.OverrideDuration != null && processModel.WFProcDefModel.OverrideDuration.Length > 0)
            {
                try
                {
                    object toi = processModel.WFProcDefModel.OverrideDuration;
                    if (toi is String)
                    {
                        // Surrounding whitespace and square brackets are removed first, so "
                        // [2.00:00:00] " becomes "2.00:00:00".
                        string data = ((string)toi).Trim();
                        data = data.Replace("[", "");
                        data = data.Replace("]", "");
                        toi = data;
                    }

                    if (toi is string)
                    {
                        try
                        {
                            // A TimeSpan string becomes whole hours: "2.00:00:00" gives TotalHours
                            // 48, and "1:30:00" gives 1.5, truncated to 1. That hour count is
                            // added to CreationDate through addBusinessDays.
                            TimeSpan ts = TimeSpan.Parse((string)toi);
                            processEntity.DueDate = this.wfDateTime.addBusinessDays(processEntity.CreationDate, (int)ts.TotalHours, context.ConfigurationContext);
                            status = true;
                        }
                        catch (Exception)
                        {
                            try
                            {
                                // Text that is not a TimeSpan is read as an absolute date and
                                // stored in UTC; if that also fails, the error is logged and
                                // status stays false.
                                DateTime dt = DateTime.Parse((string)toi);
                                processEntity.DueDate = dt.ToUniversalTime() as DateTime?;
                                status = true;
                            }
                            catch (Exception e)
                            {
                                logger.LogError("Process start failed with exception", e);
                                status = false;
                            }
                        }
                    }
                    else if (toi is DateTime)
                    {

                        // A DateTime override is converted to UTC and used directly as the due
                        // date, with no business-day calculation.
                        DateTime inputDate = (DateTime)toi;
                        inputDate = inputDate.ToUniversalTime();
                        processEntity.DueDate = inputDate;
                        status = true;
                    }
                    else if (toi is int)
                    {
                        // An integer override counts days and is multiplied by 24, the same hour
                        // unit the TimeSpan branch passes; 3 becomes 72.
                        processEntity.DueDate = this.wfDateTime.addBusinessDays(processEntity.CreationDate, ((int)toi) * 24, context.ConfigurationContext);
                        status = true;
                    }
                    else if (toi is float)
                    {
                        // Fractions are truncated before scaling, so 2.7 becomes 2 and then 48.
                        processEntity.DueDate = this.wfDateTime.addBusinessDays(processEntity.CreationDate, ((int)((float)toi)) * 24, context.ConfigurationContext);
                        status = true;
                    }
                    else if (toi is double)
                    {
                        // Same truncation as the float branch: 1.9 becomes 1 and then 24.
                        processEntity.DueDate = this.wfDateTime.addBusinessDays(processEntity.CreationDate, ((int)((double)toi)) * 24, context.ConfigurationContext);
                        status = true;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading the override is logged and leads to the Duration
                    // fallback instead of aborting the start.
                    logger.LogError("Process start failed with exception", ex);
                    status = false;
                }

            }
            // Reached when there is no override or it could not be used; the definition's Duration
            // is then added to CreationDate through addBusinessDays.
            if (status == false)
            {
                logger.LogInformation("DueDate is already set ");
                processEntity.DueDate = this.wfDateTime.addBusinessDays(
                    processEntity.CreationDate, processModel.WFProcDefModel.Duration, context.ConfigurationContext);
            }
            // The entity is marked Running explicitly before the assignment is started and the
            // entity saved.
            processEntity.Status = (int)WFProcessState.Running;

            // Can update the note here since due to optimistic concurrency entities are not shared across service calls.
            assignEntity.Note = note;

            // Start the assignment
            this.assignmentService.start(context, assignEntity, processEntity, processModel.WFProcDefModel);
            // Saved only after assignmentService.start has run, so whatever it changed on the
            // entities is included; this method opens no transaction of its own.
            this.processRepository.Update(processEntity);
            this.processRepository.SaveChanges();
            // The life-cycle row is built from the start assignment after the process has been
            // saved.
            ASSIGNMENT_LifeCycleModel assignLifeCycleModel = new ASSIGNMENT_LifeCycleModel();
            assignLifeCycleModel.AssignmentId = assignEntity.ID;
            assignLifeCycleModel.InternalTag = assignEntity.InternalTag;
            assignLifeCycleModel.ProcessId = assignEntity.ProcessId;
            // These Value reads require AssignedDate, CompletedDate and BlockID to be non-null at
            // this point; a null one throws InvalidOperationException.
            assignLifeCycleModel.AssignedDate = assignEntity.AssignedDate.Value;
            assignLifeCycleModel.CompletedDate = assignEntity.CompletedDate.Value;
            assignLifeCycleModel.BlockID = assignEntity.BlockID.Value;
            // The name comes from the first activity definition with the same internal tag, or is
            // null if none matches.
            assignLifeCycleModel.AssignmentName = processModel.WFProcDefModel.WFActivityDef.Where(x => x.InternalTag == assignEntity.InternalTag).Select(x => x.Name).FirstOrDefault();
            // The time is stored in whole hours, truncated: an assignment assigned and completed
            // 90 minutes apart records 1.
            assignLifeCycleModel.ProcessTime = (int)(assignEntity.CompletedDate.Value - assignEntity.AssignedDate.Value).TotalHours;
            assignLifeCycleModel.SolutionId = assignEntity.SolutionID;
            assignLifeCycleModel.Actor = assignEntity.Actor;
            assignLifeCycleModel.ActorUserId = assignEntity.ActorUserId;
            // Exceptions in this call are logged and swallowed, so a failed life-cycle insert does
            // not undo the start.
            AddAssignmentLifeCycleMOdel(assignLifeCycleModel);
            // Add queued events to dispatcher
            WFEvent evt = new WFEvent();
            // Events queued during the start fire only after the save, followed by the context's
            // post executors.
            evt.fireEvents(context, processModel.WFProcDefModel);
            this.ProcessPostExecutors(context);
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Moving the data from _WFAssignment of Parent process to WFAssignmentHistory. 
        /// </summary>
        /// <param name="processEntity"></param>
        /// <param name="assignmentEntity"></param>
        public void markAssignmentHistory(WF_Process processEntity, WF_Assignment assignmentEntity)
        {
            // Only an assignment still at History 0 is moved; a second call for the same
            // assignment does nothing.
            logger.LogDebug("Entering");
            // The history count gets incremented when the child process completes.
            if (assignmentEntity.History == 0)
            {
                logger.LogInformation("Assignment History count is 0");
                // The flag is set to 1 before the move, so the assignment carries it into the
                // history collection.
                assignmentEntity.History = 1;
                // Move the assignment
                this.assignRepository.RemoveAssignmentTemp(processEntity, assignmentEntity);
                this.assignRepository.AddAssignmentHistory(processEntity, assignmentEntity);
            }
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// THIS FUNCTIONALITY MOVED TO FR UNDER DataFile Update() 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="processEntity"></param>
        private void updateParentRegistry(WFContext context, WF_Process processEntity)
        {
        }

        /// <summary>
        /// Delegates to the full overload with no user data and isAutoApproved false.
        /// </summary>
        public async Task CompleteAssignment(WFContext context, WFProcessModel processModel,
                int thisTag, Guid thisId, bool approved, string note)
        {
            logger.LogDebug("Entering");
            await this.CompleteAssignment(context, processModel, thisTag, thisId, approved, note, null, false);
            logger.LogDebug("Exiting");
        }
        /// <summary>
        /// Delegates to the full overload with isAutoApproved false.
        /// </summary>
        public async Task CompleteAssignment(WFContext context, WFProcessModel processModel,
                int thisTag, Guid thisId, bool approved, string note, string userData)
        {
            logger.LogDebug("Entering");
            await this.CompleteAssignment(context, processModel, thisTag, thisId, approved, note, userData, false);
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// While the process is Running, completes the given assignment and checks whether the
        /// process would freeze. It then saves, fires the context's events and post executors,
        /// commits, and finally writes life-cycle records. A process that is not Running is left as
        /// it is and no error is raised.
        /// </summary>
        public async Task CompleteAssignment(WFContext context, WFProcessModel processModel,
                   int thisTag, Guid thisId, bool approved, string note, string userData, bool isAutoApproved)
        {
            logger.LogDebug("Entering");
            try
            {
                // Blocks on the entity load as start does, and a process whose SubStatus is
                // Cancelling is refused before any change is made.
                WF_Process processEntity = Task.Run(async () => await this.processRepository.GetProcess(processModel.ID)).Result;
                if (processEntity.SubStatus == (int)WFProcessSubState.Cancelling)
                {
                    throw new WorkflowException("ProcessSubStatusCancelling", "ProcessSubStatusCancelling");
                }

                // The definition is reloaded by DefId instead of being taken from the model, and
                // that copy drives the variables, the review rule and the freeze checks below.
                WFProcDefModel procDefModel = await this.procDefService.GetProcDef(processModel.DefId);
                this.InitializeVariables(processEntity, processModel, procDefModel);
                // new Guid throws FormatException unless the definition's Context holds a GUID
                // string, so a definition without one cannot complete assignments.
                Guid teamspace = new Guid(procDefModel.Context);

                Guid referenceId = processModel.SolutionId_LibraryId;
                Guid theItemId = processModel.DataFileId;

                if (processEntity.Status == (int)WFProcessState.Running)
                {
                    // Only the entity's WFAssignment collection is searched; an ID that is not in
                    // it is rejected as a missing assignment.
                    WF_Assignment thisAssgn = processEntity.WFAssignment.Where(x => x.ID == thisId).FirstOrDefault();
                    if (thisAssgn == null)
                    {
                        String exceptionMessage = String.Format("The assignment id '{0}' could not be found.", thisId.ToString());
                        logger.LogError(exceptionMessage);
                        throw new WorkflowException("WFProcess.MissingAssignmentError", exceptionMessage);
                    }

                    // SingleOrDefault throws if the definition has two activities with the same
                    // internal tag.
                    WFActivityDefModel activityDefModel = procDefModel.WFActivityDef.Where(x => x.InternalTag.Equals(thisAssgn.InternalTag)).SingleOrDefault();
                    // For Excel workflows, an activity marked RequireReview cannot be completed
                    // until its assignment has a ReviewDate.
                    if (thisAssgn.ReviewDate == null && activityDefModel.RequireReview && procDefModel.IsExcelWorkflow)
                    {
                        string exceptionMessage = "The process document has not been reviewed, hence assignment can not be completed.";
                        logger.LogError(exceptionMessage);
                        throw new WorkflowException("AssignmentNotReviewed", exceptionMessage); ;
                    }

                    using (var transaction = this.BeginTransaction())
                    {
                        try
                        {
                            // Note, user data and the auto-approval flag are written before
                            // completion, so the steps below and the saved row carry them.
                            thisAssgn.Note = note;
                            thisAssgn.UserData = userData;

                            thisAssgn.AutoApproved = isAutoApproved;

                            // serviceExecutorError either returns false or throws, and a throw
                            // ends in the rollback below. Completion and the freeze check
                            // therefore run only on the false path.
                            if (false == this.serviceExecutorError(context, procDefModel, processEntity, thisAssgn, note))
                            {
                                this.assignmentService.complete(context,
                                        processEntity, thisAssgn, procDefModel, approved);

                                // Runs after complete, so the active count reflects the state
                                // complete left behind; it throws when no active assignment
                                // remains.
                                this.frozenStateCheck(context, procDefModel, processEntity, thisAssgn);
                            }

                            this.processRepository.Update(processEntity);
                            await this.processRepository.SaveChangesAsync();

                            processModel = WFMap.mapper.Map<WF_Process, WFProcessModel>(processEntity);

                            // Events and post executors run before the commit, so a failure in
                            // either rolls the completion back when this call owns the
                            // transaction.
                            WFEvent wfEvent = new WFEvent();
                            wfEvent.fireEvents(context, procDefModel);
                            this.ProcessPostExecutors(context);

                            if (transaction.OwnTransaction)
                            {
                                transaction.CommitTran();
                            }

                            // Life-cycle records are written only after the commit. The time here
                            // is in whole seconds, so 90 minutes records 5400, and the name comes
                            // from the definition's activity.
                            ASSIGNMENT_LifeCycleModel assignLifeCycleModel = new ASSIGNMENT_LifeCycleModel();
                            assignLifeCycleModel.AssignmentId = thisAssgn.ID;
                            assignLifeCycleModel.InternalTag = thisAssgn.InternalTag;
                            assignLifeCycleModel.ProcessId = thisAssgn.ProcessId;
                            assignLifeCycleModel.AssignedDate = thisAssgn.AssignedDate.Value;
                            assignLifeCycleModel.CompletedDate = thisAssgn.CompletedDate.Value;
                            assignLifeCycleModel.BlockID = thisAssgn.BlockID.Value;
                            assignLifeCycleModel.AssignmentName = activityDefModel.Name;
                            assignLifeCycleModel.ProcessTime = (int)(thisAssgn.CompletedDate.Value - thisAssgn.AssignedDate.Value).TotalSeconds;
                            assignLifeCycleModel.SolutionId = thisAssgn.SolutionID;
                            assignLifeCycleModel.Actor = thisAssgn.Actor;
                            assignLifeCycleModel.ActorUserId = thisAssgn.ActorUserId;
                            AddAssignmentLifeCycleMOdel(assignLifeCycleModel);
                            // A non-null CompletionDate marks a finished process, so its overall
                            // time from CreationDate is recorded too, also in whole seconds.
                            if (processEntity.CompletionDate != null)
                            {
                                ProcessLifeCycleModel processLifeCycleModel = new ProcessLifeCycleModel();
                                processLifeCycleModel.ProcessId = processEntity.ID;
                                processLifeCycleModel.ProcessName = processEntity.Name;
                                processLifeCycleModel.CompletionDate = processEntity.CompletionDate.Value;
                                processLifeCycleModel.CreationDate = processEntity.CreationDate;
                                processLifeCycleModel.DataFileId = processEntity.DataFileId;
                                processLifeCycleModel.DefId = processEntity.DefId;
                                processLifeCycleModel.LibraryId = processEntity.LibraryId;
                                processLifeCycleModel.ProcessTime = (int)(processEntity.CompletionDate.Value - processEntity.CreationDate).TotalSeconds;
                                processLifeCycleModel.SolutionId = processEntity.SolutionId_LibraryId;
                                // Adds or updates the process row; like the assignment record, a
                                // failure here is only logged.
                                AddUpdateProcessLifeCycleMOdel(processLifeCycleModel);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Rolls back only an owned transaction and rethrows, and the outer
                            // catch then logs the same exception a second time.
                            logger.LogError(ex, "Exception thrown in completing assignment");
                            if (transaction.OwnTransaction)
                            {
                                transaction.RollbackTran();
                            }
                            throw;
                        }
                    }
                    logger.LogDebug("Exiting");
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Exception thrown in completing assignment");
                throw;
            }
        }
        #endregion

        #region Process complete
        public async Task<int> GetChildProcessCount(WFProcessModel theProcess)
        {

            logger.LogDebug("Entering");
            logger.LogDebug("Exiting");
            // Maps the model back to an entity only to pass it to the repository's child count.
            return await this.processRepository.GetChildProcessCount(WFMap.mapper.Map<WFProcessModel, WF_Process>(theProcess));
        }

        /// <summary>
        /// Performs all the operation required to complete a process. 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dispositionType"></param>
        /// <param name="processEntity"></param>
        public void CompleteProcess(WFContext context, DispositionType dispType, WF_Process processEntity)
        {
            // Sets the final status from the disposition, stamps CompletionDate and closes each
            // still-open assignment with one shared timestamp. The context's listener is notified
            // per closed assignment and then once for the process. Nothing is saved here;
            // ForcedComplete and CancelProcess persist the entity afterwards through
            // UpdateProcess.
            logger.LogDebug("Entering");
            switch (dispType)
            {
                case DispositionType.Completed:
                    processEntity.Status = (int)WFProcessState.Completed;
                    break;

                case DispositionType.Approved:
                    processEntity.Status = (int)WFProcessState.Approved;
                    break;

                case DispositionType.Rejected:
                    processEntity.Status = (int)WFProcessState.Rejected;
                    break;

                // PauseError is stored with the Rejected process status.
                case DispositionType.PauseError:
                    processEntity.Status = (int)WFProcessState.Rejected;
                    break;

                case DispositionType.Canceled:
                    processEntity.Status = (int)WFProcessState.Cancelled;
                    break;

                // Any other disposition throws before any field is changed; the message carries
                // the process ID.
                default:
                    String exceptionMessage = String.Format("The disposition '{0}' is unknown.", processEntity.ID);
                    logger.LogError(exceptionMessage);
                    throw new WorkflowException("UnknownProcessDisposition", exceptionMessage);
            }
            // One timestamp is shared by all assignments closed below, so they get the same
            // CompletedDate.
            DateTime timeNow = DateTime.UtcNow;

            processEntity.CompletionDate = DateTime.UtcNow;


            // SeqNo copies the process ID, and is left alone when the ID is the empty Guid.
            if (processEntity.ID != default(Guid))
                processEntity.SeqNo = processEntity.ID;

            foreach (WF_Assignment thisAssgn in processEntity.WFAssignment)
            {
                // Assignments the assignment service already treats as completed keep their own
                // CompletedDate and status and are not reported to the listener again.
                if (!this.assignmentService.isCompletedAssignment(thisAssgn))
                {
                    thisAssgn.CompletedDate = timeNow;
                    thisAssgn.Status = (int)WFAssignmentState.Completed;
                    if (context.Listener != null)
                    {
                        //get the assignmentModel
                        WFAssignmentModel assignmentModel = WFMap.mapper.Map<WF_Assignment, WFAssignmentModel>(thisAssgn);
                        context.Listener.AssignmentCompleted(context, assignmentModel);
                    }
                }
            }
            // The process notification follows all assignment notifications and uses a model
            // mapped from the updated entity.
            if (context.Listener != null)
            {
                WFProcessModel processModel = WFMap.mapper.Map<WF_Process, WFProcessModel>(processEntity);
                context.Listener.ProcessCompleted(context, processModel);
            }


            // A process with no parent (null or the empty Guid) has no parent registry to update.
            if (processEntity.ParentProcessId.GetValueOrDefault() != default(Guid))
            {
                this.updateParentRegistry(context, processEntity);
            }

            IGlobalConfiguration processSection = null;

            if (processSection != null && SVCoreUtility.IsAffirmative(
                processSection.GetValue("WorkflowProcessAutoCopyEnable", "false")))
            {
                logger.LogInformation("About to archive process data.");
            }
            else
            {
                logger.LogWarning("WorkflowProcessAutoCopyEnable key is false.");
            }
            logger.LogDebug("Exiting");
        }
        #endregion

        #region reassignment
        /// <summary>
        /// Returns the new assignment as a model, or null in four cases: the process is not
        /// Running, the ID is not found, the assignment is neither Assigned nor in Review, or the
        /// assignment service produces no new assignment.
        /// </summary>
        public async Task<WFAssignmentModel> ReAssignment(WFContext context, WFProcessModel wFProcessModel, Guid assignId, string actor, Guid UserId, string note)
        {
            logger.LogDebug("Entering");
            WFAssignmentModel assignModel = null;

            // The entity is loaded before the try block, so a failure in this load is not logged
            // by this method's catch.
            WF_Process processEntity = Task.Run(async () => await this.processRepository.GetProcess(wFProcessModel.ID)).Result;
            try
            {
                WFProcDefModel procDefModel = await this.procDefService.GetProcDef(wFProcessModel.DefId);
                this.InitializeVariables(processEntity, wFProcessModel, wFProcessModel.WFProcDefModel);

                if (processEntity.Status != (int)WFProcessState.Running)
                {
                    logger.LogDebug("Exiting");
                    return assignModel;
                }

                WF_Assignment thisAssgn = processEntity.WFAssignment.Where(x => x.ID == assignId).FirstOrDefault();
                if (thisAssgn == null)
                {
                    logger.LogWarning("Can't find Assignment Id {0}", assignId.ToString());
                    logger.LogDebug("Exiting");
                    return assignModel;
                }

                if ((thisAssgn.Status != (int)WFAssignmentState.Assigned) && (thisAssgn.Status != (int)WFAssignmentState.Review))
                {
                    logger.LogDebug("Exiting");
                    return assignModel;
                }

                // The assignment service picks the new performer; this method only checks state
                // before the call and saves after it.
                WF_Assignment newAssgn = this.assignmentService.ReAssignPerformer(context, processEntity, thisAssgn, procDefModel, actor, UserId, WFAllowAction.Reassign);

                if (newAssgn != null)
                {
                    logger.LogInformation("Assignment Id: {0} reassigned to {1}", newAssgn.ID, newAssgn.Actor);
                    // The note is stored on the original assignment, not on the one returned.
                    thisAssgn.Note = note;

                    // Saved without an explicit transaction, and events fire only when a new
                    // assignment was produced.
                    await this.processRepository.SaveChangesAsync();
                    assignModel = WFMap.mapper.Map<WF_Assignment, WFAssignmentModel>(newAssgn);
                    assignModel.WFProcess = null; // Applies to many to are relationships
                    WFEvent wfevent = new WFEvent();
                    wfevent.fireEvents(context, procDefModel);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Exception thrown while Reassignment");
                throw;
            }
            logger.LogDebug("Exiting");

            return assignModel;
        }
        #endregion

        #region Service functions

        /// <summary>
        /// Get's a managed name generator
        /// </summary>
        /// <returns></returns>
        public ISVNameGenService GetSVNameGenService()
        {
            // Returns the injected instance; no new generator is created per call.
            logger.LogDebug("Entering");
            return this.SVNameGenService;
        }

        /// <summary>
        /// Performs all the operations to bind the WorkflowModel Variables with corrsponding process Entity
        /// </summary>
        /// <param name="processEntity"></param>
        /// <param name="processModel"></param>
        /// <param name="procDefModel"></param>
        internal void InitializeVariables(WF_Process processEntity,
            WFProcessModel processModel, WFProcDefModel procDefModel)
        {
            // Builds a new VariablesProcessImpl for this entity and definition, chained to the
            // model's own variables implementation. It is kept in _iVariablesImpl so the freeze
            // checks can build events with it. The assignment service then gets the same instance
            // together with this service.
            logger.LogDebug("Entering");
            IWFVariables iVariablesImpl = new VariablesProcessImpl(processEntity,
            procDefModel, processModel.IVariablesImpl, this.userService, this.finxContext, this.logFactory);
            this._iVariablesImpl = iVariablesImpl;
            // Check whether any variable is defined for assignment service to initilize
            assignmentService.InitializeAssignVariables(iVariablesImpl, this);

            logger.LogDebug("Exiting");
        }

        internal void processDisposition(WFContext theContext, WFProcessModel processModel,
                        WF_Process processEntity, WFProcDefModel procDefModel)
        {
            // Picks the disposition handler from the model's Status, not the entity's. PauseError
            // goes to the Rejected handler, and states with no case, such as Running or Cancelled,
            // call nothing.
            logger.LogDebug("Entering");
            switch (processModel.Status)
            {
                case WFProcessState.Completed:
                    processModel.IDispositionImpl.Completed(theContext, processModel,
                                        procDefModel.Context, processEntity.SolutionId_LibraryId);
                    break;

                case WFProcessState.Approved:
                    processModel.IDispositionImpl.Approved(theContext, processModel,
                                          procDefModel.Context, processEntity.SolutionId_LibraryId);
                    break;

                case WFProcessState.Rejected:
                    processModel.IDispositionImpl.Rejected(theContext, processModel,
                                        procDefModel.Context, processEntity.SolutionId_LibraryId);
                    break;

                case WFProcessState.PauseError:
                    processModel.IDispositionImpl.Rejected(theContext, processModel,
                                          procDefModel.Context, processEntity.SolutionId_LibraryId);
                    break;
            }
            logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Check if the process frozen state
        /// </summary>
        /// <param name="context"></param>
        /// <param name="procDefModel"></param>
        /// <param name="processEntity"></param>
        /// <param name="assignment"></param>
        internal void frozenStateCheck(WFContext context, WFProcDefModel procDefModel, WF_Process processEntity,
                                WF_Assignment assignment)
        {
            // A freeze means the process is still Running but no assignment counts as active, so
            // nothing is left to move it forward. In that case a FrozenProcess event is queued,
            // the assignment is marked Frozen and a WorkflowException is thrown; inside
            // CompleteAssignment that exception rolls back an owned transaction.
            logger.LogDebug("Entering");
            if ((this.getActiveAssignmentCount(processEntity, procDefModel) == 0)
                && (processEntity.Status == (int)WFProcessState.Running))
            {

                // An activity definition with the assignment's tag is needed here for its email
                // formatting type and, below, its name.
                WFActivityDefModel theActivity = procDefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).FirstOrDefault();
                WFEvent theEvent = new WFEvent(assignment, this._iVariablesImpl, assignment.InternalTag, WFEventType.FrozenProcess, theActivity.EmailFormattingType, null);

                context.addEvent(theEvent);

                assignment.Status = (int)WFAssignmentState.Frozen;
                string msg = string.Format("Completion of task '{0}' will freeze the process. Please review the process logic.", theActivity.Name);
                logger.LogError(msg);
                throw new WorkflowException("WFAssignment.Frozen", msg);
            }
            logger.LogDebug("Exiting");
        }

        internal int getActiveAssignmentCount(WF_Process processEntity,
                WFProcDefModel procDefModel)
        {
            // Counts assignments in Assigned or Review state according to their activity's Type.
            // By the condition below, only And and Xor activities are left out, and Finite is
            // always counted. Example: one Assigned task and one Review assignment on an Xor
            // activity give 1.
            logger.LogDebug("Entering");
            int activeCount = 0;
            foreach (WF_Assignment assignment in processEntity.WFAssignment)
            {
                if (assignment.Status == (int)WFAssignmentState.Assigned ||
                    assignment.Status == (int)WFAssignmentState.Review)
                {
                    // Each Assigned or Review assignment needs a definition with its tag, because
                    // its Type is read next.
                    WFActivityDefModel actDef = procDefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).FirstOrDefault();
                    // Gateway assignments (Join, MultipleSplit, Split) are not counted; every
                    // other task that is Assigned or in Review is.
                    if (((actDef.Type != WFActivityType.And)
                        && (actDef.Type != WFActivityType.And)
                        && (actDef.Type != WFActivityType.Xor))
                        || (actDef.Type == WFActivityType.Finite))
                    {
                        activeCount++;
                    }
                }
            }
            logger.LogDebug("Exiting");
            return activeCount;
        }

        internal bool serviceExecutorError(WFContext context, WFProcDefModel procDefModel,
            WF_Process procesEntity, WF_Assignment assignment, string ErrMsg)
        {
            // Detects a service step that reported failure: the note starts with "Error:", the
            // process is Running and the assignment's Actor is empty. Example: note "Error:
            // timeout" on an assignment with Actor "" queues a FrozenProcess event, marks the
            // assignment Frozen and throws. Any other combination returns false, and because the
            // matching case throws, callers only ever receive false.
            logger.LogDebug("Entering");
            bool retVal = false;
            if ((ErrMsg != null) &&
                ErrMsg.StartsWith("Error:") &&
                (procesEntity.Status == (int)WFProcessState.Running)
                && assignment.Actor.Length.Equals(0))
            {
                WFActivityDefModel theActivity = procDefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).FirstOrDefault();
                WFEvent theEvent = new WFEvent(assignment, this._iVariablesImpl, assignment.InternalTag,
                                            WFEventType.FrozenProcess, theActivity.EmailFormattingType, null);
                context.addEvent(theEvent);

                assignment.Status = (int)WFAssignmentState.Frozen;
                retVal = true;
                string msg = string.Format("Completion of task  '{0}' will freeze the process.  Please review the process logic.", theActivity.Name);
                logger.LogError(msg);
                throw new WorkflowException("WFAssignment.Frozen", msg);
            }
            logger.LogDebug("Exiting");
            return retVal;
        }

        internal void ProcessPostExecutors(WFContext theContext)
        {
            // Runs the context's post executors in list order; an exception from one stops the
            // rest and reaches the caller.
            logger.LogDebug("Entering");
            foreach (IWFPostExecutor theExec in theContext.PostExecutors)
            {
                theExec.Execute(theContext);
            }
        }
        #endregion

        #region Forced Complete 
        public async Task ForcedComplete(WFContext context, WFProcessModel processModel,
                        bool isApproved, string user, string note)
        {
            // Only a Running model is acted on; any other status is just logged. Every failure,
            // including those from CompleteProcess or the save, is rethrown as a FinxException
            // that carries only the original message.
            logger.LogDebug("Entering");
            try
            {
                if (processModel.Status == WFProcessState.Running)
                {

                    WFProcDefModel procDefModel = await this.procDefService.GetProcDef(processModel.DefId);
                    WF_Process processEntity = Task.Run(async () => await this.processRepository.GetProcess(processModel.ID)).Result;
                    // Approval is the default; isApproved false switches both the disposition and
                    // the event type to rejection.
                    DispositionType dType = DispositionType.Approved;
                    WFEvent theEvent;
                    if (!isApproved)
                    {
                        theEvent = new WFEvent(processEntity, processModel.IVariablesImpl, WFEventType.ForcedRejetion, WFEmailFormattingType.DoNotFormat, null);
                        dType = DispositionType.Rejected;
                    }
                    else
                    {
                        theEvent = new WFEvent(processEntity, processModel.IVariablesImpl, WFEventType.ForcedApproval, WFEmailFormattingType.DoNotFormat, null);
                    }
                    // Each assignment the assignment service reports as completed gets an
                    // AssignmentForced event queued on the context.
                    foreach (WF_Assignment thisAssign in processEntity.WFAssignment)
                    {
                        if (this.assignmentService.isCompletedAssignment(thisAssign))
                        {
                            WFEvent theAssignmentEvent = new WFEvent(thisAssign, processModel.IVariablesImpl, thisAssign.InternalTag, WFEventType.AssignmentForced, WFEmailFormattingType.DoNotFormat, null);
                            context.addEvent(theAssignmentEvent);
                        }
                    }
                    string theNote = "";
                    // The note uses local server time and is stored on the entity before
                    // CompleteProcess runs, so it is saved along with the final status.
                    processEntity.IsForced = "Yes";
                    if (!isApproved)
                        theNote = string.Format("Forced completed(Rejected) by {0} at {1}: {2}", user, DateTime.Now.ToString(), note);
                    else
                        theNote = string.Format("Forced completed(Approved) by {0} at {1}: {2}", user, DateTime.Now.ToString(), note);

                    logger.LogInformation(theNote);
                    processEntity.Note = theNote;

                    // Complete the process forever
                    CompleteProcess(context, dType, processEntity);
                    // The process event is queued after CompleteProcess has set the final status,
                    // and it fires only after UpdateProcess has saved and updated the scheduler
                    // jobs.
                    context.addEvent(theEvent);
                    await UpdateProcess(context, processEntity, theNote);
                    theEvent.fireEvents(context, procDefModel);
                    // The disposition handler and post executors run last, after the process is
                    // persisted.
                    this.processDisposition(context, processModel, processEntity, procDefModel);
                    this.ProcessPostExecutors(context);
                }
                else
                {
                    logger.LogInformation("Process status is not in running state");
                }
            }
            catch (Exception e)
            {
                logger.LogError("Exception thrown: " + e.ToString());
                throw new FinxException("Error_While_Execution", e.Message);
            }
            logger.LogDebug("Exiting");
        }
        #endregion Forced 

        #region Cancel Process

        public async Task CancelProcess(WFContext context, WFProcessModel processModel, string user, string note)
        {
            // Follows the same sequence as ForcedComplete, with the Cancellation event and the
            // Canceled disposition. A model that is not Running is only logged, and failures are
            // rethrown as FinxException.
            logger.LogDebug("Entering");
            try
            {
                if (processModel.Status == WFProcessState.Running)
                {

                    WFProcDefModel procDefModel = await this.procDefService.GetProcDef(processModel.DefId);
                    WF_Process processEntity = Task.Run(async () => await this.processRepository.GetProcess(processModel.ID)).Result;

                    foreach (WF_Assignment thisAssign in processEntity.WFAssignment)
                    {
                        if (this.assignmentService.isCompletedAssignment(thisAssign))
                        {
                            WFEvent theAssignmentEvent = new WFEvent(thisAssign, processModel.IVariablesImpl, thisAssign.InternalTag, WFEventType.AssignmentForced, WFEmailFormattingType.DoNotFormat, null);
                            context.addEvent(theAssignmentEvent);
                        }
                    }
                    // Status is set to Cancelled here and again by CompleteProcess, which also
                    // stamps CompletionDate and closes open assignments.
                    processEntity.Status = (int)WFProcessState.Cancelled;
                    string theNote = string.Format("Cancelled by {0} at {1}: {2}", user, DateTime.Now.ToString(), note);

                    logger.LogInformation(theNote);
                    processEntity.Note = theNote;

                    // Complete the process forever
                    CompleteProcess(context, DispositionType.Canceled, processEntity);
                    WFEvent theEvent = new WFEvent(processEntity, processModel.IVariablesImpl, WFEventType.Cancellation, WFEmailFormattingType.DoNotFormat, null);
                    context.addEvent(theEvent);

                    await UpdateProcess(context, processEntity, theNote);
                    theEvent.fireEvents(context, procDefModel);
                    this.processDisposition(context, processModel, processEntity, procDefModel);
                    this.ProcessPostExecutors(context);
                }
                else
                {
                    logger.LogInformation("Process status is not in running state");
                }
            }
            catch (Exception e)
            {
                logger.LogError("Exception thrown: " + e.ToString());
                throw new FinxException("Error_While_Execution", e.Message);
            }
            logger.LogDebug("Exiting");

        }

        private async Task UpdateProcess(WFContext context, WF_Process processEntity, string Note)
        {
            // Saves the process, then each of its assignments with one save per assignment, then
            // marks this process's scheduler jobs as Cancelled with the note, all inside one
            // managed transaction. Both forced completion and cancellation use it, so their
            // scheduled jobs are marked Cancelled either way.
            logger.LogDebug("Entering");
            using (var transaction = this.BeginTransaction())
            {
                try
                {
                    this.processRepository.Update(processEntity);
                    await this.processRepository.SaveChangesAsync();

                    foreach (WF_Assignment thisAssign in processEntity.WFAssignment)
                    {
                        this.assignRepository.Update(thisAssign);
                        await this.assignRepository.SaveChangesAsync();
                    }

                    bool jobStatus = await this.schedulerManager.UpdateJobDetailsbyProcessId(DBJobStatus.Cancelled, Note, processEntity.ID);

                    if (transaction.OwnTransaction)
                    {
                        transaction.CommitTran();
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Exception thrown on updating process");
                    if (transaction.OwnTransaction)
                        transaction.RollbackTran();
                    throw;
                }
            }
            logger.LogDebug("Exiting");
        }
        #endregion Cancell 

        #region Update Process, File & Assignment

        public async Task<bool> UpdateDueDate(Guid processid, DateTime theNewDate)
        {
            // Returns true after saving, and throws for an unknown ID, so false is never returned.
            logger.LogDebug("Entering");
            WF_Process processprops = await this.processRepository.GetSingle(x => x.ID == processid);
            if (processprops != null)
            {
                // Only SaveChanges is called, with no Update, so the new date is stored only if
                // the repository tracks the entity GetSingle returned.
                processprops.DueDate = theNewDate;
                this.processRepository.SaveChanges();
                return true;
            }
            else
                logger.LogError("Invalid ProcessId");
            logger.LogDebug("Exiting");
            throw new WorkflowException("InvalidAssignment_ID", "Invalid ProcessId");
        }

        public async Task<bool> UpdateProcessAndDatafileName(WFProcessModel process, string name, object libtype)
        {
            // Renames a process and its data file's title. An empty or null name ends in the same
            // InvalidAssignment_ID exception used for an unknown process, and a name already taken
            // by another item ends in Duplicate_Item_Name. On success it returns true.
            logger.LogDebug("Entering");

            if (!string.IsNullOrEmpty(name))
            {
                // The name is set on the model as both Name and TaskItemTitle before the duplicate
                // check runs.
                process.Name = name;
                process.TaskItemTitle = name;
                var CheckIfNameExists = await this.newDataItemService.CheckDataItemByNameAsync(this.finxContext, process.LibraryId,
                             process.SolutionId_LibraryId, name);
                // A null Result means no item with that name exists in the library, and that is
                // the only case that goes on.
                if (CheckIfNameExists.Result == null)
                {
                    Task<FileProperties> fileProperties = Task.Run(async () =>
                    {
                        // libtype is unboxed as LibraryType, so it must hold that enum or its
                        // underlying integer type, or the cast throws.
                        return await this.FilePropertiesService.GetFileProperties(this.finxContext, process.SolutionId_LibraryId, (LibraryType)libtype, process.DataFileId);
                    });

                    // Blocks on the property lookup; with no properties found, the title update is
                    // skipped but the repository is still saved.
                    if (fileProperties.Result != null)
                    {
                        logger.LogInformation("File properties are not null");
                        FileProperties fileProps = fileProperties.Result;
                        // The properties must contain a Title entry; the new name becomes its
                        // value, and the update is waited on before the save.
                        fileProps["Title"].Value = name;
                        Task<bool> fileTask = Task.Run(async () => await this.FilePropertiesService.Update(fileProps, this.finxContext));
                        fileTask.Wait();
                        logger.LogInformation("File Properties has been updated.");
                    }
                    this.processRepository.SaveChanges();

                    return true;
                }
                else
                {
                    throw new WorkflowException("Duplicate_Item_Name", "DuplicateItemName");
                }
            }
            else
            {
                logger.LogError("Invalid ProcessId");
            }
            logger.LogDebug("Exiting");
            throw new WorkflowException("InvalidAssignment_ID", "Invalid ProcessId");
        }

        public async Task InsertAssignment(WFContext wfContext, WFProcessModel currentProcess, int tag, UserModel userModel)
        {
            // Adds an assignment for another user on an existing activity only when every check
            // below passes; otherwise it returns without error or event.
            WF_Process processEntity = await this.processRepository.GetProcess(currentProcess.ID);
            if (processEntity != null && userModel != null)
            {
                if (processEntity.Status == (int)WFProcessState.Running)
                {
                    WFActivityDefModel correspondingActivity = currentProcess.WFProcDefModel.WFActivityDef
                                                    .Where(a => a.InternalTag == tag).SingleOrDefault();
                    // The existing assignments come from the caller's model, not from the freshly
                    // loaded entity.
                    var currentAssignments = currentProcess._WFAssignment.Where(a => a.InternalTag == tag).ToList();
                    // The tag must map to an activity and already have assignments. None of them
                    // may belong to this user name, and at least one must be open, meaning not
                    // Completed, Started, Finite or Revoked. Example: a tag with one Assigned
                    // assignment for user A lets user B be added, while user A again, or a tag
                    // whose assignments are all Completed, is skipped.
                    if (correspondingActivity != null && currentAssignments.Count > 0
                        && !currentAssignments.Any(a => a.Actor == userModel.UserName)
                        && currentAssignments
                            .Any(a => a.Status != WFAssignmentState.Completed
                                    && a.Status != WFAssignmentState.Started
                                    && a.Status != WFAssignmentState.Finite
                                    && a.Status != WFAssignmentState.Revoked))
                    {

                        await this.assignmentService.InsertAssignment(processEntity,
                        correspondingActivity, userModel, wfContext.ConfigurationContext);

                        // Events queued during the insertion fire against the model's definition.
                        WFEvent wfevent = new WFEvent();
                        wfevent.fireEvents(wfContext, currentProcess.WFProcDefModel);

                    }
                }
            }
        }
        public async Task<bool> UpdateProcessSubStatus(Guid processid, WFProcessSubState processSubStatus)
        {
            // Sets and saves the sub-status and returns true, or throws Invalid_Data for an
            // unknown ID. CompleteAssignment refuses a process whose sub-status is Cancelling.
            logger.LogDebug("Entering");
            bool ret = false;
            WF_Process processprops = await this.processRepository.GetSingle(x => x.ID == processid);
            if (processprops != null)
            {
                processprops.SubStatus = (int)processSubStatus;
                this.processRepository.SaveChanges();
                ret = true;
            }
            else
            {
                logger.LogError("Invalid ProcessId");
                throw new WorkflowException("Invalid_Data", "Invalid ProcessId");
            }
            logger.LogDebug("Exiting");
            return ret;
        }
        #endregion
        #region Duedate

        public IQueryable<ProcessDueDateCountModel> GetProcessWithDueDates(FinxContext finxContext, int threshold, List<Guid> teamspaces)
        {
            // Returns a deferred query: the repository call and projection run only when the
            // result is enumerated, and they use the tenant of the finxContext parameter, not the
            // injected context.
            return this.processRepository.GetProcessesWithDueDate(finxContext.TenantId, threshold, teamspaces).Select(
               x => new ProcessDueDateCountModel
               {
                   AppName = x.AppName,
                   SolutionName = x.SolutionName,
                   NotDueSoon = x.NotDueSoon,
                   DueSoon = x.DueSoon,
                   OverDue = x.OverDue,
                   AppId = x.AppId,
                   SolutionId = x.SolutionId,
                   LibraryId = x.LibraryId,
                   Opentoday = x.Opentoday,
                   Faulted = x.Faulted
               });
        }

        #endregion
        public bool CanAbortProcess(Guid processId)
        {
            // True only when a process with this ID has SubStatus StartingApp; an unknown ID gives
            // false.
            return this.processRepository.Get(x => x.ID == processId & x.SubStatus == (int)WFProcessSubState.StartingApp).Any();
        }

        public void AddUpdateProcessLifeCycleMOdel(ProcessLifeCycleModel processLifeCycleMOdel)
        {
            logger.LogDebug("Entering");
            try
            {
                // Maps the record and hands it to the repository's add-or-update; any exception is
                // logged and swallowed, so callers carry on.
                ProcessLifeCycle processLifeCycle = WFMap.mapper.Map<ProcessLifeCycleModel, ProcessLifeCycle>(processLifeCycleMOdel);
                this.processLifeCycleRepository.AddUpdateprocessLifeCycle(processLifeCycle);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error occurred while adding/updating process life cycle.");
            }
            logger.LogDebug("Exiting");
        }

        public void AddAssignmentLifeCycleMOdel(ASSIGNMENT_LifeCycleModel assignmentLifeCycleMOdel)
        {
            logger.LogDebug("Entering");
            try
            {
                // A new ID is assigned on every call, so each call adds a separate row rather than
                // updating an earlier one; errors are logged and not rethrown.
                assignmentLifeCycleMOdel.ID = Guid.NewGuid();
                ASSIGNMENT_LifeCycle assignmentLifeCycle = WFMap.mapper.Map<ASSIGNMENT_LifeCycleModel, ASSIGNMENT_LifeCycle>(assignmentLifeCycleMOdel);
                this.assignmentLifeCycleRepository.Add(assignmentLifeCycle);
                this.assignmentLifeCycleRepository.SaveChanges();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error occurred while adding assignments in life cycle.");
            }
            logger.LogDebug("Exiting");
        }

        public async Task<Guid> GetDataFileIdToArchive(Guid TenantId, Guid TeamspaceId, Guid SolutionId, DateTime ArchiveDataBeforeDate)
        {
            logger.LogDebug("Entering");
            // Passes the filter straight to the repository and returns the data file ID it gives
            // back.
            Guid DataFileIdToArchive = await this.processRepository.GetDataFileIdToArchive(TenantId, TeamspaceId, SolutionId, ArchiveDataBeforeDate);
            logger.LogDebug("Exiting");
            return DataFileIdToArchive;
        }

        public async Task<List<WFProcessModel>> GetAllProcessForDataFile(Guid TenantId, Guid TeamspaceId, Guid SolutionId, Guid DataFileId)
        {
            // The repository call is synchronous. Each mapped model then gets its definition
            // through one awaited GetProcDef call per process, in sequence, so ten processes make
            // ten lookups.
            List<WF_Process> WF_Processes = this.processRepository.GetAllProcessForDataFile(TenantId, TeamspaceId, SolutionId, DataFileId);
            var processmodellist = WFMap.mapper.Map<List<WF_Process>, List<WFProcessModel>>(WF_Processes);
            foreach (WFProcessModel WFProcessModel in processmodellist)
            {
                WFProcessModel.WFProcDefModel = await this.procDefService.GetProcDef(WFProcessModel.DefId);
            }

            return processmodellist;
        }
    }
}
