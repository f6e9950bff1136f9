/*
 * Settings and data for a process control: process and definition names, its SwimlaneInfo list,
 * and show flags for comments, assignments, process and attachments. It also holds a comment
 * length, the current assignment and the comment history.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    using System.Collections.Generic;

    public class ProcessControlInfo
    {
        public string ProcessName { get; set; }
        public List<SwimlaneInfo> Swimlanes { get; set; }
        public bool ShowComments { get; set; }
        public bool ShowAssignments { get; set; }
        public int CommentLength { get; set; }
        public bool ShowProcess { get; set; }
        public bool ShowAttachments { get; set; }
        public string ProcDefName { get; set; }
        public ProcessControlAssignmentModel CurrentAssignmentInfo { get; set; }
        public List<HistoryModel> CommentHistory { get; set; }

        /// <summary>
        /// The process XML and its XSL travel as raw strings.
        /// </summary>
        public string ProcessXml { get; set; }
        public string ProcessXsl { get; set; }
    }
}
