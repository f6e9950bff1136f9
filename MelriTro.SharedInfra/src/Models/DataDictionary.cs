/*
 * Describes data dictionary entries as a three-level chain. DataDictionary is the stored record,
 * DataDictionaryListItem adds creator and modifier display names for lists, and
 * DataDictionaryWithFile adds the raw file bytes. FileBlobModel is a separate pairing of file name
 * and content.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
 {

    public class FileBlobModel
    {
        public byte[] AttachmentBlob { get; set; }
        public string FileName { get; set; }
    }

    public class DataDictionary
    {
        public Guid TeamspaceId { get; set; }
        [Key]
        public Guid FileId { get; set; }
        public Guid TenantId { get; set; }
        public short Version { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime? CreatedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public bool IsLatest { get; set; }
        /// <summary>
        /// Locked is a nullable bool, so it can be true, false or unset.
        /// </summary>
        public bool? Locked { get; set; }
        public string Title { get; set; }
        public Guid StoreRefId { get; set; }
        /// <summary>
        /// Nullable, so an entry can exist without a dictionary type.
        /// </summary>
        public Constant.DataDictionaryType? DictionaryType { get; set; }
        public string SAPClient { get; set; }
        public string SAPSystemID { get; set; }
        public string ConnectionName { get; set; }

    }

    public class DataDictionaryWithFile : DataDictionaryListItem
    {
        public byte[] FileContent { get; set; }
    }

    public class DataDictionaryListItem : DataDictionary
    {
        public string CreatedByDisplayName { get; set; }
        public string ModifiedByDisplayName { get; set; }
    }
}
