/*
 * Drives single workflow assignments through their life: deciding when an activity may start,
 * resolving its performers and applying out-of-office delegation, completing it, and following
 * outgoing transitions to create and start the next assignments. start and complete call each
 * other recursively, so one completion can cascade through Notification, Set, Start, Action and
 * Loop activities until the flow reaches a task that waits on a person or an async plugin, or the
 * process ends. Loops use block IDs: startLoop creates a fresh Start assignment, endLoop closes
 * the block and either repeats or exits, and a stack caps nested restarts at 40. Evaluators,
 * events and history calls rely on the variables implementation and process service supplied
 * through InitializeAssignVariables, and both fields start null. Locking, due dates, ReviewDate
 * stamping and direct inserts go through the assignment repository.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.Extensions.Logging;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.Workflow.Shared.Models;

namespace MelriTro.Workflow
{
    /// <summary>
    /// Changes are made on the process entity's loaded assignment collection and through
    /// iAssignRep. Among the methods here, only SetReviewDate, UpdateDueDate, InsertAssignment and
    /// UnlockAllTasks call SaveChanges themselves; start, complete and the loop methods make no
    /// save call of their own.
    /// </summary>
    public class AssignmentService : IAssignmentService
    {
        private readonly IAssignmentRepository iAssignRep = null;
        private readonly ILogger<AssignmentService> Logger = null;
        private readonly ILoggerFactory loggerFactory = null;
        private WF_Process processEntityGlobal;
        private WFContext wFContext = null;
        /// <summary>
        /// Created here from the logger factory rather than injected; this one instance is handed
        /// to every evaluator, event and plugin call that this service makes.
        /// </summary>
        private readonly SVDateTime _svDT = null;
        private readonly IPerformerService perfService = null;
        /// <summary>
        /// processService and the variables implementation are not constructor dependencies;
        /// InitializeAssignVariables fills them after construction, and ReAssignPerformer,
        /// complete, moveBlockToHistory and invokePluginHelper all read processService.
        /// </summary>
        private IProcessService processService = null;
        private IWFVariables _iVariablesImpl = null;
        private readonly WFDateTime wfDateTime = null;
        private readonly IWFPluginFactory wfPluginFactory = null;
        private readonly FinxContext finxContext;
        private readonly IEvaluatorFactory evaluatorFactory;
        private readonly IOutOfOfficeDelegationService _outOfOfficeDelegationService = null;
        private readonly IActDefService actDefService;

        /// <summary>
        /// Holds the tags of loops whose restart is still running further up the call stack.
        /// endLoop pushes before calling start and pops after it, and it refuses a 41st nested
        /// restart. Because this is an instance field, the count is shared by every call made on
        /// the same service instance.
        /// </summary>
        Stack loopVisitedStack  = new Stack();

        public AssignmentService(IActDefService actDefService
            ,IAssignmentRepository assignRep
            ,IPerformerService perfService
            ,WFDateTime wfDateTime
            ,IWFPluginFactory wfPluginFactory
            ,ILoggerFactory loggerFactory
            ,FinxContext finxContext
            ,IEvaluatorFactory evaluatorFactory
            ,IOutOfOfficeDelegationService outOfOfficeDelegationService )
        {
            this.iAssignRep = assignRep;
            this.perfService = perfService;
            // The typed logger is built from the injected factory. The factory is also kept, so
            // the SVDateTime below can be created from it.
            this.Logger = new Logger<AssignmentService>(loggerFactory);
            this.loggerFactory = loggerFactory;
            this.wfDateTime = wfDateTime;
            this._svDT = new SVDateTime(loggerFactory);
            this.wfPluginFactory = wfPluginFactory;
            this.finxContext = finxContext;
            this.evaluatorFactory = evaluatorFactory;
            _outOfOfficeDelegationService = outOfOfficeDelegationService;
            this.actDefService = actDefService;
        }

        public IWFVariables IVariablesImpl { get => _iVariablesImpl; set => _iVariablesImpl = value; }

        /// <summary>
        /// Must run before start, complete or setValues. It supplies the variables implementation
        /// that every evaluator, event and $Format lookup reads, and the process service used for
        /// history, process completion and plugin callbacks.
        /// </summary>
        public void InitializeAssignVariables(IWFVariables _iVariablesImpl, IProcessService processService)
        {
            this.IVariablesImpl = _iVariablesImpl;
            this.processService = processService;           
        }

        /// <summary>
        /// Terminal states are Approved, Skipped, Completed and Rejected. Any other state,
        /// including ReAssigned, TransitionError and NotificationActive, returns false. The entity
        /// overload below applies the same set to the stored integer status.
        /// </summary>
        internal bool isCompletedAssignment(WFAssignmentModel assignModel)
        {            
            Logger.LogDebug("Entering");

            bool response = false;

            if (assignModel.Status == WFAssignmentState.Approved ||
                assignModel.Status == WFAssignmentState.Skipped ||
                assignModel.Status == WFAssignmentState.Completed ||
                assignModel.Status == WFAssignmentState.Rejected)
            {
                response = true;
            }

            Logger.LogDebug("Exiting");

            return response;
        }

        /// <summary>
        /// Records when the assigned user first opens a task. Throws WorkflowException for an
        /// unknown ID or when the caller is not the actor, and returns true only when it stamped
        /// and saved ReviewDate.
        /// </summary>
        public async Task<bool> SetReviewDate(Guid AssignmentId, string UserName)
        {
            Logger.LogDebug("Entering");            
            bool response = false;
            WF_Assignment assignment = await iAssignRep.GetSingle((filter => filter.ID == AssignmentId));
            if (assignment == null)
            {
                Logger.LogError("Invalid Assignment Id");
                throw new WorkflowException("InvalidAssignment_ID", "Invalid Assignment Id");
            }

            // Comparison ignores case; UserName must not be null or this throws.
            if (!UserName.Equals(assignment.Actor, StringComparison.InvariantCultureIgnoreCase))
            {
                Logger.LogDebug("Corresponding assignment does not belong to logged in user.");
                throw new WorkflowException("InvalidAssignmentUser", "Corresponding assignment does not belong to logged in user.");
            }
            
            // Only the first view of an open task is recorded; later calls return false without
            // saving.
            if (assignment.ReviewDate == null && (assignment.Status == (int)WFAssignmentState.Active || assignment.Status == (int)WFAssignmentState.Assigned || assignment.Status == (int)WFAssignmentState.NotificationActive))
            {
                assignment.ReviewDate = DateTime.UtcNow;
                response = true;
                iAssignRep.Update(assignment);
                await iAssignRep.SaveChangesAsync();
            }

            Logger.LogDebug("Exiting");            
            return response;
        }

        /// <summary>
        /// Returns null, not an empty sequence, when the definition has no transition collection.
        /// Otherwise it returns a lazy filter that runs again each time it is enumerated.
        /// </summary>
        internal IEnumerable<WFTransDefModel> getTrans(Func<WFTransDefModel, bool> predicate, WFProcDefModel prcoDefModel)
        {
            Logger.LogDebug("Entering");
            IEnumerable<WFTransDefModel> response = null;
            ICollection<WFTransDefModel> trans = prcoDefModel.WFTransDef;
            if (trans != null)
                response = trans.Where(predicate);
            Logger.LogDebug("Exiting");
            return response;

        }

        /// <summary>
        /// Searches only the assignments already loaded on the process entity, not the repository;
        /// no match returns null.
        /// </summary>
        internal WF_Assignment getAssignment(Func<WF_Assignment, bool> predicate, WF_Process processEntity)
        {
            Logger.LogDebug("Entering");
            WF_Assignment response = null;
            // SingleOrDefault throws if more than one assignment matches.
            response = processEntity.WFAssignment.Where(predicate).SingleOrDefault();
            Logger.LogDebug("Exiting");
            return response;
        }
        /// <summary>
        /// Lazy: the predicate runs when the caller enumerates, so assignments added to the process
        /// afterwards are included.
        /// </summary>
        internal IEnumerable<WF_Assignment> getAssignments(Func<WF_Assignment, bool> predicate, WF_Process processEntity)
        {
            Logger.LogDebug("Entering");
            IEnumerable<WF_Assignment> response = null;
            response = processEntity.WFAssignment.Where(predicate);
            Logger.LogDebug("Exiting");
            return response;

        }

        public bool isCompletedAssignment(WF_Assignment assignment)
        {
            Logger.LogDebug("Entering");
            bool response = false;

            if (assignment.Status == (int)WFAssignmentState.Approved ||
                assignment.Status == (int)WFAssignmentState.Skipped ||
                assignment.Status == (int)WFAssignmentState.Completed ||
                assignment.Status == (int)WFAssignmentState.Rejected)
            {
                response = true;
            }

            Logger.LogDebug("Exiting");

            return response;
        }

        /// <summary>
        /// An activity can have several assignments, one per performer, and it counts as completed
        /// only when all of them are terminal. Example: tag 5 with one Approved and one Assigned
        /// assignment gives false; once the second is Approved or auto-completed, it gives true.
        /// </summary>
        internal bool isActivityCompleted(WF_Process processEntity, int internalTag)
        {
            Logger.LogDebug("Entering");


            bool response = true;


            var assignments = processEntity.WFAssignment.Where(x => x.InternalTag == internalTag);

            // Where never returns null; an activity with no assignments counts as completed.
            if (assignments == null)
            {
                Logger.LogDebug("Assignments are null");
                return response;
            }

            foreach (var assign in assignments)
            {
                if (!isCompletedAssignment(assign))
                    response = false;
            }
            Logger.LogDebug("Exiting");
            return response;

        }


        /// <summary>
        /// Walks back over each transition into tag. An unfinished predecessor returns false at
        /// once, a finished one is judged by its condition, and a predecessor that was never
        /// created is checked recursively through its own inputs. Example: tag 7 is fed first from
        /// tag 3 (completed, condition false) and then from tag 4 (no assignment, every input of 4
        /// dead); this gives true. A tag with no incoming transitions gives false.
        /// </summary>
        internal bool isFalsePath(WFContext context,
            WFProcDefModel procDefModel,
            WF_Process processEntity, int tag)
        {
            Logger.LogDebug("Entering");
            bool responseType = false;
            IEnumerable<WFTransDefModel> transitions = procDefModel.WFTransDef.Where(x => x.ToTag == tag);

            foreach (WFTransDefModel thisTrans in transitions)
            {
                // Only the first assignment of the predecessor tag decides whether the predecessor
                // exists; isActivityCompleted then checks all of that tag's assignments.
                WF_Assignment assignEntity = processEntity.WFAssignment.Where(x => x.InternalTag == thisTrans.FromTag).FirstOrDefault();


                if (assignEntity != null)
                {
                    if (!isActivityCompleted(processEntity, assignEntity.InternalTag))
                    {
                        // An unfinished predecessor means the path may still fire, so it is not
                        // false.
                        return false;
                    }
                    WFEvaluator eval = evaluatorFactory.GetEvaluator(processEntity,IVariablesImpl, procDefModel, context, _svDT);;


                    if (thisTrans.Condition.Length > 0)
                    {
                        if (!eval.EvaluateLogicalExp(thisTrans.Condition))
                        {
                            responseType = true;

                        }
                    }

                    // An empty or true condition makes this path live, which ends the check.
                    if (!responseType)
                    {
                        return responseType;
                    }


                }
                else
                {
                    responseType = isFalsePath(context, procDefModel, processEntity, thisTrans.FromTag);
                    if (!responseType)
                    {
                        return responseType;
                    }

                }
            }
            Logger.LogDebug("Return: {0}", responseType);
            Logger.LogDebug("Exiting");
            return responseType;
        }

        public List<WFAssignmentModel> GetAssignment(Guid theProcessId, int theTag, SVDateTime svDT)
        {
            Logger.LogDebug("Entering");
            IQueryable<WF_Assignment> assignments = iAssignRep.Get(x => x.InternalTag == theTag);

            Logger.LogDebug("Exiting");
            // Filters only by tag; the process ID is not applied, so assignments of other
            // processes with the same tag are returned too.
            return WFMap.mapper.Map<List<WF_Assignment>, List<WFAssignmentModel>>(assignments.ToList());
        }

        /// <summary>
        /// Looks up by ID alone, with no actor or status check, unlike ValidateAssigneeAndStatus.
        /// </summary>
        public async Task<WFAssignmentModel> GetAssignmentByID(Guid assignmentID)
        {
            Logger.LogDebug("Entering");
            var response = await iAssignRep.GetSingle(x => x.ID == assignmentID);
            Logger.LogDebug("Exiting");
            return WFMap.mapper.Map<WFAssignmentModel>(response);


        }

        /// <summary>
        /// Gate used by start. An Xor activity is always ready, and an activity with no incoming
        /// transitions is ready too. For any other activity, each incoming transition must allow
        /// it: its source assignment exists, is completed and, outside engine version 2, its
        /// condition holds; or the source was never created and isFalsePath shows it can no longer
        /// fire. Example: an activity fed from tags 3 and 4, with 3 completed and 4 still Assigned,
        /// returns false, and complete then removes the new assignment.
        /// </summary>
        internal bool isReadyToBeAssigned(WFContext context
            , WF_Assignment assignEntity
            , WF_Process processEntity, WFProcDefModel procdefModel)
        {
            Logger.LogDebug("Entering");
            var thisActDef = procdefModel.WFActivityDef.Where(x => x.InternalTag == assignEntity.InternalTag).SingleOrDefault();

            if (thisActDef != null && thisActDef.Type == WFActivityType.Xor)
            {
                Logger.LogDebug("Active Def Model Type is Xor");
                Logger.LogDebug("Exiting");
                return true;
            }

            var transitions = procdefModel.WFTransDef.Where(x => x.ToTag == assignEntity.InternalTag);




            foreach (var thisTrans in transitions)
            {
                WF_Assignment theAssignment = processEntity.WFAssignment.Where(x => x.InternalTag == thisTrans.FromTag).FirstOrDefault();

                if (theAssignment != null)
                {

                    string _fromTask = procdefModel.WFActivityDef.Where(x => x.InternalTag == assignEntity.InternalTag).SingleOrDefault().Name;
                    string _transCondition = thisTrans.Condition;

                    if (!isActivityCompleted(processEntity, theAssignment.InternalTag))
                    {
                        Logger.LogDebug("Exiting");
                        return false;

                    }

                    // Engine version 2 definitions skip condition checks here; the condition was
                    // already evaluated when the transition was taken.
                    if (procdefModel.EngineVersion != 2)
                    {
                        WFEvaluator eval = evaluatorFactory.GetEvaluator(processEntity, IVariablesImpl, procdefModel, context, _svDT);

                        if (thisTrans.Condition.Length > 0)
                        {
                            if (!eval.EvaluateLogicalExp(thisTrans.Condition))
                            {
                                Logger.LogDebug("Exiting");

                                return false;
                            }
                        }
                    }

                }
                else
                {
                    if (!isFalsePath(context, procdefModel, processEntity, thisTrans.FromTag))
                    {
                        Logger.LogDebug("Exiting");
                        return false;

                    }
                }


            }

            Logger.LogDebug("Exiting");
            return true;
        }

        internal void calculateDueDate(WFProcDefModel procDefModel, WF_Assignment assignEntity, SVConfigurationContext theConfigurationContext)
        {
            Logger.LogDebug("Entering");

            var thisActDef = procDefModel.WFActivityDef.Where(x => x.InternalTag == assignEntity.InternalTag).SingleOrDefault();

            calculateDueDate(thisActDef, assignEntity, theConfigurationContext);
            Logger.LogDebug("Exiting");
        }

        internal void calculateDueDate(WFActivityDefModel actDef, WF_Assignment assignEntity, SVConfigurationContext theConfigurationContext)
        {
            Logger.LogDebug("Entering");
            DateTime actStartDate = DateTime.UtcNow;
            // The due date is the activity's Duration in hours from now, counted over weekdays by
            // WFDateTime. Example: starting Friday 10:00 UTC with Duration 30, the whole day moves
            // to Saturday and then on to Monday 10:00, and the remaining 6 hours give Monday
            // 16:00.
            DateTime dueDate = wfDateTime.addBusinessDays(actStartDate, actDef.Duration, theConfigurationContext);
            string _overrideDurViaDef = actDef.OverrideDurarion;

            if ((_overrideDurViaDef == null) || (_overrideDurViaDef.Length == 0))
                assignEntity.DueDate = dueDate;
            else
            {
                assignEntity.DueDate = dueDate;
                _overrideDurViaDef = _overrideDurViaDef.Replace("[", "");
                _overrideDurViaDef = _overrideDurViaDef.Replace("]", "");
                _overrideDurViaDef = _overrideDurViaDef.Trim();
                object _nativeDueDate = null;
                if (_nativeDueDate is DateTime)
                {
                    dueDate = (DateTime)_nativeDueDate;
                    dueDate = dueDate.ToUniversalTime();
                }
                else if (_nativeDueDate is System.String)
                {
                    try
                    {
                        dueDate = DateTime.Parse((System.String)_nativeDueDate);
                        dueDate = dueDate.ToUniversalTime();
                    }
                    catch (Exception) { }
                }

                if (dueDate >= actStartDate)
                    assignEntity.DueDate = dueDate;

            }
            Logger.LogDebug("Exiting");



        }

        /// <summary>
        /// Looks up the performer definition by exact, case-sensitive name. Returns null when the
        /// definition has no performer collection or no entry matches, and assignPerformers treats
        /// null as no performer. SingleOrDefault throws if two entries share the name.
        /// </summary>
        public WFPerformerDefModel getPerformerDef(WFContext context, string defName, WFProcDefModel procDefModel)
        {
            Logger.LogDebug("Entering");
            ICollection<WFPerformerDefModel> thePerfDefItems = procDefModel.WFPerformerDef;

            if (thePerfDefItems == null)
            {
                Logger.LogInformation("Exit getPerformerDef as null");                
                return null;
            }

            var response = thePerfDefItems.Cast<WFPerformerDefModel>().Where(perfdef => perfdef.Name == defName).SingleOrDefault();
            Logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Returns performer entities for the named definition. The service branch maps the
        /// returned models into new entities, while the loaded branch is a lazy filter over the
        /// process's own collection.
        /// </summary>
        public IEnumerable<WF_Performer> GetPerformers(WFContext context, string name, WF_Process processEntity)
        {
            Logger.LogDebug("Entering");
            IEnumerable<WF_Performer> response = null;


            // Performers stored on the loaded process take precedence; the service is queried only
            // when none are loaded.
            if (processEntity.WFPerformer == null ||processEntity.WFPerformer.Count() == 0)
            {

                IEnumerable<WFPerformerModel> wfPerformerModels = perfService.QueryByPerformerName(name, processEntity.ID);

                response = WFMap.mapper.Map<IEnumerable<WFPerformerModel>, IEnumerable<WF_Performer>>(wfPerformerModels);
            }
            else
            {
                response = processEntity.WFPerformer.Where(x => x.PerformerDefName == name && x.ProcId == processEntity.ID);
            }
            Logger.LogDebug("Exiting");
            return response;




        }

        /// <summary>
        /// Keeps only the performers who already finished the named activity (Approved for
        /// Approval, Completed for Normal); returns null when the definition or assignment
        /// collections are null.
        /// </summary>
        public IEnumerable<WF_Performer> Filter(WF_Process process,WF_Assignment assignment,
            IEnumerable<WF_Performer> existing, WFProcDefModel procdefModel, string activityName)
        {
            Logger.LogDebug("Entering");
            IEnumerable<WF_Performer> response = null;

            WFActivityDefModel _taskWFDef = procdefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).SingleOrDefault(); 

            if (this.Logger.IsEnabled(LogLevel.Debug))
            {
                LoggerExtensions.LogDebug(this.Logger, "Task Name: {0}", _taskWFDef.Name);   
            }
            
            ICollection<WFActivityDefModel> allTasksInProcess = procdefModel.WFActivityDef;
            ICollection<WF_Assignment> allAssignmentsInProcess = process.WFAssignment;
            IEnumerable<WF_Performer> _filterList = null;


            if (allTasksInProcess != null && allAssignmentsInProcess != null)
            {
                LoggerExtensions.LogDebug(this.Logger, " About to find the most recent actor for the task: " + activityName);
                // Pairs each loaded assignment with its activity definition by tag and keeps those
                // of the named activity, compared without case, that ended in the success state
                // for their type. Distinct drops an assignment that the join produced more than
                // once.
                var allAssignmentsNamedAsOursAndOutcomeOurs =

                    (from assign in allAssignmentsInProcess.Cast<WF_Assignment>()
                     join act in allTasksInProcess.Cast<WFActivityDefModel>()
                     on assign.InternalTag equals act.InternalTag
                     select new { assign, act }).Where(a =>
                     a.act.Name.Equals(activityName, StringComparison.InvariantCultureIgnoreCase) &&
                     ((a.assign.Status == (int)WFAssignmentState.Approved && a.act.Type == WFActivityType.Approval) ||
                      (a.assign.Status == (int)WFAssignmentState.Completed && a.act.Type == WFActivityType.Activity))
                     )
                     .Select(a => a.assign).Distinct()
                     ;


                
                if (allAssignmentsNamedAsOursAndOutcomeOurs != null)
                {
                    LoggerExtensions.LogDebug(this.Logger, "About to match the assigness with performers");
                    // Performers are matched to those assignments by comparing lowercased name
                    // with lowercased actor, so both values must be non-null. A performer is
                    // listed once per matching assignment, so someone who finished the activity
                    // twice appears twice. Example: performers alice and bob, with only ALICE
                    // having approved the restricting activity, leaves just alice.
                    _filterList =
                    (from perfs in existing.Cast<WF_Performer>()
                     join assigns in allAssignmentsNamedAsOursAndOutcomeOurs.Cast<WF_Assignment>()
                     on perfs.Name.ToLower() equals assigns.Actor.ToLower()
                     select perfs);

                    
                    if (_filterList != null)
                    {
                        LoggerExtensions.LogDebug(this.Logger, "Common Restrict Assignee user fetched ");
                    }

                }
            }

            response = _filterList;

            Logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Resolves who works on assignEntity in stages: the performer definition, the performer
        /// list, an optional context filter, then the RestrictAssignee filter. Any stage that
        /// leaves nobody queues a NoPerformer event and returns false, which start turns into an
        /// exception. Otherwise each performer slot is filled, delegation is checked for each
        /// actor, and Assignment events are queued.
        /// </summary>
        internal bool assignPerformers(WFContext context, WFProcDefModel procDefModel
            , WF_Assignment assignEntity, WF_Process processEntity)
        {

            Logger.LogDebug("Entering");
            IEnumerable<WF_Performer> _thePerformers;
            WFEvent theEvent = null;
            var actDef = procDefModel.WFActivityDef.Where(x => x.InternalTag == assignEntity.InternalTag).SingleOrDefault();

            // actDef.Performer holds the performer definition's name. The definition itself is
            // used only here, to test that it exists, and below, for its Type.
            WFPerformerDefModel _wfPerfDef = getPerformerDef(context, actDef.Performer, procDefModel);

            if (_wfPerfDef == null)
            {
                
                theEvent = new WFEvent(assignEntity,this.IVariablesImpl, assignEntity.InternalTag, WFEventType.NoPerformer, actDef.EmailFormattingType, _svDT);
                context.addEvent(theEvent);
                return false;

            }
            _thePerformers = GetPerformers(context, actDef.Performer, processEntity);
            // A context-level filter receives mapped models of the process and the assignment, and
            // its result replaces the performer list outright.
            if (context.PerformerFilter != null)
            {
                WFProcessModel _processModel = WFMap.mapper.Map<WF_Process, WFProcessModel>(processEntity);
                WFAssignmentModel _assignmentModel = WFMap.mapper.Map<WF_Assignment, WFAssignmentModel>(assignEntity);                
                _thePerformers = context.PerformerFilter.Filter(context, _processModel, _assignmentModel, _thePerformers);
            }

            if (_thePerformers == null || _thePerformers.Count() == 0)
            {
                //An actor could not be identified for activity:{0}
                theEvent = new WFEvent(assignEntity, this.IVariablesImpl, assignEntity.InternalTag, WFEventType.NoPerformer, actDef.EmailFormattingType, _svDT);
                context.addEvent(theEvent);
                return false;
            }

            // RestrictAssignee is assumed non-null; quotes are stripped before the activity name
            // is used as a filter.
            var _parsedRestrictedNodeName = actDef.RestrictAssignee.Replace("\"", "");
            // A non-empty RestrictAssignee names an earlier activity. Through Filter, only
            // performers who finished that activity stay eligible.
            if (!string.IsNullOrEmpty(_parsedRestrictedNodeName))
            {
                LoggerExtensions.LogInformation(this.Logger, string.Format("About to retrieve restricted assignee for the node {0} using restrcited node {1}", actDef.Name, _parsedRestrictedNodeName));
                if (_thePerformers != null && _thePerformers.Count() > 0)
                {
                    _thePerformers = Filter(processEntity, assignEntity,
                     _thePerformers, procDefModel, _parsedRestrictedNodeName);
                }
            }

            if (_thePerformers == null || _thePerformers.Count() == 0)
            {

                //An actor could not be identified for activity:{0}
                theEvent = new WFEvent(assignEntity,this.IVariablesImpl, assignEntity.InternalTag, WFEventType.NoPerformer, actDef.EmailFormattingType, _svDT);
                context.addEvent(theEvent);
                return false;
            }



            // The array is sized to the performer count, but for non-Multiple definitions only
            // slot 0 is filled, so only the first performer is assigned and the null slots are
            // skipped below.
            WF_Assignment[] theAssignments = new WF_Assignment[_thePerformers.Count()];
            // The original entity always takes slot 0, and so it is paired with the first
            // performer.
            theAssignments[0] = assignEntity;
            for (int i = 1; i < _thePerformers.Count(); i++)
            {


                // Only a TeamFromRole definition fans out: each further performer gets a mapped
                // copy of the assignment with a new ID, added to the process. Example: three
                // performers give the original plus two copies, paired with performers 0, 1 and 2.
                if (_wfPerfDef.Type == WFPerformerType.TeamFromRole)
                {
                    theAssignments[i] = WFMap.mapper.Map<WF_Assignment>(assignEntity);


                    theAssignments[i].ID = System.Guid.NewGuid();

                    iAssignRep.AddAssignment(processEntity, theAssignments[i]);

                }


            }
            int j = 0;
            foreach (WF_Assignment assgn in theAssignments)
            {

                // The performer index advances even for null slots so slot i always pairs with
                // performer i.
                WF_Performer rm = _thePerformers.ElementAt(j++);

                if (assgn != null)
                {

                    // Actor takes the performer's LookupKey, and the delegation query below
                    // compares FromUserName with this value.
                    assgn.Status = (int)WFAssignmentState.Assigned;
                    assgn.Actor = rm.LookupKey;
                    assgn.ActorUserId = rm.UserId;
                    assgn.AllowAction = (int)WFAllowAction.IncludeNotification;


                    //fetch delegate at this point
                    LoggerExtensions.LogInformation(this.Logger, "About to retrieve delegates.");
                    List<OdataOutOfOfficeDelegationModel> toSuggest = null;
                    OdataOutOfOfficeDelegationModel matchedDelegation = null;
                    // Result blocks synchronously on the delegation query. Only delegations active
                    // now from this actor are considered, and the first one whose rule matches
                    // wins.
                    toSuggest = _outOfOfficeDelegationService.GetDelegations(true).Result
                    .Where(x => x.EndDate >= System.DateTime.UtcNow && x.StartDate <= System.DateTime.UtcNow && x.FromUserName == assgn.Actor).ToList();
                    if (toSuggest != null && toSuggest.Count > 0)
                    {
                        LoggerExtensions.LogInformation(this.Logger, "Retrieved non-null delegates.");
                        LoggerExtensions.LogInformation(this.Logger, "About to pick the first that matches.");


                        WF_Process process = processEntity;
                        WFProcDefModel procdefModel = procDefModel;
                        string theValue;
                        // Each case either keeps matchedDelegation or sets it back to null. All
                        // keeps it unconditionally, the three name rules need a non-empty Value,
                        // and a delegation type with no case here is kept as well.
                        for (int _index = 0; _index < toSuggest.Count; _index++)
                        {
                            matchedDelegation = toSuggest[_index];
                            switch (matchedDelegation.Type)
                            {
                                case EnumOutOfOfficeDelegationType.All:
                                    LoggerExtensions.LogInformation(this.Logger, "Found a delegation that matches everything.");
                                    break;
                                case EnumOutOfOfficeDelegationType.NameStartsWith:
                                    LoggerExtensions.LogInformation(this.Logger, "About to test if the process name starts with the value.");
                                    theValue = matchedDelegation.Value;
                                    if (theValue != null && theValue.Length > 0)
                                    {
                                        //We are checking to see if process name section or title section
                                        //begins with the delegation value
                                        if (!process.TaskItemTitle.StartsWith(theValue) && !process.Name.StartsWith(theValue))
                                        {
                                            LoggerExtensions.LogInformation(this.Logger, "The process name does not start with the value.");
                                            matchedDelegation = null;
                                        }
                                        else
                                        {
                                            LoggerExtensions.LogInformation(this.Logger, "The process name starts with the value.");
                                        }
                                    }
                                    else
                                    {
                                        matchedDelegation = null;
                                    }
                                    break;
                                case EnumOutOfOfficeDelegationType.NameEndsWith:
                                    LoggerExtensions.LogInformation(this.Logger, "About to test if the process name ends with the value.");
                                    theValue = matchedDelegation.Value;
                                    if (theValue != null && theValue.Length > 0)
                                    {
                                        //We are checking to see if process name section or title section
                                        //end with the delegation value
                                        if (!procdefModel.Name.EndsWith(theValue) && !process.TaskItemTitle.EndsWith(theValue))
                                        {
                                            LoggerExtensions.LogInformation(this.Logger, "The process name does not end with the value.");
                                            matchedDelegation = null;
                                        }
                                        else
                                        {
                                            LoggerExtensions.LogInformation(this.Logger, "The process name ends with the value.");
                                        }
                                    }
                                    else
                                    {
                                        matchedDelegation = null;
                                    }
                                    break;
                                case EnumOutOfOfficeDelegationType.NameContains:
                                    LoggerExtensions.LogInformation(this.Logger, "About to test if the process name contains the value.");
                                    theValue = matchedDelegation.Value;
                                    if (theValue != null && theValue.Length > 0)
                                    {
                                        //We are checking to see if process name section contains
                                        //the delegation value
                                        //The title section is not searched to check for contains. Only starts and ends search titles
                                        if (process.Name.IndexOf(theValue) == -1)
                                        {
                                            LoggerExtensions.LogInformation(this.Logger, "The process name does not contain the value.");
                                            matchedDelegation = null;
                                        }
                                        else
                                        {
                                            LoggerExtensions.LogInformation(this.Logger, "The process name contains the value.");
                                        }
                                    }
                                    else
                                    {
                                        matchedDelegation = null;
                                    }
                                    break;
                            }

                            if (matchedDelegation != null) break;
                        }

                        // A matching delegation turns this assignment over to the delegate through
                        // ReAssignPerformer. That call records the original as ReAssigned and
                        // queues its own Assignment event naming the previous actor.
                        if (matchedDelegation != null)
                        {
                            WFPerformerModel wfPerformerModel1 = new WFPerformerModel(process.ID, rm.PerformerDefName, matchedDelegation.ToUserName, matchedDelegation.ToUserId, matchedDelegation.ToUserDisplayName, matchedDelegation.ToUserName, "key");
                            WFAllowAction action1 = WFAllowAction.IncludeNotification;

                            // The reassignment is applied to the original assignEntity, not the
                            // clone in assgn, while the note is written to assgn.
                            ReAssignPerformer(context, processEntity, assignEntity, procDefModel, matchedDelegation.ToUserName, matchedDelegation.ToUserId, action1);
                            assgn.Note = "Delegated to " + matchedDelegation.ToUserDisplayName;

                        }
                    }

                    // When a delegation applied, ReAssignPerformer has already queued the
                    // AssignmentCreated event, so none is added here.
                    if (matchedDelegation == null)
                    {
                        LoggerExtensions.LogInformation(this.Logger, "No delegates existed.");
                        theEvent = new WFEvent(assgn, this.IVariablesImpl, assgn.InternalTag, WFEventType.Assignment, actDef.EmailFormattingType, _svDT);
                        context.addEvent(theEvent);
                        
                    }


                }


            }
            Logger.LogDebug("Exiting");
            return true;


        }

        /// <summary>
        /// Hands an open (Active or Assigned) assignment to another user by cloning it. The clone
        /// gets a new ID, the new actor and Assigned status; the original is stamped completed, set
        /// to ReAssigned and sent to history. Returns the clone, or null with no changes when the
        /// original is in any other state. Example: an Assigned task of user A given to B leaves
        /// A's row ReAssigned and a new Assigned row for B, and the queued event carries A as
        /// previous actor.
        /// </summary>
        public WF_Assignment ReAssignPerformer(WFContext context
            , WF_Process processEntity
            , WF_Assignment assignEntity
            , WFProcDefModel procDefModel
            , string actor, Guid UserId
            , WFAllowAction allowAction = WFAllowAction.IncludeNotification)
        {
            Logger.LogDebug("Entering");
            if (assignEntity.Status != (int)WFAssignmentState.Active &&
                assignEntity.Status != (int)WFAssignmentState.Assigned)
            {
                Logger.LogDebug("Assignment Entity Status is neither Active nor Assigned");
                return null;
            }
            string prevActor = assignEntity.Actor;

            WFEvent theEvent = null;


            WF_Assignment assign = WFMap.mapper.Map<WF_Assignment>(assignEntity);
            assign.ID = System.Guid.NewGuid();
            assign.ActorUserId = UserId;
            // A new actor has not reviewed the task, so the review mark is cleared.
            assign.ReviewDate = null;
            assign.Status = (int)WFAssignmentState.Assigned;

            assign.Actor = actor;
            assign.AllowAction = (int)allowAction;
            DateTime _completeDate = default(DateTime);
            _completeDate = DateTime.UtcNow;
            assignEntity.CompletedDate = _completeDate;
            assignEntity.Status = (int)WFAssignmentState.ReAssigned;

            iAssignRep.AddAssignment(processEntity, assign);
            processService.markAssignmentHistory(processEntity, assignEntity);

            WFActivityDefModel _wfActDef = procDefModel.WFActivityDef.Where(x => x.InternalTag == assign.InternalTag).SingleOrDefault();

            theEvent = new WFEvent(assign,this.IVariablesImpl,assign.InternalTag, WFEventType.Assignment, _wfActDef.EmailFormattingType, _svDT,prevActor);
            context.addEvent(theEvent);
            Logger.LogDebug("Exiting");
            return assign;
        }

        /// <summary>
        /// Either returns true after a synchronous save or throws WorkflowException for an unknown
        /// ID; it never returns false.
        /// </summary>
        public async Task<bool> UpdateDueDate(Guid assignmentid, DateTime theNewDate)
        {
            Logger.LogDebug("Entering");
            WF_Assignment assignprops = await iAssignRep.GetSingle(x => x.ID == assignmentid);

            if (assignprops != null)
            {
                assignprops.DueDate = theNewDate;
                // The date is stored as given, with no UTC conversion and no check against the
                // assigned date.
                iAssignRep.SaveChanges();
                return true;
            }
            else

                Logger.LogError("Invalid Assignment Id");
            Logger.LogDebug("Exiting");
            throw new WorkflowException("InvalidAssignment_ID", "Invalid Assignment Id");
        }

        /// <summary>
        /// Activates one assignment. It returns true at once when the assignment is already
        /// terminal, and false when its inputs are not ready (complete then removes it). Otherwise
        /// it stamps the assigned and due dates and dispatches on the activity type. Approval and
        /// Activity stop once performers are assigned. Most other types complete within this call,
        /// and that recursion through complete starts the next activities.
        /// </summary>
        public bool start(WFContext context, WF_Assignment assignEntity, WF_Process processEntity, WFProcDefModel procDefModel)
        {
            Logger.LogDebug("Entering");
            DateTime _assignedDate = default(DateTime);
            Calendar _cal = CultureInfo.InvariantCulture.Calendar;
            WFEvent theEvent = null;
            WF_Assignment newLoopAssign = null;


            // Starting an assignment that already reached a terminal state changes nothing and
            // reports success.
            if (isCompletedAssignment(assignEntity))
            {
                return true;
            }

            if (!isReadyToBeAssigned(context, assignEntity, processEntity, procDefModel))
            {
                Logger.LogDebug("Assignment is not ready to be assigned.");
                return false;
            }

            _assignedDate = DateTime.UtcNow;
            assignEntity.AssignedDate = _assignedDate;

            calculateDueDate(procDefModel, assignEntity, context.ConfigurationContext);

            WF_Process _process = processEntity;

            // Data item types 4 and 10 use the solution/library ID; every other type uses the data
            // file ID.
            assignEntity.SolutionID = _process.ProcessDataItemType == 4
                || _process.ProcessDataItemType == 10
                ? _process.SolutionId_LibraryId : _process.DataFileId;

            var actDef = procDefModel.WFActivityDef.Where(x => x.InternalTag == assignEntity.InternalTag).SingleOrDefault();
            switch (actDef.Type)
            {
                case WFActivityType.Approval:
                case WFActivityType.Activity:

                    bool performersAssigned = assignPerformers(context, procDefModel, assignEntity, processEntity);
                    if (!performersAssigned)
                    {
                        string msg = string.Format("A workflow participant for swimlane '{0}' could not be found.",
                            actDef.Performer);
                        // A missing participant aborts the start with an exception, even though
                        // the event was already queued.
                        throw new WorkflowException("WFAssignment.MissingParticipant",
                            msg);
                    }

                    // Listeners are told about every assignment of the process that is now
                    // Assigned, including ones started earlier, not only those created by this
                    // call.
                    if (context.Listener != null)
                    {
                        ICollection<WF_Assignment> asgns = _process.WFAssignment;
                        foreach (WF_Assignment assign in asgns)
                        {
                            if (assign.Status == (int)WFAssignmentState.Assigned)
                            {
                                WFAssignmentModel assignmentModel = WFMap.mapper.Map<WF_Assignment, WFAssignmentModel>(assign);
                                context.Listener.AssignmentStarted(context, assignmentModel);
                            }
                        }
                        foreach (WFEvent thisEvent in context.WfEvents)
                        {
                            WF_Assignment assignment = thisEvent.getAssignment();
                            if (assignEntity.Status == (int)WFAssignmentState.Assigned)
                            {
                                WFAssignmentModel assignmentModel = WFMap.mapper.Map<WF_Assignment, WFAssignmentModel>(assignment);
                                context.Listener.AssignmentStarted(context, assignmentModel);
                            }
                        }
                    }

                    // SubStatus is reset to 0 when the flow stops at a person-facing task.
                    processEntity.SubStatus = 0;
                    break;


                // A Notification only queues its Notify event and completes at once, so no one
                // acts on it. The approved flag passed to complete matters only for Approval
                // types.
                case WFActivityType.Notification:
                    assignEntity.Status = (int)WFAssignmentState.Active;
                    theEvent = new WFEvent(assignEntity, this.IVariablesImpl, assignEntity.InternalTag, WFEventType.Notify, actDef.EmailFormattingType, _svDT);
                    context.addEvent(theEvent);
                    complete(context, processEntity, assignEntity, procDefModel, false);
                    break;

                case WFActivityType.Loop:
                    // The loop assignment is made Active so that complete accepts it, whether it
                    // is called now or later from endLoop.
                    assignEntity.Status = (int)WFAssignmentState.Active;
                    // A loop whose block cannot start (While false or no Start activity) is
                    // completed straight away so the flow continues past it.
                    newLoopAssign = startLoop(context, processEntity, procDefModel, assignEntity);
                    if (newLoopAssign == null)
                        complete(context, processEntity, assignEntity, procDefModel, false);
                    else
                        start(context, newLoopAssign, processEntity, procDefModel);
                    break;

                case WFActivityType.Start:
                    // A Start outside any loop is given the sole Originator as actor; with zero or
                    // several originators the actor is left as it was.
                    if (assignEntity.BlockID == -1)
                    {
                        // Looks up the performer definition named Originator, from the loaded
                        // process or from the performer service.
                        IEnumerable<WF_Performer> originators = GetPerformers(context, "Originator", processEntity);
                        if (originators != null && originators.Count() == 1)
                        {
                            WF_Performer originator = originators.ElementAt(0);
                            assignEntity.Actor = originator.LookupKey;
                            assignEntity.ActorUserId = originator.UserId;
                        }
                    }
                    assignEntity.Status = (int)WFAssignmentState.Active;
                    complete(context, processEntity, assignEntity, procDefModel, false);
                    break;

                case WFActivityType.Action:
                    assignEntity.Status = (int)WFAssignmentState.Active;

                    invokePlugin(context, _svDT, procDefModel, processEntity,
                      assignEntity, actDef);
                    // Because complete runs after this line, a cascade that reaches an End can
                    // overwrite SubStatus with the completed process state.
                    processEntity.SubStatus = 1;

                    // An Action stays Assigned with SubStatus 2 when its plugin is not in
                    // PluginMode and async is allowed for the tenant, so completion is left to a
                    // later call; otherwise it completes immediately. TenantId.Value throws if the
                    // tenant is unset.
                    if (!actDef.PluginMode && actDefService.isASyncAllowed(finxContext.TenantId.Value, actDef))
                    {
                        assignEntity.Status = (int)WFAssignmentState.Assigned;
                        processEntity.SubStatus = 2;
                    }
                    else
                    {
                        complete(context, processEntity, assignEntity, procDefModel, false);

                    }

                    break;

                case WFActivityType.Set:
                    assignEntity.Status = (int)WFAssignmentState.Active;
                    // setValues runs here for Set activities because complete skips setValues for
                    // Set and Action types. Other types get setValues from complete once their
                    // activity is finished.
                    setValues(context, processEntity, assignEntity, procDefModel);
                    complete(context, processEntity, assignEntity, procDefModel, false);
                    break;

                // Types without their own case, such as End, Xor and SubProcess, are activated and
                // completed at once. For End, complete then closes the process or the enclosing
                // loop.
                default:
                    assignEntity.Status = (int)WFAssignmentState.Active;
                    complete(context, processEntity, assignEntity, procDefModel, false);
                    break;
            }
            Logger.LogDebug("Exiting");
            return true;
        }

        //Validate logged in user and maintain assignment lifecycle
        public async Task<WFAssignmentModel> ValidateAssigneeAndStatus(Guid userId, Guid assignmentId)
        {
            Logger.LogDebug("Entering");
            // Returns null when the assignment is missing, belongs to another user, or is not in
            // an open state; a reassigned one is closed.
            WF_Assignment EntityAssignment = await iAssignRep.GetSingle(a => a.ID == assignmentId && a.ActorUserId == userId 
            && (a.Status == (int)WFAssignmentState.Assigned || a.Status == (int)WFAssignmentState.Active));

            Logger.LogDebug("Exiting");
            return WFMap.mapper.Map<WFAssignmentModel>(EntityAssignment);
        }

        /**
          * Set Values finds the values posted with the set activity
          * and evaluates each of them.
          */
        internal void setValues(WFContext context, WF_Process processEntity
            , WF_Assignment assignEntity, WFProcDefModel procDefModel)
        {
            // Applies an activity's SetParms. Placeholders for the activity, its first performer,
            // its dates and the process are substituted into the text. The text is then parsed
            // into named parameters, and each value is evaluated, with $Format values rendered
            // through ReplaceFormatFunction. Action activities and activities without SetParms
            // return at once.
            Logger.LogDebug("Entering");
            var actDef = procDefModel.WFActivityDef.Where(x => x.InternalTag == assignEntity.InternalTag).SingleOrDefault();

            if (actDef.Type == WFActivityType.Action)
                return;

            string _actParms = actDef.SetParms;
            Logger.LogDebug("parms: {0}", _actParms);

            //A lot of activities will not have SetParms value.  We will want to
            //return if there are not parms to set.
            if (_actParms == null || _actParms.Length == 0)
            {
                return;
            }



            // Placeholders are plain text replacements made in a fixed order. A value inserted for
            // one token that itself contains a later token, such as an activity name containing
            // [$Process.Name], is replaced again.
            _actParms = _actParms.Replace("[$Activity.Name]", actDef.Name);
            _actParms = _actParms.Replace("[$Activity.Description]", actDef.Description);

            var thePerformers = GetPerformers(context, actDef.Performer, processEntity);


            // [$Activity.Actor] takes the first performer's full name, else the name, else the
            // email, else an empty string. With no performers, the token stays in the text.
            if (thePerformers != null && thePerformers.Count() > 0)
            {
                WF_Performer _thePerformer = thePerformers.ElementAt(0);

                if (_thePerformer.FullName != null && _thePerformer.FullName.Length > 0)
                {
                    _actParms = _actParms.Replace("[$Activity.Actor]", _thePerformer.FullName);
                }
                else if (_thePerformer.Name != null && _thePerformer.Name.Length > 0)
                {
                    _actParms = _actParms.Replace("[$Activity.Actor]", _thePerformer.Name);
                }
                else if (_thePerformer.Email != null && _thePerformer.Email.Length > 0)
                {
                    _actParms = _actParms.Replace("[$Activity.Actor]", _thePerformer.Email);
                }
                else
                {
                    _actParms = _actParms.Replace("[$Activity.Actor]", "");
                }



            }

            DateTime _ccDate = assignEntity.CompletedDate.GetValueOrDefault();
            // DueDate and AssignedDate must have values, or Value throws; start sets both before
            // any completion.
            string _dueDate = _svDT.GetLocalizedTime(assignEntity.DueDate.Value, "");
            _actParms = _actParms.Replace("[$Activity.DueDate]", _dueDate);
            string _assignedDate = _svDT.GetLocalizedTime(assignEntity.AssignedDate.Value, "");
            _actParms = _actParms.Replace("[$Activity.AssignedDate]", _assignedDate);


            // Year 1 means DateTime's default value, shown as not completed.
            if (_ccDate.Year > 1)
            {
                string _compDate = _svDT.GetLocalizedTime(assignEntity.CompletedDate.Value, "");
                _actParms = _actParms.Replace("[$Activity.CompletedDate]", _compDate);


            }
            else
            {
                _actParms = _actParms.Replace("[$Activity.CompletedDate]", " Not Completed ");
            }



            _actParms = _actParms.Replace("[$Process.Name]", processEntity.Name);
            _actParms = _actParms.Replace("[$ProcessDefinition.Name]", procDefModel.Name);

            WFParms docparms = new WFParms();

            //In default forms case, the json string in the database contains &quot and has to be replaced with quote to avoid parse
            _actParms = _actParms.Replace("&quot;", "\"");
            docparms.parse(_actParms, true);

            foreach (string key in docparms.getKeys())
            {
                string parmValue = docparms.getParm(key);
                string parmName = key;


                object _result = null;
                if ((parmValue != null) && (parmValue.IndexOf("$Format") != -1))
                {
                    // Matches $Format("fmt", var) with optional spaces. Group 1 is the format text
                    // inside the quotes, and group 2 is the variable, optionally in brackets.
                    // Example: $Format("N2", [Amount]) gives N2 and [Amount].
                    string _regExPattern = "\\$Format\\([\\s]*\\\"([^\\\"]+)\\\"[\\s]*,[\\s]*([\\[]?[^\\]\\)]+[\\]]?)[\\s]*\\)";

                    // Fields carry the context to ReplaceFormatFunction, since a MatchEvaluator
                    // only receives the match; this makes the service unsafe to share across
                    // concurrent calls.
                    wFContext = context;
                    processEntityGlobal = processEntity;
                    _result = System.Text.RegularExpressions.Regex.Replace(parmValue, _regExPattern, new System.Text.RegularExpressions.MatchEvaluator(ReplaceFormatFunction));
                }
                else
                {
                    WFEvaluator eval = evaluatorFactory.GetEvaluator(processEntity, IVariablesImpl, procDefModel, context, _svDT);

                    _result = eval.EvaluateExp(parmValue);

                }

                parmName = parmName.Replace("[", "");
                parmName = parmName.Replace("]", "");

            }
            Logger.LogDebug("Exiting");
        }

        #region Format Date functions.

        /// <summary>
        /// Called once per $Format match. It strips one leading [ and one trailing ], reads the
        /// variable's native value and formats it with the captured pattern in the current culture.
        /// Example: N2 with Amount 1234.5 yields 1,234.50 under en-US. An unknown variable, which
        /// returns null, leaves the whole match text in place.
        /// </summary>
        private string ReplaceFormatFunction(System.Text.RegularExpressions.Match m)
        {
            Logger.LogDebug("Entering");
            string response = null;
            string _functionStr = m.Groups[1].ToString();
            string varExpr = m.Groups[2].ToString();

            if (varExpr.StartsWith("["))
            {
                varExpr = varExpr.Substring(1);
            }
            if (varExpr.EndsWith("]"))
            {
                varExpr = varExpr.Substring(0, varExpr.Length - 1);
            }

            object _nativeVal = IVariablesImpl.GetNativeVariable(varExpr);


            if (_nativeVal != null)
            {
                // An invalid format string throws FormatException here.
                response = string.Format("{0:" + _functionStr + "}", _nativeVal);
            }
            else
            {
                response = m.Groups[0].ToString();
            }
            Logger.LogDebug("Return: {0}", response);
            Logger.LogDebug("Exiting");
            return response;
        }


        #endregion



        internal bool hasPendingSubProcess(WFContext context, WF_Assignment assignEntity, int theSyncNode)
        {
            Logger.LogDebug("Entering");
            bool pending = false;

            Logger.LogDebug("Exiting");
            return pending;

        }

        /// <summary>
        /// Finishes one assignment and moves the flow on. Only Assigned, Active and TransitionError
        /// assignments qualify; others return silently. The status is set from the activity type
        /// and the approved flag, and approval vote rules may close sibling assignments. Once every
        /// assignment of the activity is terminal, it runs setValues and then either closes the
        /// process or loop (End) or creates and starts the targets of all transitions whose
        /// conditions hold.
        /// </summary>
        public void complete(WFContext context, WF_Process processEntity, WF_Assignment assignEntity, WFProcDefModel procDefModel, bool approved)
        {
            Logger.LogDebug("Entering");
            DateTime _currentDate = DateTime.UtcNow;
            if (assignEntity.Status != (int)WFAssignmentState.Assigned &&
                assignEntity.Status != (int)WFAssignmentState.Active &&
                assignEntity.Status != (int)WFAssignmentState.TransitionError)
            {
                LoggerExtensions.LogInformation(this.Logger, "The status is not correct to complete.");
                return;
            }
            WFProcessModel processModel = WFMap.mapper.Map<WF_Process, WFProcessModel>(processEntity);
            processModel.WFProcDefModel = procDefModel;


            WFActivityDefModel activityDef = procDefModel.WFActivityDef.Where(x => x.InternalTag == assignEntity.InternalTag).SingleOrDefault();


            if (activityDef.Type == WFActivityType.SubProcess)
            {
                if (hasPendingSubProcess(context, assignEntity, assignEntity.InternalTag))
                {
                    return;
                }

            }

            DateTime _cd = default(DateTime);
            _cd = DateTime.UtcNow;
            // The completion time is stamped before the outcome is set, and stamped again on each
            // retry from TransitionError.
            assignEntity.CompletedDate = _cd;

            LoggerExtensions.LogDebug(this.Logger, "About to complete assignment named '{0}'.", activityDef.Name);


            // Approval outcome depends on the approved flag; all other types end as Completed with
            // the approve disposition text if any.
            if (activityDef.Type == WFActivityType.Approval)
            {
                if (approved)
                {
                    assignEntity.Status = (int)WFAssignmentState.Approved;

                    if ((activityDef.ApproveDispText != null) && (activityDef.ApproveDispText.Length > 0))
                    {
                        assignEntity.Disposition = activityDef.ApproveDispText;
                    }
                }
                else
                {

                    assignEntity.Status = (int)WFAssignmentState.Rejected;

                    if ((activityDef.RejectDispText != null) && (activityDef.RejectDispText.Length > 0))
                    {
                        assignEntity.Disposition = activityDef.RejectDispText;
                    }
                }

                // LastApprover records the actor on a rejection as well as on an approval.
                processEntity.LastApprover = assignEntity.Actor;
                // Vote rules may close sibling assignments here, which lets the
                // isActivityCompleted check below succeed for the whole activity.
                completeApprovalType(assignEntity, processEntity, procDefModel, assignEntity.InternalTag);


                foreach (WF_Assignment assignment in processEntity.WFAssignment)
                {
                    // The mapped model is the current assignment, not the modified one being
                    // iterated, so the listener receives the same assignment once per modified
                    // sibling.
                    if (context.Listener != null && iAssignRep.IsRecordModified(assignment))
                    {
                        WFAssignmentModel assignmentModel = WFMap.mapper.Map<WF_Assignment, WFAssignmentModel>(assignEntity);
                        context.Listener.AssignmentCompleted(context, assignmentModel);
                    }
                }
            }

            else if (activityDef.Type != WFActivityType.Approval)
            {
                assignEntity.Status = (int)WFAssignmentState.Completed;

                if ((activityDef.ApproveDispText != null) && (activityDef.ApproveDispText.Length > 0))
                {
                    assignEntity.Disposition = activityDef.ApproveDispText;
                }
                // Among non-approval types, only Activity reports its completion to the listener.
                if (activityDef.Type == WFActivityType.Activity)
                {


                    if (context.Listener != null)
                    {
                        WFAssignmentModel assignmentModel = WFMap.mapper.Map<WF_Assignment, WFAssignmentModel>(assignEntity);
                        context.Listener.AssignmentCompleted(context, assignmentModel);
                    }
                }


            }


            // With multiple performers the activity only proceeds after the last of its
            // assignments closes; earlier completions stop here.
            if (isActivityCompleted(processEntity, assignEntity.InternalTag))
            {
                // setValues is skipped for Action and Set: Set already ran it in start, and
                // setValues itself returns at once for Action.
                if (activityDef.Type != WFActivityType.Action &&
                !(activityDef.Type == WFActivityType.Set)
                    )
                {
                    LoggerExtensions.LogDebug(this.Logger, "theActivityDef is not of Type Action or Set ");
                    setValues(context, processEntity, assignEntity, procDefModel);
                }



                if (activityDef.Type == WFActivityType.End)
                {

                    LoggerExtensions.LogDebug(this.Logger, "theActivityDef is of Type End ");


                    // An End inside a loop block (BlockID above 0) closes the loop's iteration
                    // rather than the process; the loop activity's tag is the block ID.
                    if (activityDef.BlockID > 0)
                    {
                        // endLoop receives the loop activity's own assignment, not this End
                        // assignment, and decides between repeating the loop and leaving it.
                        var loopStartAsgn = processEntity.WFAssignment.Where(x => x.InternalTag == assignEntity.BlockID).FirstOrDefault();
                        endLoop(context, loopStartAsgn, processEntity, procDefModel);
                    }
                    else
                    {
                            DispositionType _disposition = activityDef.Disposition;
                            // SubStatus is set to the completed process state before
                            // CompleteProcess receives the End activity's disposition.
                            processEntity.SubStatus = (int)WFProcessState.Completed;
                             processService.CompleteProcess(context, _disposition, processEntity);                        

                    }

                    // A lifecycle record is written for the End assignment whether it closed the
                    // process or only a loop iteration.
                    ASSIGNMENT_LifeCycleModel assignData = new ASSIGNMENT_LifeCycleModel();
                    assignData.AssignmentId = assignEntity.ID;
                    assignData.InternalTag = assignEntity.InternalTag;
                    assignData.ProcessId = assignEntity.ProcessId;
                    // AssignedDate and BlockID must be set here, or Value throws; ProcessTime is
                    // whole seconds between assigned and completed.
                    assignData.AssignedDate = assignEntity.AssignedDate.Value;
                    assignData.CompletedDate = assignEntity.CompletedDate.Value;
                    assignData.BlockID = assignEntity.BlockID.Value;
                    assignData.AssignmentName = activityDef.Name;
                    assignData.ProcessTime = (int)((assignEntity.CompletedDate.Value - assignEntity.AssignedDate.Value).TotalSeconds);

                    assignData.SolutionId = assignEntity.SolutionID;
                    assignData.Actor = assignEntity.Actor;
                    assignData.ActorUserId = assignEntity.ActorUserId;

                    processService.AddAssignmentLifeCycleMOdel(assignData);

                    LoggerExtensions.LogDebug(this.Logger, "Exiting");

                }
                else
                {
                    IEnumerable<WFTransDefModel> transitions = procDefModel.WFTransDef.Where(x => x.FromTag == assignEntity.InternalTag);
                    // Where never returns null, so this branch does not fire; an activity with no
                    // outgoing transitions simply creates nothing.
                    if (transitions == null)
                    {
                        LoggerExtensions.LogError(this.Logger, string.Format("No outgoing transitions were found for '{0}'.", activityDef.Name));

                        string message = string.Format("No outgoing transitions were found for '{0}'.", activityDef.Name);
                        throw new WorkflowException("NoOutgoingTransitions", message);

                    }

                    ArrayList assignmentsToAdd = new ArrayList();
                    bool atLeastOneTrue = false;
                    //We're making sure here that the assignments that are created are only 
                    //because of the condition being evaluation to true. 
                    WFEvaluator eval = null;
                    int _countTransitions = 0;
                    // Each transition from this activity is tested on its own, so several can
                    // fire. Example: from tag 2, with transitions to 3 (amount > 100) and to 4
                    // (empty condition), amount 50 creates only 4 and amount 150 creates both.
                    foreach (WFTransDefModel thisTrans in transitions)

                    {
                        _countTransitions++;
                        // Only the first assignment of the target tag is considered when deciding
                        // whether the target already exists.
                        WF_Assignment _existingAsgn = processEntity.WFAssignment.Where(x => x.InternalTag == thisTrans.ToTag).FirstOrDefault();
                        VariablesProcessImpl _impLocal = this.IVariablesImpl as VariablesProcessImpl;
                        


                        if (_existingAsgn != null)
                        {
                            // A target that is already completed is not restarted, but a true
                            // condition still counts as progress so the task is not reported as
                            // blocked.
                            if (isCompletedAssignment(_existingAsgn))
                            {
                                LoggerExtensions.LogDebug(this.Logger, "Assignment completed");
                                eval = evaluatorFactory.GetEvaluator(processEntity, IVariablesImpl, procDefModel, context, _svDT);

                                if (eval.EvaluateLogicalExp(thisTrans.Condition))
                                    atLeastOneTrue = true;
                                continue;
                            }
                        }
                        eval = evaluatorFactory.GetEvaluator(processEntity, IVariablesImpl, procDefModel, context, _svDT);


                        // An empty condition is treated as always true.
                        if (thisTrans.Condition.Length > 0)
                        {
                            if (!eval.EvaluateLogicalExp(thisTrans.Condition))
                            {
                                continue;
                            }
                        }



                        // A target whose assignment exists but is not terminal is reused rather
                        // than duplicated. Otherwise a fresh instance is created from the target's
                        // definition.
                        WF_Assignment nextAssign = _existingAsgn;
                        if (nextAssign == null)
                        {
                            WFActivityDefModel toTag = procDefModel.WFActivityDef.Where(x => x.InternalTag == thisTrans.ToTag).SingleOrDefault();
                            nextAssign = createInstance(toTag, processEntity);
                        }
                        
                        assignmentsToAdd.Add(nextAssign);
                        iAssignRep.AddAssignment(processEntity, nextAssign);
                    }

                    // Having transitions but no new targets, with no true condition on completed
                    // targets, marks the task TransitionError and throws; a later complete call is
                    // allowed from that state.
                    if (transitions.Count() > 0 && assignmentsToAdd.Count == 0)
                    {
                        if (atLeastOneTrue)
                        {
                            LoggerExtensions.LogDebug(this.Logger, "Exiting");

                            return;
                        }

                        var _assignAct = procDefModel.WFActivityDef.Where(x => x.InternalTag == assignEntity.InternalTag).SingleOrDefault();
                        WFEvent theEvent2 = new WFEvent(assignEntity,this.IVariablesImpl, assignEntity.InternalTag, WFEventType.TransitionError, _assignAct.EmailFormattingType, _svDT);
                        context.addEvent(theEvent2);
                        assignEntity.Status = (int)WFAssignmentState.TransitionError;

                        string theMessage = string.Format("The task '{0}' could not move forward.Please review outgoing transitions.", _assignAct.Name);
                        LoggerExtensions.LogError(this.Logger, string.Format("The task '{0}' could not move forward.Please review outgoing transitions.", _assignAct.Name));

                        throw new WorkflowException("WFAssignmentBlocked", theMessage);



                    }

                    // Targets are only started after every transition is evaluated; a target not
                    // yet ready (other incoming paths still open) is removed again so it can be
                    // created when its last predecessor completes.
                    foreach (WF_Assignment assign in assignmentsToAdd)
                    {
                        if (!start(context, assign, processEntity, procDefModel))
                        {
                            iAssignRep.RemoveAssignment(processEntity, assign);
                        }

                    }
                    LoggerExtensions.LogDebug(this.Logger, "Exiting");
                }
            }
            else
            {
                LoggerExtensions.LogDebug(this.Logger, "IsActivity failed is false");
                LoggerExtensions.LogDebug(this.Logger, "Exiting");
            }

        }

        /// <summary>
        /// Runs when an End inside a loop's block completes, and receives the loop's own
        /// assignment. It force-completes the block, evaluates the loop condition, and then either
        /// completes the loop, letting the flow continue past it, or moves the block to history and
        /// starts a new iteration. Example: an Until loop with condition count &gt;= 3 repeats
        /// while count is 1 or 2 and exits once count reaches 3; a While loop with count &lt; 3
        /// behaves the same way.
        /// </summary>
        internal void endLoop(WFContext context, WF_Assignment assignEntity
            ,  WF_Process processEntity, WFProcDefModel procDefModel)
        {
            Logger.LogDebug("Entering");

            WFActivityDefModel loopAct = procDefModel.WFActivityDef.Where(x => x.InternalTag == assignEntity.InternalTag).SingleOrDefault();


            if (loopAct.Type != WFActivityType.Loop)
            {
                Logger.LogDebug("Activity Def Type is Not Loop");
                return;
            }

            string _eval = loopAct.Condition;



            // Every unfinished assignment in the block, and in nested loop blocks, is marked
            // Completed before the condition is evaluated.
            completeBlockAssingment(processEntity, procDefModel, assignEntity.InternalTag);


            WFEvaluator evaluator = evaluatorFactory.GetEvaluator(processEntity, IVariablesImpl, procDefModel, context, _svDT);

            // An empty condition counts as true. An Until loop without one exits after its first
            // pass, and a While loop without one keeps repeating until the nesting guard below
            // throws.
            bool loopCondition = true;

            if (_eval.Length > 0)
            {
                loopCondition = evaluator.EvaluateLogicalExp(_eval);
            }

            /** If the type of the loop is until then the loop does not get repeated if
             *  the condition evaluates to true (the condition is evaluated at the end).
             *  If the type is while then the loop does not get repeated if the condition
             *  evaluates to false (the condition is evaluated at the top).
             */
            WF_Assignment newLoopAssign;
            if (
                loopAct.LoopType != LoopType.While
                )

            {

                Logger.LogDebug("Activity Def Type is not While condition");

                if (loopCondition)
                {
                    // Completing the loop assignment, which start left Active, follows the loop's
                    // outgoing transitions like any other activity.
                    complete(context, processEntity, assignEntity, procDefModel, false);
                    Logger.LogDebug("Exiting");
                    return;
                }

                // Before a repeat the block's assignments, including nested loop blocks, go to
                // history so the next iteration starts with fresh instances.
                moveBlockToHistory(procDefModel, processEntity, assignEntity.InternalTag);

            }
            else if (
                loopAct.LoopType == LoopType.While
                )
            {
                Logger.LogDebug("Activity Def Type is While condition");
                if (!loopCondition)
                {
                    complete(context, processEntity, assignEntity, procDefModel, false);
                    Logger.LogDebug("Exiting");
                    return;
                }

                moveBlockToHistory(procDefModel, processEntity, assignEntity.InternalTag);
            }

            // The While condition is evaluated again inside startLoop; a null result also means no
            // Start activity exists in the block, and the loop is then completed.
            newLoopAssign = startLoop(context, processEntity, procDefModel, assignEntity);


            if (newLoopAssign == null)
            {
                complete(context, processEntity, assignEntity, procDefModel, false);
            }
            else
            {
                //Here we check the count of the stack that is
                //currently representing a "call" of this routine ( endLoop() ).
                //So, we'll cut this off at 40.
                if (loopVisitedStack.Count < 40)
                {
                    loopVisitedStack.Push(assignEntity.InternalTag);
                    start(context, newLoopAssign, processEntity, procDefModel);
                    // The pop must follow start so the count reflects only restarts still on the
                    // call stack.
                    loopVisitedStack.Pop();
                }
                else
                {
                    var _actName = procDefModel.WFActivityDef.Where(x => x.InternalTag == assignEntity.InternalTag).SingleOrDefault().Name;
                    var _sd = string.Format("The loop '{0}' has repeated more than 40 times and a stack overflow is imminent.Execution must be halted.",
                        _actName);
                    LoggerExtensions.LogError(this.Logger, _sd);
                    throw new Exception(_sd);
                }


            }
            Logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Creates, but does not start, the Start assignment of a new iteration. Until loops always
        /// enter, because their condition is checked only in endLoop; While loops enter only when
        /// the condition holds. Returns null when the activity is not a loop, the While condition
        /// fails, or the block has no Start.
        /// </summary>
        internal WF_Assignment startLoop(WFContext context, WF_Process processEntity
            , WFProcDefModel procDefModel, WF_Assignment assignEntity)
        {
            Logger.LogDebug("Entering");
            WFActivityDefModel loopAct = procDefModel.WFActivityDef.Where(x => x.InternalTag == assignEntity.InternalTag).SingleOrDefault();

            WF_Assignment response = null;
            if (loopAct.Type != WFActivityType.Loop)
            {
                Logger.LogDebug("Activity Definition is not Loop");
                Logger.LogDebug("Exiting");
                return response;
            }



            //Get back the loop condition.  If it evaluates to true then 
            //we're going to start the loop.  If not we're not going to start the loop.

            string _eval = loopAct.Condition;

            /** Only start the loop if the type of the loop is while and the loop
             *  is evaluated to true.
             */
            if (loopAct.LoopType == LoopType.While
                )
            {
                Logger.LogDebug("Loop Type is While consition");
                WFEvaluator evaluator = evaluatorFactory.GetEvaluator(processEntity, IVariablesImpl, procDefModel, context, _svDT);



                if (_eval.Length > 0)
                {
                    if (!evaluator.EvaluateLogicalExp(_eval))
                    {
                        //If the condition is not true and we start the loop
                        //at the top (with a "while" loop type) then we're going to 
                        //hold off the loop restart sequence here.
                        Logger.LogDebug("Evaluate Logical Expression failed");
                        Logger.LogDebug("Exiting");
                        return response;
                    }
                }
            }

            /** Look for the start activity of this loop's block and
             *  create a new assignment for it, if there is one.
             */
            WFActivityDefModel loopStartDef = getLoopStartDef(procDefModel, assignEntity.InternalTag);
            if (loopStartDef != null)
            {
                Logger.LogDebug("Loop Start is not null");
                // createInstance raises the iteration number here because the new assignment is a
                // Start in the block.
                WF_Assignment assign2 = createInstance(loopStartDef, processEntity);
                iAssignRep.AddAssignment(processEntity, assign2);

                response = assign2;
            }


            Logger.LogDebug("Exiting");
            return response;
        }


        /** This is the factory method for creating assignments. It takes an 
         *  activity definition and creates an assignment instance based on that.
         */
        public WF_Assignment createInstance(WFActivityDefModel actDefModel, WF_Process processEntity)
        {
            Logger.LogDebug("Entering");
            WF_Assignment assignment = new WF_Assignment();

            // Every instance gets fresh ID and SeqNo values. Status, actor and dates stay unset
            // for the caller to fill.
            assignment.ID = System.Guid.NewGuid();
            assignment.SeqNo = System.Guid.NewGuid();
            assignment.InternalTag = actDefModel.InternalTag;
            assignment.BlockID = actDefModel.BlockID;


            // Max over assignments of the same block, 0 when none. Example: existing iterations 1
            // and 2 give a new Start iteration of 3 and other activities in the block keep 2.
            int iteration = processEntity._WFAssignment
                .Where(x => x.BlockID == actDefModel.BlockID)
                .Select(x => x.LoopIteration)
                .DefaultIfEmpty(0)
                .Max();

            // Activities outside any loop (BlockID -1) keep the default LoopIteration.
            if (assignment.BlockID != -1)
            {


                if (actDefModel.Type == WFActivityType.Start)
                {
                    // The first Start in a block gets iteration 1; each later Start raises the
                    // iteration by one, and later activities in the block reuse the current value.
                    if (iteration > 0)
                    {
                        assignment.LoopIteration = iteration + 1;
                    }
                    else
                    {
                        assignment.LoopIteration = 1;
                    }
                }
                else
                {
                    assignment.LoopIteration = (int)iteration;
                }



            }

            Logger.LogDebug("Exiting");
            return assignment;
        }

        /// <summary>
        /// The Start of a loop's block is the Start activity whose BlockID equals the loop's tag;
        /// SingleOrDefault throws if a block has two.
        /// </summary>
        public WFActivityDefModel getLoopStartDef(WFProcDefModel procDefModel, int internalTag)
        {
            Logger.LogDebug("Entering");
            WFActivityDefModel response = null;
            if (procDefModel.WFActivityDef != null)
            {
                Logger.LogDebug("Activity Definition is not null");
                response = procDefModel.WFActivityDef.Cast<WFActivityDefModel>()
                   .Where(actdef => actdef.BlockID == internalTag && actdef.Type == WFActivityType.Start).SingleOrDefault();

            }
            Logger.LogDebug("Exiting");
            return response;
        }


        /// <summary>
        /// Sends every assignment of the block to history through the process service, so a
        /// repeated iteration starts without them. Nothing happens when the process has no
        /// assignment collection.
        /// </summary>
        internal void moveBlockToHistory(WFProcDefModel procdefModel, WF_Process processEntity, int blockId)
        {
            Logger.LogDebug("Entering");
            IEnumerable<WF_Assignment> loopAssignments = getAssignmentByBlockID(processEntity, blockId);

            if (loopAssignments == null)
            {
                Logger.LogDebug("Exiting");
                return;
            }
            // ToList copies the set because marking history may change the process's assignment
            // collection during the loop.
            foreach (WF_Assignment obj in loopAssignments.ToList())
            {
                // Nested loops are moved first, depth first, so inner blocks go to history with
                // their parent.
                if (procdefModel.WFActivityDef.Where(x => x.InternalTag == obj.InternalTag).SingleOrDefault().Type == WFActivityType.Loop)
                    moveBlockToHistory(procdefModel, processEntity, obj.InternalTag);
                processService.markAssignmentHistory(processEntity, obj);
            }
            Logger.LogDebug("Exiting");

        }


        /// <summary>
        /// Lazy filter over the loaded assignments. Returns null rather than an empty sequence when
        /// the process has no assignment collection.
        /// </summary>
        internal IEnumerable<WF_Assignment> getAssignmentByBlockID(WF_Process processEntity, int blockID)
        {
            Logger.LogDebug("Entering");
            IEnumerable<WF_Assignment> response = null;
            if (processEntity.WFAssignment != null)
            {

                response = processEntity
                                .WFAssignment
                                .Cast<WF_Assignment>()
                                .Where(assign => assign.BlockID == blockID);
            }
            Logger.LogDebug("Exiting");
            return response;
        }

        /// <summary>
        /// Closes every open assignment of a block as Completed, all with one shared timestamp. A
        /// nested loop's block is descended into only when the nested loop's own assignment was
        /// still open here.
        /// </summary>
        internal void completeBlockAssingment(WF_Process processEntity, WFProcDefModel procdefModel, int blockId)
        {
            Logger.LogDebug("Entering");
            IEnumerable<WF_Assignment> loopAssignments = getAssignmentByBlockID(processEntity, blockId);

            if (loopAssignments == null)
            {
                LoggerExtensions.LogInformation(this.Logger, "Block assignments is null");
                Logger.LogDebug("Exiting");
                return;
            }

            DateTime _completeDate = default(DateTime);
            _completeDate = DateTime.UtcNow;

            foreach (WF_Assignment obj in loopAssignments)
            {
                // Only open assignments are closed, so completion dates of finished ones are kept.
                if (!isCompletedAssignment(obj))
                {
                    obj.Status = (int)WFAssignmentState.Completed;
                    obj.CompletedDate = _completeDate;
                    if (procdefModel.WFActivityDef.Where(x => x.InternalTag == obj.InternalTag).SingleOrDefault().Type == WFActivityType.Loop)
                        completeBlockAssingment(processEntity, procdefModel, obj.InternalTag);
                }
            }
            Logger.LogDebug("Exiting");

        }

        /**
        * Complete all siblings and mark them processed
        */
        internal void completeApprovalType(WF_Assignment assignEntity, WF_Process processEntity,
            WFProcDefModel procdefmodel, int internalTag)
        {
            Logger.LogDebug("Entering");
            int numApproved = 0;
            int numRejected = 0;

            WFActivityDefModel thisActDef = procdefmodel.WFActivityDef.Where(x => x.InternalTag == assignEntity.InternalTag).SingleOrDefault();

            //Only assignments of the type 'Approval' go through this routine.

            if (thisActDef.Type != WFActivityType.Approval)
            {
                Logger.LogDebug("Activity Definition Type is Approval");
                Logger.LogDebug("Exiting");
                return;
            }

            if (thisActDef.ApprovalType == ApprovalType.Unanimous)
            {
                Logger.LogDebug("Activity Definition Type is Unanimous");
                Logger.LogDebug("Exiting");
                return;
            }


            var assignments = processEntity.WFAssignment.Where(x => x.InternalTag == internalTag);

            if (assignments == null)
            {
                Logger.LogDebug("Assignment List is NULL");
                Logger.LogDebug("Exiting");
                return;
            }

            numApproved = assignments.Cast<WF_Assignment>().Where(assign => assign.Status == (int)WFAssignmentState.Approved).Count();

            numRejected = assignments.Cast<WF_Assignment>().Where(assign => assign.Status == (int)WFAssignmentState.Rejected).Count();



            //calculate  rejection

            int percentApproved = ((numApproved * 100) / assignments.Count());
            int percentRejected = (numRejected * 100) / assignments.Count();

            DateTime _autoApprDate = default(DateTime);
            _autoApprDate = DateTime.UtcNow;

            // VoteCount is compared against a percentage for Plurality and NegativePlurality, not
            // against a number of votes.
            if ((thisActDef.ApprovalType == ApprovalType.FirstVote && numApproved > 0) ||
                (thisActDef.ApprovalType == ApprovalType.FirstRejection && numRejected > 0) ||
                (thisActDef.ApprovalType == ApprovalType.FirstVoteOrRejection && (numRejected > 0 || numApproved > 0)) ||
                (thisActDef.ApprovalType == ApprovalType.Plurality && (percentApproved >= thisActDef.VoteCount)) || (thisActDef.ApprovalType == ApprovalType.NegativePlurality && (percentRejected >= thisActDef.VoteCount)))
            {

                // The acting assignment is already terminal and keeps its Approved or Rejected
                // status. Only open siblings become Completed, with AutoApproved set.
                foreach (WF_Assignment obj in assignments)
                {
                    if (!isCompletedAssignment(obj))
                    {
                        obj.Status = (int)WFAssignmentState.Completed;
                        obj.CompletedDate = _autoApprDate;
                        obj.AutoApproved = true;
                    }
                }
            }
            Logger.LogDebug("Exiting");

        }


        internal void invokePlugin(WFContext context, SVDateTime svDT, WFProcDefModel procDefModel, WF_Process processEntity,
           WF_Assignment assignEntity, WFActivityDefModel actDef)
        {
            Logger.LogDebug("Entering");
            // A first attempt is made without XML; only when that returns false is the plugin
            // invoked again with the XML from context.XmlSource, so a plugin that returns false
            // may run twice.
            if (!invokePluginHelper(context, false, svDT, procDefModel, processEntity, assignEntity, actDef))
            {
                invokePluginHelper(context, true, svDT, procDefModel,
                    processEntity, assignEntity, actDef);
            }
            Logger.LogDebug("Exiting");
        }

        /// <summary>
        /// Builds the positional context and assignment arrays and a variable model, then calls the
        /// plugin factory's EventRaised by plugin name and returns its result. With useXml set, it
        /// first fetches XML from context.XmlSource. It returns false without calling the plugin
        /// when there is no source or the XML is empty.
        /// </summary>
        private bool invokePluginHelper(WFContext context, bool useXml, SVDateTime svDT, WFProcDefModel procDefModel, WF_Process processEntity,
           WF_Assignment assignEntity, WFActivityDefModel actDef)
        {

            if (this.Logger.IsEnabled(LogLevel.Debug))
            {
                LoggerExtensions.LogDebug(this.Logger, "Entering");
                LoggerExtensions.LogDebug(this.Logger, "Use XML: {0}", useXml);
            }


            bool response = false;

            string theXML = null;
            

            if (useXml)
            {
                if (context.XmlSource == null)
                {
                    LoggerExtensions.LogInformation(this.Logger, "BRANCH: WFContext XML Source is null.  About to return false.");
                    return false;
                }

                WFProcessModel _processModel = WFMap.mapper.Map<WF_Process, WFProcessModel>(processEntity);
                _processModel.WFProcDefModel = procDefModel;
                // GetXml receives a process model freshly mapped from the entity, with the process
                // definition attached.
                theXML = context.XmlSource.GetXml(context, svDT, _processModel.ID, _processModel);

                if (theXML == null || theXML.Length == 0)
                {
                    LoggerExtensions.LogInformation(this.Logger, "The XML is null.  About to return false.");
                    return false;
                }
            }




            bool theDebugEnabled = this.Logger.IsEnabled(LogLevel.Debug);
            bool theErrorEnabled = this.Logger.IsEnabled(LogLevel.Error);
            if (theDebugEnabled)
            {
                LoggerExtensions.LogDebug(this.Logger, "WFProcessDef Id: " + procDefModel.ID.ToString());
                LoggerExtensions.LogDebug(this.Logger, "WFActivityDef Id: " + actDef.ID.ToString());
            }
            // The positional order of these arrays is what the plugin factory receives, so
            // inserting or reordering entries shifts every later index for the plugins.
            object[] contextProps = new object[]{
            procDefModel.ContextPath,
            procDefModel.Context,
            procDefModel.DocOrForm,
            processEntity.SolutionId_LibraryId,
            context.HostName
            };

            if (theDebugEnabled)
            {
                LoggerExtensions.LogDebug(this.Logger, "Context Path: " + procDefModel.ContextPath);
                LoggerExtensions.LogDebug(this.Logger, "Context: " + procDefModel.Context);
                LoggerExtensions.LogDebug(this.Logger, "Doc Title: " + procDefModel.DocOrForm);
                LoggerExtensions.LogDebug(this.Logger, "Reference Id: " + processEntity.SolutionId_LibraryId.ToString());
                LoggerExtensions.LogDebug(this.Logger, "Host: " + context.HostName);
            }


            object[] assignProps = new object[]{
            processEntity.ID,
            assignEntity.ID,
            actDef.PluginArgs,
            null,
            null,
            assignEntity.InternalTag,
            procDefModel.ID,
            actDef.PluginMode,
            actDef.Name,
            processEntity.ProcessDataItemType
            };

            if (theDebugEnabled)
            {
                LoggerExtensions.LogDebug(this.Logger, "Process Id: " + processEntity.ID.ToString());
                LoggerExtensions.LogDebug(this.Logger, "Assignment Id: " + assignEntity.ID.ToString());
                LoggerExtensions.LogDebug(this.Logger, "Internal Tag: " + assignEntity.InternalTag.ToString());
                LoggerExtensions.LogDebug(this.Logger, "Plugin Arguments: " + actDef.PluginArgs);
            }

            LibraryType theDataItemType;
            // TryParse leaves the default LibraryType when the numeric data item type is not
            // parseable; no error is raised.
            Enum.TryParse(processEntity.ProcessDataItemType.ToString(), out theDataItemType);

            // LibraryType comes from the parsed data item type; the store ID is the process's
            // solution or library ID, and the item ID is its data file ID.
            WFPluginFactoryVariableModel _wfPluginVariableModel = new WFPluginFactoryVariableModel()
            {
                LibraryType = theDataItemType,
                TeamSpaceId = context.TeamspaceId,
                TenantId = context.TenantId,
                StoreId = processEntity.SolutionId_LibraryId,
                ItemId = processEntity.DataFileId,
                LibraryId = processEntity.LibraryId
            };
            // The factory is handed this service and the process service so plugins can call back
            // into them; this must happen before EventRaised.
            wfPluginFactory.assignmentservice = this;
            wfPluginFactory.processService = this.processService;
            response = wfPluginFactory.EventRaised(actDef.PluginName, contextProps, assignProps, theXML, _wfPluginVariableModel);


            LoggerExtensions.LogInformation(this.Logger, "Invoked 'EventRaised'.");

            Logger.LogDebug("Exiting");

            return response;
        }

        public string GetLeastBusyActorForSolution(Guid SolutionId, List<string> usernameList)
        {
            return iAssignRep.GetLeastBusyActorForSolution(SolutionId, usernameList);

        }

        /// <summary>
        /// Adds an assignment for a given user directly, with no readiness check, performer
        /// resolution, delegation or event. It is created Assigned, with dates, solution ID and due
        /// date set the way start sets them, and then saved at once.
        /// </summary>
        public async Task InsertAssignment(WF_Process processEntity,
            WFActivityDefModel activityDefinition,
            UserModel assignee,
            SVConfigurationContext theContext)
        {
            WF_Assignment newAssignment = createInstance(activityDefinition, processEntity);

            newAssignment.Actor = assignee.UserName;
            newAssignment.ActorUserId = assignee.UserId;
            newAssignment.Status = (int)WFAssignmentState.Assigned;
            newAssignment.AllowAction = (int)WFAllowAction.IncludeNotification;

            newAssignment.SolutionID = processEntity.ProcessDataItemType == 4 || processEntity.ProcessDataItemType == 10
            ? processEntity.SolutionId_LibraryId : processEntity.DataFileId;
            newAssignment.AssignedDate = DateTime.UtcNow;

            calculateDueDate(activityDefinition, newAssignment, theContext);



            iAssignRep.AddAssignment(processEntity, newAssignment);
            await iAssignRep.SaveChangesAsync();
        }


        public bool HasLockedTasks(Guid? ProcessId, Guid? AssignmentId, int InternalTag)
        {
            bool hasLockedTask = false;

            hasLockedTask = iAssignRep.hasLockedTasks(ProcessId, AssignmentId, InternalTag);

            return hasLockedTask;
        }

        public string FetchLockingUser(Guid? ProcessId, int InternalTag)
        {
            return iAssignRep.fetchLockingUser(ProcessId, InternalTag);
        }


        /// <summary>
        ///  LockTask: Locks or unlocks the task.
        ///  a) If the task is locked the task release date of the corresponding assignment
        ///  is set to DateTime.MaxValue which means no lock expiry.
        ///  b) If the task is unlocked the task release date is set to DateTime.MinValue.
        ///  </summary>
        /// <param name="ProcessId">The Guid for the process</param>
        /// <param name="AssignmentId">The Guid for the assignment</param>
        /// <param name="InternalTag">The internal tag of the assignment</param>
        /// <param name="LockForm">If true the task is locked, otherwise it is unlocked</param>
        /// <returns>true if the release date is updated</returns>
        public async Task<ServiceResponse<bool>> LockTask(Guid ProcessId, Guid AssignmentId, int InternalTag, bool LockForm)
        {
            // A MinValue release date is never later than now, so isCurrentTaskLocked reports the
            // task as unlocked; MaxValue always compares later.
            var retVal = new ServiceResponse<bool>();
            if (LockForm)
            {
                retVal.Result = await iAssignRep.LockTask(ProcessId, AssignmentId, InternalTag, DateTime.MaxValue);
            }
            else
            {
                retVal.Result = await iAssignRep.LockTask(ProcessId, AssignmentId, InternalTag, DateTime.MinValue);
            }


            return retVal;
        }

        /// <summary>
        /// Checking if the TaskReleaseDate is greater than CurrentTime (DateTime.UtcNow)
        /// </summary>
        /// <param name="ProcessId">The Guid for the process</param>
        /// <param name="assignmentId">The Guid for the assignment</param>
        /// <returns>true if the TaskReleaseDate is greater than CurrentTime</returns>
        public bool isCurrentTaskLocked(Guid ProcessId, Guid assignmentId, int InternalTag)
        {
            // A task counts as locked only when its release date lies strictly after the current
            // UTC time; a null date, MinValue or a passed expiry all read as unlocked.
            int isInstanceLocked = iAssignRep.Get(x => x.ProcessId == ProcessId && x.ID == assignmentId && x.InternalTag == InternalTag
                                                        && x.TaskReleaseDate > DateTime.UtcNow)
                                                .ToList().Count();

            return isInstanceLocked > 0 ? true : false;

        }

        /// <summary>
        /// Unlocks all task of the Process
        /// </summary>
        /// <param name="theProcessId">The Guid for the process</param>
        /// <returns>true if the Unlocking is successfull</returns>
        public bool UnlockAllTasks(Guid theProcessId)
        {
            Logger.LogDebug("Entering");

            List<WF_Assignment> assignments = iAssignRep.Get(x => x.ProcessId == theProcessId).ToList();

            // Clearing the release date unlocks every task; a null date never compares as later
            // than now.
            assignments.ForEach(a => a.TaskReleaseDate = null);

            // SaveChanges returns a row count, so true means at least one row was written; a
            // process with nothing to change returns false.
            bool response = Convert.ToBoolean(iAssignRep.SaveChanges());

            Logger.LogDebug("Exiting");

            return response;
        }


    }
}
