/*
 * Describes one version of a data dictionary file in a tenant and teamspace, with audit fields, an
 * optional blob link, connection details and a concurrency token.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    public class FR_FileInfo_DataDictionary
    {
        public Guid TeamspaceId { get; set; }
        /// <summary>
        /// The key is composite, DataDictionaryFileID first and Version second, so one file id can
        /// have many rows, one per version number.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public Guid DataDictionaryFileID { get; set; }
        public Guid TenantId { get; set; }
        [Key]
        [Column(Order = 2)]
        public short Version { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public bool IsLatest { get; set; }
        public bool? Locked { get; set; }
        [Required]
        [StringLength(255)]
        public string FileName { get; set; }
        /// <summary>
        /// FileID is nullable, so a version row may exist without a blob id.
        /// </summary>
        public Guid? FileID { get; set; }
        public Guid StoreId { get; set; }

        public virtual FR_FileBlob_DataDictionary FR_FileBlob_DataDictionary { get; set; }
        public byte? DictionaryType { get; set; }
        [Required]
        [StringLength(100)]
        public string SAPClient { get; set; }
        [Required]
        [StringLength(100)]
        public string SAPSystemID { get; set; }
        [StringLength(255)]
        public string ConnectionName { get; set; }
        public virtual User ModifiedByUser { get; set; }
        public virtual User CreatedByUser { get; set; }
        /// <summary>
        /// [Timestamp] makes RowVersion a database-set concurrency token: saving a row whose stored
        /// RowVersion changed since it was read fails instead of overwriting.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }
    }
}
