/*
 * Entity for one running workflow instance in WF_Process, holding its definition key, tenant and
 * team space, status, dates and data-file references, plus child collections of assignments and
 * performers. WF_Assignment and WF_Performer each hold a virtual WFProcess navigation back to this
 * class. TimeStamp gives optimistic concurrency, and ID must be assigned by the caller because the
 * key is not database-generated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL
{
    [Table("WF_Process")]
    public class WF_Process
    {
        /// <summary>
        /// Starts both mapped child collections empty, so a new process can take added assignments
        /// and performers without a null check; the two [NotMapped] collections are not set here
        /// and stay null until assigned.
        /// </summary>
        public WF_Process()
        {
            _WFAssignment = new HashSet<WF_Assignment>();
            WFPerformer = new HashSet<WF_Performer>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid ID { get; set; }

        public Guid DefId { get; set; }

        public Guid TenantId { get; set; }

        public Guid TeamspaceId { get; set; }

        [Required]
        [StringLength(512)]
        public string Name { get; set; }

        public DateTime CreationDate { get; set; }

        public DateTime? DueDate { get; set; }

        public string DefName { get; set; }

        public byte ProcessDataItemType { get; set; }

        [StringLength(512)]
        public string Originator { get; set; }

        public DateTime? CompletionDate { get; set; }

        public int Status { get; set; }

        public Guid SolutionId_LibraryId { get; set; }

        public Guid DataFileId { get; set; }

        public Guid LibraryId { get; set; }

        [StringLength(256)]
        public string LastApprover { get; set; }

        /// <summary>
        /// [Timestamp] makes this a rowversion concurrency token: EF6 puts it in the WHERE clause
        /// of updates and deletes, so saving a row that someone changed after it was read fails
        /// with a concurrency exception instead of overwriting.
        /// </summary>
        [Timestamp]
        public byte[] TimeStamp { get; set; }

        public Guid? SeqNo { get; set; }

        public string MiscInfo { get; set; }

        public string FullPath { get; set; }

        public byte? Salt { get; set; }

        [StringLength(28)]
        public string Signature { get; set; }

        public Guid? ParentProcessId { get; set; }

        public int ParentNodeIntTag { get; set; }

        [StringLength(256)]
        public string InheritanceLabel { get; set; }

        public short Inactive { get; set; }

        public string Note { get; set; }

        [StringLength(3)]
        public string IsForced { get; set; }

        public string TaskItemTitle { get; set; }

        [StringLength(256)]
        public string ItemXml { get; set; }

        public int ArchivalStatus { get; set; }

        public Guid? ParentAssignmentId { get; set; }

        /// <summary>
        /// This is the assignment collection EF maps, so code that needs persisted assignment rows
        /// must go through _WFAssignment rather than the unmapped WFAssignment.
        /// </summary>
        [Column("WFAssignment")]
        public virtual ICollection<WF_Assignment> _WFAssignment { get; set; }

        /// <summary>
        /// WFAssignment and WFAssignmentHistory are both excluded from mapping: EF neither loads
        /// nor saves them, so their contents come from other code and changes to them are not
        /// persisted.
        /// </summary>
        [NotMapped]
        public virtual ICollection<WF_Assignment> WFAssignment { get; set; }

        [NotMapped]
        public virtual ICollection<WF_Assignment> WFAssignmentHistory { get; set; }

        public virtual ICollection<WF_Performer> WFPerformer { get; set; }

        public int SubStatus { get; set; }
    }
}
