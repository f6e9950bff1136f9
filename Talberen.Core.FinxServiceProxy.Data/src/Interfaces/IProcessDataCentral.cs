/*
 * Describes one workflow process: its long id, type, completion status, creation and completion
 * dates as strings, and child count. It holds two history arrays, one of assignment entries and
 * one of out-of-box task entries, with an IsOOBWorkFlow flag alongside.
 */
using Talberen.Core.FinxServiceProxy.Data.Models;

namespace Talberen.Core.FinxServiceProxy.Data.Interfaces
{
    public interface IProcessDataCentral
    {
        IAssignmentHistoryEntry[] WFAssignmentHistoryEntries { get; set; }

        IItemWorkFlowHistoryInfo[] OOBTaskHistoryEntries { get; set; }

        WFProcessCompletionStatus ProcessCompletionStatus { get; set; }

        int ChildCount { get; set; }

        string ProcessCompletionDate { get; set; }

        string ProcessCreationDate { get; set; }

        string ProcessDefinationName { get; set; }

        long ProcessId { get; set; }

        WorkflowProcessType ProcessType { get; set; }

        string TaskItemTitle { get; set; }
        string ProcessComments { get; set; }
        bool IsOOBWorkFlow { get; set; }

    }
}
