/*
 * Models a process life cycle at two levels. ProcessLifeCycleModel and ASSIGNMENT_LifeCycleModel
 * are flat records for a process and for each of its assignments. ProcessLifeCycleViewModel
 * carries a process summary for display, with two lists of ASSIGNMENTLifeCycleViewModel rows.
 * ReassignPerformerData is a separate request that names a performer definition and lists old and
 * new users.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class ProcessLifeCycleModel
    {
        public Guid ID { get; set; }
        public Guid DefId { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
        public string ProcessName { get; set; }
        public Guid ProcessId { get; set; }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// Non-nullable, so a process with no completion time set reads DateTime.MinValue here.
        /// </summary>
        public DateTime CompletionDate { get; set; }
        public Guid SolutionId { get; set; }
        public Guid DataFileId { get; set; }
        public Guid LibraryId { get; set; }
        /// <summary>
        /// ProcessTime, Variance and StandardDeviation are doubles here, while the assignment
        /// record below keeps ProcessTime as an int.
        /// </summary>
        public double ProcessTime { get; set; }
        public string Route { get; set; }
        public int RouteWeightage { get; set; }
        public int RouteID { get; set; }
        public double Variance { get; set; }
        public double StandardDeviation { get; set; }
    }
    public class ASSIGNMENT_LifeCycleModel
    {

        public Guid ID { get; set; }
        public int InternalTag { get; set; }

        public Guid AssignmentId { get; set; }

        public string AssignmentName { get; set; }
        public Guid ProcessId { get; set; }

        public DateTime AssignedDate { get; set; }

        public DateTime CompletedDate { get; set; }

        public string Actor { get; set; }
        public int BlockID { get; set; }

        public Guid SolutionId { get; set; }

        public Guid ActorUserId { get; set; }

        public int ProcessTime { get; set; }
    }

    public class ProcessLifeCycleViewModel
    {
        public string ProcessName { get; set; }
        public Guid ProcessId { get; set; }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// The view keeps an expected completion date rather than an actual one.
        /// </summary>
        public DateTime ExpectedCompletionDate { get; set; }
        public double ProcessTime { get; set; }
        public string Route { get; set; }
        public int RouteWeightage { get; set; }
        public int RouteID { get; set; }
        public double Variance { get; set; }
        public double StandardDeviation { get; set; }

        /// <summary>
        /// [NotMapped] keeps this list out of an Entity Framework column mapping.
        /// </summary>
        [NotMapped]
        public List<ASSIGNMENTLifeCycleViewModel> Assignments { get; set; }
        public List<ASSIGNMENTLifeCycleViewModel> FurtureAssignments { get; set; }
    }
    public class ASSIGNMENTLifeCycleViewModel
    {
        public int SeqID { get; set; }
        public int InternalTag { get; set; }
        public string AssignmentName { get; set; }
        /// <summary>
        /// Dates, actor id and time are nullable, so a row can lack any of them.
        /// </summary>
        public DateTime? AssignedDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        public string Actor { get; set; }
        public Guid? ActorUserId { get; set; }
        public int? ProcessTime { get; set; }

        public bool ProcessedAssignment { get; set; }
    }
    public class ReassignPerformerData
    {
        /// <summary>
        /// The two lists are separate, and nothing here pairs an old user with a new one.
        /// </summary>
        public List<Guid> oldUsers { get; set; }
        public List<Guid> newUsers { get; set; }

        public string performerDefName { get; set; }
    }

}
