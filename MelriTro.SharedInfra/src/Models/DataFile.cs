using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MelriTro.DAL;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Carries the identifiers needed to act on a script file in another process; ReviewerId is a
    /// plain Guid here, so Guid.Empty stands for no reviewer rather than null.
    /// </summary>
    public class ScriptMessageModel
    {
        /// <summary>
        /// The shared member teamspace id
        /// </summary>
        public Guid TeamspaceId { get; set; }
        /// <summary>
        /// The data file identifier
        /// </summary>
        public Guid ScriptFileID { get; set; }
        /// <summary>
        /// The library type
        /// </summary>
        public SharedInfra.Constant.LibraryType LibraryType { get; set; }
        /// <summary>
        /// The reviewer identifier
        /// </summary>
        public Guid ReviewerId { get; set; }
        /// <summary>
        /// The tenant identifier
        /// </summary>
        public Guid TenantId { get; set; }
        /// <summary>
        /// The created by
        /// </summary>
        public Guid CreatedBy { get; set; }
        /// <summary>
        /// The title
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// The store identifier
        /// </summary>
        public Guid StoreId { get; set; }
        /// <summary>
        /// Gets or sets the name of the store.
        /// </summary>
        /// <value>
        /// The name of the store.
        /// </value>
        public string StoreName { get; set; }

        /// <summary>
        /// The file name
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the store work flow type.
        /// </summary>
        /// <value>
        /// The store work flow type.
        /// </value>
        public Constant.WorkFlowType StoreWorkFlowType { get; set; }
    }
    /// <summary>
    /// Message counterpart for data files; unlike ScriptMessageModel, ReviewerId is nullable and
    /// there is no TeamspaceId, so code shared between the two cannot treat them alike.
    /// </summary>
    public class DataFileMessageModel
    {
        /// <summary>
        /// ScriptId
        /// </summary>
        public Guid RefId2 { get; set; }

        /// <summary>
        /// The data file identifier
        /// </summary>
        public Guid DataFileID { get; set; }
        /// <summary>
        /// The library type
        /// </summary>
        public SharedInfra.Constant.LibraryType LibraryType { get; set; }
        /// <summary>
        /// The reviewer identifier
        /// </summary>
        public Guid? ReviewerId { get; set; }
        /// <summary>
        /// The tenant identifier
        /// </summary>
        public Guid TenantId { get; set; }
        /// <summary>
        /// The created by
        /// </summary>
        public Guid CreatedBy { get; set; }
        /// <summary>
        /// The title
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is edited.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is edited; otherwise, <c>false</c>.
        /// </value>
        public bool IsEdited { get; set; }
        /// <summary>
        /// The file name
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// The store identifier
        /// </summary>
        public Guid StoreId { get; set; }
        /// <summary>
        /// Gets or sets the name of the store.
        /// </summary>
        /// <value>
        /// The name of the store.
        /// </value>
        public string StoreName { get; set; }

        /// <summary>
        /// Gets or sets the store work flow type.
        /// </summary>
        /// <value>
        /// The store work flow type.
        /// </value>
        public Constant.WorkFlowType StoreWorkFlowType { get; set; }

        /// <summary>
        /// The work flow name
        /// </summary>
        public string WFName { get; set; }


    }

    /// <summary>
    /// Each property's FileProperty InternalName gives the field name it maps to; FileId maps to
    /// "DataFileID", not "FileId", so renaming a property leaves the mapping intact but changing
    /// InternalName does not.
    /// </summary>
    public class DataFile
    {
        /// <summary>
        /// Read-only fields keep their stored value; an incoming value for them is not meant to
        /// change the record.
        /// </summary>
        [FileProperty(IsReadOnly = true, InternalName = "TeamspaceId")]
        public Guid TeamspaceId { get; set; }

        /// <summary>
        /// Gets or sets the file identifier.
        /// </summary>
        /// <value>
        /// The file identifier.
        /// </value>
        [System.ComponentModel.DataAnnotations.Key]
        [FileProperty(IsReadOnly = true, InternalName = "DataFileID")]
        public Guid FileId { get; set; }

        /// <summary>
        /// Gets or sets the tenant identifier.
        /// </summary>
        /// <value>
        /// The tenant identifier.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "TenantId")]
        public Guid TenantId { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "Version")]
        public Int16 Version { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>
        /// The created by.
        /// </value>
        [FileProperty(FieldType = typeof(MelriTro.DAL.User), IsReadOnly = true, InternalName = "CreatedBy")]
        public Guid CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        [FileProperty(InternalName = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the created date.
        /// </summary>
        /// <value>
        /// The created date.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "CreatedDate")]
        public DateTime? CreatedDate { get; set; }

        /// <summary>
        /// Gets or sets the modified by.
        /// </summary>
        /// <value>
        /// The modified by.
        /// </value>
        [FileProperty(FieldType = typeof(MelriTro.DAL.User), IsReadOnly = true, InternalName = "ModifiedBy")]
        public Guid? ModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets the modified date.
        /// </summary>
        /// <value>
        /// The modified date.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "ModifiedDate")]
        public DateTime? ModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [autorun].
        /// </summary>
        /// <value>
        /// <c>true</c> if [autorun]; otherwise, <c>false</c>.
        /// </value>
        [FileProperty(InternalName = "Autorun")]
        public bool? Autorun { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic run after review].
        /// </summary>
        /// <value>
        /// <c>true</c> if [automatic run after review]; otherwise, <c>false</c>.
        /// </value>
        [FileProperty(InternalName = "AutoRunAfterReview")]
        public bool AutoRunAfterReview { get; set; }

        /// <summary>
        /// Gets or sets the run reason.
        /// </summary>
        /// <value>
        /// The run reason.
        /// </value>
        [FileProperty(InternalName = "RunReason")]
        public string RunReason { get; set; }

        /// <summary>
        /// Gets or sets the sap system identifier.
        /// </summary>
        /// <value>
        /// The sap system identifier.
        /// </value>
        [FileProperty(InternalName = "SapSystemId")]
        public string SapSystemId { get; set; }

        /// <summary>
        /// Gets or sets the name of the sap connection.
        /// </summary>
        /// <value>
        /// The name of the sap connection.
        /// </value>
        [FileProperty(InternalName = "SapConnectionName")]
        public string SapConnectionName { get; set; }

        /// <summary>
        /// Gets or sets the sap client.
        /// </summary>
        /// <value>
        /// The sap client.
        /// </value>
        [FileProperty(InternalName = "SapClient")]
        public string SapClient { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [system post].
        /// </summary>
        /// <value>
        /// <c>true</c> if [system post]; otherwise, <c>false</c>.
        /// </value>
        [FileProperty(InternalName = "SystemPost")]
        public bool? SystemPost { get; set; }

        /// <summary>
        /// Gets or sets the automatic run time.
        /// </summary>
        /// <value>
        /// The automatic run time.
        /// </value>
        [FileProperty(InternalName = "AutoRunTime")]
        public DateTime? AutoRunTime { get; set; }

        /// <summary>
        /// Gets or sets the data review process.
        /// </summary>
        /// <value>
        /// The data review process.
        /// </value>
        [FileProperty(InternalName = "DataReviewProcess")]
        public string DataReviewProcess { get; set; }

        /// <summary>
        /// Gets or sets the name of the script.
        /// </summary>
        /// <value>
        /// The name of the script.
        /// </value>
        [FileProperty(InternalName = "ScriptName")]
        public string ScriptName { get; set; }

        /// <summary>
        /// Gets or sets the error rows.
        /// </summary>
        /// <value>
        /// The error rows.
        /// </value>
        [FileProperty(InternalName = "ErrorRows")]
        public int? ErrorRows { get; set; }

        /// <summary>
        /// Gets or sets the total rows.
        /// </summary>
        /// <value>
        /// The total rows.
        /// </value>
        [FileProperty(InternalName = "TotalRows")]
        public int? TotalRows { get; set; }

        /// <summary>
        /// Gets or sets the script store identifier.
        /// </summary>
        /// <value>
        /// The script store identifier.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "ScriptStoreId")]
        public Guid ScriptStoreId { get; set; }

        /// <summary>
        /// Gets or sets the script version.
        /// </summary>
        /// <value>
        /// The script version.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "ScriptVersion")]
        public Int16 ScriptVersion { get; set; }

        /// <summary>
        /// Gets or sets the automatic run status.
        /// </summary>
        /// <value>
        /// The automatic run status.
        /// </value>
        [FileProperty(FieldType = typeof(MelriTro.FR.Constant.Status), InternalName = "AutoRunStatus")]
        public byte AutoRunStatus { get; set; }

        /// <summary>
        /// Gets or sets the automatic run message.
        /// </summary>
        /// <value>
        /// The automatic run message.
        /// </value>
        [FileProperty(InternalName = "AutoRunMessage")]
        public string AutoRunMessage { get; set; }
        /// <summary>
        /// Gets or sets the reviewer identifier.
        /// </summary>
        /// <value>
        /// The reviewer identifier.
        /// </value>
        [FileProperty(FieldType = typeof(MelriTro.DAL.User), InternalName = "ReviewerId")]
        public Guid? ReviewerId { get; set; }

        /// <summary>
        /// Gets or sets the runner identifier.
        /// </summary>
        /// <value>
        /// The runner identifier.
        /// </value>
        [FileProperty(FieldType = typeof(MelriTro.DAL.User), InternalName = "RunnerId")]
        public Guid? RunnerId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is latest.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is latest; otherwise, <c>false</c>.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "IsLatest")]
        public bool IsLatest { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        [FileProperty(FieldType = typeof(MelriTro.FR.Constant.DataFileStatus), InternalName = "Status")]
        public byte? Status { get; set; }

        /// <summary>
        /// Gets or sets the locked.
        /// </summary>
        /// <value>
        /// The locked.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "Locked")]
        public bool? Locked { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        [FileProperty(InternalName = "Title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the store identifier.
        /// </summary>
        /// <value>
        /// The store identifier.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "StoreId")]
        public Guid StoreId { get; set; }

        /// <summary>
        /// No FileProperty attribute, so this and LockedByLastName sit outside the attribute-mapped
        /// field set, unlike the properties around them.
        /// </summary>
        public string LockedByFirstName { get; set; }

        /// <summary>
        /// Filled alongside LockedByFirstName; both may be null when Locked is false or null.
        /// </summary>
        public string LockedByLastName { get; set; }

        /// <summary>
        /// Gets or sets the reviewer comments.
        /// </summary>
        /// <value>
        /// The comments.
        /// </value>
        [FileProperty(InternalName = "Comments")]
        public string Comments { get; set; }

        /// <summary>
        /// Stored as a single string; any structure inside it is up to the code that reads and
        /// writes it.
        /// </summary>
        [FileProperty(InternalName = "PropPromotionValues")]
        public string PropPromotionValues { get; set; }

        /// <summary>
        /// Held as raw text; it is not parsed in this model, so malformed XML passes through
        /// unchanged.
        /// </summary>
        [FileProperty(InternalName = "FormXml")]
        public string FormXml { get; set; }

        /// <summary>
        /// Kept as text like FormXml, with the same lack of checks.
        /// </summary>
        [FileProperty(InternalName = "AttachmentXml")]
        public string AttachmentXml { get; set; }

    }

    /// <summary>
    /// Adds the user the list row was fetched for; it is separate from CreatedBy and ModifiedBy.
    /// </summary>
    public class DataFileListItemWithUser : DataFileListItem
    {
        /// <summary>
        /// Gets or sets the user identifier.
        /// </summary>
        /// <value>
        /// The user identifier.
        /// </value>
        public Guid UserId { get; set; }

    }

    /// <summary>
    /// Display names are filled in separately from the Guid fields, so they can be null even when
    /// CreatedBy is set; SupportingDocs is a single string, unlike the typed list in
    /// DataFileListItemWithSupporitngDocsDetails.
    /// </summary>
    public class DataFileListItem : DataFile
    {
        /// <summary>
        /// Gets or sets the name of the created by display.
        /// </summary>
        /// <value>
        /// The name of the created by display.
        /// </value>
        public string CreatedByDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the name of the modified by display.
        /// </summary>
        /// <value>
        /// The name of the modified by display.
        /// </value>

        public string ModifiedByDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the supporting documents.
        /// </summary>
        /// <value>
        /// The supporting documents.
        /// </value>
        public string SupportingDocs { get; set; }
    }

    /// <summary>
    /// FileContent is the full file in memory, so large files make instances of this type heavy.
    /// </summary>
    public class DataFileWithFile : DataFileListItem
    {
        /// <summary>
        /// Gets or sets the content of the file.
        /// </summary>
        /// <value>
        /// The content of the file.
        /// </value>
        public byte[] FileContent { get; set; }
    }

    /// <summary>
    /// Derives from DataTemplate, not DataFile, despite the name; it does not have the DataFile
    /// fields.
    /// </summary>
    public class DataFileListItemWithFile : DataTemplate
    {
        /// <summary>
        /// Gets or sets the content of the file.
        /// </summary>
        /// <value>
        /// The content of the file.
        /// </value>
        public byte[] FileContent { get; set; }
    }

    /// <summary>
    /// Only a name and raw bytes, with no identifiers, so the caller must keep track of which
    /// record was downloaded.
    /// </summary>
    public class DownloadDataFile
    {
        /// <summary>
        /// Gets or sets the content of the item BLOB.
        /// </summary>
        /// <value>
        /// The content of the item BLOB.
        /// </value>
        public byte[] ItemBlob { get; set; }

        /// <summary>
        /// Gets or sets the name of the item.
        /// </summary>
        /// <value>
        /// The name of the item.
        /// </value>
        public string ItemName { get; set; }
    }

    /// <summary>
    /// Replaces the string SupportingDocs with typed records; both members exist on instances of
    /// this type and may disagree.
    /// </summary>
    public class DataFileListItemWithSupporitngDocsDetails : DataFileListItem
    {
        /// <summary>
        /// Gets or sets the supporting documents.
        /// </summary>
        /// <value>
        /// The supporting documents.
        /// </value>
        public List<SupportingDocument> SupportingDocuments { get; set; }
    }

    /// <summary>
    /// DataFile is a list even though a single file is usually expected; an empty list means no
    /// match, not an error.
    /// </summary>
    public class DataFileProjection
    {
        /// <summary>
        /// Gets or sets the data file.
        /// </summary>
        /// <value>
        /// The data file.
        /// </value>
        public List<DataFileWithFile> DataFile { get; set; }

        /// <summary>
        /// Gets or sets the supporting files.
        /// </summary>
        /// <value>
        /// The supporting files.
        /// </value>
        public IEnumerable<SupportingDocument> SupportingFiles { get; set; }
    }

    /// <summary>
    /// Minimal lookup row for checking names; Version is Int16 here while Status is byte, matching
    /// DataFile.
    /// </summary>
    public class CheckDatafileByName
    {
        /// <summary>
        /// Gets or sets the file identifier.
        /// </summary>
        /// <value>
        /// The file identifier.
        /// </value>
        public Guid FileId { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public Int16 Version { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>
        /// The created by.
        /// </value>
        public Guid? CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public byte? Status { get; set; }
    }
}
