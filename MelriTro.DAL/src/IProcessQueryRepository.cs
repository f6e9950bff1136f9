/*
 * Declares workflow process queries outside the generic repository: process and assignment
 * history, child processes, assignments, performers and process detail views, mostly scoped by
 * tenant and teamspace ids. Most methods return IQueryable, so callers can filter or page before
 * the query runs. The file-based history and the performer list come back already loaded, as List
 * and IList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;

namespace MelriTro.DAL
{
    public interface IProcessQueryRepository
    {
        /// <summary>
        /// Unlike the other history queries, this returns a loaded List, so nothing can be composed
        /// onto it.
        /// </summary>
        List<ProcessHistoryProjection> GetProcessHistoryByFileId(Guid TenantId, Guid TeamspaceId, Guid storeId, Guid FileId, bool IncludeChild);

        IQueryable<ProcessHistoryProjection> GetProcessHistoryByProcessId(Guid TenantId, Guid TeamspaceId, Guid Id);

        /// <summary>
        /// Takes a list of process ids, so assignment history for several processes comes back from
        /// one query.
        /// </summary>
        IQueryable<AssignmentHistoryProjection> GetAssignmentHistoryByProcessId(Guid TenantId, Guid TeamspaceId, List<Guid> processIds);

        IQueryable<ProcessHistoryProjection> GetChildProcessByProcessIds(Guid TenantId, Guid TeamspaceId, List<Guid> processIds);
        IQueryable<WF_ProcessDetailsView> GetByAccess(Expression<Func<WF_ProcessDetailsView, bool>> condition);
        bool GetChildProcessExistsByProcessId(Guid processId);
        IQueryable<ProcessHistoryProjection> GetChildProcessByProcessId(Guid TenantId, Guid TeamspaceId, Guid processId, Guid ParentAssignmentId);
        IQueryable<AssignmentView> GetAllAssignments(Expression<Func<AssignmentView, bool>> condition);
        IList<SwimlaneList> GetAllPerformers(Guid processId);
        /// <summary>
        /// Takes a bool CheckDataItemPermission alongside the filter expression.
        /// </summary>
        IQueryable<WF_ProcessDetailsView> GetProcessDetailsViewWithoutCustomColumn(Expression<Func<WF_ProcessDetailsView, bool>> condition, bool CheckDataItemPermission);
        /// <summary>
        /// Takes a list of teamSpaces in addition to the single TeamSpaceId.
        /// </summary>
        IQueryable<BulkReassignmentProcess> GetAllRunningProcessOfUserForBulkReassignment(Guid TenantId, Guid TeamSpaceId, Guid UserId, List<Guid> teamSpaces);
        string GetPerfomerForBulkReassignment(Guid taskAssignmentId);
        IQueryable<ProcessDetailProjection> GetSolutionProcessesForSite(Guid TenantId, Guid TeamSpaceId,Guid LibraryId,Guid SoluionId);

    }
}
