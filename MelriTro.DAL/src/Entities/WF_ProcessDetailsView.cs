/*
 * Maps process detail rows from the ProcessDetailsView source: a workflow process with its
 * definition, solution, library, dates, status, approver and view flags. Two subclasses add no
 * members and carry their own Table names, one for data item permissions and one without
 * permission.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    [Table("ProcessDetailsView")]
    public class WF_ProcessDetailsView
    {

        /// <summary>
        /// Has no Key attribute, but the name ID fits Entity Framework's key convention, and the
        /// value comes from the source rather than from database generation.
        /// </summary>
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        public Guid ID { get; set; }



        public Guid DefId { get; set; }

        public Guid TenantId { get; set; }


        public Guid TeamspaceId { get; set; }


        public Guid SolutionId { get; set; }

        [Required]
        [StringLength(512)]
        public string Name { get; set; }


        public DateTime CreationDate { get; set; }


        public DateTime? DueDate { get; set; }


        [StringLength(512)]
        public string Originator { get; set; }


        public DateTime? CompletionDate { get; set; }


        public int ProcessStatusCode { get; set; }


        public Guid LibraryId { get; set; }


        public Guid SolutionId_LibraryId { get; set; }


        public String DefName { get; set; }


        [StringLength(256)]
        public string LastApprover { get; set; }


        public Guid DataFileId { get; set; }

        public string TaskItemTitle { get; set; }

        /// <summary>
        /// Timestamp makes this the concurrency token, which is named TimeStamp here rather than
        /// RowVersion.
        /// </summary>
        [Timestamp]
        public byte[] TimeStamp { get; set; }

        public string MiscInfo { get; set; }
        public Guid? ParentProcessId { get; set; }

        [StringLength(256)]
        public string InheritanceLabel { get; set; }


        public string Note { get; set; }

        [StringLength(3)]
        public string IsForced { get; set; }


        public byte ProcDefStatus { get; set; }

        public int ProcDefVersion { get; set; }

        public int ProcDefDuration { get; set; }


        public string Author { get; set; }


        public byte ProcessType { get; set; }


        public string Description { get; set; }

        public string DocOrForm { get; set; }


        public DateTime? ProcDefCreationDate { get; set; }

        public string ProcessStatus { get; set; }

        public Guid UserId { get; set; }
        public byte ProcessDataItemType { get; set; }

        public bool SystemWorkflow { get; set; }

        public Guid ComposerPkgId { get; set; }

        public bool HasZenteVexPostProcessView { get; set; }
        public bool HasZenteVexProcessStatusView { get; set; }
        public bool HasZenteVexResubmitView { get; set; }

        public string ExternalFileName { get; set; }

        public string DefaultViewName { get; set; }
    }

    /// <summary>
    /// Adds nothing to the base class; only the mapped table name differs.
    /// </summary>
    [Table("ProcessDetailsView_DataItemPermission")]
    public class WF_ProcessDetailsView_DataItemPermission : WF_ProcessDetailsView
    {


    }

    /// <summary>
    /// Also adds no members and differs only in its Table attribute.
    /// </summary>
    [Table("ProcessDetailsView_withoutPermission")]
    public class WF_ProcessDetailsView_withoutPermission : WF_ProcessDetailsView
    {

    }
}
