/*
 * Defines workflow process operations. It covers checking whether a process is running and finding
 * process definitions by library name, process name or solution id. It also covers starting,
 * completing, reassigning, force-completing and cancelling processes, bulk reassignment,
 * sub-status updates and opening a database transaction.
 */
using MelriTro.Workflow.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.DAL;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelriTro.Workflow.Interfaces
{
	public interface IProcessHandler
    {
        bool IsProcessRunning(Guid ReferenceId, Guid itemid);
        Task<WFProcDefModel> GetDataFileProcessDef(string docLibName);
        Task<WFProcDefModel> GetProcessDefByName(string processName);
        Task<WFProcDefModel> GetProcessDefByExcelSolutionId(Guid ExcelSolutionId);
        Task<List<PoolUsersModel>> GetReassignees(Guid assignmentId);
        /// <summary>
        /// The performer models default to null and performer resolution defaults to true, so a
        /// caller may pass only the start context.
        /// </summary>
        Task<bool> StartProcess(StartProcessContext theArguments, List<WFPerformerModel> wFPerformerModels = null ,bool ResolvePerformer = true );
        Task<bool> CompleteAssignment(Guid assignmentId, Decision decision, string theNote, string FileMetadata = null);
        Task<ServiceResponse<string>> ReAssignment(Guid theActivityId, Guid ActorId, string theNote);
        /// <summary>
        /// Apart from IsProcessRunning, this is the only synchronous call, and it returns a
        /// transaction manager.
        /// </summary>
        IFinxDBTransactionManager BeginTran();
        Task<ServiceResponse<bool>> ForcedComplete(Guid libraryid, Guid solutionid, Guid dataitemid, Guid processid, bool isApproved, string theNote);
        Task<ServiceResponse<bool>> CancelProcess(Guid libraryid, Guid solutionid, Guid dataitemid, Guid processid, string theNote);
        Task<ServiceResponse< bool >> BulkReassignmentAsync(FinxContext finxContext, BulkReassingmentModel JsonData);
        Task<ServiceResponse<bool>> UpdateProcessSubStatus(Guid processid, WFProcessSubState processSubStatus);
    }
}
