/*
 * Flat result shape for one row of assignment history, holding the assignee, activity name, dates,
 * status and loop data. AssignedDate is a plain DateTime while WF_Assignment.AssignedDate is
 * nullable, so the query filling it must supply a value.
 */
using System;

namespace MelriTro.DAL
{
    public class AssignmentHistoryProjection
    {
        #region Public Properties
        public Guid Id { get; set; }
        public string Assignee { get; set; }
        public string AssigneeUserName { get; set; }
        public string ActivityName { get; set; }
        public DateTime AssignedDate { get; set; }
        public DateTime? ReviewDate { get; set; }
        public DateTime? DueDate { get; set; }

        public DateTime? CompletionDate { get; set; }
        public int Status { get; set; }
        public string Comments { get; set; }
        public Guid ProcessId { get; set; }
        public int LoopOwner { get; set; }

        public string PluginName { get; set; }

        public byte AssignmentType { get; set; }

        public int AssignmentTag { get; set; }
        public int LoopIteration { get; set; }



        #endregion
    }
}
