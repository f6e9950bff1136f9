/*
 * EF entity for an input file, keyed by InputFileID. It has lazy-loadable links to its blob, its
 * creator and modifier users, and a collection of script files. A row version serves as the
 * optimistic concurrency token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.DAL.Entities
{
    public class FR_FileInfo_InputFiles
    {
        /// <summary>
        /// Starts the script-file collection as an empty HashSet, so code can add to a new instance
        /// without a null check.
        /// </summary>
        public FR_FileInfo_InputFiles()
        {
            this.FR_FileInfo_ScriptFiles = new HashSet<FR_FileInfo_ScriptFiles>();
        }

        public Guid TeamspaceId { get; set; }

        [Key]
        public Guid InputFileID { get; set; }

        public short State { get; set; }

        public Guid TenantId { get; set; }

        public short Version { get; set; }

        public Guid? CreatedBy { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? ModifiedBy { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public virtual FR_FileBlob_InputFiles FR_FileBlob_InputFiles { get; set; }

        public bool IsLatest { get; set; }

        public virtual ICollection<FR_FileInfo_ScriptFiles> FR_FileInfo_ScriptFiles { get; set; }

        public short? Status { get; set; }

        public Guid StoreId { get; set; }

        public bool? Locked { get; set; }

        public virtual User ModifiedByUser { get; set; }

        public virtual User CreatedByUser { get; set; }

        /// <summary>
        /// For EF validation to pass, FileName must be non-empty and no longer than 255 characters.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string FileName { get; set; }

        public Guid? FileID { get; set; }

        [Timestamp]
        public byte[] RowVersion { get; set; }
    }
}
