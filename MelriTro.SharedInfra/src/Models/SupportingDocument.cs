using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// State is Int16 rather than the EnumState used by Library and SolutionFile, so no enum check
    /// applies.
    /// </summary>
    public class SupportingDocument
    {
        /// <summary>
        /// Gets or sets the shared member teamspace id.
        /// </summary>
        /// <value>
        /// The teamspace identifier.
        /// </value>
        public Guid TeamspaceId { get; set; }

        /// <summary>
        /// Gets or sets the file identifier.
        /// </summary>
        /// <value>
        /// The file identifier.
        /// </value>
        [Key]
        public Guid FileId { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public Int16 State { get; set; }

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
        public Int16 Version { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>
        /// The created by.
        /// </value>
        public Guid CreatedBy { get; set; }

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
        /// <c>true</c> if this instance is latest; otherwise, <c>false</c>.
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
        /// Gets or sets the script store reference identifier.
        /// </summary>
        /// <value>
        /// The store reference identifier.
        /// </value>
        public Guid StoreRefId { get; set; }
    }

    /// <summary>
    /// FileContent holds the whole file in memory.
    /// </summary>
    public class SupportingDocumentWithFile : SupportingDocumentListItem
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
    /// Both short and full display names are kept; either may be null on its own.
    /// </summary>
    public class SupportingDocumentListItem : SupportingDocument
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
}
