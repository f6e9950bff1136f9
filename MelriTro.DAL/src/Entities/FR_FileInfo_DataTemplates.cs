/*
 * Maps each version of a data template as its own row, keyed by template ID plus version number,
 * with links to its script, the audit users and an optional stored file blob. Two small result
 * types carry an access level and a projected template with its file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    public class FR_FileInfo_DataTemplates
    {
        /// <summary>
        /// Not part of the key; the application sends this value rather than the database
        /// generating it.
        /// </summary>
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        public Guid TeamspaceId { get; set; }

        /// <summary>
        /// Key order 0, with Version at order 1, so version 1 and version 2 of one template are
        /// separate rows.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public Guid DataTemplateID { get; set; }
        [Key]
        [Column(Order = 1)]
        public short Version { get; set; }

        public System.Guid ScriptId { get; set; }
        public short ScriptVersion { get; set; }
        public short State { get; set; }
        public System.Guid TenantId { get; set; }
        public Nullable<System.Guid> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<System.Guid> ModifiedBy { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }

        public virtual User ModifiedByUser { get; set; }

        public virtual User CreatedByUser { get; set; }
        public bool IsLatest { get; set; }
        public Nullable<short> Status { get; set; }
        public Nullable<bool> Locked { get; set; }

        [Required]
        [StringLength(255)]
        public string FileName { get; set; }
        /// <summary>
        /// Nullable, so a version row may exist with no blob attached.
        /// </summary>
        public Nullable<System.Guid> FileID { get; set; }

        [Required]
        public System.Guid StoreId { get; set; }

        public virtual FR_FileBlob_DataTemplates FR_FileBlob_DataTemplates { get; set; }
        public virtual ICollection<FR_FileInfo_ScriptFiles> FR_FileInfo_ScriptFiles { get; set; }


        [Timestamp]
        public byte[] RowVersion { get; set; }
    }

    public class DataTemplateUserAccessEnt
    {
        public int Access { get; set; }
    }

    public class DataTemplateProjectionEnt
    {
        public DataTemplateWithFileEnt DataTemplateFile { get; set; }
    }
}
