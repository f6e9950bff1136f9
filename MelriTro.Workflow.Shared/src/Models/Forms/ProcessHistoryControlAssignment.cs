/*
 * One assignment in a process history. Its assigned, due, review and completed dates are held as
 * strings rather than DateTime values. It also holds state, comment, assignee name and email, task
 * name and an integer tag.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class ProcessHistoryControlAssignment
    {
        public string AssignedDateString { get; set; }
        public string DueDateString { get; set; }
        public string ReviewDateString { get; set; }
        public string CompletedDateString { get; set; }
        public string AssignmentState { get; set; }
        public string AssignmentComment { get; set; }
        public string AssigneeName { get; set; }
        public string AssigneeEmail { get; set; }
        public string TaskName { get; set; }
        public int InternalTag { get; set; }
    }
}
