/*
 * Stores and reads workflow assignment rows through the shared context. The add and remove helpers
 * only change in-memory collections on a WF_Process and set each assignment's ProcessId; nothing
 * is saved until the caller saves the context. The lock helpers read TaskReleaseDate to decide
 * whether a task is held. LockTask writes that date through a stored procedure inside a
 * transaction that may belong to an outer caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL.Repositories;

namespace MelriTro.DAL
{
    /// <summary>
    /// Repository over WF_Assignment rows; context is the shared context used by every query and command
    /// here.
    /// </summary>
    public  class AssignmentRepository : Repository<WF_Assignment>, IAssignmentRepository
    {

        public AssignmentRepository(FinxDbContext bradadorDbContext):base(bradadorDbContext)
        {

        }
        /// <summary>
        /// Stamps the process ID on the assignment and adds it to the process history collection
        /// only, not to the live assignment lists.
        /// </summary>
        public void AddAssignmentHistory(WF_Process proc,WF_Assignment assign)
        {
            assign.ProcessId = proc.ID;
            proc.WFAssignmentHistory.Add(assign);
        }
        /// <summary>
        /// Removes the assignment from both WFAssignment and _WFAssignment, so the two lists stay
        /// in step with each other.
        /// </summary>
        public void RemoveAssignment(WF_Process proc, WF_Assignment assign)
        {
            assign.ProcessId = proc.ID;
            proc.WFAssignment.Remove(assign);
            proc._WFAssignment.Remove(assign);
        }

        /// <summary>
        /// Removes the assignment from WFAssignment only and leaves _WFAssignment untouched, unlike
        /// RemoveAssignment.
        /// </summary>
        public void RemoveAssignmentTemp(WF_Process proc, WF_Assignment assign)
        {
            assign.ProcessId = proc.ID;
            proc.WFAssignment.Remove(assign);
        }

        /// <summary>
        /// Adds the assignment to both process collections, mirroring RemoveAssignment.
        /// </summary>
        public void AddAssignment(WF_Process process, WF_Assignment assign)
        {
            assign.ProcessId = process.ID;
            process.WFAssignment.Add(assign);
            process._WFAssignment.Add(assign);
        }

        public bool IsRecordModified(WF_Assignment assignentity)
        {
            // Any state other than Unchanged counts as modified, so Added, Deleted and Modified
            // entities all return true.
            if(context.Entry(assignentity).State != System.Data.Entity.EntityState.Unchanged)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Of the given users, the one with the fewest open (status 1) assignments of the solution;
        /// a user with none comes first, ties keep the order of the list.
        /// </summary>
        public string GetLeastBusyActorForSolution(Guid SolutionId, List<string> usernameList)
        {
            var counts = context.WFAssignment.Where(assign => assign.SolutionID == SolutionId && assign.Status == 1 && usernameList.Contains(assign.Actor))
                .GroupBy(assign => assign.Actor).Select(g => new { Actor = g.Key, Count = g.Count() }).ToList();
            // Matching here ignores case. For example, with the list [x, y, z] and counts y=2,
            // x=1, the sums are x=1, y=2, z=0, so the result is z. An empty list gives null.
            return usernameList.OrderBy(u => counts.Where(c => string.Equals(c.Actor, u, StringComparison.OrdinalIgnoreCase)).Sum(c => c.Count)).FirstOrDefault();
        }

        public bool hasLockedTasks(Guid? ProcessId,Guid? AssignmentId,int InternalTag)
        {
            // A lock is held by another assignment of the same process and tag whose release date
            // is now or later. The assignment passed in is excluded, so it never counts against
            // itself.
            int count = context.WFAssignment.Cast<WF_Assignment>().Where(assign => assign.ProcessId == ProcessId && assign.ID != AssignmentId && assign.InternalTag == InternalTag && assign.TaskReleaseDate >= DateTime.UtcNow).Count();
            return count > 0;
        }

        public string fetchLockingUser(Guid? ProcessId, int InternalTag)
        {
            // This picks assignments whose release date has passed or was never set, and returns
            // the actor of the first one.
            var assignments=context.WFAssignment.Cast<WF_Assignment>().Where(assign => assign.ProcessId == ProcessId && assign.InternalTag == InternalTag && (assign.TaskReleaseDate < DateTime.UtcNow || assign.TaskReleaseDate == null));
            return assignments.FirstOrDefault().Actor;
        }

        public async Task<bool> LockTask(Guid ProcessId, Guid AssignmentId, int InternalTag, DateTime TaskReleaseDate)
        {
            using (IFinxDBTransactionManager transManaged = BeginTransManaged())
            {

                try
                {
                    int result = 0;
                    // DateTime.MinValue marks "no date", so the procedure receives a database NULL
                    // release date instead.
                    if (TaskReleaseDate == DateTime.MinValue)
                    {
                       result = await context.Database.ExecuteSqlCommandAsync("exec WS_UpdateAssignmentLockedStatus @ProcessId, @AssignmentId,@internaltag,@TaskReleaseDate", new SqlParameter("@ProcessId", ProcessId), new SqlParameter("@AssignmentId", AssignmentId), new SqlParameter("@internaltag", InternalTag), new SqlParameter("@TaskReleaseDate", System.DBNull.Value));
                    }
                    else
                    {
                        result = await context.Database.ExecuteSqlCommandAsync("exec WS_UpdateAssignmentLockedStatus @ProcessId, @AssignmentId,@internaltag,@TaskReleaseDate", new SqlParameter("@ProcessId", ProcessId), new SqlParameter("@AssignmentId", AssignmentId), new SqlParameter("@internaltag", InternalTag), new SqlParameter("@TaskReleaseDate", TaskReleaseDate));

                    }
                    // The transaction is committed or rolled back only when this call opened it.
                    // Otherwise the outer owner decides.
                    if (transManaged.OwnTransaction)
                        transManaged.CommitTran();
                    // Returns true only when the procedure reports exactly one affected row.
                    return result == 1;
                }
                catch (Exception )
                {
                    if (transManaged.OwnTransaction)
                        transManaged.RollbackTran();
                    throw;
                }
            }
        }

    }
}
