/*
 * Entity for one task assignment in WF_Assignment, recording the actor, the dates from assignment
 * to completion, status, notification counters and loop iteration. The caller must set ID, since
 * the key is not database-generated. WFProcess is a virtual navigation to a WF_Process, which in
 * turn exposes assignments through its mapped _WFAssignment collection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL
{
    [Table("WF_Assignment")]
    public class WF_Assignment
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid ID { get; set; }

        public Guid ProcessId { get; set; }

        public int InternalTag { get; set; }

        public DateTime? AssignedDate { get; set; }

        public DateTime? DueDate { get; set; }

        public DateTime? ReviewDate { get; set; }

        public DateTime? CompletedDate { get; set; }

        public int Status { get; set; }

        [StringLength(256)]
        public string Actor { get; set; }

        public string Note { get; set; }

        public int History { get; set; }

        public int? BlockID { get; set; }

        /// <summary>
        /// ReminderNotified and LateNotified are non-null ints, so a new row holds 0 in each unless
        /// set.
        /// </summary>
        public int ReminderNotified { get; set; }

        public int LateNotified { get; set; }

        public Guid SeqNo { get; set; }

        /// <summary>
        /// Row-version concurrency token: EF fails the save if the assignment changed in the
        /// database after it was read, so a stale copy cannot overwrite a newer one.
        /// </summary>
        [Timestamp]
        public byte[] TimeStamp { get; set; }

        [StringLength(256)]
        public string UserData { get; set; }

        public Guid ActorUserId { get; set; }

        public bool AutoApproved { get; set; }

        [StringLength(256)]
        public string Disposition { get; set; }

        public int AllowAction { get; set; }

        public DateTime? TaskReleaseDate { get; set; }

        public virtual WF_Process WFProcess { get; set; }
        public Guid SolutionID { get; set; }
        public int LoopIteration { get; set; }
    }
}
