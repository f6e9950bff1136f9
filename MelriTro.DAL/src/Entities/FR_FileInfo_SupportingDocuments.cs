/*
 * Maps a supporting document record with version and lock flags, audit users and an optional link
 * to the blob holding its bytes. It joins many-to-many with script records, because each side
 * holds a collection of the other. A small projection type wraps one supporting document with its
 * file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    public class FR_FileInfo_SupportingDocuments
    {
        /// <summary>
        /// Only the script collection is created; FR_FileInfo_DataFiles stays null until it is set
        /// or loaded.
        /// </summary>
        public FR_FileInfo_SupportingDocuments()
        {
            this.FR_FileInfo_ScriptFiles = new HashSet<FR_FileInfo_ScriptFiles>();
        }

        public System.Guid TeamspaceId { get; set; }

        /// <summary>
        /// Single-column key: unlike the data template records, Version is not part of the key
        /// here.
        /// </summary>
        [Key]
        public System.Guid SupportingDocumentID { get; set; }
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
        /// <summary>
        /// Nullable, so a document row may exist without stored content.
        /// </summary>
        public Nullable<System.Guid> FileID { get; set; }
        public System.Guid StoreId { get; set; }
        public virtual FR_FileBlob_SupportingDocuments FR_FileBlob_SupportingDocuments { get; set; }
        public virtual ICollection<FR_FileInfo_ScriptFiles> FR_FileInfo_ScriptFiles { get; set; }
        public virtual ICollection<FR_FileInfo_DataFiles> FR_FileInfo_DataFiles { get; set; }

        public virtual User ModifiedByUser { get; set; }

        public virtual User CreatedByUser { get; set; }


        [Timestamp]
        public byte[] RowVersion { get; set; }
    }

    public class SupportingDocumentProjectionEnt
    {
        public SupportingDocumentWithFileEnt SupportingDocument { get; set; }
    }
}
