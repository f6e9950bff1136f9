/*
 * Extends the workflow process repository with methods that add or remove assignments on a
 * process, async lookups of a process and its child count, due-date counts across teamspaces, and
 * lookups for archiving data files by solution and date.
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
    /// Interface to define contracts related to Workflow processes
    /// </summary>
    public interface IProcessRepository : IRepository<WF_Process>
    {
        void AddAssignment(WF_Process proc, WF_Assignment assign);
        void AddAssignmentHistory(WF_Process proc, WF_Assignment assign);

        void AddProcess(WF_Process process);

        void RemoveAssignment(WF_Process proc, WF_Assignment assign);

        Task<WF_Process> GetProcess(Guid processID);

        /// <summary>
        /// Takes the process object rather than its id.
        /// </summary>
        Task<int> GetChildProcessCount(WF_Process theProcess);

        IQueryable<ProcessDueDateCount> GetProcessesWithDueDate(Guid? tenantId, int threshold, List<Guid> teamspaces);
        /// <summary>
        /// Returns a single Guid, not a list, for the given solution and cutoff date.
        /// </summary>
        Task<Guid> GetDataFileIdToArchive(Guid TenantId, Guid TeamspaceId, Guid SolutionId, DateTime ArchiveDataBeforeDate);
        List<WF_Process> GetAllProcessForDataFile(Guid TenantId, Guid TeamspaceId, Guid SolutionId, Guid DataFileId);
    }
}
