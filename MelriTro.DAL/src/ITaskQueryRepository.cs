/*
 * Extends the repository over UserTaskDetails with a filtered task projection query, a query of
 * tasks for operations across a list of teamspaces with an int threshold, and an async task lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;

namespace MelriTro.DAL
{
    /// <summary>
    /// Interface to define contracts related to Workflow tasks
    /// </summary>
    public interface ITaskQueryRepository :IRepository<UserTaskDetails>
    {
        IQueryable<TaskProjection> GetTaskQuery(Expression<Func<UserTaskDetails, bool>> condition);
        IQueryable<TasksForOperations> GetTaskForOperationsQuery(List<Guid> teamSpaces, int threshold);

        /// <summary>
        /// The task is identified by process id, assignment id and internal tag, the release date
        /// comes from the caller, and the result is a bool.
        /// </summary>
        Task<bool> LockTask(Guid ProcessId, Guid AssignmentId, int InternalTag, DateTime TaskReleaseDate);
    }
}
