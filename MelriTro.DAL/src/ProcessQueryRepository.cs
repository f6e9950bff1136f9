/*
 * Reads workflow process, assignment and performer data for a tenant and teamspace through the
 * database context inherited from the generic repository, and writes nothing. Most methods build
 * deferred LINQ queries over database views and return them as IQueryable, so a caller's extra
 * filters, sorting and paging still run in SQL. GetProcessHistoryByFileId, GetAllPerformers,
 * GetChildProcessExistsByProcessId and the bulk reassignment lookups run their query at once
 * instead. Process ids taken from one history result can be passed to GetChildProcessByProcessIds
 * or GetAssignmentHistoryByProcessId to load the children and the assignments of those processes.
 */
using MelriTro.DAL.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;
using MelriTro.DAL.Entities;
using System.Data.Entity;

namespace MelriTro.DAL
{
    /// <summary>
    /// Query-only repository over process views; the entity type given to the base repository is
    /// ProcessView, but the methods also read assignment, performer and process-detail sets
    /// straight from the context.
    /// </summary>
    public class ProcessQueryRepository : Repository<ProcessView>, IProcessQueryRepository
    {
        /// <summary>
        /// The context is handed to the base repository, and every method below reads through the
        /// inherited context field.
        /// </summary>
        public ProcessQueryRepository(FinxDbContext finxDbContext)
            : base(finxDbContext)
        {
        }

        /// <summary>
        /// Returns a fully loaded list, not a deferred query, so callers cannot add filters that
        /// run in the database.
        /// </summary>
        public List<ProcessHistoryProjection> GetProcessHistoryByFileId(Guid TenantId, Guid TeamspaceId, Guid storeId, Guid FileId, bool IncludeChild)
        {
            // The stored procedure binds its arguments by position in the EXEC text, so the order
            // of the five names there must match the procedure's parameter list. The SqlParameter
            // names only link those placeholders to their values.
            return context.Database.SqlQuery<ProcessHistoryProjection>("EXEC GetProcessHistoryByFileId @TenantId, @TeamspaceId, @StoreId, @FileId, @IncludeChild", new SqlParameter("@TenantId", TenantId), new SqlParameter("@TeamspaceId", TeamspaceId), new SqlParameter("@StoreId", storeId), new SqlParameter("@FileId", FileId), new SqlParameter("@IncludeChild", IncludeChild)).ToList();
        }
        public IQueryable<ProcessHistoryProjection> GetProcessHistoryByProcessId(Guid TenantId, Guid TeamspaceId, Guid Id)
        {
            // Filters by process id within the given tenant and teamspace.
            var processHistory = context.ProcessView.Where(x => x.TenantId == TenantId && x.TeamspaceId == TeamspaceId && x.Id == Id).Select(pv => new ProcessHistoryProjection
            {
                Id = pv.Id,
                DataFileId = pv.FileId,
                StoreId = pv.StoreId,
                LibraryId = pv.LibraryId,
                Name = pv.Name,
                CreationDate = pv.CreationDate,
                CompletionDate = pv.CompletionDate,
                Type = pv.Type,
                TaskItemTitle = pv.TaskItemTitle,
                Comments = pv.Comments,
                Status = pv.Status,
                DueDate = pv.DueDate,
                SystemWorkflow = pv.SystemWorkflow,
                ParentProcessId = pv.ParentProcessId
            }).AsQueryable();
            // The query is still deferred here; it runs only when the caller enumerates it.
            return processHistory;
        }
        /// <summary>
        /// Finds the direct children of several parents at once; unlike the single-parent lookups,
        /// DataFileId, StoreId and LibraryId are not projected and keep their default values.
        /// </summary>
        public IQueryable<ProcessHistoryProjection> GetChildProcessByProcessIds(Guid TenantId, Guid TeamspaceId, List<Guid> processIds)
        {
            // processIds.Contains is translated into an SQL IN list, so an empty list matches no
            // rows.
            var processHistory = context.ProcessView.Where(x => x.TenantId == TenantId && x.TeamspaceId == TeamspaceId && processIds.Contains(x.ParentProcessId)).Select(pv => new ProcessHistoryProjection
            {
                Id = pv.Id,
                Name = pv.Name,
                CreationDate = pv.CreationDate,
                CompletionDate = pv.CompletionDate,
                Type = pv.Type,
                TaskItemTitle = pv.TaskItemTitle,
                Comments = pv.Comments,
                Status = pv.Status,
                DueDate = pv.DueDate,
                SystemWorkflow = pv.SystemWorkflow,
                ParentProcessId = pv.ParentProcessId
            }).AsQueryable();
            return processHistory;
        }
        /// <summary>
        /// Despite the singular name this takes a list of process ids, which are matched against
        /// each assignment's ProcessId.
        /// </summary>
        public IQueryable<AssignmentHistoryProjection> GetAssignmentHistoryByProcessId(Guid TenantId, Guid TeamspaceId, List<Guid> processIds)
        {
            // The view's CompletedDate and lower-case status columns are mapped onto
            // CompletionDate and Status of the projection.
            var assignmentHistory = context.AssignmentView.Where(x => x.TenantId == TenantId && x.TeamspaceId == TeamspaceId && processIds.Contains(x.ProcessId)).Select(ag => new AssignmentHistoryProjection
            {
                Id = ag.Id,
                Assignee = ag.Assignee,
                AssigneeUserName = ag.AssigneeUserName,
                ActivityName = ag.ActivityName,
                AssignedDate = ag.AssignedDate,
                ReviewDate = ag.ReviewDate,
                DueDate = ag.DueDate,
                CompletionDate = ag.CompletedDate,
                Status = ag.status,
                Comments = ag.Comments,
                ProcessId = ag.ProcessId
            }).AsQueryable();

            return assignmentHistory;
        }
        /// <summary>
        /// Returns the whole WF_ProcessDetailsView set when condition is null; otherwise only rows
        /// matching condition.
        /// </summary>
        public IQueryable<WF_ProcessDetailsView> GetByAccess(Expression<Func<WF_ProcessDetailsView, bool>> condition)
        {
            IQueryable<WF_ProcessDetailsView> query = context.Set<WF_ProcessDetailsView>();

            if (condition != null)
            {
                query = context.WF_ProcessDetailsView.Where(condition).AsQueryable();
            }

            return query;
        
        }
        /// <summary>
        /// Checks whether any process names processId as its parent, across all tenants, since no
        /// tenant or teamspace filter is applied.
        /// </summary>
        public bool GetChildProcessExistsByProcessId(Guid processId)
        {
            // FirstOrDefault loads at most one matching row; only whether it is null matters.
            WF_Process processHistory = context.WFProcess.Where(x => x.ParentProcessId == processId).FirstOrDefault();
            if (processHistory != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Narrows the children of one parent process to those started from a single parent
        /// assignment, and also projects ParentAssignmentId so the caller can see that link.
        /// </summary>
        public IQueryable<ProcessHistoryProjection> GetChildProcessByProcessId(Guid TenantId, Guid TeamspaceId, Guid processId, Guid ParentAssignmentId)
        {
            var processHistory = context.ProcessView.Where(x => x.TenantId == TenantId && x.TeamspaceId == TeamspaceId && x.ParentProcessId == processId && x.ParentAssignmentId == ParentAssignmentId).Select(pv => new ProcessHistoryProjection
            {
                Id = pv.Id,
                DataFileId = pv.FileId,
                StoreId = pv.StoreId,
                LibraryId = pv.LibraryId,
                Name = pv.Name,
                CreationDate = pv.CreationDate,
                CompletionDate = pv.CompletionDate,
                Type = pv.Type,
                TaskItemTitle = pv.TaskItemTitle,
                Comments = pv.Comments,
                Status = pv.Status,
                DueDate = pv.DueDate,
                SystemWorkflow = pv.SystemWorkflow,
                ParentProcessId = pv.ParentProcessId,
                ParentAssignmentId = pv.ParentAssignmentId
            }).AsQueryable();
            return processHistory;
        }
        /// <summary>
        /// Same null-condition rule as GetByAccess, applied to the assignment view.
        /// </summary>
        public IQueryable<AssignmentView> GetAllAssignments(Expression<Func<AssignmentView, bool>> condition)
        {
            IQueryable<AssignmentView> query = context.Set<AssignmentView>(); ;

            if (condition != null)
            {
                query = context.AssignmentView.Where(condition).AsQueryable();
            }

            return query;
        }

        /// <summary>
        /// Builds one entry per performer definition (swimlane) of the process's definition, each
        /// with the performers assigned to it in this process.
        /// </summary>
        public IList<SwimlaneList> GetAllPerformers(Guid processId)
        {
            // The inner Join pairs the process with every performer definition of its DefId; the
            // GroupJoin then matches this process's performers by definition name, so a swimlane
            // with no performers still appears with an empty Assignees list. For example,
            // definitions Reviewer and Approver with two Reviewer performers give two entries,
            // Reviewer with two assignees and Approver with none.
            IList<SwimlaneList> performers = context.WFProcess.Where(x => x.ID == processId)
                                               .Join(context.PerformerDef,
                                                     proc => proc.DefId,
                                                     d => d.ProcDefID,
                                                     (proc, d) => new { proc, d })
                                               .GroupJoin(context.WFPerformer.Where(x => x.ProcId == processId),
                                                     proc => proc.d.Name, perf => perf.PerformerDefName,
                                                     (process, performer) => new SwimlaneList()
                                                     {
                                                         Name = process.d.Name,
                                                         Type = process.d.Type,
                                                         Assignees = performer.Select(x => new WFPerformerProjection
                                                         {
                                                             ID = x.ID,
                                                             ProcId = x.ProcId,
                                                             OriginalProcId = x.OriginalProcId,
                                                             Name = x.Name,
                                                             Email = x.Email,
                                                             UserId = x.UserId,
                                                             FullName = x.FullName,
                                                             PerformerDefName = x.PerformerDefName,
                                                             LookupKey = x.LookupKey
                                                         }).ToList()
                                                     }).ToList();
            
            return performers;
        }

        /// <summary>
        /// CheckDataItemPermission chooses the view only when condition is given; with a null
        /// condition the unfiltered WF_ProcessDetailsView set is returned whatever the flag is.
        /// </summary>
        public IQueryable<WF_ProcessDetailsView> GetProcessDetailsViewWithoutCustomColumn(Expression<Func<WF_ProcessDetailsView, bool>> condition, bool CheckDataItemPermission)
        {
            IQueryable<WF_ProcessDetailsView> query = context.Set<WF_ProcessDetailsView>();

            if (condition != null)
            {
                if (CheckDataItemPermission)
                    query = context.WF_ProcessDetailsView_DataItemPermission.Where(condition).AsQueryable();
                else
                    query = context.WF_ProcessDetailsView_withoutPermission.Where(condition).AsQueryable();
            }

            return query;
        }

        /// <summary>
        /// Holds a single process id as a public field.
        /// </summary>
        public class SelectProcessId
        {
            public Guid ProcessId;
        }
        /// <summary>
        /// TeamSpaceId is not used in the filter; the teamspaces list decides which teamspaces are
        /// searched.
        /// </summary>
        public IQueryable<BulkReassignmentProcess> GetAllRunningProcessOfUserForBulkReassignment(Guid TenantId, Guid TeamSpaceId, Guid UserId, List<Guid> teamSpaces)
        {
            // Joining on performers yields one row for each swimlane in which the user takes part,
            // so a process can appear more than once before grouping.
            var result = from pv in context.ProcessView.Where(x => x.TenantId == TenantId
                                                          && teamSpaces.Contains(x.TeamspaceId)
                                                          && x.Status == 2) //In Progress
                         join perf in context.WFPerformer
                         on pv.Id equals perf.ProcId
                         where perf.UserId == UserId
                         select new BulkReassignmentProcess
                         {
                             ProcessId = pv.Id,
                             ProcessName = pv.Name,
                             ProcessCreationDate = pv.CreationDate,
                             SwimLane = perf.PerformerDefName,
                         };
            // ToList runs the SQL query here, and the grouping happens in memory. It merges the
            // rows of one process into a single item whose SwimLane joins all its swimlane names
            // with commas. For example, rows Reviewer and Approver for one process become one item
            // with SwimLane "Reviewer,Approver".
            var result2 = result.ToList().GroupBy(u => u.ProcessId).Select(g => new BulkReassignmentProcess()
            {
                ProcessId = g.First().ProcessId,
                UserId = g.First().UserId,
                ProcessName = g.First().ProcessName,
                ProcessCreationDate = g.First().ProcessCreationDate,
                SwimLane = string.Join(",", g.Select(u => u.SwimLane)),
            });
            // The returned IQueryable wraps objects already in memory, so further operators on it
            // run in memory, not in SQL.
            return result2.AsQueryable();
        }

        /// <summary>
        /// The performer (swimlane) name under which the assignment's actor takes part in its
        /// process; null when the assignment or performer is not found.
        /// </summary>
        public string GetPerfomerForBulkReassignment(Guid taskAssignmentId)
        {
            // Joins the assignment to the performers of its process and keeps the one whose UserId
            // is the assignment's actor. If that user holds several swimlanes, FirstOrDefault
            // returns one of them with no ordering applied.
            return (from assign in context.WFAssignment.Where(x => x.ID == taskAssignmentId)
                    join perf in context.WFPerformer on assign.ProcessId equals perf.ProcId
                    where perf.UserId == assign.ActorUserId
                    select perf.PerformerDefName).FirstOrDefault();
        }

        /// <summary>
        /// All processes of a solution in a library of the teamspace, without permission checks.
        /// </summary>
        public IQueryable<ProcessDetailProjection> GetSolutionProcessesForSite(Guid TenantId, Guid TeamSpaceId, Guid LibraryId, Guid SoluionId)
        {
            // Filters on tenant, teamspace, library and solution together, and copies every listed
            // column of the view into the projection. The query stays deferred for the caller to
            // page or sort.
            return context.WF_ProcessDetailsView_withoutPermission.Where(x => x.TenantId == TenantId && x.TeamspaceId == TeamSpaceId
                && x.LibraryId == LibraryId && x.SolutionId == SoluionId).Select(x => new ProcessDetailProjection
            {
                ID = x.ID,
                DefId = x.DefId,
                TenantId = x.TenantId,
                TeamspaceId = x.TeamspaceId,
                SolutionId = x.SolutionId,
                Name = x.Name,
                CreationDate = x.CreationDate,
                DueDate = x.DueDate,
                Originator = x.Originator,
                CompletionDate = x.CompletionDate,
                ProcessStatusCode = x.ProcessStatusCode,
                LibraryId = x.LibraryId,
                SolutionId_LibraryId = x.SolutionId_LibraryId,
                DefName = x.DefName,
                LastApprover = x.LastApprover,
                DataFileId = x.DataFileId,
                TaskItemTitle = x.TaskItemTitle,
                TimeStamp = x.TimeStamp,
                MiscInfo = x.MiscInfo,
                ParentProcessId = x.ParentProcessId,
                InheritanceLabel = x.InheritanceLabel,
                Note = x.Note,
                IsForced = x.IsForced,
                ProcDefStatus = x.ProcDefStatus,
                ProcDefVersion = x.ProcDefVersion,
                ProcDefDuration = x.ProcDefDuration,
                Author = x.Author,
                ProcessType = x.ProcessType,
                Description = x.Description,
                DocOrForm = x.DocOrForm,
                ProcDefCreationDate = x.ProcDefCreationDate,
                ProcessStatus = x.ProcessStatus,
                UserId = x.UserId,
                ProcessDataItemType = x.ProcessDataItemType,
                SystemWorkflow = x.SystemWorkflow,
                ComposerPkgId = x.ComposerPkgId,
                HasZenteVexPostProcessView = x.HasZenteVexPostProcessView,
                HasZenteVexProcessStatusView = x.HasZenteVexProcessStatusView,
                HasZenteVexResubmitView = x.HasZenteVexResubmitView,
                ExternalFileName = x.ExternalFileName,
                DefaultViewName = x.DefaultViewName
            });
        }
    }
}
