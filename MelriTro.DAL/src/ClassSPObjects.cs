using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MelriTro.DAL
{
    /// <summary>
    /// Mapped with [Table] to a source whose rows are each keyed by library Id. The row shape is
    /// read-only in practice: every column here is filled from that source rather than from related
    /// entities.
    /// </summary>
    [Table("LibrariesWithSolutionCount")]
    public class LibrariesWithSolutionCount
    {
        /// <summary>
        /// Name is left nullable because string columns carry no [Required] here, so an unnamed
        /// library reads back as null.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Id is the EF key for this type, so two rows with the same Id within one context resolve
        /// to a single tracked instance.
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        /// <summary>
        /// Nullable so a library with no type stored reads as null and stays distinct from a stored
        /// type value of 0.
        /// </summary>
        public byte? Type { get; set; }

        /// <summary>
        /// A non-nullable int, so the source must supply a value for every row; a library with no
        /// solutions must come back as 0, not null, or materialization fails.
        /// </summary>
        public int SolutionsCount { get; set; }
        /// <summary>
        /// Teamspace and tenant ids are plain Guids with no navigation properties, so filtering by
        /// scope has to be done on these columns directly.
        /// </summary>
        public Guid TeamspaceId { get; set; }
        public Guid TenantId { get; set; }
    }

    /// <summary>
    /// EF keys this shape by SolutionId, ProcessID and UserId together. Every row materialized in one
    /// context must therefore carry a distinct combination of these, or later rows resolve to the
    /// first tracked instance.
    /// </summary>
    [Table("AppSolutionsLibraryProcesseswithPermission")]
    public class AppSolutionsLibraryProcesseswithPermission
    {
        /// <summary>
        /// Solution and library names sit next to their ids so callers can show them without a
        /// further lookup.
        /// </summary>
        public string SolutionName { get; set; }
        public Guid LibraryId { get; set; }
        /// <summary>
        /// SolutionId is the first part of a composite [Key] with ProcessID and UserId. LibraryId
        /// does not take part in row identity.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public Guid SolutionId { get; set; }
        public string LibraryName { get; set; }
        public Guid TeamspaceId { get; set; }
        public Guid TenantId { get; set; }
        /// <summary>
        /// The process id and user id make the permission row specific to one process and one user,
        /// and both are part of the key.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public Guid ProcessID { get; set; }
        [Key]
        [Column(Order = 2)]
        public Guid UserId { get; set; }
        /// <summary>
        /// Non-nullable byte, so a missing value in the source fails materialization instead of
        /// reading as 0.
        /// </summary>
        public byte ProcessDataItemType { get; set; }
        /// <summary>
        /// Non-nullable bool, so the source must yield 0 or 1 for every row, including rows the
        /// user never marked.
        /// </summary>
        public bool isFavorite { get; set; }
    }

    /// <summary>
    /// This type has no [Table] and no [Key], and no property is named Id, so EF's key convention
    /// finds nothing. It is a plain result shape, not a mapped table.
    /// </summary>
    public class AppSolutionsWithTaskCount
    {
        public string SolutionName { get; set; }
        public Guid LibraryId { get; set; }
        public Guid SolutionId { get; set; }
        /// <summary>
        /// Non-nullable, so a solution with no tasks has to arrive as 0 rather than null.
        /// </summary>
        public int TaskCount { get; set; }
        public string LibraryName { get; set; }
        /// <summary>
        /// A nullable Guid rather than a bool. A row with no value reads as null, and callers test
        /// for a value rather than for true.
        /// </summary>
        public Guid? isfavourite { get; set; }
    }

    /// <summary>
    /// Like the other unkeyed shapes, property names must match the incoming column names for
    /// values to bind.
    /// </summary>
    public class AppSolutionsWithDataItemCount
    {
        public string SolutionName { get; set; }
        public Guid LibraryId { get; set; }
        public string LibraryName { get; set; }
        public Guid SolutionId { get; set; }
        /// <summary>
        /// Non-nullable count, so a zero count must come through as 0.
        /// </summary>
        public int ProcessCount { get; set; }
        /// <summary>
        /// Here the favourite flag is a non-nullable bool, unlike the nullable Guid on
        /// AppSolutionsWithTaskCount.
        /// </summary>
        public bool Favorite { get; set; }
        /// <summary>
        /// Nullable for the same reason as LibrariesWithSolutionCount.Type: an unset library type
        /// reads as null, not 0.
        /// </summary>
        public byte? LibraryType { get; set; }
    }

    /// <summary>
    /// This shape combines task counts with the library type and the process data item type, and
    /// has no key.
    /// </summary>
    public class AppSolutionsWithTaskProcessCount
    {
        public string SolutionName { get; set; }
        public Guid LibraryId { get; set; }
        public Guid SolutionId { get; set; }
        public int TaskCount { get; set; }
        public string LibraryName { get; set; }
        public byte? LibraryType { get; set; }
        /// <summary>
        /// Non-nullable here, while LibraryType above is nullable; a null in this column fails
        /// materialization.
        /// </summary>
        public byte ProcessDataItemType { get; set; }
    }

    /// <summary>
    /// Model.
    /// </summary>
    [Table("DataModelValidation")]
    public class DataModelValidation
    {
        /// <summary>
        /// There is no [Key] attribute. EF's convention makes the property named Id the key of this
        /// table.
        /// </summary>
        public Guid Id { get; set; }

        public string ApiName { get; set; }

        /// <summary>
        /// Value is an unbounded string with no length attribute, so EF maps it to the provider's
        /// max-length string type.
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// Model.
    /// </summary>
    [Table("DeletedMarkedObjects")]
    public class DeletedMarkedObjects
    {
        /// <summary>
        /// Id, not ObjectID, is the key, so the same object can be marked more than once with one
        /// row per mark.
        /// </summary>
        [Key]
        public Guid Id { get; set; }
        /// <summary>
        /// ObjectID and ObjectType together identify the marked object; ObjectType is an int code,
        /// not a foreign key.
        /// </summary>
        public Guid ObjectID { get; set; }
        public int ObjectType { get; set; }
        public string ObjectName { get; set; }
        public Guid MarkedBy { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so an unset value saves as DateTime.MinValue, which SQL
        /// Server's datetime type cannot hold.
        /// </summary>
        public DateTime MarkedDate { get; set; }
        /// <summary>
        /// DeleteStatus and Step are ints with their meanings kept outside this class; zero is what
        /// a newly constructed row carries.
        /// </summary>
        public int DeleteStatus { get; set; }
        public int Step { get; set; }
        /// <summary>
        /// Error and Logs are unbounded, nullable text, and null means nothing has been recorded.
        /// </summary>
        public string Error { get; set; }
        public string Logs { get; set; }
    }

    /// <summary>
    /// Model.
    /// </summary>
    [Table("UG_ConnectionExternalWebServices")]
    public class ExternalWebServices
    {
        /// <summary>
        /// Connection Name.
        /// </summary>
        [Key]
        [Column(Order = 0), StringLength(150)]
        [Required]
        public string ConnectionName { get; set; }

        /// <summary>
        /// URL.
        /// </summary>
        [Required]
        public string URL { get; set; }

        /// <summary>
        /// APIKey.
        /// </summary>
        [StringLength(100)]
        public string APIKey { get; set; }

        /// <summary>
        /// SeceretCode.
        /// </summary>
        public string SecretCode { get; set; }

        /// <summary>
        /// Tenant Id.
        /// </summary>
        public Guid TenantId { get; set; }

        /// <summary>
        /// Scope ref id.
        /// </summary>
        public Guid ScopeRefId { get; set; }

        /// <summary>
        /// Scope Id.
        /// </summary>
        public int ScopeId { get; set; }

        /// <summary>
        /// Created By.
        /// </summary>
        public Guid CreatedBy { get; set; }

        /// <summary>
        /// Created Date.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Modified By.
        /// </summary>
        public Guid ModifiedBy { get; set; }

        /// <summary>
        /// Modified Date.
        /// </summary>
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Row version.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }
    }


    /// <summary>
    /// Model.
    /// </summary>
    [Table("DataItemAccessUsers")]
    public class DataItemAccessUsers
    {
        /// <summary>
        /// Data Item Id.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public Guid DataitemId { get; set; }

        /// <summary>
        /// User Id.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public Guid UserId { get; set; }

        /// <summary>
        /// Mask.
        /// </summary>
        public long Mask { get; set; }
    }

    /// <summary>
    /// Model.
    /// </summary>
    [Table("UG_ConnectionDatabases")]
    public class Databases
    {
        /// <summary>
        /// Connection Name
        /// </summary>
        [Key]
        [Column(Order = 0), StringLength(150)]
        [Required]
        public string ConnectionName { get; set; }

        /// <summary>
        /// Connection Type.
        /// </summary>
        [Required]
        public int ConnectionType { get; set; }

        /// <summary>
        /// Scope Id.
        /// </summary>
        public int ScopeId { get; set; }

        /// <summary>
        /// ScopeRefId.
        /// </summary>
        public Guid ScopeRefId { get; set; }

        /// <summary>
        /// Server Name.
        /// </summary>
        [StringLength(250)]
        public string ServerName { get; set; }

        /// <summary>
        /// Authentication Type.
        /// </summary>
        public int? AuthenticationType { get; set; }

        /// <summary>
        /// Database Name.
        /// </summary>
        [StringLength(150)]
        public string DatabaseName { get; set; }

        /// <summary>
        /// Domain.
        /// </summary>
        [StringLength(50)]
        public string Domain { get; set; }
        
        /// <summary>
        /// Username.
        /// </summary>
        [StringLength(500)]
        public string Username { get; set; }

        /// <summary>
        /// Password.
        /// </summary>
        [StringLength(150)]
        public string Password { get; set; }

        /// <summary>
        /// Connection string.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Applies to SQL.
        /// </summary>
        public bool AppliesToSQL { get; set; }

        /// <summary>
        /// Applies to Composer.
        /// </summary>
        public bool AppliesToComposer { get; set; }

        /// <summary>
        /// Tenant Id.
        /// </summary>
        public Guid TenantId { get; set; }

        /// <summary>
        /// Created By.
        /// </summary>
        public Guid CreatedBy { get; set; }

        /// <summary>
        /// Created Date.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Modified By.
        /// </summary>
        public Guid ModifiedBy { get; set; }

        /// <summary>
        /// Modified Date.
        /// </summary>
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Row version.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }
    }

    /// <summary>
    /// Model.
    /// </summary>
    [Table("GroupRoleMap")]
    public class GroupRoleMap
    {
        /// <summary>
        /// Group ID.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public Guid GroupID { get; set; }

        /// <summary>
        /// Role ID.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public Guid RoleID { get; set; }

        /// <summary>
        /// SSID.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        public Guid SSID { get; set; }
    }

    /// <summary>
    /// Model.
    /// </summary>
    public class LibraySolutionPermissionEntities
    {
        /// <summary>
        /// Role code name.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public string RoleCodeName { get; set; }

        /// <summary>
        /// Name.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        public string Name { get; set; }

        /// <summary>
        /// Group Id.
        /// </summary>
        public Guid GroupId { get; set; }

        /// <summary>
        /// SSID.
        /// </summary>
        public Guid SSID { get; set; }
    }
}
