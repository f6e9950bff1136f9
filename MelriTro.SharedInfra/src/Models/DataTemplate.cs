using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// FileId is the key yet nullable, as are Version and CreatedBy, so code that reads this type
    /// must handle nulls; DataTemplateVersion is tracked apart from Version.
    /// </summary>
    public class DataTemplate
    {
        /// <summary>
        /// Gets or sets the project identifier.
        /// </summary>
        /// <value>
        /// The project identifier.
        /// </value>
        public Guid? TeamspaceId { get; set; }

        /// <summary>
        /// Gets or sets the data template file identifier.
        /// </summary>
        /// <value>
        /// The file identifier.
        /// </value>
        [Key]
        public Guid? FileId { get; set; }

        /// <summary>
        /// Gets or sets the data template version.
        /// </summary>
        /// <value>
        /// The data template version.
        /// </value>
        public Int16? DataTemplateVersion { get; set; }
        /// <summary>
        /// Gets or sets the script information.
        /// </summary>
        /// <value>
        /// The script information.
        /// </value>
        public ScriptFileListItem ScriptInfo { get; set; }

        /// <summary>
        /// Gets or sets the tenant identifier.
        /// </summary>
        /// <value>
        /// The tenant identifier.
        /// </value>
        public Guid TenantId { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public Int16? Version { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>
        /// The created by.
        /// </value>
        public Guid? CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the created date.
        /// </summary>
        /// <value>
        /// The created date.
        /// </value>
        public DateTime? CreatedDate { get; set; }

        /// <summary>
        /// Gets or sets the modified by.
        /// </summary>
        /// <value>
        /// The modified by.
        /// </value>
        public Guid? ModifiedBy { get; set; }

        /// <summary>
        /// Gets or sets the modified date.
        /// </summary>
        /// <value>
        /// The modified date.
        /// </value>
        public DateTime? ModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is latest.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is latest; otherwise, <c>false</c>.
        /// </value>
        public bool IsLatest { get; set; }

        /// <summary>
        /// Gets or sets the locked.
        /// </summary>
        /// <value>
        /// The locked.
        /// </value>
        public bool? Locked { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the script store identifier.
        /// </summary>
        /// <value>
        /// The store identifier.
        /// </value>
        public Guid StoreId { get; set; }
    }
    /// <summary>
    /// Subset of script settings nested in a template; SapSystemID casing differs from SapSystemId
    /// on ScriptFile, which matters for case-sensitive mapping.
    /// </summary>
    public class ScriptFileListItem
    {
        /// <summary>
        /// Gets or sets a value indicating whether [run after approved].
        /// </summary>
        /// <value>
        /// <c>true</c> if [run after approved]; otherwise, <c>false</c>.
        /// </value>
        public bool? Autorun { get; set; }
        /// <summary>
        /// Gets or sets the sap system identifier.
        /// </summary>
        /// <value>
        /// The sap system identifier.
        /// </value>
        public string SapSystemID { get; set; }

        /// <summary>
        /// Gets or sets the name of the sap connection.
        /// </summary>
        /// <value>
        /// The name of the sap connection.
        /// </value>
        public string SapConnectionName { get; set; }

        /// <summary>
        /// Gets or sets the sap client.
        /// </summary>
        /// <value>
        /// The sap client.
        /// </value>
        public string SapClient { get; set; }

        /// <summary>
        /// Gets or sets the data review process.
        /// </summary>
        /// <value>
        /// The data review process.
        /// </value>
        public string DataReviewProcess { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [system post].
        /// </summary>
        /// <value>
        /// <c>true</c> if [system post]; otherwise, <c>false</c>.
        /// </value>
        public bool? SystemPost { get; set; }
    }
    /// <summary>
    /// Display and full names are separate fields and may be filled independently.
    /// </summary>
    public class DataTemplateListItem : DataTemplate
    {
        /// <summary>
        /// Gets or sets the name of the created by.
        /// </summary>
        /// <value>
        /// The name of the created by.
        /// </value>
        public string CreatedByDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the name of the modified by.
        /// </summary>
        /// <value>
        /// The name of the modified by.
        /// </value>
        public string ModifiedByDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the display name of the created by full.
        /// </summary>
        /// <value>
        /// The display name of the created by full.
        /// </value>

        public string CreatedByFullName { get; set; }

        /// <summary>
        /// Gets or sets the display name of the modified by full.
        /// </summary>
        /// <value>
        /// The display name of the modified by full.
        /// </value>

        public string ModifiedByFullName { get; set; }
    }

    /// <summary>
    /// FileContent holds the whole file in memory.
    /// </summary>
    public class DataTemplateWithFile : DataTemplateListItem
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
    /// Derives from DataTemplate directly, so it lacks the display-name fields of
    /// DataTemplateWithFile.
    /// </summary>
    public class DataTemplateListItemWithFile: DataTemplate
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
    /// Status is short here, while CheckScriptByName and CheckDatafileByName use byte.
    /// </summary>
    public class CheckDataTemplateByName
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
        public short Version { get; set; }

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
        public short? Status { get; set; }
    }

}
