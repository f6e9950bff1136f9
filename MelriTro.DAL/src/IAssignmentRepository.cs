/*
 * Repository contract for workflow assignments. It stages adds, removals and history against a
 * process, checks whether a record changed, picks the least busy actor among given usernames for a
 * solution, and locks tasks by process, assignment and InternalTag.
 */
using MelriTro.DAL.Entities;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MelriTro.DAL
{
    public interface IAssignmentRepository : IRepository<WF_Assignment>
    {
        void AddAssignment(WF_Process process, WF_Assignment assign);
        void RemoveAssignment(WF_Process proc, WF_Assignment assign);
        void AddAssignmentHistory(WF_Process proc, WF_Assignment assign);
        void RemoveAssignmentTemp(WF_Process proc, WF_Assignment assign);
        bool IsRecordModified(WF_Assignment assignentity);
        string GetLeastBusyActorForSolution(Guid SolutionId, List<string> usernameList);
        /// <summary>
        /// ProcessId and AssignmentId are nullable here but required by LockTask.
        /// </summary>
        bool hasLockedTasks(Guid? ProcessId, Guid? AssignmentId, int InternalTag);
        Task<bool> LockTask(Guid ProcessId, Guid AssignmentId, int InternalTag, DateTime TaskReleaseDate);
        string fetchLockingUser(Guid? ProcessId, int InternalTag);
    }
}
