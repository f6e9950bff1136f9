/*
 * Current activity name and description with assignment and due dates. Both dates are nullable, so
 * either may be absent.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    using System;

    public class ProcessControlAssignmentModel
    {
        public string CurrentActivityName { get; set; }
        public string CurrentActivityDescription { get; set; }
        public DateTime? AssignmentDate { get; set; }
        public DateTime? DueDate { get; set; }
    }
}
