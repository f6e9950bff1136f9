/*
 * Reads user tasks and per-actor task statistics, and locks task assignments. GetTaskQuery
 * projects filtered TaskQueryDetails rows into TaskProjection. GetTaskForOperationsQuery joins
 * assignments, processes and teamspaces limited to the given teamspaces, then counts each actor's
 * tasks per teamspace by due-date bucket. Both return unexecuted queries that become SQL when
 * enumerated. LockTask runs a stored procedure inside the manager from BeginTransManaged and
 * commits or rolls back only when that manager holds a transaction.
 */
using MelriTro.DAL.Repositories;
using System.Linq;
using System.Linq.Expressions;
using System;
using MelriTro.DAL.Entities;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace MelriTro.DAL
{
    /// <summary>
    /// Task Repository implementation.
    /// </summary>    
    public class TaskQueryRepository : Repository<UserTaskDetails>, ITaskQueryRepository
    {
        public TaskQueryRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }

        /// <summary>
        /// The condition filters UserTaskDetails rows before projection, and only the mapped
        /// columns are selected; a TaskProjection property not assigned below stays at its default.
        /// </summary>
        public IQueryable<TaskProjection> GetTaskQuery(Expression<Func<UserTaskDetails, bool>> condition)
        {
            return (from tsk in context.TaskQueryDetails.Where(condition)
                    select new TaskProjection()
                    {
                        CreatedDate = tsk.CreatedDate,
                        Id = tsk.Id,
                        ListId = tsk.ListId,
                        StatusType = tsk.StatusType,
                        UniqueId = tsk.UniqueId,
                        WorkflowLink = tsk.WorkflowLink,
                        Title = tsk.Title,
                        FileName = tsk.FileName,
                        ProcessDataItemType = tsk.ProcessDataItemType,
                        FileId = tsk.FileId,
                        FirstName = tsk.FirstName,
                        LastName = tsk.LastName,
                        Comments = tsk.Comments,
                        AssignedTo = tsk.AssignedTo,
                        CommentRequirement = tsk.CommentRequirement,
                        RequireReview = tsk.RequireReview,
                        AllowTeamAddition = tsk.AllowTeamAddition,
                        AllowReassignment = tsk.AllowReassignment,
                        AllowReplacement = tsk.AllowReplacement,
                        ReviewDate = tsk.ReviewDate,
                        Description = tsk.Description,
                        AllowAction = tsk.AllowAction,
                        ProcessId = tsk.ProcessId,
                        ScriptName = tsk.ScriptName,
                        DefName = tsk.DefName,
                        DueDate = tsk.DueDate,
                        AssignedDate = tsk.AssignedDate,
                        SystemWorkflow = tsk.SystemWorkflow,
                        AssignmentType = tsk.AssignmentType,
                        SolutionLibraryId = tsk.SolutionLibraryId,
                        HasExternalFile = tsk.HasExternalFile,
                        DefaultViewName = tsk.DefaultViewName,
                        ComposerPkgId = tsk.ComposerPkgId,
                        ProcDefId = tsk.ProcDefId,
                        FormView = tsk.FormView,
                        InternalTag = tsk.InternalTag,
                        TaskReleaseDate = tsk.TaskReleaseDate
                    });
        }

        public IQueryable<TasksForOperations> GetTaskForOperationsQuery(List<Guid> teamSpaces, int threshold)
        {
            // Only assignments with Status 1 in processes with Status 2 are counted, and
            // teamSpaces.Contains becomes an SQL IN list, so an empty list yields no rows.
            return (from assign in context.WFAssignment.Where(x => x.Status == 1)
                    join process in context.WFProcess.Where(x => x.Status == 2 && teamSpaces.Contains(x.TeamspaceId)) on assign.ProcessId equals process.ID
                    join teamspace in context.TeamSpace.Where(x => teamSpaces.Contains(x.TeamSpaceId)) on process.TeamspaceId equals teamspace.TeamSpaceId
                    group new { assign, process, teamspace } by new { teamspace.TeamSpaceId, assign.Actor } into u
                    select new TasksForOperations
                    {
                        // Rows are grouped by teamspace and Actor, and ActorId and the teamspace
                        // fields come from the group's first row; if one Actor value has several
                        // ActorUserId values, only one is reported.
                        ActorId = u.FirstOrDefault().assign.ActorUserId,
                        Actor = u.Key.Actor,
                        TeamspaceName = u.FirstOrDefault().teamspace.Name,
                        TeamspaceId = u.FirstOrDefault().teamspace.TeamSpaceId,
                        OverDue = u.Sum(r => (DbFunctions.DiffSeconds(DateTime.UtcNow, r.assign.DueDate) < 0 ? 1 : 0)),
                        Normal = u.Sum(r => ((DbFunctions.DiffSeconds(DateTime.UtcNow, r.assign.DueDate) > 0)
                    && (DbFunctions.DiffHours(DateTime.UtcNow, r.assign.DueDate) > threshold) ? 1 : 0)),
                        CloseToDue = u.Sum(r => ((DbFunctions.DiffSeconds(DateTime.UtcNow, r.assign.DueDate) > 0)
                    && (DbFunctions.DiffHours(DateTime.UtcNow, r.assign.DueDate) < threshold) ? 1 : 0))

                    });
        }

        public async Task<bool> LockTask(Guid ProcessId, Guid AssignmentId, int InternalTag, DateTime TaskReleaseDate)
        {
            // The using block disposes the manager, which releases any held transaction, including
            // one left uncommitted after an exception.
            using (var dBTransactionManager = BeginTransManaged())
            {

                try
                {
                    var result = 0;
                    // DateTime.MinValue means no release date and is sent to the procedure as
                    // DBNull.
                    if (TaskReleaseDate == DateTime.MinValue)
                    {
                        result = await context.Database.ExecuteSqlCommandAsync("exec WS_UpdateAssignmentLockedStatus @ProcessId, @AssignmentId,@internaltag,@TaskReleaseDate",
                                                                           new SqlParameter("@ProcessId", ProcessId),
                                                                           new SqlParameter("@AssignmentId", AssignmentId),
                                                                           new SqlParameter("@internaltag", InternalTag),
                                                                           new SqlParameter("@TaskReleaseDate", System.DBNull.Value));
                    }
                    else
                    {
                        result = await context.Database.ExecuteSqlCommandAsync("exec WS_UpdateAssignmentLockedStatus @ProcessId, @AssignmentId,@internaltag,@TaskReleaseDate",
                                                                           new SqlParameter("@ProcessId", ProcessId),
                                                                           new SqlParameter("@AssignmentId", AssignmentId),
                                                                           new SqlParameter("@internaltag", InternalTag),
                                                                           new SqlParameter("@TaskReleaseDate", TaskReleaseDate));
                    }
                    // CommitTran throws when the manager holds no transaction, so the check lets
                    // the work run without one.
                    if (dBTransactionManager.OwnTransaction)
                        dBTransactionManager.CommitTran();

                    // The method returns true only when exactly one row is reported affected;
                    // zero, several or -1 all give false.
                    return result == 1 ? true : false;
                }
                catch (System.Exception)
                {
                    // Rolls back only a transaction this manager holds, then rethrows with throw
                    // to keep the original stack trace.
                    if (dBTransactionManager.OwnTransaction)
                        dBTransactionManager.RollbackTran();
                    throw;
                }
            }

        }
    }
}
