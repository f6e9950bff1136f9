/*
 * Read-side shapes for scripts and their related files. The projection classes bundle script info
 * rows, script metadata, data templates, the script blob, supporting documents and input files
 * into one result. They differ in what they carry: ScriptProjectionEnt includes template bytes,
 * ScriptProjectionWithVersionEnt holds a single template and versioned input files, and
 * ScriptProjectionWithoutContentEnt holds no byte arrays at all. The other classes are plain
 * records, several arranged as chains where a list-item type adds names and a with-file type adds
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.DAL.Entities
{
    /// <summary>
    /// Data_Templates uses DataTemplateListItemWithFileEnt. Because that type derives straight from
    /// DataTemplateEnt, it carries FileContent but no display names.
    /// </summary>
    public class ScriptProjectionEnt
    {
        public List<ScriptFileInfoEnt> ScriptInfo { get; set; }

        public IEnumerable<ScriptMetaInfoEnt> ScriptFiles { get; set; }

        public List<DataTemplateListItemWithFileEnt> Data_Templates { get; set; }

        public ScriptBlobEnt ScriptFileBlob { get; set; }

        public IEnumerable<SupportingDocumentEnt> SupportingFiles { get; set; }

        public IEnumerable<InputFileEnt> InputFiles { get; set; }
    }

    /// <summary>
    /// Differs from ScriptProjectionEnt in two ways: it holds one DataTemplateEnt without content
    /// instead of a list, and its input files include Version.
    /// </summary>
    public class ScriptProjectionWithVersionEnt
    {
        public List<ScriptFileInfoEnt> ScriptInfo { get; set; }

        public IEnumerable<ScriptMetaInfoEnt> ScriptFiles { get; set; }

        public DataTemplateEnt Data_Templates { get; set; }

        public ScriptBlobEnt ScriptFileBlob { get; set; }

        public IEnumerable<SupportingDocumentEnt> SupportingFiles { get; set; }

        public IEnumerable<InputFileWithVersionEnt> InputFiles { get; set; }
    }

    /// <summary>
    /// Holds one integer access value for a script.
    /// </summary>
    public class ScriptUserAccessEnt
    {
        public int Access { get; set; }
    }

    /// <summary>
    /// Header record for one script: ownership and audit fields, run and SAP settings, review
    /// settings, and a data template reference.
    /// </summary>
    public class ScriptFileInfoEnt
    {
        public Guid TeamspaceId { get; set; }

        [Key]
        public Guid FileId { get; set; }

        public Guid TenantId { get; set; }

        public Guid StoreId { get; set; }

        public string Description { get; set; }

        public string Comments { get; set; }

        public string Title { get; set; }

        public Guid? DataTemplateStoreId { get; set; }

        public string DataTemplateName { get; set; }

        public byte ScriptType { get; set; }

        public Guid CreatedBy { get; set; }

        public string CreatedByDisplayName { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? ModifiedBy { get; set; }

        public string ModifiedByDisplayName { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public bool? FileAsAttachment { get; set; }

        public string DataReviewProcess { get; set; }

        public string DataReviewProcessName { get; set; }

        public bool? PublishAsWebService { get; set; }

        public Guid? ReviewerId { get; set; }

        public byte? SystemUsageLevel { get; set; }

        public bool? Autorun { get; set; }

        public string SapSystemID { get; set; }

        public string SapConnectionName { get; set; }

        public string SapClient { get; set; }

        public bool? SystemPost { get; set; }

        public bool? Runnable { get; set; }

        public bool? RunnerRequired { get; set; }

        public byte? Status { get; set; }

        public bool? Locked { get; set; }

        public short Version { get; set; }

        public bool IsLatest { get; set; }

        /// <summary>
        /// Both fields are nullable, so a script with no data template reference leaves them null.
        /// Together they name one version of a template.
        /// </summary>
        public Guid? DataTemplateID { get; set; }

        public short? DataTemplateVersion { get; set; }

        public byte? MultipleScriptType { get; set; }
        public string CreatedByFullName { get; set; }
        public string ModifiedByFullName { get; set; }
    }

    /// <summary>
    /// Same fields as ScriptMetaInfoEntRaw except Version, FileContent and BlobFileId, so it
    /// carries metadata without any blob data.
    /// </summary>
    public class ScriptMetaInfoEnt
    {
        public Guid FileId { get; set; }

        public short State { get; set; }

        public string Title { get; set; }

        public string SAPObject { get; set; }

        public string ClientData { get; set; }

        public byte? DataSource { get; set; }

        public byte? RecordingMode { get; set; }

        public Guid ParentFileId { get; set; }

        public int? ScriptOrder { get; set; }

        public byte? BlobType { get; set; }
    }

    /// <summary>
    /// Flat row that pairs script metadata with blob data. Version, FileContent and BlobFileId are
    /// its extra fields compared with ScriptMetaInfoEnt.
    /// </summary>
    public class ScriptMetaInfoEntRaw
    {
        public Guid FileId { get; set; }

        public short Version { get; set; }

        public short State { get; set; }

        public string Title { get; set; }

        public string SAPObject { get; set; }

        public string ClientData { get; set; }

        public byte? DataSource { get; set; }

        public byte? RecordingMode { get; set; }

        public Guid ParentFileId { get; set; }

        public int? ScriptOrder { get; set; }

        public byte[] FileContent { get; set; }

        public Guid BlobFileId { get; set; }

        public byte? BlobType { get; set; }
    }

    /// <summary>
    /// FileId, TeamspaceId, Version and the separate DataTemplateVersion are all nullable, so an
    /// instance can exist with no id. ScriptInfo nests a subset of run and SAP settings.
    /// </summary>
    public class DataTemplateEnt
    {
        public Guid? TeamspaceId { get; set; }

        [Key]
        public Guid? FileId { get; set; }

        public short? DataTemplateVersion { get; set; }

        public ScriptFileListItemEnt ScriptInfo { get; set; }

        public Guid TenantId { get; set; }

        public short? Version { get; set; }

        public Guid? CreatedBy { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? ModifiedBy { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public bool IsLatest { get; set; }

        public bool? Locked { get; set; }

        public string Title { get; set; }

        public Guid StoreId { get; set; }
    }

    /// <summary>
    /// Holds only the run, SAP and review-process subset of the fields in ScriptFileInfoEnt.
    /// </summary>
    public class ScriptFileListItemEnt
    {
        public bool? Autorun { get; set; }

        public string SapSystemID { get; set; }

        public string SapConnectionName { get; set; }

        public string SapClient { get; set; }

        public string DataReviewProcess { get; set; }

        public bool? SystemPost { get; set; }
    }

    /// <summary>
    /// Adds both the display names and the full names of the creator and modifier.
    /// </summary>
    public class DataTemplateListItemEnt : DataTemplateEnt
    {
        public string CreatedByDisplayName { get; set; }

        public string ModifiedByDisplayName { get; set; }

        public string CreatedByFullName { get; set; }

        public string ModifiedByFullName { get; set; }
    }

    /// <summary>
    /// Adds bytes on top of the list item, so it carries both names and content.
    /// DataTemplateListItemWithFileEnt carries the bytes without the names.
    /// </summary>
    public class DataTemplateWithFileEnt : DataTemplateListItemEnt
    {
        public byte[] FileContent { get; set; }

    }

    public class DataTemplateListItemWithFileEnt : DataTemplateEnt
    {
        public byte[] FileContent { get; set; }
    }

    /// <summary>
    /// Holds only id, version, creator and a short status, with no title or content.
    /// </summary>
    public class CheckDataTemplateByNameEnt
    {
        public Guid FileId { get; set; }

        public short Version { get; set; }

        public Guid? CreatedBy { get; set; }
        public short? Status { get; set; }
    }

    /// <summary>
    /// Script file bytes paired with an id.
    /// </summary>
    public class ScriptBlobEnt
    {
        public Guid Id { get; set; }

        public byte[] FileContent { get; set; }
    }

    /// <summary>
    /// Supporting document record. StoreRefId is used where the script and data-file records have
    /// StoreId.
    /// </summary>
    public class SupportingDocumentEnt
    {
        public Guid TeamspaceId { get; set; }

        [Key]
        public Guid FileId { get; set; }

        public short State { get; set; }

        public Guid TenantId { get; set; }

        public short Version { get; set; }

        public Guid CreatedBy { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? ModifiedBy { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public bool IsLatest { get; set; }

        public bool? Locked { get; set; }

        public string Title { get; set; }

        public string FileName { get; set; }

        public Guid StoreRefId { get; set; }
    }

    /// <summary>
    /// Chain of SupportingDocumentEnt, then SupportingDocumentListItemEnt, which adds display and
    /// full names, then this level, which adds the bytes.
    /// </summary>
    public class SupportingDocumentWithFileEnt : SupportingDocumentListItemEnt
    {
        public byte[] FileContent { get; set; }
    }

    public class SupportingDocumentListItemEnt : SupportingDocumentEnt
    {
        public string CreatedByDisplayName { get; set; }

        public string ModifiedByDisplayName { get; set; }
        public string CreatedByFullName { get; set; }
        public string ModifiedByFullName { get; set; }
    }

    /// <summary>
    /// Input file record with no Version field. InputFileWithVersionEnt repeats these fields and
    /// adds Version.
    /// </summary>
    public class InputFileEnt
    {
        public Guid TeamspaceId { get; set; }

        [Key]
        public Guid FileId { get; set; }

        public Guid TenantId { get; set; }

        public Guid CreatedBy { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? ModifiedBy { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public bool IsLatest { get; set; }

        public bool? Locked { get; set; }

        public string Title { get; set; }

        public Guid StoreRefId { get; set; }
    }

    /// <summary>
    /// Adds a nullable DictionaryType, an SAP client and an SAP system id to the usual ownership
    /// and audit fields.
    /// </summary>
    public class DataDictionaryEnt
    {
        public Guid TeamspaceId { get; set; }

        [Key]
        public Guid FileId { get; set; }

        public Guid TenantId { get; set; }

        public short Version { get; set; }

        public Guid CreatedBy { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? ModifiedBy { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public bool IsLatest { get; set; }

        public bool? Locked { get; set; }

        public string Title { get; set; }

        public Guid StoreRefId { get; set; }

        public byte? DictionaryType { get; set; }

        public string SAPClient { get; set; }

        public string SAPSystemID { get; set; }
    }

    /// <summary>
    /// A standalone copy of InputFileEnt's fields plus Version, not a subclass, so later changes to
    /// InputFileEnt do not carry over here.
    /// </summary>
    public class InputFileWithVersionEnt
    {
        public Guid TeamspaceId { get; set; }

        [Key]
        public Guid FileId { get; set; }

        public Guid TenantId { get; set; }

        public short Version { get; set; }

        public Guid CreatedBy { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? ModifiedBy { get; set; }

        public DateTime? ModifiedDate { get; set; }

        public bool IsLatest { get; set; }

        public bool? Locked { get; set; }

        public string Title { get; set; }

        public Guid StoreRefId { get; set; }
    }

    /// <summary>
    /// Adds bytes on top of InputFileListItemEnt, which adds display names to InputFileEnt.
    /// </summary>
    public class InputFileWithFileEnt : InputFileListItemEnt
    {
        public byte[] FileContent { get; set; }
    }

    /// <summary>
    /// Adds bytes on top of DataDictionaryListItemEnt, which adds display names to
    /// DataDictionaryEnt.
    /// </summary>
    public class DataDictionaryWithFileEnt : DataDictionaryListItemEnt
    {
        public byte[] FileContent { get; set; }
    }

    public class InputFileListItemEnt : InputFileEnt
    {
        public string CreatedByDisplayName { get; set; }

        public string ModifiedByDisplayName { get; set; }
    }

    public class DataDictionaryListItemEnt : DataDictionaryEnt
    {
        public string CreatedByDisplayName { get; set; }

        public string ModifiedByDisplayName { get; set; }
    }

    /// <summary>
    /// Same bundle as ScriptProjectionEnt without the script blob. Its templates are list items
    /// that carry names instead of bytes.
    /// </summary>
    public class ScriptProjectionWithoutContentEnt
    {
        public List<ScriptFileInfoEnt> ScriptInfo { get; set; }

        public IEnumerable<ScriptMetaInfoEnt> ScriptFiles { get; set; }

        public List<DataTemplateListItemEnt> Data_Templates { get; set; }

        public IEnumerable<SupportingDocumentEnt> SupportingFiles { get; set; }

        public IEnumerable<InputFileEnt> InputFiles { get; set; }
    }
}
