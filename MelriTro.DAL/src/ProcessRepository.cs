#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MelriTro.DAL.Repositories;

#endregion

namespace MelriTro.DAL
{
    /// <summary>
    /// Repository for workflow processes; queries go through the shared context exposed as context, and
    /// changes are saved through the base repository.
    /// </summary>
    public class ProcessRepository : Repository<WF_Process>, IProcessRepository
    {
        /// <summary>
        /// Process status codes (WF_Process.Status) read here; the values follow the workflow's
        /// process states (2 running, waiting on an assignee; 3 completed; 7 blocked).
        /// </summary>
        private enum ProcStatus { Completed = 3 }
        private enum WFStatus { WaitOnAssignee = 2, Faulted = 7 }

        /// <summary>
        /// Process data item types read here, numbered as the library types (1 transaction script,
        /// 4 data file).
        /// </summary>
        private enum ProcessDataItemType { Script = 1, Data = 4 }

        #region ctor

        public ProcessRepository(FinxDbContext finxDbContext) : base(finxDbContext)
        {
        }
        #endregion

       
        #region IProcessRepository interface implementation

        /// <summary>
        /// Sets the foreign key before adding so the assignment points at this process even if it
        /// came from another one; nothing is saved here.
        /// </summary>
        public void AddAssignment(WF_Process proc, WF_Assignment assign)
        {
            assign.ProcessId = proc.ID;
            proc.WFAssignment.Add(assign);
        }

        public async Task<int> GetChildProcessCount(WF_Process theProcess)
        {
            return await Get(x => x.ParentProcessId == theProcess.ID && x.Status == (int) ProcStatus.Completed).CountAsync();
        }

        /// <summary>
        /// Returns null when no process matches; SingleOrDefaultAsync throws if more than one row
        /// has the id.
        /// </summary>
        public async Task<WF_Process> GetProcess(Guid processID)
        {
            var process = await Get(x => x.ID == processID).SingleOrDefaultAsync();

            if (process == null)
                return null;

            // Splits the single loaded assignment collection by the History flag: 0 is current, 1
            // is history. Rows with any other value land in neither list.
            process.WFAssignment = process._WFAssignment.Where(x=>x.History == 0).ToList();
            process.WFAssignmentHistory = process._WFAssignment.Where(x => x.History == 1).ToList();

            return process;
        }

        /// <summary>
        /// Adds to the history list only; nothing here sets History to 1 on the assignment.
        /// </summary>
        public void AddAssignmentHistory(WF_Process proc, WF_Assignment assign)
        {
            assign.ProcessId = proc.ID;
            proc.WFAssignmentHistory.Add(assign);
        }

        /// <summary>
        /// Removes from the current-assignment list only; the row is not deleted from the store
        /// here.
        /// </summary>
        public void RemoveAssignment(WF_Process proc, WF_Assignment assign)
        {
            assign.ProcessId = proc.ID;
            proc.WFAssignment.Remove(assign);
        }

        //AddProcess
        public void AddProcess(WF_Process process)
        {
            // The transaction is committed or rolled back only when this call opened it; an outer
            // caller's transaction is left for that caller to finish.
            using (var ifdbtm = base.BeginTransManaged())
            {
                try
                {
                    this.Add(process);
                    this.SaveChanges();
                    if(ifdbtm.OwnTransaction)
                        ifdbtm.CommitTran();
                }
                catch (Exception)
                {
                    if (ifdbtm.OwnTransaction)
                        ifdbtm.RollbackTran();
                    // Rethrows after rollback so the caller still sees the failure.
                    throw;
                }
            }
        }

        //GetProcessesWithDueDate

        public IQueryable<ProcessDueDateCount> GetProcessesWithDueDate(Guid? tenantId, int threshold, List<Guid> teamspaces)
        {
            // Counts waiting or faulted Script and Data processes per solution definition name and
            // app name, limited to the tenant and the given teamspaces. An empty teamspace list
            // gives no rows. Per-row ids come from the first row in each group. With threshold 24,
            // a process due in 10 hours counts as DueSoon and one due in 30 hours as NotDueSoon. A
            // difference of exactly 24 hours counts in neither, and a process due now counts in
            // none of the three. Opentoday counts processes created within the last 24 hours.
            var query = context.WFProcess.Where(x => x.TenantId == tenantId && teamspaces.Contains(x.TeamspaceId) && (x.ProcessDataItemType == (int)ProcessDataItemType.Script || x.ProcessDataItemType == (int)ProcessDataItemType.Data) && (x.Status == (int)WFStatus.WaitOnAssignee || x.Status == (int)WFStatus.Faulted)).Join(
                            context.TeamSpace,
                            processess => processess.TeamspaceId,
                            app => app.TeamSpaceId,
                            (processess, app) => new
                            {
                                processess,
                                app
                            }).GroupBy(process => new
                            {
                                DefName = process.processess.DefName,
                                Name = process.app.Name
                            })
                                .Select(g => new ProcessDueDateCount()
                                {
                                    AppName = g.Key.Name,
                                    SolutionName = g.Key.DefName,
                                    AppId = g.Select(r => r.app.TeamSpaceId).FirstOrDefault(),
                                    SolutionId = g.Select(r => r.processess.SolutionId_LibraryId).FirstOrDefault(),
                                    LibraryId = g.Select(r => r.processess.LibraryId).FirstOrDefault(),
                                    OverDue = g.Sum(r => r.processess.DueDate < DateTime.UtcNow ? 1 : 0),
                                    NotDueSoon = g.Sum(r => r.processess.DueDate > DateTime.UtcNow && DbFunctions.DiffHours(DateTime.UtcNow, r.processess.DueDate) > threshold ? 1 : 0),
                                    DueSoon = g.Sum(r => r.processess.DueDate > DateTime.UtcNow && DbFunctions.DiffHours(DateTime.UtcNow, r.processess.DueDate) < threshold ? 1 : 0),
                                    Faulted = g.Sum(r => r.processess.Status == (int)WFStatus.Faulted ? 1 : 0),
                                    Opentoday = g.Sum(r => DbFunctions.AddDays(r.processess.CreationDate,1) >= DateTime.UtcNow ? 1 : 0)
                                }).AsQueryable();
            // The query is not run here; it runs when the caller enumerates it.
            return query;
        }
        #endregion

        /// <summary>
        /// Returns the data file id of any one matching process, or Guid.Empty when none match.
        /// Only processes created before ArchiveDataBeforeDate are considered.
        /// </summary>
        public async Task<Guid> GetDataFileIdToArchive(Guid TenantId, Guid TeamspaceId, Guid SolutionId, DateTime ArchiveDataBeforeDate)
        {
            var DataFileIdToArchive = await context.WFProcess.Where(x => x.TenantId == TenantId && x.TeamspaceId == TeamspaceId && x.SolutionId_LibraryId == SolutionId && x.CreationDate < ArchiveDataBeforeDate)
                .Select(x => x.DataFileId).Take(1).FirstOrDefaultAsync();
            return DataFileIdToArchive;
        }

        /// <summary>
        /// Loads every process for one data file in the given tenant, teamspace and solution into
        /// memory.
        /// </summary>
        public List<WF_Process> GetAllProcessForDataFile(Guid TenantId, Guid TeamspaceId, Guid SolutionId, Guid DataFileId)
        {
            var AllProcessForDataFile = context.WFProcess.Where(x => x.TenantId == TenantId && x.TeamspaceId == TeamspaceId && 
                x.SolutionId_LibraryId == SolutionId && x.DataFileId == DataFileId).ToList();

            return AllProcessForDataFile;
        }
    }
}
