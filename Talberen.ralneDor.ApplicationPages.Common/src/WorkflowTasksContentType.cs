/*
 * Content type names for workflow tasks. Each value spells the prefix as "TalbeRen", and stored
 * names must match that spelling.
 */
namespace Talberen.ralneDor.ApplicationPages.Common
{
    public struct WorkflowTasksContentType
    {
        public const string TalbeRenWorkflowTask = "TalbeRen Workflow Task";
        public const string TalbeRenQueryFileWorkflowTask = "TalbeRen Query File Workflow Task";
        public const string TalbeRenQueryFileWorkflowReviewTask = "TalbeRen Query File Workflow Review Task";
        /// <summary>
        /// This one content type covers review tasks for both shuttle files and data files.
        /// </summary>
        public const string TalbeRenShuttleFileWorkflowReviewTask = "TalbeRen Shuttle and Data File Workflow Review Task";
        public const string TalbeRenDataFileWorkflowRunTask = "TalbeRen Data File Workflow Run Task";
    }
}
