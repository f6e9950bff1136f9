/*
 * Entity Framework 6 mappings and read shapes for data files. FR_FileInfo_DataItemDetailsView
 * reads the DataItemDetailsView view and carries resolved creator and modifier names.
 * FR_FileInfo_DataFiles has the same columns plus navigation properties to users, the blob row and
 * supporting documents. Both are keyed by DataFileID and Version together. The second namespace
 * block holds lighter records keyed by FileId, where a list-item type adds display names and a
 * with-file type then adds the bytes. It also holds a projection that groups data files with their
 * supporting documents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace MelriTro.DAL.Entities
{
    [Table("DataItemDetailsView")]
    public class FR_FileInfo_DataItemDetailsView
    {
        /// <summary>
        /// Tells EF that the database never generates TeamspaceId, so EF uses the value set in code
        /// instead of expecting one from the store.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid TeamspaceId { get; set; }

        /// <summary>
        /// First part of the composite key. Order = 0 puts DataFileID before Version, so rows with
        /// one DataFileID and Versions 1 and 2 are two distinct entities.
        /// </summary>
        [Key]
        [Column("DataFileID", Order = 0)]
        public Guid DataFileID { get; set; }

        public short State { get; set; }

        public Guid TenantId { get; set; }

        /// <summary>
        /// Second key part. EF6 needs a Column Order on every property of a multi-column key to
        /// know the key's order.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public short Version { get; set; }

        public string ScriptName { get; set; }

        public short ScriptVersion { get; set; }

        public Guid ScriptStoreId { get; set; }

        public Guid? ReviewerId { get; set; }

        public Guid? RunnerId { get; set; }

        public Guid? CreatedBy { get; set; }

        public int? TotalRows { get; set; }

        public int? ErrorRows { get; set; }

        public byte AutoRunStatus { get; set; }

        public string AutoRunMessage { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? ModifiedBy { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public string Comments { get; set; }

        [StringLength(1000)]
        public string Description { get; set; }

        public bool IsLatest { get; set; }

        public byte? Status { get; set; }

        public bool? Locked { get; set; }

        /// <summary>
        /// Maps to the FileName column, not a Title column. EF validation rejects null or empty
        /// values and values longer than 255 characters when saving.
        /// </summary>
        [Required]
        [StringLength(255)]
        [Column("FileName")]
        public string Title { get; set; }

        public Guid? FileID { get; set; }

        public bool Autorun { get; set; }

        [StringLength(1000)]
        public string RunReason { get; set; }

        [StringLength(3)]
        public string SapSystemId { get; set; }

        [StringLength(150)]
        public string SapConnectionName { get; set; }

        [StringLength(3)]
        public string SapClient { get; set; }

        public string FileInfo { get; set; }

        public string DataReviewProcess { get; set; }

        public bool SystemPost { get; set; }

        public DateTime AutoRunTime { get; set; }

        public bool AutoRunAfterReview { get; set; }

        [Required]
        public Guid StoreId { get; set; }

        public Guid? LockedBy { get; set; }

        public bool MovedToCompleted { get; set; }

        public Guid? CompletedStoreId { get; set; }

        public string PropPromotionValues { get; set; }

        /// <summary>
        /// Concurrency token. EF adds it to the WHERE clause of updates and deletes. If the row
        /// changed after it was loaded, SaveChanges throws a DbUpdateConcurrencyException.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }

        /// <summary>
        /// Present only in the view shape: resolved names take the place of the User navigation
        /// properties that FR_FileInfo_DataFiles uses.
        /// </summary>
        public string CreatedByDisplayName { get; set; }
        public string ModifiedByDisplayName { get; set; }
        public Guid UserId { get; set; }
        public string SupportingDocs { get; set; }
    }

    /// <summary>
    /// Table-backed counterpart of the view class, with the same columns and composite key. It adds
    /// navigations plus FormXml and AttachmentXml. It has no Table attribute, so its table name
    /// comes from EF conventions or fluent configuration.
    /// </summary>
    public class FR_FileInfo_DataFiles
    {

        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid TeamspaceId { get; set; }

        [Key]
        [Column("DataFileID", Order = 0)]
        public Guid DataFileID { get; set; }

        public short State { get; set; }

        public Guid TenantId { get; set; }

        [Key]
        [Column(Order = 1)]
        public short Version { get; set; }

        public string ScriptName { get; set; }

        public short ScriptVersion { get; set; }

        public Guid ScriptStoreId { get; set; }

        public Guid? ReviewerId { get; set; }

        public Guid? RunnerId { get; set; }

        public Guid? CreatedBy { get; set; }

        public int? TotalRows { get; set; }

        public int? ErrorRows { get; set; }

        public byte AutoRunStatus { get; set; }

        public string AutoRunMessage { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? ModifiedBy { get; set; }

        public DateTime? ModifiedDate { get; set; }

        /// <summary>
        /// Virtual, so EF6 proxies can lazy-load the related User on first access when lazy loading
        /// is enabled.
        /// </summary>
        public virtual User ModifiedByUser { get; set; }

        public virtual User CreatedByUser { get; set; }

        public virtual User LockedByUser { get; set; }

        public string Comments { get; set; }

        [StringLength(1000)]
        public string Description { get; set; }

        public bool IsLatest { get; set; }

        public byte? Status { get; set; }

        public bool? Locked { get; set; }

        [Required]
        [StringLength(255)]
        [Column("FileName")]
        public string Title { get; set; }

        public Guid? FileID { get; set; }

        public bool Autorun { get; set; }

        [StringLength(1000)]
        public string RunReason { get; set; }

        [StringLength(3)]
        public string SapSystemId { get; set; }

        [StringLength(150)]
        public string SapConnectionName { get; set; }

        [StringLength(3)]
        public string SapClient { get; set; }

        public string FileInfo { get; set; }

        public string DataReviewProcess { get; set; }

        public bool SystemPost { get; set; }

        public DateTime AutoRunTime { get; set; }

        public bool AutoRunAfterReview { get; set; }

        [Required]
        public Guid StoreId { get; set; }

        public Guid? LockedBy { get; set; }

        public bool MovedToCompleted { get; set; }

        public Guid? CompletedStoreId { get; set; }

        /// <summary>
        /// Related blob row for this file, loaded on access in the same way as the User
        /// navigations.
        /// </summary>
        public virtual FR_FileBlob_DataFiles FR_FileBlob_DataFiles { get; set; }

        /// <summary>
        /// No constructor initializes this collection, unlike the one in FR_FileInfo_InputFiles. It
        /// is therefore null on a new instance until code or EF sets it.
        /// </summary>
        public virtual ICollection<FR_FileInfo_SupportingDocuments> FR_FileInfo_SupportingDocuments { get; set; }

        public string PropPromotionValues { get; set; }

        [Timestamp]
        public byte[] RowVersion { get; set; }

        public string SupportingDocs { get; set; }
        public string FormXml { get; set; }
        public string AttachmentXml { get; set; }
    }
}
namespace MelriTro.DAL.Entities
{
    /// <summary>
    /// Holds one integer access value for a data file.
    /// </summary>
    public class DataFileUserAccessEnt
    {
        public int Access { get; set; }
    }

    /// <summary>
    /// Groups data-file rows, each with its bytes, together with supporting document records.
    /// </summary>
    public class DataFileProjectionEnt
    {
        public IEnumerable<DataFileWithFileEnt> DataFile { get; set; }

        public IEnumerable<SupportingDocumentEnt> SupportingFiles { get; set; }
    }

    /// <summary>
    /// Top of the chain DataFileEnt, DataFileListItemEnt, DataFileWithFileEnt. Each level adds to
    /// the one below, and this level adds the raw bytes, so a list can stop at the middle type and
    /// carry no content.
    /// </summary>
    public class DataFileWithFileEnt : DataFileListItemEnt
    {
        public byte[] FileContent { get; set; }
    }

    public class DataFileListItemEnt : DataFileEnt
    {
        public string CreatedByDisplayName { get; set; }
        public string ModifiedByDisplayName { get; set; }
    }

    /// <summary>
    /// Keyed by FileId alone, without Version as a key. Unlike the entity, Autorun, SystemPost and
    /// AutoRunTime are nullable here and CreatedBy is not. The locker appears as a first and last
    /// name, not an id.
    /// </summary>
    public class DataFileEnt
    {
        public Guid TeamspaceId { get; set; }
        [Key]
        public Guid FileId { get; set; }

        public Guid TenantId { get; set; }

        public short Version { get; set; }

        public Guid CreatedBy { get; set; }

        public string Description { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? ModifiedBy { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public bool? Autorun { get; set; }

        public bool AutoRunAfterReview { get; set; }

        public string RunReason { get; set; }

        public string SapSystemId { get; set; }

        public string SapConnectionName { get; set; }

        public string SapClient { get; set; }

        public bool? SystemPost { get; set; }

        public DateTime? AutoRunTime { get; set; }

        public string DataReviewProcess { get; set; }

        public string ScriptName { get; set; }

        public int? ErrorRows { get; set; }

        public int? TotalRows { get; set; }

        public Guid ScriptStoreId { get; set; }

        public short ScriptVersion { get; set; }

        public byte AutoRunStatus { get; set; }

        public string AutoRunMessage { get; set; }

        public Guid? ReviewerId { get; set; }

        public Guid? RunnerId { get; set; }

        public bool IsLatest { get; set; }

        public byte? Status { get; set; }

        public bool? Locked { get; set; }

        public string Title { get; set; }

        public Guid StoreId { get; set; }

        public string LockedByFirstName { get; set; }

        public string LockedByLastName { get; set; }

        public string FileInfo { get; set; }
        public string FormXml { get; set; }
        public string AttachmentXml { get; set; }
    }
}
