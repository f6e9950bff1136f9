/*
 * Holds one process for bulk reassignment: the process and user ids, the process name, its
 * creation date and a swim lane name.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class BulkReassignmentProcessModel
    {
        public Guid ProcessId { get; set; }

        public Guid UserId { get; set; }

        public string ProcessName { get; set; }

        public DateTime ProcessCreationDate { get; set; }

        public string SwimLane { get; set; }
    }
}
