using System;
using System.ComponentModel.DataAnnotations;

using MelriTro.FR.Constant;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// TeamspaceID is marked as the key, with SolutionID held as a separate field. ModifiedBy is
    /// non-nullable here, so an unset value is Guid.Empty.
    /// </summary>
    public class SolutionFile : SolutionFilePost
    {
        /// <summary>
        /// Gets or sets the shared member teamspace identifier.
        /// </summary>
        /// <value>
        /// The project identifier.
        /// </value>
        [Key]
        public Guid TeamspaceID { get; set; }
        /// <summary>
        /// Gets or sets the composer PKG identifier.
        /// </summary>
        /// <value>
        /// The composer PKG identifier.
        /// </value>
        public Guid ComposerPkgID { get; set; }

        /// <summary>
        /// Gets or sets the solution identifier.
        /// </summary>
        /// <value>
        /// The solution identifier.
        /// </value>
        public Guid SolutionID { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public EnumState State { get; set; }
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
        public Guid ModifiedBy { get; set; }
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
        public Boolean IsLatest { get; set; }
        /// <summary>
        /// Gets or sets the locked.
        /// </summary>
        /// <value>
        /// The locked.
        /// </value>
        public Boolean? Locked { get; set; }
        /// <summary>
        /// Gets or sets the name of the modified by display.
        /// </summary>
        /// <value>
        /// The name of the modified by display.
        /// </value>
        public string ModifiedByDisplayName { get; set; }
        /// <summary>
        /// Gets or sets the name of the created by display.
        /// </summary>
        /// <value>
        /// The name of the created by display.
        /// </value>
        public string CreatedByDisplayName { get; set; }
        /// <summary>
        /// Gets or sets the property metadata.
        /// </summary>
        /// <value>
        /// The property metadata.
        /// </value>
        public string PropertyMetadata { get; set; }
    }
    /// <summary>
    /// The pattern allows an empty match, but Required with AllowEmptyStrings false still rejects
    /// empty and null. The hyphen sits between "9" and the space but is read as a literal because
    /// the "0-9" range ends just before it.
    /// </summary>
    public class SolutionFilePost : SolutionFilePut
    {
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        [Required(AllowEmptyStrings = false)]
        [RegularExpression(@"^[a-zA-Z0-9- _]*$", ErrorMessage = "Invalid Solution Name. Only space, underscore and hyphen are allowed.")]
        public String FileName { get; set; }

    }
    /// <summary>
    /// Uses the same rule as SolutionFilePost, so valid names pass both checks; change the two
    /// together.
    /// </summary>
    public class SolutionCheckName
    {
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        [Required(AllowEmptyStrings = false)]
        [RegularExpression(@"^[a-zA-Z0-9- _]*$", ErrorMessage = "Invalid Solution Name. Only space, underscore and hyphen are allowed.")]
        public String FileName { get; set; }
    }
    /// <summary>
    /// Required on the enum Status is always satisfied because a value type is never null;
    /// EnumDataType is what rejects undefined values.
    /// </summary>
    public class SolutionFilePut
    {
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        [Required(AllowEmptyStrings = false)]
        [EnumDataType(typeof(SolutionStatus), ErrorMessage = "Status type value doesn't exist within enum")]
        public SolutionStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the content of the file.
        /// </summary>
        /// <value>
        /// The content of the file.
        /// </value>
        [Required(AllowEmptyStrings = false)]
        public String FileContent { get; set; }
        
        /// <summary>
        /// Not read from or written to JSON; it must be filled from FileContent in code.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public byte[] FileContentByteArray { get; set; }
        /// <summary>
        /// Gets or sets the type of the work flow.
        /// </summary>
        /// <value>
        /// The type of the work flow.
        /// </value>
        [EnumDataType(typeof(LibraryType), ErrorMessage = "Library type value doesn't exist within enum")]
        public LibraryType WorkflowType { get; set; }
        /// <summary>
        /// Nullable, so an absent value is null rather than Guid.Empty.
        /// </summary>
        public Guid? ExcelSolutionID { get; set; }
        /// <summary>
        /// Null when no library is given.
        /// </summary>
        public Guid? LibraryID { get; set; }
    }
}
