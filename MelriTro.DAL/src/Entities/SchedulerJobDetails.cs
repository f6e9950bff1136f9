/*
 * Defines a scheduled job by its type and handler class name, timing rules given by a frequency
 * rule or cron expression, processing state and host, the targets it acts on, and its run history.
 * Each history row points back to the job through ScheduledJobId. RowVersion lets Entity Framework
 * reject an update when the job row changed after it was read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.DAL.Entities
{
    public class SchedulerJobDetails
    {
        public SchedulerJobDetails()
        {
            // Empty, so history rows can be added to a new job without a null check.
            this.ScheduledJobsHistories = new HashSet<ScheduledJobsHistory>();
        }

        [Key]
        public Guid ID { get; set; }


        /// <summary>
        /// Type and ClassName are both required and are capped at 50 and 100 characters.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string Type { get; set; }


        [Required]
        [StringLength(100)]
        public string ClassName { get; set; }

        public Byte? Status { get; set; }


        public DateTime? StartDate { get; set; }


        public DateTime? EndDate { get; set; }

        public string FrequencyRule { get; set; }


        public DateTime? CompletionDate { get; set; }


        public DateTime? ProcessingDate { get; set; }


        public string JobData { get; set; }


        public string Comments { get; set; }



        [Timestamp]
        public byte[] RowVersion { get; set; }


        [StringLength(100)]
        public string ProcessingHost { get; set; }


        public string MoreInfo { get; set; }

        public Guid? CreatedBy { get; set; }


        public DateTime? CreatedDate { get; set; }


        public Guid? ModifiedBy { get; set; }


        public DateTime? ModifiedDate { get; set; }

        public int? Priority { get; set; }

        /// <summary>
        /// Capped at 50 characters, while FrequencyRule above has no length limit.
        /// </summary>
        [StringLength(50)]
        public string CronExpression { get; set; }

        public Byte? ScheduleType { get; set; }


        public virtual ICollection<ScheduledJobsHistory> ScheduledJobsHistories { get; set; }


        public string JobName { get; set; }


        public Guid? FileId { get; set; }


        public Guid? ProcessId { get; set; }


        public Guid? AssignmentId { get; set; }


        public string RunnerUserName { get; set; }


        public Guid? TenantId { get; set; }


        public Guid? TeamspaceId { get; set; }


        public Guid? FileStoreId { get; set; }


        public Guid? ReccuringJobParentId { get; set; }


        public Byte? ProductType { get; set; }


        public Byte? HostType { get; set; }

        public string SolutionType { get; set; }

    }
}
