using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;

namespace MelriTro.Workflow
{
    #region WFAssignment Service
    public interface IAssignmentService
    {
        /// <summary>
        /// Creates the assignment entity
        /// </summary>
        WF_Assignment createInstance(Shared.WFActivityDefModel actDefModel, WF_Process processEntity);

        /// <summary>
        /// Initial the common assignment variables
        /// </summary>
        void InitializeAssignVariables(IWFVariables _iVariablesImpl, IProcessService processService);

        /// <summary>
        /// Call this to complete an assignment.
        /// </summary>
        void complete(Shared.WFContext context, WF_Process processEntity, WF_Assignment assignEntity, Shared.WFProcDefModel procDefModel, bool approved);

        /// <summary>
        /// Starts the assignment
        /// </summary>
        bool start(Shared.WFContext context, WF_Assignment assignEntity, WF_Process processEntity, Shared.WFProcDefModel procDefModel);

        /// <summary>
        /// Based on the search criteria, retrieves the running assignments.
        /// </summary>
        System.Collections.Generic.List<MelriTro.Workflow.Shared.WFAssignmentModel> GetAssignment(System.Guid theProcessId, int theTag, SVDateTime svDT);

        /// <summary>
        /// Determines whether the assignment is completed
        /// </summary>
        bool isCompletedAssignment(WF_Assignment assignment);

        /// <summary>
        /// Updates the assignment entity for the reassignment
        /// </summary>
        WF_Assignment ReAssignPerformer(Shared.WFContext context, WF_Process processEntity, WF_Assignment assignEntity, Shared.WFProcDefModel procDefModel, string actor, Guid UserId, WFAllowAction allowAction = WFAllowAction.Reassign);
        
        /// <summary>
        /// Set the review Date
        /// </summary>
        Task<bool> SetReviewDate(Guid AssignmentId, string UserName);

        /// <summary>
        /// Get Assignment by id
        /// </summary>
        Task<WFAssignmentModel> GetAssignmentByID(Guid assignmentID);

        /// <summary>
        /// Validates Assignee and Status
        /// </summary>
        Task<WFAssignmentModel> ValidateAssigneeAndStatus(Guid userId, Guid assignmentId);

        /// <summary>
        /// update assignment due date
        /// </summary>
        Task<bool> UpdateDueDate(Guid assignmentid, DateTime theNewDate);
        /// <summary>
        /// Picks one name from usernameList for the given solution.
        /// </summary>
        string GetLeastBusyActorForSolution(Guid SolutionId, List<string> usernameList);

        /// <summary>
        /// Inserts the assignment
        /// </summary>
        /// <param name="processEntity"></param>
        /// <param name="activityDefinition"></param>
        /// <returns></returns>
        Task InsertAssignment(WF_Process processEntity, WFActivityDefModel activityDefinition, UserModel assignee, SVConfigurationContext theContext);

        /// <summary>
        /// Checks locked tasks, Not Useful much but kept for legacy
        /// </summary>
        bool HasLockedTasks(Guid? ProcessId, Guid? AssignmentId, int InternalTag);
        /// <summary>
        /// Returns the user holding the lock for the process and tag.
        /// </summary>
        string FetchLockingUser(Guid? ProcessId, int InternalTag);

        /// <summary>
        /// Locks Task method to lock a task
        /// </summary>
        Task<ServiceResponse<bool>> LockTask(Guid ProcessId, Guid AssignmentId, int InternalTag, bool LockForm);

        /// <summary>
        /// Remove locks on aprocess
        /// </summary>
        bool UnlockAllTasks(Guid ProcessId);
        /// <summary>
        /// Reports whether the given task is locked, keyed by process, assignment and tag.
        /// </summary>
        bool isCurrentTaskLocked(Guid ProcessId, Guid assignmentId, int InternalTag);
    }
    #endregion
}
