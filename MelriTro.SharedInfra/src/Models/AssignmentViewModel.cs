/*
 * Flattens one task assignment for display: who holds it, the activity and process it belongs to,
 * its dates, and its status numbers. ReviewDate, DueDate, CompletedDate and TaskReleaseDate can be
 * null. AssignedDate cannot, and it reads DateTime.MinValue when it was never set.
 */
using System;

namespace MelriTro.SharedInfra.Models {
    public class AssignmentViewModel {
       
        public Guid Id { get; set; }
        
        public string Assignee { get; set; }
        
        public string AssigneeUserName { get; set; }
        
        public string ActivityName { get; set; }
        
        public System.DateTime AssignedDate { get; set; }
        
        public Nullable<System.DateTime> ReviewDate { get; set; }
        public Nullable<System.DateTime> DueDate { get; set; }
        public Nullable<System.DateTime> CompletedDate { get; set; }
        
        public int status { get; set; }
        
        public string Comments { get; set; }
        
        public System.Guid ProcessId { get; set; }
        
        /// <summary>
        /// AssignmentType is a byte, so it only holds values from 0 to 255.
        /// </summary>
        public byte AssignmentType { get; set; }
        public string Performer { get; set; }
        public int AllowAction { get; set; }
        public Nullable<System.DateTime> TaskReleaseDate { get; set; }
        public int LoopOwner { get; set; }
        public string PerformerDefName { get; set; }
        public string ProcessName { get; set; }
        public System.Guid UserId { get; set; }
    }
}
