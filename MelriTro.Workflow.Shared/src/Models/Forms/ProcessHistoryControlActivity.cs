/*
 * One activity in a process history: name, description, type, integer duration and tag, and its
 * swimlane name.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    using System.Collections.Generic;

    public class ProcessHistoryControlActivity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ActivityType { get; set; }
        public int ActivityDuration { get; set; }
        public int ActivityTag { get; set; }
        public string SwimlaneName { get; set; }
        /// <summary>
        /// Assignments starts as an empty list, so callers can add to it without a null check. The
        /// other reference properties start null.
        /// </summary>
        public List<ProcessHistoryControlAssignment> Assignments { get; set; } = new List<ProcessHistoryControlAssignment>();
    }
}
