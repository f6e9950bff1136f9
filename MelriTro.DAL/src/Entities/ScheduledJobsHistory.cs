/*
 * Records one run of a scheduled job, with when it was scheduled, started and ended, its status
 * and comments, tied to the job definition it ran.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    [Table("ScheduledJobsHistory")]
    public class ScheduledJobsHistory
    {
        /// <summary>
        /// The application assigns this ID; the database does not generate it.
        /// </summary>
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        [Key]
        public Guid ScheduledJobHistoryId { get; set; }

        public Guid ScheduledJobId { get; set; }

        public String JobType { get; set; }


        public Byte? Status { get; set; }


        public DateTime? Scheduled { get; set; }


        public DateTime? Started { get; set; }


        public DateTime? Ended { get; set; }


        public String Comments { get; set; }


        public Guid? CreatedBy { get; set; }


        public DateTime? CreatedOn { get; set; }


        /// <summary>
        /// ScheduledJobId is the foreign key behind this navigation.
        /// </summary>
        [ForeignKey("ScheduledJobId")]
        public virtual SchedulerJobDetails SchedulerJobDetails { get; set; }





    }
}
