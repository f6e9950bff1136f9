/*
 * Contract for workflow process operations. Actions include forcing completion, cancelling,
 * aborting, reassigning performers singly or in bulk, and starting a form process. Queries cover
 * processes, assignments, performers, history, due-date counts, lifecycle views and locked task
 * counts. Many queries take a FinxContext and return ServiceResponse around IQueryable, so callers
 * can add filters before the query runs, while most actions return ServiceResponse<bool>.
 */
using MelriTro.SharedInfra.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MelriTro.SharedInfra.Models.WF;

namespace MelriTro.SharedInfra
{
    public interface IProcessOperationService
    {
        /// <summary>
        /// ForcedComplete and CancelProcess take the same inputs: a JSON payload plus library,
        /// solution, data item and process ids.
        /// </summary>
        Task<ServiceResponse<bool>> ForcedComplete(JObject JsonData, Guid libraryid, Guid solutionid, Guid dataitemid, Guid processid);

        Task<ServiceResponse<bool>> CancelProcess(JObject JsonData, Guid libraryid, Guid solutionid, Guid dataitemid, Guid processid);

        ServiceResponse<IQueryable<ProcessModelOData>> GetAllProcesses(FinxContext finxContext);

        Task<ServiceResponse<IQueryable<ProcessModelOData>>> GetSolutionProcesses(FinxContext finxContext, Guid LibraryId, Guid SoluionId);

        Task<ServiceResponse<object>> GetProcessActionsByDataItem(FinxContext finxContext, Guid libraryid, Guid solutionid, Guid DataItemId, Guid processid);

        bool GetChildProcesssExists(Guid processId);

        ServiceResponse<IQueryable<AssignmentViewModel>> GetAllAssignmentsByProcessId(FinxContext finxContext, Guid ProcessId);

        ServiceResponse<IList<SwimlaneListModel>> GetAllPerformersByProcessId(Guid ProcessId);

        Task StartFormProcess(FormProcessStartModel formProcessStartModel);

        Task<ServiceResponse<bool>> ReassignPerformer(ReassignPerformerData JsonData, Guid processId);

        /// <summary>
        /// Unlike its neighbours, this takes the raw HttpRequestMessage alongside the ids and
        /// returns a JObject rather than a typed model.
        /// </summary>
        Task<ServiceResponse<JObject>> GetLibrarayProcessesExtendedAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, HttpRequestMessage httpRequestMessage);

        /// <summary>
        /// Takes a solution id and a process id, a flag to include child processes, and a parent
        /// assignment id.
        /// </summary>
        ServiceResponse<List<ProcessHistoryModel>> GetProcessHistoryByProcessId(Guid solutionId, Guid Id, bool IncludeChild, Guid ParentAssignmentId);

        ServiceResponse<IQueryable<BulkReassignmentProcessModel>> GetAllRunningProcessOfUserForBulkReassignment(FinxContext finxContext, Guid UserId);

        ServiceResponse<IQueryable<AssignmentViewModel>> GetAllUserAssignmentForBulkReassignment(FinxContext finxContext, Guid UserId);

        Task<ServiceResponse<bool>> BulkReassignmentAsync(FinxContext finxContext, BulkReassingmentModel JsonData);

        /// <summary>
        /// The Operations variants add a TeamSpaceId to the user id used by the plain
        /// bulk-reassignment queries.
        /// </summary>
        ServiceResponse<IQueryable<AssignmentViewModel>> GetAllUserOperationsAssignmentForBulkReassignment(FinxContext finxContext, Guid UserId, Guid TeamSpaceId);

        ServiceResponse<IQueryable<BulkReassignmentProcessModel>> GetAllRunningOperationsProcessOfUserForBulkReassignment(FinxContext finxContext, Guid UserId, Guid TeamSpaceId);

        Task<ServiceResponse<bool>> Abort(JObject JsonData, Guid processid);

        ServiceResponse<IQueryable<ProcessDueDateCountModel>> GetProcessWithDueDates(FinxContext finxContext);

        ServiceResponse<IQueryable<ProcessModelOData>> getallprocessesForSolutionForSite(Guid solutionId, Guid LibraryId, Guid teamSpaceId);

        Task<ServiceResponse<ProcessLifeCycleViewModel>> GetProcessLifeCycleView(Guid processId, Guid solutionId, Guid procdefid);
        /// <summary>
        /// Returns a plain int count rather than a ServiceResponse, like GetChildProcesssExists,
        /// which returns a bare bool.
        /// </summary>
        int GetProcessLockedTaskCount(Guid processid);
    }
}
