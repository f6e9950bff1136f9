using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Shared;

namespace MelriTro.Workflow
{
    #region ProcessService
    /// <summary>
    /// This interface defines the methods for process entity.
    /// </summary>    
    public interface IProcessService
    {

        /// <summary>
        /// Starts the process
        /// </summary>
        void start(WFContext context, Shared.WFProcessModel processModel, string note);

        /// <summary>
        /// Adds the process
        /// </summary>
        WFProcessModel AddProcess(WFProcessModel procModel);

        /// <summary>
        /// Determines if a process is running
        /// </summary>
        bool IsProcessRunning(Guid ReferenceId, Guid itemId);

        /// <summary>
        /// Completes the current process
        /// </summary>
        void CompleteProcess(WFContext context, DispositionType dispType, WF_Process processEntity);

        /// <summary>
        /// Gets the process entity by tenantid and processid.
        /// </summary>
        Task<Shared.WFProcessModel> GetProcess(Guid processId);
        /// <summary>
        /// Resolves the process that owns the given assignment.
        /// </summary>
        Task<Shared.WFProcessModel> GetProcessByAssignmentId(Guid assignmentId);

        /// <summary>
        /// Terminates the assignment activity by processing the assignment informMap and  the EntimFormUploadMap
        /// Then, the next activitity is started.
        /// </summary>
        Task CompleteAssignment(WFContext context, WFProcessModel processModel, int thisTag, Guid thisId, bool approved, string note);
        /// <summary>
        /// Same as the overload above, with extra userData passed along with the completion.
        /// </summary>
        Task CompleteAssignment(WFContext context, WFProcessModel processModel, int thisTag, Guid thisId, bool approved, string note, string userData);

        /// <summary>
        /// Marks the assingment history
        /// </summary>
        void markAssignmentHistory(WF_Process processEntity, WF_Assignment assignmentEntity);

        /// <summary>
        /// Counts the child process
        /// </summary>
        Task<int> GetChildProcessCount(Shared.WFProcessModel theProcess);

        /// <summary>
        /// Reassignes the procss assignment to a new assignee
        /// </summary>
        Task<WFAssignmentModel> ReAssignment(WFContext context, WFProcessModel wFProcessModel, Guid assignId, string actor, Guid UserId, string note);

        /// <summary>
        /// Gets the Naming generator service
        /// </summary>
        ISVNameGenService GetSVNameGenService();

        /// <summary>
        /// Cancels the process
        /// </summary>
        /// <param name="context"></param>
        /// <param name="processModel"></param>
        /// <param name="user"></param>
        /// <param name="note"></param>
        /// <returns></returns>
        Task CancelProcess(WFContext context, Shared.WFProcessModel processModel, string user, string note);

        /// <summary>
        /// Forces the completion of the process
        /// </summary>
        /// <param name="context"></param>
        /// <param name="processModel"></param>
        /// <param name="isApproved"></param>
        /// <param name="user"></param>
        /// <param name="note"></param>
        Task ForcedComplete(WFContext context, WFProcessModel processModel, bool isApproved, string user, string note);
        /// <summary>
        /// Opens a database transaction; the caller owns the returned manager and must commit or
        /// roll it back.
        /// </summary>
        IFinxDBTransactionManager BeginTransaction();

        /// <summary>
        /// update process due date
        /// </summary>
        Task<bool> UpdateDueDate(Guid processid, DateTime theNewDate);

        /// <summary>
        /// Update Process
        /// </summary>
        /// <param name="process"></param>
        /// <param name="name"></param>
        /// <param name="libtype"></param>
        /// <returns></returns>
        Task<bool> UpdateProcessAndDatafileName(WFProcessModel process, string name, object libtype);

        /// <summary>
        /// Get Running Process
        /// </summary>
        /// <param name="processId"></param>
        /// <returns></returns>
        Task<WFProcessModel> GetRunningProcess(Guid processId);

        /// <summary>
        /// Gets the process by its id and inactive flag
        /// </summary>
        /// <param name="processId"></param>
        /// <param name="inactive"></param>
        /// <returns></returns>
        Task<WFProcessModel> GetProcess(Guid processId, short inactive);
        /// <summary>
        /// Returns the child processes of the given process.
        /// </summary>
        Task<List<WFProcessModel>> GetChildProcess(Guid processId);

        /// <summary>
        /// Inserts the assignment
        /// </summary>
        Task InsertAssignment(WFContext wfContext, WFProcessModel currentProcess, int tag, UserModel assigneeUser);
        /// <summary>
        /// Changes only the sub-status, not the main process state.
        /// </summary>
        Task<bool> UpdateProcessSubStatus(Guid processid, WFProcessSubState processSubStatus);
        /// <summary>
        /// threshold is the due-date window used for counting, limited to the given teamspaces.
        /// </summary>
        IQueryable<ProcessDueDateCountModel> GetProcessWithDueDates(FinxContext finxContext, int threshold, List<Guid> teamSpaces);
        /// <summary>
        /// Reports whether the process may still be aborted.
        /// </summary>
        bool CanAbortProcess(Guid processId);
        void AddAssignmentLifeCycleMOdel(ASSIGNMENT_LifeCycleModel assignmentLifeCycleMOdel);
        /// <summary>
        /// Finds a data file in the solution whose data is older than ArchiveDataBeforeDate.
        /// </summary>
        Task<Guid> GetDataFileIdToArchive(Guid TenantId, Guid TeamspaceId, Guid SolutionId, DateTime ArchiveDataBeforeDate);
        /// <summary>
        /// Returns every process attached to one data file, scoped by tenant, teamspace and
        /// solution.
        /// </summary>
        Task<List<WFProcessModel>> GetAllProcessForDataFile(Guid TenantId, Guid TeamspaceId, Guid SolutionId, Guid DataFileId);
    }
    #endregion
}
