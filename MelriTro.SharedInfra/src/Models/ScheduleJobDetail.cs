/*
 * Describes one scheduled run of a script: which script version and files to use, when it starts
 * and ends, its recurrence in several text forms, SAP connection details and the job type.
 */
using MelriTro.FR.Constant;
using System.ComponentModel.DataAnnotations;
using System;

namespace MelriTro.SharedInfra.Models
{
    public class ScheduleJobDetail
    {
        public Guid? FileStoreRefId { get; set; }

        public Guid? DataFileId { get; set; }

        /// <summary>
        /// [Required] on a non-nullable Guid, short, DateTime or enum can never fail
        /// DataAnnotations validation. An omitted value arrives as its default, such as Guid.Empty
        /// or 0.
        /// </summary>
        [Required]
        public Guid ScriptId { get; set; }

        [Required]
        public short ScriptVersion { get; set; }

        [Required]
        public DateTime AutoRunTime { get; set; }

        public DateTime EndDate { get; set; }

        public string FrequencyRule { get; set; }

        public string CronString { get; set; }

        [Required]
        public Guid ScriptStoreId { get; set; }

        /// <summary>
        /// A value longer than 250 characters fails validation, while null passes.
        /// </summary>
        [MaxLength(250)]
        public string SAPSystemID { get; set; }

        [MaxLength(250)]
        public string SAPClient { get; set; }

        public string JobName { get; set; }

        [MaxLength(250)]
        public string SAPConnectionName { get; set; }

        public string RunInfoXML { get; set; }

        [Required]
        public ProductType ProductType { get; set; }

        [Required]
        public JobType JobType { get; set; }

        public string ScriptFileName { get; set; }

        public string DataFileName { get; set; }

        public Guid? AssignmentId { get; set; }

        public Guid? DataTemplateId { get; set; }
        public string SolutionType { get; set; }
        

        public string RecurranceExpression { get; set; }
    }
}
