/*
 * Holds the shapes for dashboard counts and bulk task moves: per-actor task counts by due state,
 * per-solution process counts, and a request that moves tasks and processes from one user to
 * another.
 */
using System;
using System.Collections.Generic;


namespace MelriTro.SharedInfra.Models
{
    public class TaskForOperationsModel
    {
        public Guid ActorId { get; set; }
        public string Actor { get; set; }
        public string TeamspaceName { get; set; }
        public Guid TeamspaceId { get; set; }
        /// <summary>
        /// OverDue, Normal and CloseToDue are independent counters, and nothing here ties them to a
        /// total.
        /// </summary>
        public int OverDue { get; set; }
        public int Normal { get; set; }
        public int CloseToDue { get; set; }
    }

    public class BulkReassingmentModel
    {
        /// <summary>
        /// Both lists stay null unless the sender supplies them.
        /// </summary>
        public List<Guid> TaskAssignments { get; set; }
        public List<Guid> Processes { get; set; }
        public Guid FromUser { get; set; }
        public Guid ToUser { get; set; }
    }

    public class ProcessDueDateCountModel
    {
        public string SolutionName { get; set; }
        public string AppName { get; set; }
        public Guid SolutionId { get; set; }
        public Guid AppId { get; set; }
        public Guid LibraryId { get; set; }
        public int NotDueSoon { get; set; }
        public int DueSoon { get; set; }
        public int OverDue { get; set; }
        public int Opentoday { get; set; }
        public int ClosedToday { get; set; }
        public int Faulted { get; set; }
    }
}
