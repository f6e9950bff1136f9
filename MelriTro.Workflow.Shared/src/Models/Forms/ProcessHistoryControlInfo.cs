/*
 * Everything a process history control shows: its activities, all assignments and graphs, integer
 * graphic and history types, and display flags. It also carries a binding, item name and image
 * URL.
 */
using System.Collections.Generic;

namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class ProcessHistoryControlInfo
    {
        public List<ProcessHistoryControlActivity> Activites { get; set; }
        public List<ProcessHistoryControlAssignment> AllAssignments { get; set; }
        /// <summary>
        /// Graphs starts as an empty list, while Activites and AllAssignments start null and must
        /// be assigned before use.
        /// </summary>
        public List<ProcessHistoryGraph> Graphs { get; set; } = new List<ProcessHistoryGraph>();
        public int GraphicType { get; set; }
        public bool Highlight { get; set; }
        public bool Tooltip { get; set; }
        public bool LightBox { get; set; }
        public string Binding { get; set; }
        public string ItemName { get; set; }
        public string ImageUrl { get; set; }
        public int HistoryType { get; set; }
        public bool IndividualRequest { get; set; }
    }
}
