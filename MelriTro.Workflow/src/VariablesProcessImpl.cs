/*
 * Answers workflow queries for a single process instance: variable reads, activity approval and
 * rejection checks, vote percentages and swimlane membership. Variable reads go through the
 * injected IWFVariables, or through its sub-implementation for names starting with a slash, and
 * are memoised in a per-instance Hashtable that both read methods share. The name-based approval
 * methods map an activity name to its definition's InternalTag. Tag-based helpers then count the
 * instance's assignments by status and apply the definition's ApprovalType, and ProcessApproval
 * holds the rule that the approved, auto-approved and explicitly-approved checks build on.
 * Swimlane queries filter the instance's performers by PerformerDefName, and both setters ignore
 * their input.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;

namespace MelriTro.Workflow
{
    /// <summary>
    /// Read-only IWFVariables view bound to one WF_Process and its WFProcDefModel. The cache is
    /// never cleared in this class, so a value read once is not read again for the life of the
    /// instance, even if the underlying data changes.
    /// </summary>
    public class VariablesProcessImpl : IWFVariables
    {
        /// <summary>
        /// Process definition whose WFActivityDef entries supply the Name, InternalTag,
        /// ApprovalType and VoteCount percentage threshold used by the checks below.
        /// </summary>
        private WFProcDefModel ProcDefModel;
        private readonly IUserService userService;
        private readonly FinxContext finxContext;
        /// <summary>
        /// Process instance whose WFAssignment and WFPerformer collections feed every approval,
        /// vote and swimlane query; each query filters them again on every call.
        /// </summary>
        private WF_Process processEntity = null;
        /// <summary>
        /// Delegate that resolves variables; its getSubVariableInt result handles names beginning
        /// with a slash.
        /// </summary>
        private IWFVariables _iVariablesImpl = null;
        /// <summary>
        /// Keyed by variable name and shared by getVariable and GetNativeVariable, so whichever of
        /// the two reads a name first fixes its cached form: getVariable stores numbers converted
        /// to double, while GetNativeVariable stores the raw value, including null.
        /// </summary>
        private System.Collections.Hashtable variableCache = new System.Collections.Hashtable();
        private readonly ILogger<VariablesProcessImpl> logger = null;

        /// <summary>
        /// Keeps the process instance, definition and collaborators for the lifetime of the
        /// instance; the logger is created from the given factory.
        /// </summary>
        internal VariablesProcessImpl(WF_Process processEntity, WFProcDefModel ProcDefModel,
                IWFVariables _iVariablesImpl, IUserService userService, FinxContext finxContext,
                ILoggerFactory loggerFactory)
        {
            this.ProcDefModel = ProcDefModel;
            this.processEntity = processEntity;
            this._iVariablesImpl = _iVariablesImpl;
            this.finxContext = finxContext;
            this.userService = userService;

            this.logger = new Logger<VariablesProcessImpl>(loggerFactory);
        }

        /// <summary>
        /// Returns a variable normalised for expression evaluation: booleans become 1.0 or 0.0, and
        /// integral or float values become double, so true yields 1.0 and an int 7 yields 7.0.
        /// Strings and other types pass through unchanged, and a missing or failing variable yields
        /// an empty string.
        /// </summary>
        public object getVariable(string varName)
        {
            this.logger.LogDebug($"Entering");
            this.logger.LogDebug($"Variable Name: {varName}");
            // The Hashtable indexer returns null for an absent key, so Contains is what tells a
            // cached null apart from having no entry.
            object result = variableCache[varName];
            if (variableCache.Contains(varName))
            {
                this.logger.LogInformation($"BRANCH: Variable cache contained the value.");
                return result;
            }

            this.logger.LogInformation($"BRANCH: Variable is not an attribute.");
            IWFVariables varImpl = this._iVariablesImpl;
            this.logger.LogDebug($"Variable implementation: {varImpl}");

            // Names beginning with a slash are routed to the delegate's sub-implementation instead
            // of the delegate itself.
            if (varName.StartsWith("/"))
            {
                this.logger.LogInformation($"BRANCH: Variable is an XPath.");
                varImpl = this._iVariablesImpl.getSubVariableInt();
            }
            try
            {
                this.logger.LogInformation($"About to get the variable.");
                // The lookup is scoped by the process's SolutionId_LibraryId and DataFileId; any
                // exception is logged and swallowed, which leaves result null from the cache miss.
                result = varImpl.getVariable(processEntity.SolutionId_LibraryId, processEntity.DataFileId, varName);
                this.logger.LogInformation($"Got the variable.");
            }
            catch (Exception ex)
            {
                this.logger.LogWarning($"Exception thrown (continuing): {ex.ToString()}");
                this.logger.LogWarning($"Variable [{varName}] is not defined.");
                // Not an error if the variable doesn't exist
            }
            // Returning here skips the cache write below, so an undefined variable is looked up
            // again on every call.
            if (result == null)
            {
                return string.Empty;
            }
            if (result is bool)
            {
                double bbb = 0.0;
                if ((bool)result)
                    bbb = 1.0;
                result = bbb;
            }

            // Int16, Int32 and Int64 are the same types as short, int and long; double, decimal
            // and the unsigned types are not matched and keep their own type.
            if (result is int || result is float ||
                result is short || result is byte ||
                result is Int16 || result is Int32 ||
                result is Int64 || result is long)
            {
                double bbb =
                    Convert.ToDouble(result);
                result = bbb;
            }

            // Only non-null, already normalised values reach the cache.
            variableCache[varName] = result;
            this.logger.LogDebug($"Variable Name: {varName}");
            this.logger.LogDebug($"Value: {result}");
            this.logger.LogDebug($"Exiting");
            return result;
        }

        /// <summary>
        /// The keyed overload returns null for every input; this class serves only the single-name
        /// reads, which it forwards to the delegate's keyed overload.
        /// </summary>
        public object getVariable(Guid referenceID, Guid itemId, string varName)
        {
            return null;
        }

        /// <summary>
        /// Returns null for every input.
        /// </summary>
        public object GetNativeVariable(Guid referenceID, Guid itemId, string varName)
        {
            return null;
        }

        /// <summary>
        /// Returns an empty array for any name.
        /// </summary>
        public object[] getVariables(string varName)
        {
            return new object[0];
        }

        public void setVariable(string varName, object val)
        {
            // No updates are allowed here.
        }

        public void setVariable(string referenceID, string varName, object val)
        {
            // No updates are allowed here.
        }

        /// <summary>
        /// Resolves the activity by Name, takes the first definition when several share a name, and
        /// throws WorkflowException with code InvalidActivityName when none matches. The answer
        /// comes from ProcessApproval through isActivityApproved and is false when the activity has
        /// no assignments.
        /// </summary>
        public bool isApproved(string activityName)
        {
            this.logger.LogDebug($"Entering");
            
            WF_Process processEntity = this.processEntity;
            WFProcDefModel ProcDefModel = this.ProcDefModel;

            // Get the Activity Definition element.
            WFActivityDefModel itemEntity = ProcDefModel.WFActivityDef.Where(x => x.Name == activityName).FirstOrDefault();
            if (itemEntity == null)
                throw new WorkflowException("InvalidActivityName",
                    "Invalid activity name: \"" + activityName + "\"");

            bool res = this.isActivityApproved(itemEntity.InternalTag);
            this.logger.LogDebug($"Exiting");
            return res;
        }

        /// <summary>
        /// Uses the same name lookup and exception as isApproved; true only when the approval rule
        /// passes and every assignment in the Approved state carries the AutoApproved flag.
        /// </summary>
        public bool isAutoApproved(string activityname)
        {
            this.logger.LogDebug($"Entering");

            WF_Process processEntity = this.processEntity;
            WFProcDefModel ProcDefModel = this.ProcDefModel;

            // Get the Activity Definition element.
            WFActivityDefModel itemEntity = ProcDefModel.WFActivityDef.Where(x => x.Name == activityname).FirstOrDefault();
            if (itemEntity == null)
                throw new WorkflowException("InvalidActivityName",
                    "Invalid activity name: \"" + activityname + "\"");

            bool res = this.isActivityAutoApproved(itemEntity.InternalTag);
            this.logger.LogDebug($"Exiting");
            return res;
        }

        /// <summary>
        /// True when the approval rule passes and at least one Approved assignment lacks the
        /// AutoApproved flag; the assignments are filtered and evaluated twice per call.
        /// </summary>
        public bool isExplicitlyApproved(string activityname)
        {
            this.logger.LogDebug($"Entering");

            WF_Process processEntity = this.processEntity;
            WFProcDefModel ProcDefModel = this.ProcDefModel;

            // Get the Activity Definition element.
            WFActivityDefModel itemEntity = ProcDefModel.WFActivityDef.Where(x => x.Name == activityname).FirstOrDefault();
            if (itemEntity == null)
                throw new WorkflowException("InvalidActivityName",
                    "Invalid activity name: \"" + activityname + "\"");

            bool res = this.isActivityExplicitlyApproved(itemEntity.InternalTag);
            this.logger.LogDebug($"Exiting");
            return res;
        }

        /// <summary>
        /// Uses the same name lookup and exception as isApproved; the decision comes from
        /// isActivityRejected, which is false for an activity with no assignments.
        /// </summary>
        public bool isRejected(string activityName)
        {
            this.logger.LogDebug($"Entering");
            
            WF_Process processEntity = this.processEntity;
            WFProcDefModel ProcDefModel = this.ProcDefModel;

            // Get the Activity Definition element.
            WFActivityDefModel itemEntity = ProcDefModel.WFActivityDef.Where(x => x.Name == activityName).FirstOrDefault();
            if (itemEntity == null)
                throw new WorkflowException("InvalidActivityName",
                    "Invalid activity name: \"" + activityName + "\"");

            bool res = this.isActivityRejected(itemEntity.InternalTag);
            this.logger.LogDebug($"Exiting");
            return res;
        }

        /// <summary>
        /// Checks through the user service whether the single performer on a swimlane belongs to
        /// roleName, passing the performer's LookupKey and the context's teamspace. Any exception,
        /// including a WorkflowException built from an error response, is logged and rethrown.
        /// </summary>
        public bool inRole(string swimLane, string roleName)
        {
            this.logger.LogDebug($"Entering");
            var processEntity = this.processEntity;
            bool inRole = false;

            try
            {
                var performers = processEntity.WFPerformer.Where(x => x.ProcId == processEntity.ID && x.PerformerDefName == swimLane).ToList();

                // Exactly one performer is required: with none or with two, the service is not
                // called and the result stays false.
                if (performers.Any() && performers.Count() == 1)
                {
                    string lookupKey = performers[0].LookupKey;


                    // Blocks on the async service call; Task.Result rethrows a failure wrapped in
                    // an AggregateException.
                    var response = Task.Run(async () => await userService.IsUserIngroup(lookupKey, roleName, finxContext.TeamspaceId.Value)).Result;

                    // An Error status becomes a WorkflowException carrying response.Errors; any
                    // other status uses response.Result as the answer.
                    if (response != null && response.ResponseStatus == ResponseStatus.Error)
                    {
                        throw new WorkflowException(response.Errors);
                    }
                    inRole = response.Result;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Exception thrown while checking role");
                throw;
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                this.logger.LogDebug($"Return: {inRole}");
            }
            this.logger.LogDebug($"Exiting");
            return inRole;
        }

        /// <summary>
        /// True when at least one performer of this process is recorded for the swimlane, however
        /// many there are; exceptions are logged and rethrown.
        /// </summary>
        public bool IsAssignmentValid(string theSwimLane)
        {
            this.logger.LogDebug($"Entering");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                this.logger.LogDebug($"Process ID: {processEntity.ID}");
                this.logger.LogDebug($"Swimlane: {theSwimLane}");
            }

            try
            {
                int existsCount = processEntity.WFPerformer
                    .Where(x => x.ProcId == processEntity.ID && x.PerformerDefName == theSwimLane).ToList().Count();

                this.logger.LogDebug($"Exiting");
                return existsCount > 0;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Exception thrown while checking Assignment Validity");
                throw;
            }
        }

        /// <summary>
        /// Builds a comma-separated, name-sorted list of the swimlane's performer names, skipping
        /// null or empty names and keeping duplicates. For the names Bo, Al and an empty one the
        /// result is "Al,Bo", and a swimlane with no performers gives an empty string.
        /// </summary>
        public string SwimlaneParticipants(string theSwimlane)
        {
            this.logger.LogDebug($"Entering");

            if (logger.IsEnabled(LogLevel.Debug))
            {
                this.logger.LogDebug($"Process ID: {processEntity.ID}");
                this.logger.LogDebug($"Swimlane: {theSwimlane}");
            }

            string result = "";

            try
            {
                result = String.Join(",",
                    processEntity.WFPerformer
                        .Where(x => x.ProcId == processEntity.ID && x.PerformerDefName == theSwimlane && x.Name != null && x.Name.Length > 0)
                        .OrderBy(x => x.Name)
                        .Select(x => x.Name).ToList());
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Exception thrown at resolving participant");
                throw;
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                this.logger.LogDebug($"Return: {result}");
            }
            this.logger.LogDebug($"Exiting");
            return result;
        }

        /// <summary>
        /// Returns the percentage of the activity's assignments in the Approved state, after the
        /// same name lookup and InvalidActivityName exception as isApproved.
        /// </summary>
        public int getApprovedVotes(string activityName)
        {
            this.logger.LogDebug($"Entering");
            WF_Process processEntity = this.processEntity;
            WFProcDefModel ProcDefModel = this.ProcDefModel;

            // Get the Activity Definition element.
            WFActivityDefModel itemEntity = ProcDefModel.WFActivityDef.Where(x => x.Name == activityName).FirstOrDefault();
            if (itemEntity == null)
                throw new WorkflowException("InvalidActivityName",
                    "Invalid activity name: \"" + activityName + "\"");

            int result = this.getActivityVotes(itemEntity.InternalTag,
                WFAssignmentState.Approved);

            this.logger.LogDebug($"Exiting");
            return result;
        }

        /// <summary>
        /// Returns the whole-number percentage of the tag's assignments whose Status equals
        /// voteType, truncated by integer division: 2 of 3 gives 200 / 3 = 66, and no assignments
        /// gives 0. The definition lookup runs before the empty check, so the tag must match a
        /// definition that has an approval type, even when there are no assignments.
        /// </summary>
        internal int getActivityVotes(int internalTag, WFAssignmentState voteType)
        {
            this.logger.LogDebug($"Entering");

            WF_Process processEntity = this.processEntity;
            WFProcDefModel ProcDefModel = this.ProcDefModel;

            // Defaults to zero votes
            int retVal = 0;
            int votes = 0;

            // Get all assignments for this activity.
            IEnumerable<WF_Assignment> list = processEntity.WFAssignment
                .Where(x => x.InternalTag == internalTag).ToList();

            // Get the activity type.
            ApprovalType type = ProcDefModel
                .WFActivityDef.Where(x => x.InternalTag == internalTag)
                .FirstOrDefault().ApprovalType.Value;

            if (list == null || !list.Any())
                return retVal;                  // No assignments for this activity, return zero!

            // Here we have assignments.
            // Step 1: count all approvals
            foreach (WF_Assignment assignEntity in list)
            {
                // Status is stored as an int, so the enum is cast for the comparison; each
                // assignment is counted at most once.
                if (assignEntity.Status == (int)voteType)
                {
                    votes++;
                }
            }

            // Step 2: calculate
            retVal = (votes * 100) / list.Count();
            this.logger.LogDebug($"Exiting");
            return retVal;
        }

        /// <summary>
        /// Rejected counterpart of getApprovedVotes, with the same lookup and exception.
        /// </summary>
        public int getRejectedVotes(string activityName)
        {
            this.logger.LogDebug($"Entering");
            WF_Process processEntity = this.processEntity;
            WFProcDefModel ProcDefModel = this.ProcDefModel;

            // Get the Activity Definition element.
            WFActivityDefModel itemEntity = ProcDefModel.WFActivityDef.Where(x => x.Name == activityName).FirstOrDefault();
            if (itemEntity == null)
                throw new WorkflowException("InvalidActivityName",
                    "Invalid activity name: \"" + activityName + "\"");

            int result = this.getActivityVotes(itemEntity.InternalTag,
                WFAssignmentState.Rejected);

            this.logger.LogDebug($"Exiting");
            return result;
        }

        /// <summary>
        /// Returns null; this view has no sub-implementation of its own.
        /// </summary>
        public IWFVariables getSubVariableInt()
        {
            return null;
        }

        /// <summary>
        /// Decides rejection from the tag's assignments and the definition's ApprovalType. The
        /// baseline is that every assignment was rejected, each listed type may override it, and
        /// any other type keeps the baseline. An activity with no assignments is never rejected.
        /// </summary>
        private bool isActivityRejected(int internalTag)
        {
            this.logger.LogDebug($"Entering");
            WF_Process processEntity = this.processEntity;
            WFProcDefModel ProcDefModel = this.ProcDefModel;

            bool retVal = false;
            int approved = 0;
            int rejected = 0;

            // We have at least one assignment; determine status.
            // Get the activity type.
            ApprovalType type = ProcDefModel
                .WFActivityDef.Where(x => x.InternalTag == internalTag)
                .FirstOrDefault().ApprovalType.Value;

            // Get all assignments for this activity.
            IEnumerable<WF_Assignment> list = processEntity.WFAssignment
                .Where(x => x.InternalTag == internalTag).ToList();
            if (list == null || !list.Any())
                return retVal;                  // No assignments for this activity, return false!

            foreach (WF_Assignment assignEntity in list)
            {
                if (assignEntity.Status == (int)WFAssignmentState.Rejected)
                {
                    rejected++;
                }
                if (assignEntity.Status == (int)WFAssignmentState.Approved)
                {
                    approved++;
                }
            }

            // Baseline: rejected only when every assignment is Rejected, so 3 of 3 is true and 2
            // of 3 stays false unless a type rule below overrides it.
            retVal = (rejected == list.Count());

            // Approval type logic is applied only if we have assignments.
            if (type == ApprovalType.UNANIMOUS)
            {
                this.logger.LogDebug($"Approval Type is Unanimous");

                // Under unanimous approval a single Rejected assignment is enough to mark the
                // activity rejected.
                retVal = (rejected > 0);
            }
            else if ((type == ApprovalType.SINGLE) || (type == ApprovalType.APPROVED_COMMENTSONLY))
            {
                // For SINGLE and APPROVED_COMMENTSONLY one rejection is enough; with none, the
                // all-rejected baseline remains.
                if (rejected > 0)
                {
                    this.logger.LogDebug($"Approval Type is Single Rejection");
                    retVal = true;
                }
            }
            else if (type == ApprovalType.APPROVED_SINGLE)
            {
                // A single approval prevents rejection; without any approvals the all-rejected
                // baseline decides.
                if (approved > 0)
                {
                    this.logger.LogDebug($"Approval Type is Single Approval");
                    retVal = false;
                }
            }
            else if (type == ApprovalType.REJECTERS_CONSENSUS)
            {
                // The rejected share as a whole percentage is compared with VoteCount: 2
                // rejections of 4 give 50, which meets a VoteCount of 50.
                int votes = (rejected * 100) / list.Count();
                if (votes >= ProcDefModel
                    .WFActivityDef.Where(x => x.InternalTag == internalTag).FirstOrDefault().VoteCount)
                {
                    this.logger.LogDebug($"Approval Type is Rejected Vote");
                    retVal = true;
                }
            }
            else if (type == ApprovalType.APPROVERS_CONSENSUS)
            {
                // Rejected when approvals fall short of VoteCount: 1 approval of 4 gives 25, below
                // 50, so the activity counts as rejected even if the other assignments are still
                // unanswered.
                int votes = (approved * 100) / list.Count();
                if (votes < ProcDefModel
                    .WFActivityDef.Where(x => x.InternalTag == internalTag).FirstOrDefault().VoteCount)
                {
                    this.logger.LogDebug($"Approval Type is Approved Vote");
                    retVal = true;
                }
            }
            this.logger.LogDebug($"Exiting");
            return retVal;
        }

        /// <summary>
        /// An empty assignment list returns false before ProcessApproval, whose consensus branches
        /// divide by the list count.
        /// </summary>
        private bool isActivityAutoApproved(int internalTag)
        {
            this.logger.LogDebug($"Entering");
            WF_Process processEntity = this.processEntity;

            // Get all assignments for this activity.
            IEnumerable<WF_Assignment> list = processEntity.WFAssignment
                .Where(x => x.InternalTag == internalTag).ToList();
            if (list == null || !list.Any())
            {
                this.logger.LogDebug($"Assignment List is NULL");
                return false;
            }

            bool retVal = ProcessApproval(internalTag, list);
            if (retVal)
            {
                foreach (WF_Assignment assignEntity in list)
                {
                    // One Approved assignment without the AutoApproved flag makes the approval
                    // explicit rather than automatic. If no assignment is Approved, which can
                    // happen under REJECTERS_CONSENSUS, a passing result stays true.
                    if (assignEntity.Status == (int)WFAssignmentState.Approved && !assignEntity.AutoApproved)
                    {
                        retVal = false;
                        break;
                    }
                }
            }
            this.logger.LogDebug($"Exiting");
            return retVal;
        }

        /// <summary>
        /// Guards the empty case so that ProcessApproval always receives at least one assignment.
        /// </summary>
        private bool isActivityApproved(int internalTag)
        {
            this.logger.LogDebug($"Entering");
            WF_Process processEntity = this.processEntity;

            // Get all assignments for this activity.
            IEnumerable<WF_Assignment> list = processEntity.WFAssignment
                .Where(x => x.InternalTag == internalTag).ToList();
            if (list == null || !list.Any())
                return false;                   // No assignments for this activity, return false!

            bool retVal = ProcessApproval(internalTag, list);
            this.logger.LogDebug($"Exiting");
            return retVal;
        }

        /// <summary>
        /// Applies the definition's ApprovalType to the status counts, mirroring
        /// isActivityRejected. It needs a non-empty list, because the consensus branches divide by
        /// its count, and a definition with this tag. Types not listed keep the all-approved
        /// baseline.
        /// </summary>
        private bool ProcessApproval(int internalTag,
           IEnumerable<WF_Assignment> list)
        {
            this.logger.LogDebug($"Entering");
            WFProcDefModel ProcDefModel = this.ProcDefModel;

            // We have at least one assignment; determine status.
            bool retVal = false;
            int approved = 0;
            int rejected = 0;

            // Get the activity type.
            ApprovalType type = ProcDefModel
                .WFActivityDef.Where(x => x.InternalTag == internalTag).FirstOrDefault().ApprovalType.Value;

            // Step 1: calculate how many were approved and rejected
            foreach (WF_Assignment assignEntity in list)
            {
                if (assignEntity.Status == (int)WFAssignmentState.Approved)
                {
                    approved++;
                }
                if (assignEntity.Status == (int)WFAssignmentState.Rejected)
                {
                    rejected++;
                }
            }

            // Baseline: approved only when every assignment is Approved, so 3 of 4 is not enough
            // unless a type rule below overrides it.
            retVal = (approved == list.Count());

            // Step 2: check types
            // Approval type logic is applied only if we have assignments.
            if (type == ApprovalType.UNANIMOUS)
            {
                this.logger.LogDebug($"Approval Type is Unanimous");

                retVal = (approved == list.Count());
            }
            else if ((type == ApprovalType.APPROVED_SINGLE) || (type == ApprovalType.APPROVED_COMMENTSONLY))
            {
                // For APPROVED_SINGLE and APPROVED_COMMENTSONLY one approval is enough, for
                // example 1 of 5.
                if (approved > 0)
                {
                    this.logger.LogDebug($"Approval Type is Single Approval or Single Decision");
                    retVal = true;
                }
            }
            else if (type == ApprovalType.SINGLE)
            {
                // A rejection can only lower the result; with no rejections, SINGLE still needs
                // every assignment Approved through the baseline.
                if (rejected > 0)
                {
                    this.logger.LogDebug($"Approval Type is Single Rejection");
                    retVal = false;
                }
            }
            else if (type == ApprovalType.APPROVERS_CONSENSUS)
            {
                // The approved share as a whole percentage: 3 of 4 gives 75, which passes a
                // VoteCount of 75 but not one of 80.
                int votes = (approved * 100) / list.Count();
                if (votes >= ProcDefModel
                    .WFActivityDef.Where(x => x.InternalTag == internalTag).FirstOrDefault().VoteCount)
                {
                    this.logger.LogDebug($"Approval Type is ApprovedVote");
                    retVal = true;
                }
            }
            else if (type == ApprovalType.REJECTERS_CONSENSUS)
            {
                // Approved while rejections stay under VoteCount: 1 rejection of 4 gives 25, below
                // 50, so the result is true even when no assignment is Approved yet.
                int votes = (rejected * 100) / list.Count();
                if (votes < ProcDefModel
                    .WFActivityDef.Where(x => x.InternalTag == internalTag).FirstOrDefault().VoteCount)
                {
                    this.logger.LogDebug($"Approval Type is Rejected Vote");
                    retVal = true;
                }
            }
            this.logger.LogDebug($"Exiting");
            return retVal;
        }

        /// <summary>
        /// Evaluates the approval rule twice, once directly and once inside isActivityAutoApproved.
        /// </summary>
        private bool isActivityExplicitlyApproved(int internalTag)
        {
            return (this.isActivityApproved(internalTag) &&
                !this.isActivityAutoApproved(internalTag));
        }

        /// <summary>
        /// Starts at true and becomes false once any assignment is in a finished state (Approved,
        /// Cancelled, Completed or Rejected); a tag with no assignments returns true.
        /// </summary>
        private bool isActivityCompleted(int internalTag)
        {
            this.logger.LogDebug($"Entering isActivityCompleted");
            WF_Process processEntity = this.processEntity;

            // Caller always checks for previous approval, just perform completion check.
            bool retVal = true;

            // Get all assignments for this activity.
            IEnumerable<WF_Assignment> list = processEntity.WFAssignment
                .Where(x => x.InternalTag == internalTag).ToList();
            if (list == null)
            {
                this.logger.LogDebug($"Exiting isActivityCompleted");
                return retVal;
            }

            foreach (WF_Assignment assignEntity in list)
            {
                if (isCompletedAssignment(assignEntity))
                {
                    retVal = false;
                }
            }
            this.logger.LogDebug($"Exiting isActivityCompleted");
            return retVal;
        }

        /// <summary>
        /// True when any assignment for the tag names this actor; string equality in C# is ordinal
        /// and case-sensitive.
        /// </summary>
        internal bool isAlreadyAssigned(int internalTag, string actor)
        {
            this.logger.LogDebug($"Entering");
            WF_Process processEntity = this.processEntity;

            bool retVal = false;

            // Get all assignments for this activity.
            IEnumerable<WF_Assignment> list = processEntity.WFAssignment
                .Where(x => x.InternalTag == internalTag).ToList();
            if (list == null)
                return retVal;                      // This actor is not assigned yet.

            // We have assignments; determine of the current actor is present in list.
            int count = list.Where(x => x.Actor == actor).Count();
            if (count > 0)
            {
                retVal = true;              // This actor is already assigned.
            }
            this.logger.LogDebug($"Exiting");
            return retVal;
        }

        /// <summary>
        /// Approved, Cancelled, Completed and Rejected count as finished; any other status returns
        /// false.
        /// </summary>
        internal bool isCompletedAssignment(WF_Assignment assignEntity)
        {
            this.logger.LogDebug($"Entering");
            bool retVal = false;

            // Return false if at least one assignment is active.
            if (assignEntity.Status == (int)WFAssignmentState.Approved ||
                assignEntity.Status == (int)WFAssignmentState.Cancelled ||
                assignEntity.Status == (int)WFAssignmentState.Completed ||
                assignEntity.Status == (int)WFAssignmentState.Rejected)
            {
                retVal = true;
            }
            this.logger.LogDebug($"Exiting");
            return retVal;
        }

        /// <summary>
        /// Raw counterpart of getVariable, with the same cache and slash routing. The value is
        /// returned unconverted, and a null or failed lookup is cached as well, so later calls
        /// return null from the cache without asking the delegate again.
        /// </summary>
        public object GetNativeVariable(string varName)
        {
            this.logger.LogDebug($"Entering");
            this.logger.LogDebug($"Variable Name: {varName}");

            object result = variableCache[varName];
            if (variableCache.Contains(varName))
            {
                this.logger.LogDebug($"Value: {result}");
                this.logger.LogDebug($"Exiting GetNativeVariable");
                return result;
            }

            IWFVariables varImpl = this._iVariablesImpl;

            if (varName.StartsWith("/"))
            {
                varImpl = this._iVariablesImpl.getSubVariableInt();
            }

            try
            {
                result = varImpl.GetNativeVariable(varName);
            }
            catch (Exception ex)
            {
                this.logger.LogWarning($"Exception thrown: {ex.ToString()}");
                this.logger.LogError($"Variable [{varName}] is not defined.");
                // Not an error if the variable doesn't exist
            }
            variableCache[varName] = result;
            this.logger.LogDebug($"Value: {result}");
            this.logger.LogDebug($"Exiting");
            return result;
        }
    }
}
