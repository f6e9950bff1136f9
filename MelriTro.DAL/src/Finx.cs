/*
 * Maps the tenant, group, policy and schedule, role and permission mask, teamspace, SAP connection
 * and credential, locale and time zone tables to Entity Framework code-first classes through data
 * annotations, and adds a few flat classes with no table. Keys, lengths and required columns come
 * from the attributes, and where no [Key] is given EF looks for the key by naming convention.
 * Virtual navigation properties link the entities, such as a Tenant to its users, groups and SAP
 * configurations, or a Policy to its users, groups, schedules, time zone and teamspace, and being
 * virtual they let EF substitute lazy-loading proxies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Xml.Serialization;

namespace MelriTro.DAL
{
    /// <summary>
    /// Key is DepartmentId, and EF validation on save rejects a Name that is null, empty or longer
    /// than 250 characters.
    /// </summary>
    [Table("Department")]
    public class Department
    {
        [Key]
        public Guid DepartmentId { get; set; }

        [Required]
        [StringLength(250)]
        public string Name { get; set; }

        [Required]
        public Guid TenantId { get; set; }
    }

    [Table("Group")]
    public class Group : BaseModel
    {
        [Key]
        public Guid GroupId { get; set; }

        [Required]
        [StringLength(250)]
        public string Name { get; set; }

        [StringLength(2000)]
        public string Description { get; set; }

        [Required]
        public Guid TenantId { get; set; }

        public short State { get; set; }

        public virtual Tenant Tenant { get; set; }
        public virtual ICollection<User> Users { get; set; }
        public virtual ICollection<Policy> Policies { get; set; }
        /// <summary>
        /// RoleMask.Groups points back to this collection, and Policy.Groups to Policies above, so
        /// by convention EF maps both as many-to-many links through join tables unless the context
        /// configures them otherwise.
        /// </summary>
        public virtual ICollection<RoleMask> RoleMasks { get; set; }

        public virtual User ModifiedByUser { get; set; }

        public virtual User CreatedByUser { get; set; }

        /// <summary>
        /// [Timestamp] makes RowVersion a rowversion column set by the database on every insert and
        /// update; EF adds its original value to the WHERE clause of updates and deletes, so saving
        /// a row that someone else changed since it was read throws DbUpdateConcurrencyException.
        /// The same holds for every RowVersion below.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }

        [Required]
        public Guid SSID { get; set; }

        /// <summary>
        /// [Required] on non-nullable value types such as this Int32, SSID above and the two bool
        /// flags below only makes the columns NOT NULL; validation cannot fail on them because they
        /// always hold a value.
        /// </summary>
        [Required]
        public Int32 Scope { get; set; }

        [Required]
        public bool IsSystemGroup { get; set; }

        [Required]
        public bool IsHidden { get; set; }
    }

    [Table("UG_Tenant")]
    public class Tenant
    {
        public Tenant()
        {
        }

        /// <summary>
        /// DatabaseGeneratedOption.None means the database does not create TenantId, so the caller
        /// must assign it before adding a Tenant, and EF inserts whatever value the property holds.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid TenantId { get; set; }

        [Required]
        [StringLength(250)]
        public string Name { get; set; }

        public string CRMTenantName { get; set; }

        public string CRMTenantId { get; set; }

        public Guid? CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }
       
        public Guid? ModifiedBy { get; set; }
       
        public DateTime ModifiedDate { get; set; }
        
        public Guid SiteCollectionGUID { get; set; }

        public int LanguageId { get; set; }

        [Timestamp]
        public byte[] RowVersion { get; set; }

        public virtual ICollection<ApplicationDefaults> ApplicationDefaults { get; set; }

        public virtual ICollection<User> Users { get; set; }

        public virtual ICollection<Order> Orders { get; set; }

        public virtual ICollection<Group> Groups { get; set; }

        public virtual ICollection<SapServerConfiguration> SapServerConfiguration { get; set; }

        public Guid SSID { get; set; }
        
        /// <summary>
        /// The internal setter lets code outside this assembly read and add to the collection but
        /// not replace it.
        /// </summary>
        public virtual ICollection<SapCreds> SapCreds { get; internal set; }

        public virtual ICollection<ActivationCode> ActivationCodes { get; set; }

        public virtual ICollection<OrderArchive> OrderArchives { get; set; }
    }

    /// <summary>
    /// Has a three-part key of GroupId, RoleID and SSID; EF6 needs the Column Order values to know
    /// the key order when [Key] sits on more than one property, so one row stands for one role of
    /// one group under one SSID.
    /// </summary>
    [Table("GroupRoleView")]
    public class GroupRoleView
    {
        public string Name { get; set; }

        [Key]
        [Column(Order = 0)]
        public Guid GroupId { get; set; }

        public string RoleName { get; set; }

        [Key]
        [Column(Order = 1)]
        public Guid RoleID { get; set; }

        [Key]
        [Column(Order = 2)]
        public Guid SSID { get; set; }
    }

    [Table("HostDetails")]
    public class HostDetails
    {
        /// <summary>
        /// The host name string itself is the key, so each host name appears once and EF never
        /// generates it.
        /// </summary>
        [Key]
        public string HostName { get; set; }
        public Int16 AuthType { get; set; }
    }

    [Table("OutOfOfficeDelegation")]
    public class OutOfOfficeDelegation
    {
        public Guid TenantId { get; set; }

        public Guid TeamspaceId { get; set; }

        public DateTime CreatedDate { get; set; }

        public Guid CreatedBy { get; set; }

        public DateTime ModifiedDate { get; set; }

        public Guid ModifiedBy { get; set; }

        /// <summary>
        /// With no [Key] attribute, EF picks this property as the key because its name is the class
        /// name followed by Id.
        /// </summary>
        public Guid OutOfOfficeDelegationId { get; set; }

        public long Ordinal { get; set; }

        public Guid FromUserId { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public Guid ToUserId { get; set; }

        public short Status { get; set; }

        public Int16 Type { get; set; }

        public string Value { get; set; }

        public virtual User ToUser { get; set; }

        public virtual User FromUser { get; set; }

    }

    [Table("PermissionMask")]
    public class PermissionMask
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(100)]
        public string Permissions { get; set; }

        /// <summary>
        /// The key is the pair of Permissions and Mask, so the same permission string may appear
        /// with different masks; None on Mask means the caller supplies the number rather than the
        /// database.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Int64 Mask { get; set; }

        public byte? Scope { get; set; }
    }

    [Table("UG_Policy")]
    public class Policy : BaseModel
    {
        [Key]
        public Guid PolicyId { get; set; }

        [Required]
        [StringLength(200)]
        public string Name { get; set; }

        [StringLength(500)]
        public string Description { get; set; }

        [Required]
        public Guid TenantId { get; set; }

        [Required]
        public Guid TeamspaceId { get; set; }

        /// <summary>
        /// Required with no length limit, so EF maps PolicyRule to an unbounded string column and
        /// rejects a null or empty rule on save.
        /// </summary>
        [Required]
        public string PolicyRule { get; set; }

        [Required]
        public byte PolicyType { get; set; }

        [Required]
        public byte ServerType { get; set; }

        /// <summary>
        /// TimeZoneId matches the key name of TimeZone, so EF takes it as the foreign key for the
        /// TimeZone navigation below; being a non-nullable int, it makes that link required.
        /// </summary>
        public int TimeZoneId { get; set; }

        public string ConnectionName { get; set; }

        public virtual ICollection<User> Users { get; set; }

        public virtual ICollection<Group> Groups { get; set; }

        public virtual ICollection<PolicySchedule> PolicySchedules { get; set; }

        public virtual Tenant Tenant { get; set; }

        public virtual User ModifiedByUser { get; set; }

        public virtual User CreatedByUser { get; set; }

        public virtual TimeZone TimeZone { get; set; }

        public virtual TeamSpace TeamSpace { get; set; }

        [Timestamp]
        public byte[] RowVersion { get; set; }
    }

    [Table("UG_PolicySchedule")]
    public class PolicySchedule
    {
        [Key]
        public Guid PolicyScheduleId { get; set; }

        [Required]
        public byte PolicyScheduleType { get; set; }

        public Int16 Month { get; set; }

        public Int64 Day { get; set; }

        /// <summary>
        /// PolicyId has the same name as the Policy key, so EF uses it as the foreign key behind
        /// the Policy navigation and Policy.PolicySchedules; as a non-nullable Guid it ties each
        /// schedule to exactly one policy.
        /// </summary>
        public Guid PolicyId { get; set; }

        public DateTime PolicyStartTime { get; set; }

        public DateTime PolicyEndTime { get; set; }

        public short FromOffset { get; set; }

        public short ToOffset { get; set; }

        public virtual Policy Policy { get; set; }
    }

    [Table("RoleMask")]
    public class RoleMask
    {
        [StringLength(100)]
        public string RoleName { get; set; }

        [StringLength(100)]
        public string RoleCodeName { get; set; }

        [StringLength(256)]
        public string Description { get; set; }

        [Key]
        public Guid RoleID { get; set; }

        public Int64 Mask { get; set; }

        public virtual ICollection<Group> Groups { get; set; }
    }

    [Table("SapConnectionNameView")]
    public class SapConnectionNameView
    {
        [Key]
        [StringLength(150)]
        public string ConnectionName { get; set; }
        public Int32 ScopeId { get; set; }
        public Guid ScopeRefId { get; set; }
        public Int32? AuthType { get; set; }
        public string AuthOptions { get; set; }
        public Guid? UserId { get; set; }
    }

    /// <summary>
    /// Same columns as SapCredsView but read from UserSapCredentialsTeamspace; both use UserCredsId
    /// as the single key, so EF treats rows sharing a UserCredsId as one entity.
    /// </summary>
    [Table("UserSapCredentialsTeamspace")]
    public class SapCredsTeamspaceView
    {
        [StringLength(150)]
        public string ConnectionName { get; set; }
        [Required()]
        public string ConnectionDetail { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Int32? ServerTypeId { get; set; }
        public Int32? ScopeId { get; set; }
        public Guid? ScopeRefId { get; set; }
        public Int32? AuthType { get; set; }
        public string AuthOptions { get; set; }
        public Guid UserId { get; set; }
        [Key]
        public Guid UserCredsId { get; set; }
        public byte? ConnectionType { get; set; }
    }

    [Table("UserSapCredentialsDetail")]
    public class SapCredsView
    {
        [StringLength(150)]
        public string ConnectionName { get; set; }
        [Required()]
        public string ConnectionDetail { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Int32? ServerTypeId { get; set; }
        public Int32? ScopeId { get; set; }
        public Guid? ScopeRefId { get; set; }
        public Int32? AuthType { get; set; }
        public string AuthOptions { get; set; }
        public Guid UserId { get; set; }
        [Key]
        public Guid UserCredsId { get; set; }
        public byte? ConnectionType { get; set; }
    }

    [Table("UG_SapCreds")]
    public class SapCreds
    {
        [Key]
        public Guid UserCredsId { get; set; }
        public Guid TenantId { get; set; }
        [StringLength(150)]
        public string ConnectionName { get; set; }
        public Guid? UserId { get; set; }

        [Required()]
        public string ConnectionDetail { get; set; }

        public byte? ConnectionType { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }

        public virtual Tenant Tenant { get; set; }
        public virtual SapServerConfiguration SapServerConfiguration { get; set; }
        public virtual User User { get; set; }
        public virtual User CreatedbyUser { get; set; }
        public virtual User ModifiedByUser { get; set; }
        [Timestamp]
        public byte[] RowVersion { get; set; }
    }

    [Table("UG_SapServerConfiguration")]
    public class SapServerConfiguration
    {
        [Key]
        [Column(Order = 0)]
        [StringLength(150)]
        public string ConnectionName { get; set; }
        /// <summary>
        /// ConnectionName and TenantId together form the key, so a name is unique within a tenant
        /// but may repeat across tenants: ("X", tenant A) and ("X", tenant B) are two rows. None
        /// means the caller must set TenantId.
        /// </summary>
        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid TenantId { get; set; }
        public Int32 ScopeId { get; set; }
        public Guid ScopeRefId { get; set; }
        public Int32 ServerTypeId { get; set; }
        [Required]
        [StringLength(200)]
        public string SystemId { get; set; }
        [Required]
        [StringLength(50)]
        public string Client { get; set; }
        [StringLength(500)]
        public string Description { get; set; }
        public bool? SncMode { get; set; }
        public Int32 LogonType { get; set; }
        [Required]
        public string LogonOptions { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid ModifiedBy { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Int32? AuthType { get; set; }
        public string AuthOptions { get; set; }

        /// <summary>
        /// [XmlIgnore] makes XmlSerializer skip this and the two User navigations below, so
        /// serializing a configuration writes its own values without following these references.
        /// </summary>
        [XmlIgnore]
        public virtual Tenant Tenant { get; set; }
        [XmlIgnore]
        public virtual User CreatedByUser { get; set; }
        [XmlIgnore]
        public virtual User ModifiedByUser { get; set; }
        /// <summary>
        /// [NotMapped] keeps ScopeRefName out of the table; EF never fills it on load, so it stays
        /// null until code sets it.
        /// </summary>
        [NotMapped]
        public string ScopeRefName { get; set; }
        public ICollection<SapCreds> SapCreds { get; internal set; }
        [Timestamp]
        public byte[] RowVersion { get; set; }
    }

    /// <summary>
    /// Has only a connection name and no key property, so it cannot be an EF entity and fits only
    /// as the shape of a query result.
    /// </summary>
    public class SapDefaultProjection
    {
        public string ConnectionName { get; set; }
    }

    [Table("Locales")]
    public class Locale
    {
        /// <summary>
        /// A single int key with no DatabaseGenerated attribute is an identity column by EF
        /// convention, so the database assigns LocaleId on insert; the same applies to TimeZoneId
        /// below.
        /// </summary>
        [Key]
        public int LocaleId { get; set; }
        public string LocaleValue { get; set; }
        public string LocaleCode { get; set; }
        public string ShortDate { get; set; }
        public string LongDate { get; set; }
        public string ShortTime { get; set; }
        public string LongTime { get; set; }
        public string Number_DecimalSymbol { get; set; }
        public string ListSeparator { get; set; }

        public string ThousandSeparator { get; set; }

    }

    [Table("TimeZone")]
    public class TimeZone
    {
        [Key]
        public int TimeZoneId { get; set; }

        public string TimeZoneValue { get; set; }

        public int UtcTimeOffset { get; set; }

        public virtual ICollection<Policy> Policies { get; set; }
    }

    [Table("Title")]
    public class Title
    {
        [Key]
        public Guid TitleId { get; set; }

        [Required]
        [StringLength(250)]
        public string Name { get; set; }

        [Required]
        public Guid TenantId { get; set; }
    }

    [Table("GetUserRoleMaskDetails")]
    public class GetUserRoleMaskDetails
    {
        [Key]
        [Column(Order = 0)]
        public Guid UserId { get; set; }
        [Key]
        [Column(Order = 1)]
        public Guid SSID { get; set; }
        /// <summary>
        /// Mask is part of the key, so one user under one SSID can have several masks, each its own
        /// row; UserPermissionMaskDetails below has the same shape over another table.
        /// </summary>
        [Key]
        [Column(Order = 2)]
        public Int64 Mask { get; set; }
    }

    /// <summary>
    /// AppName, RoleName and UserId together form the key, so each role of each user in an
    /// application is a separate entity.
    /// </summary>
    [Table("UserRoleDetails")]
    public class UserRoleDetails
    {
        [Key]
        [Column(Order = 0)]
        public string AppName { get; set; }

        [Key]
        [Column(Order = 1)]
        public string RoleName { get; set; }

        [Column(Order = 2)]
        public string RoleCodeName { get; set; }

        [Column(Order = 3)]
        public string Description { get; set; }

        [Column(Order = 4)]
        public Guid TenantId { get; set; }

        /// <summary>
        /// Column Order 5 still puts UserId last in the key after AppName and RoleName, since EF
        /// sorts key parts by these numbers and allows gaps; the orders on the non-key columns do
        /// not affect the key.
        /// </summary>
        [Key]
        [Column(Order = 5)]
        public Guid UserId { get; set; }
    }

    [Table("UserPermissionMaskDetails")]
    public class UserPermissionMaskDetails
    {
        [Key]
        [Column(Order = 0)]
        public Guid UserId { get; set; }
        [Key]
        [Column(Order = 1)]
        public Guid SSID { get; set; }
        [Key]
        [Column(Order = 2)]
        public Int64 Mask { get; set; }
    }

    [Table("UG_TeamSpace")]
    public class TeamSpace
    {
        [Key]
        public Guid TeamSpaceId { get; set; }

        [Required]
        [StringLength(250)]
        public string Name { get; set; }
                
        public Guid CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        public Guid ModifiedBy { get; set; }

        public DateTime ModifiedDate { get; set; }

        [XmlIgnore]
        public virtual ICollection<ApplicationDefaults> ApplicationDefaults { get; set; }

        public virtual ICollection<Policy> Policies { get; set; }

        /// <summary>
        /// [Required] also rejects an empty or whitespace-only Description, since RequiredAttribute
        /// disallows empty strings by default.
        /// </summary>
        [Required]
        [StringLength(2000)]
        public string Description { get; set; }

        [XmlIgnore]
        public virtual User User { get; set; }

        public Int32 State { get; set; }

        public Guid TenantId { get; set; }
        
        [Timestamp]
        public byte[] RowVersion { get; set; }

        public Guid SSID { get; set; }
        public Int32 Type { get; set; }
        
        public Int32 LanguageId { get; set; }
    }

    /// <summary>
    /// Like TeamspaceAndgroupModel and GroupDetailsModel below, it has no table attribute and no
    /// property EF would take as a key, so it fits only as a flat shape for query results.
    /// </summary>
    public class UserTeamspaces
    {
        public Guid TeamspaceId { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
    }

    public class TeamspaceAndgroupModel
    {
        public string GroupName { get; set; }
        public string TeamspaceName { get; set; }
        public Guid GroupId { get; set; }
        public Guid TeamSpaceId { get; set; }
    }

    public class GroupDetailsModel
    {
        public Guid UserGroupId { get; set; }
        public Guid GroupId { get; set; }
        public string GroupName { get; set; }
    }
}
