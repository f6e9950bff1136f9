/*
 * Represents one version of a script or solution record with its SAP connection settings, review
 * and publishing flags, the data template version it uses, audit users, and child collections for
 * file metadata, reference schemas, supporting documents, input files and composer packages.
 * RowVersion lets Entity Framework reject an update when the row changed after it was read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL.Entities
{
    public class FR_FileInfo_ScriptFiles
    {
        /// <summary>
        /// Creates three of the five collections; FR_FileInfo_InputFiles and
        /// FR_FileInfo_ComposerPkg remain null on a new instance, so code adding to them must
        /// create them first.
        /// </summary>
        public FR_FileInfo_ScriptFiles()
        {
            this.FR_FileInfo_SupportingDocuments = new HashSet<FR_FileInfo_SupportingDocuments>();
            this.ScriptFiles = new HashSet<FR_MetaInfo_ScriptFiles>();
            this.FR_FileInfo_ReferenceSchemaInfo = new HashSet<FR_FileInfo_ReferenceSchemaInfo>();
        }

        /// <summary>
        /// The application supplies this value; the database does not generate it.
        /// </summary>
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        public Guid TeamspaceId { get; set; }
        public System.Guid ScriptId { get; set; }
        public short Version { get; set; }
        public short State { get; set; }
        public System.Guid TenantId { get; set; }
        public Nullable<bool> Autorun { get; set; }
        public Nullable<byte> SystemUsageLevel { get; set; }

        /// <summary>
        /// StringLength caps both the SAP system ID and the SAP client at three characters.
        /// </summary>
        [StringLength(3)]
        public string SapSystemId { get; set; }

        [StringLength(3)]
        public string SapClient { get; set; }

        [StringLength(150)]
        public string SapConnectionName { get; set; }
        public Nullable<bool> SystemPost { get; set; }
        public Nullable<bool> Runnable { get; set; }
        public Nullable<bool> RunnerRequired { get; set; }

        [Required]
        public System.Guid StoreId { get; set; }
        public Nullable<bool> FileAsAttachment { get; set; }
        public string DataReviewProcess { get; set; }
        public string DataReviewProcessName { get; set; }
        public Nullable<bool> PublishAsWebService { get; set; }

        [StringLength(2000)]
        public string Comments { get; set; }

        /// <summary>
        /// FileName is mandatory and allows up to 1000 characters here, against 255 in the other
        /// file record types.
        /// </summary>
        [Required]
        [StringLength(1000)]
        public string FileName { get; set; }

        [StringLength(1000)]
        public string Description { get; set; }
        /// <summary>
        /// DataTemplateStoreId, DataTemplateName, DataTemplateID and DataTemplateVersion are all
        /// nullable, so a script need not reference a data template.
        /// </summary>
        public Nullable<System.Guid> DataTemplateStoreId { get; set; }

        [StringLength(1000)]
        public string DataTemplateName { get; set; }
        public byte ScriptType { get; set; }
        public Nullable<System.Guid> CreatedBy { get; set; }
        public Nullable<System.DateTime> CreatedDate { get; set; }
        public Nullable<System.Guid> ModifiedBy { get; set; }
        public Nullable<System.DateTime> ModifiedDate { get; set; }

        public virtual User ModifiedByUser { get; set; }

        public virtual User CreatedByUser { get; set; }

        public virtual User ReviewedByUser { get; set; }
        public Nullable<System.Guid> ReviewerId { get; set; }
        public Nullable<byte> Status { get; set; }
        public Nullable<bool> Locked { get; set; }
        public bool IsLatest { get; set; }
        public Nullable<System.Guid> DataTemplateID { get; set; }
        public Nullable<short> DataTemplateVersion { get; set; }
        public Nullable<byte> MultipleScriptType { get; set; }
        public System.Guid SSID { get; set; }

        [StringLength(100)]
        public string Category { get; set; }
        public Nullable<byte> Scope { get; set; }
        public bool DefaultPermssion { get; set; }
        public Nullable<byte> ReferenceSchemaType { get; set; }

        public string PropertyPromotionMetadata { get; set; }

        public string PPFDefaultValue { get; set; }

        /// <summary>
        /// Each metadata row in ScriptFiles has its own ScriptId and a navigation back to a script
        /// record.
        /// </summary>
        public virtual ICollection<FR_MetaInfo_ScriptFiles> ScriptFiles { get; set; }
        public virtual ICollection<FR_FileInfo_ReferenceSchemaInfo> FR_FileInfo_ReferenceSchemaInfo { get; set; }
        public virtual FR_FileInfo_DataTemplates DataTemplate { get; set; }
        public virtual ICollection<FR_FileInfo_SupportingDocuments> FR_FileInfo_SupportingDocuments { get; set; }
        public virtual ICollection<FR_FileInfo_InputFiles> FR_FileInfo_InputFiles { get; set; }
        public virtual ICollection<FR_FileInfo_ComposerPkg> FR_FileInfo_ComposerPkg { get; set; }


        [Timestamp]
        public byte[] RowVersion { get; set; }

        /// <summary>
        /// SupportingDocs, InputFiles, LinkedScriptFiles and SAPObjects have no length limit and
        /// are kept as text alongside the navigation collections above.
        /// </summary>
        public string SupportingDocs { get; set; }
        public string InputFiles { get; set; }
        public string LinkedScriptFiles { get; set; }
        public string SAPObjects { get; set; }
        /// <summary>
        /// Nullable, so a script need not belong to a composer package.
        /// </summary>
        public Nullable<System.Guid> ComposerPkgID { get; set; }

        public string NotificationList { get; set; }

        public Nullable<bool> IsLatestPublishedRefernceSolution { get; set; }
    }

}
