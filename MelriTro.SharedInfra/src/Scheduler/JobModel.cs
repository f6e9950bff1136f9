/*
 * Describes a scheduler job and lists the kinds of job. JobModel carries the job's identity, its
 * timing (StartDate, an optional EndDate, FrequencyRule and CronExpression), owner and scope ids,
 * and JobData and RunProperties dictionaries whose entries are loosely typed.
 */
using System;
using System.Collections.Generic;
using MelriTro.FR.Constant;

namespace MelriTro.SharedInfra.Scheduler
{
    public class JobModel
    {
        public Guid JobId { get; set; }

        public string Type { get; set; }

        public string ClassName { get; set; }

        /// <summary>
        /// Keys are object, so lookups use object equality: equal strings match, but a boxed int 1
        /// and a boxed long 1 do not.
        /// </summary>
        public Dictionary<object, object> JobData { get; set; }

        public string MoreInfo { get; set; }

        public Guid? CreatedBy { get; set; }

        public DateTime StartDate { get; set; }

        /// <summary>
        /// A null EndDate leaves the job without an end date.
        /// </summary>
        public DateTime? EndDate { get; set; }

        public string FrequencyRule { get; set; }

        public string CronExpression { get; set; }

        public string JobName { get; set; }

        public Guid? FileId { get; set; }

        public Guid? ProcessId { get; set; }

        public Guid? AssignmentId { get; set; }

        public string RunnerUserName { get; set; }

        public Guid? TenantId { get; set; }

        public Guid? TeamspaceId { get; set; }

        public Guid? FileStoreId { get; set; }

        public ProductType? ProductType { get; set; }

        public string Comments { get; set; }

        public string ProcessingHost { get; set; }

        public Dictionary<string, object> RunProperties { get; set; }

        public string SolutionType { get; set; }

        public SchedulerJobType ScheduleType { get; set; }

    }
    public enum SchedulerJobType
    {
        None = 0,
        ExcuteScript = 1,
        ExecuteReferenceDataScript=2,
        OneTimeJob = 3,
        /// <summary>
        /// OneTime is an alias with the same value 3 as OneTimeJob, so the two compare equal and
        /// either name parses to 3.
        /// </summary>
        OneTime = OneTimeJob,
        RecurringJob = 4,
        AUDIT_LOG_JOB = 5
    }
}
