/*
 * Describes one composer package file record with a composite key of teamspace and package ID,
 * version and state flags, audit user references, and a link to the solution file blob that holds
 * its bytes. A RowVersion timestamp lets Entity Framework detect concurrent updates to the same
 * row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    public class FR_FileInfo_ComposerPkg
    {
        /// <summary>
        /// First key part, which the application must supply because the database does not generate
        /// it.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        public Guid TeamspaceID { get; set; }

        /// <summary>
        /// Second key part; only the pair must be unique, so the same ComposerPkgID may appear
        /// under different teamspaces.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        public System.Guid ComposerPkgID { get; set; }

        public short State { get; set; }
        public System.Guid TenantId { get; set; }
        public short Version { get; set; }
        public Nullable<System.Guid> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<System.Guid> ModifiedBy { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }
        public bool IsLatest { get; set; }
        public Nullable<short> Status { get; set; }
        public Nullable<bool> Locked { get; set; }

        [Required]
        [StringLength(255)]
        public string FileName { get; set; }
        public System.Guid FileID { get; set; }
        public virtual User ModifiedByUser { get; set; }
        public virtual User CreatedByUser { get; set; }
        public virtual FR_FileBlob_SolutionFiles FR_FileBlob_SolutionFiles { get; set; }


        /// <summary>
        /// Concurrency token: an update fails if the row changed after it was read.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }
        public virtual ICollection<FR_FileInfo_ScriptFiles> FR_FileInfo_ScriptFiles { get; set; }

        public Nullable<Guid> ExcelSolutionId { get; set; }

        public Nullable<Guid> LibraryId { get; set; }

        public Nullable<Int16> WorkflowType { get; set; }
    }
}
