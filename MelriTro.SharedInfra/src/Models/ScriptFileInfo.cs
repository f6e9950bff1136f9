using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using MelriTro.DAL;
using MelriTro.SharedInfra.Constant;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Title maps to the internal name "FileName", and FileId maps to "ScriptId", so the property
    /// names do not match the stored field names.
    /// </summary>
    public class ScriptFile
    {
        /// <summary>
        /// Gets or sets the shared member teamspace id.
        /// </summary>
        /// <value>
        /// The team space.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "TeamspaceId")]
        public Guid TeamspaceId { get; set; }

        /// <summary>
        /// Gets or sets the file identifier.
        /// </summary>
        /// <value>
        /// The file identifier.
        /// </value>
        [Key]
        [FileProperty(IsReadOnly = true, InternalName = "ScriptId")]
        public Guid FileId { get; set; }

        /// <summary>
        /// Gets or sets the tenant id.
        /// </summary>
        /// <value>
        /// The tenant id.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "TenantId")]
        public Guid TenantId { get; set; }

        /// <summary>
        /// Gets or sets the store identifier.
        /// </summary>
        /// <value>
        /// The store identifier.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "StoreId")]
        public Guid StoreId { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        [FileProperty(InternalName = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the comments.
        /// </summary>
        /// <value>
        /// The comments.
        /// </value>
        [FileProperty(InternalName = "Comments")]
        public string Comments { get; set; }

        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        [FileProperty(InternalName = "FileName")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the data template store identifier.
        /// </summary>
        /// <value>
        /// The data template store identifier.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "DataTemplateStoreId")]
        public Guid? DataTemplateStoreId { get; set; }

        /// <summary>
        /// Gets or sets the name of the data template.
        /// </summary>
        /// <value>
        /// The name of the data template.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "DataTemplateName")]
        public string DataTemplateName { get; set; }

        /// <summary>
        /// Gets or sets the type of the script.
        /// </summary>
        /// <value>
        /// The type of the script.
        /// </value>
        [FileProperty(IsReadOnly = true, InternalName = "ScriptType")]
        public byte ScriptType { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>
        /// The created by.
        /// </value>
        [FileProperty(FieldType = typeof(MelriTro.DAL.User), IsReadOnly = true, InternalName = "CreatedBy")]
        public Guid CreatedBy { get; set; }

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
        /// Gets or sets a value indicating whether [file as attachment].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [file as attachment]; otherwise, <c>false</c>.
        /// </value>
        [FileProperty(InternalName = "FileAsAttachment")]
        public bool? FileAsAttachment { get; set; }

        /// <summary>
        /// Gets or sets the data review process.
        /// </summary>
        /// <value>
        /// The data review process.
        /// </value>
        [FileProperty(InternalName = "DataReviewProcess")]
        public string DataReviewProcess { get; set; }

        /// <summary>
        /// Gets or sets the name of the data review process.
        /// </summary>
        /// <value>
        /// The name of the data review process.
        /// </value>
        [FileProperty(InternalName = "DataReviewProcessName")]
        public string DataReviewProcessName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [publish as web service].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [publish as web service]; otherwise, <c>false</c>.
        /// </value>
        [FileProperty(InternalName = "PublishAsWebService")]
        public bool? PublishAsWebService { get; set; }

        /// <summary>
        /// Gets or sets the reviewer identifier.
        /// </summary>
        /// <value>
        /// The reviewer identifier.
        /// </value>
        [FileProperty(InternalName = "ReviewerId")]
        public Guid? ReviewerId { get; set; }

        /// <summary>
        /// Gets or sets the system usage level.
        /// </summary>
        /// <value>
        /// The system usage level.
        /// </value>
        [FileProperty(InternalName = "SystemUsageLevel")]
        public byte? SystemUsageLevel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [run after approved].
        /// </summary>
        /// <value>
        /// <c>true</c> if [run after approved]; otherwise, <c>false</c>.
        /// </value>
        [FileProperty(InternalName = "Autorun")]
        public bool? Autorun { get; set; }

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
        [FileProperty(InternalName = "SAPConnectionName")]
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
        /// Gets or sets the category.
        /// </summary>
        /// <value>
        /// The category.
        /// </value>
        [FileProperty(InternalName = "Category")]
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [system post].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [system post]; otherwise, <c>false</c>.
        /// </value>
        [FileProperty(InternalName = "SystemPost")]
        public bool? SystemPost { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is runnable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is runnable; otherwise, <c>false</c>.
        /// </value>
        [FileProperty(InternalName = "Runnable")]
        public bool? Runnable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [runner required].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [runner required]; otherwise, <c>false</c>.
        /// </value>
        [FileProperty(InternalName = "RunnerRequired")]
        public bool? RunnerRequired { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        [FileProperty(InternalName = "Status")]
        public byte? Status { get; set; }

        /// <summary>
        /// Gets or sets the locked.
        /// </summary>
        /// <value>
        /// The locked.
        /// </value>
        [FileProperty(InternalName = "Locked")]
        public bool? Locked { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        [FileProperty(InternalName = "Version")]
        public short Version { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is latest.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is latest; otherwise, <c>false</c>.
        /// </value>
        [FileProperty(InternalName = "IsLatest")]
        public bool IsLatest { get; set; }

        /// <summary>
        /// Gets or sets the data template identifier.
        /// </summary>
        /// <value>
        /// The data template identifier.
        /// </value>
        [FileProperty(InternalName = "DataTemplateID")]
        public Guid? DataTemplateID { get; set; }

        /// <summary>
        /// Gets or sets the data template version.
        /// </summary>
        /// <value>
        /// The data template version.
        /// </value>
        [FileProperty(InternalName = "DataTemplateVersion")]
        public short? DataTemplateVersion { get; set; }

        /// <summary>
        /// Gets or sets the type of the multiple script.
        /// </summary>
        /// <value>
        /// The type of the multiple script.
        /// </value>
        [FileProperty(InternalName = "MultipleScriptType")]
        public byte? MultipleScriptType { get; set; }

        /// <summary>
        /// Gets or sets the type of the reference schema.
        /// </summary>
        /// <value>
        /// The type of the reference schema.
        /// </value>
        [FileProperty(InternalName = "ReferenceSchemaType")]
        public byte? ReferenceSchemaType { get; set; }
    }

    /// <summary>
    /// Adds joined and computed fields with no FileProperty attribute, so they fall outside the
    /// attribute mapping; InputFiles, LinkedScriptFiles and SupportingDocs are single strings, not
    /// collections.
    /// </summary>
    public class ScriptFileInfo : ScriptFile
    {
        /// <summary>
        /// Gets or sets the name of the library.
        /// </summary>
        /// <value>
        /// The name of the library.
        /// </value>
        public string LibraryName { get; set; }
        /// <summary>
        /// Gets or sets the type of the library.
        /// </summary>
        /// <value>
        /// The type of the library.
        /// </value>
        public LibraryType libraryType { get; set; }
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
        /// Gets or sets the supporting docs.
        /// </summary>
        /// <value>
        /// The supporting docs.
        /// </value>
        public string SupportingDocs { get; set; }
        /// <summary>
        /// Gets or sets the input files.
        /// </summary>
        public string InputFiles { get; set; }
        /// <summary>
        /// Gets or sets the linked script files.
        /// </summary>
        public string LinkedScriptFiles { get; set; }
        /// <summary>
        /// Gets or sets the SAP objects.
        /// </summary>
        public string SAPObjects { get; set; }
        /// <summary>
        /// Gets or sets the composer PKG identifier.
        /// </summary>
        /// <value>
        /// The composer PKG identifier.
        /// </value>
        public Guid? ComposerPkgID { get; set; }
        /// <summary>
        /// Gets or sets the task count.
        /// </summary>
        /// <value>
        /// The task count.
        /// </value>
        public int TaskCount { get; set; }
        /// <summary>
        /// Get or sets the user name of the reviewer by username.
        /// </summary>
        public string ReviewedBy { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is favorite.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is favorite; otherwise, <c>false</c>.
        /// </value>
        public bool Favorite { get; set; }
    }
}
