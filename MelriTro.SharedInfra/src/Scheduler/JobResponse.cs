/*
 * Holds a job's outcome: its status, message, data, and whether and when to run it again.
 */
using System;
using System.Collections.Generic;

namespace MelriTro.SharedInfra.Scheduler
{
    public class JobResponse
    {
        public Guid JobId;

        public JobStatus status { get; set; }

        public string JobMessage { get; set; }

        public Dictionary<object, object> JobData { get; set; }

        public bool IsReshedule { get; set; }

        /// <summary>
        /// When this is not set it stays at DateTime.MinValue, because the type is not nullable.
        /// </summary>
        public DateTime RescheduleTime { get; set; }
    }
}
