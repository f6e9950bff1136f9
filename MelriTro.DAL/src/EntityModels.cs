/*
 * Declares the persisted user record plus a set of table- and view-backed shapes for user
 * listings, task assignments, process lifecycles, forms, performer rules and name templates, all
 * read by Entity Framework through data annotations. Table attributes bind classes to named tables
 * or views, Key attributes or Id-named properties give each mapped class its identity, and
 * StringLength and Required turn into column limits and validation rules. The user entity fans out
 * through many navigation collections, most hidden from Newtonsoft JSON output. Classes without a
 * Table attribute carry no table binding of their own.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MelriTro.DAL.Entities;

namespace MelriTro.DAL
{
    #region POCO Models

    /// <summary>
    /// Bound to the User table; besides the members below, its columns also include whatever
    /// BaseModel declares.
    /// </summary>
    [Table("User")]
    public class User : BaseModel
    {
        /// <summary>
        /// UserId is the primary key, and the non-nullable TenantId below means every user row
        /// belongs to exactly one tenant.
        /// </summary>
        [Key]
        public Guid UserId { get; set; }
        [StringLength(150)]
        public string FirstName { get; set; }
        [StringLength(150)]
        public string LastName { get; set; }
        /// <summary>
        /// Required makes DisplayName, UserName and Email non-null columns, and StringLength caps
        /// each one, so a 301-character DisplayName fails EF validation or the database length
        /// check.
        /// </summary>
        [StringLength(300), Required]
        public string DisplayName { get; set; }
        [StringLength(256), Required]
        public string UserName { get; set; }
        [StringLength(500), Required]
        public string Email { get; set; }
        [StringLength(256)]
        public string Department { get; set; }
        [StringLength(256)]
        public string Designation { get; set; }
        [StringLength(10)]
        public string Prefix { get; set; }
        [StringLength(10)]
        public string Suffix { get; set; }
        [StringLength(500)]
        public string SecondaryEmail { get; set; }
        /// <summary>
        /// Stored as a short, so State holds values from -32768 to 32767; this class gives no
        /// meaning to any of them.
        /// </summary>
        public short State { get; set; }
        /// <summary>
        /// Nullable, so a user may have no manager; under EF's naming convention ManagerId is the
        /// foreign key behind the Manager navigation further down.
        /// </summary>
        public Guid? ManagerId { get; set; }
        public Guid TenantId { get; set; }
        /// <summary>
        /// Timestamp makes RowVersion a concurrency token: EF adds its loaded value to the WHERE
        /// clause of updates and deletes, and throws a concurrency exception when another writer
        /// has changed the row in the meantime.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }
        public bool IsSystemAccount { get; set; }
        /// <summary>
        /// A byte, so proficiency is limited to 0 through 255.
        /// </summary>
        public byte DeveloperProficiency { get; set; }
        /// <summary>
        /// These navigations point back at User itself, so a user can name another user, or itself,
        /// as its last modifier or creator; virtual lets EF proxies lazy-load them when proxy
        /// creation is on.
        /// </summary>
        public virtual User ModifiedByUser { get; set; }
        public virtual User CreatedByUser { get; set; }
        public virtual Tenant Tenant { get; set; }
        public virtual ICollection<ApplicationDefaults> ApplicationDefaults { get; set; }
        public virtual ICollection<TeamSpace> TeamSpace { get; set; }
        public virtual User Manager { get; set; }
        public virtual ICollection<User> Users { get; set; }
        /// <summary>
        /// Two collections of the same type each need their own foreign key on
        /// SapServerConfiguration, since EF cannot bind two inverse navigations to one
        /// relationship.
        /// </summary>
        public virtual ICollection<SapServerConfiguration> SapServerConfiguration1 { get; set; }
        public virtual ICollection<SapServerConfiguration> SapServerConfiguration { get; set; }
        public virtual ICollection<Group> Groups { get; set; }
        public virtual ICollection<Policy> Policies { get; set; }
        /// <summary>
        /// OwnedLicenses and AssignedLicenses are likewise two separate relationships from License
        /// back to User, so one license can list one user as owner and another as assignee.
        /// </summary>
        public virtual ICollection<License> OwnedLicenses { get; set; }
        public virtual ICollection<License> AssignedLicenses { get; set; }
        /// <summary>
        /// JsonIgnore makes Newtonsoft skip these reverse collections when writing and reading
        /// JSON, so a serialized user never carries the libraries, files, groups, policies or users
        /// that point at it. The collections above without the attribute are still written whenever
        /// they are loaded.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<FrLibrary> FrlibraryCreatedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FrLibrary> FrlibraryModifiedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_ScriptFiles> ScriptFileInfoCreatedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_ScriptFiles> ScriptFileInfoModifiedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_ScriptFiles> ScriptFileInfoReviewedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_ComposerPkg> SolutionFileCreatedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_ComposerPkg> SolutionFileModifiedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_DataTemplates> DataTemplateCreatedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_DataTemplates> DataTemplateModifiedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_DataFiles> DataFileCreatedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_DataFiles> DataFileLockedby { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_DataFiles> DataFileModifiedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<Group> GroupCreatedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<Group> GroupModifiedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<User> UserCreatedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<User> UserModifiedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<Policy> PolicyCreatedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<Policy> PolicyModifiedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_SupportingDocuments> SupportingDocumentCreatedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_SupportingDocuments> SupportingDocumentModifiedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_InputFiles> InputFileCreatedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_InputFiles> InputFileModifiedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_DataDictionary> DataDictionaryCreatedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<FR_FileInfo_DataDictionary> DataDictionaryModifiedBy { get; set; }
        [JsonIgnore]
        public virtual ICollection<ProcDef> ProcDefCreatedBy { get; set; }
        /// <summary>
        /// These three collections are not virtual, so EF proxies cannot lazy-load them; they stay
        /// null unless loaded eagerly or assigned. Their internal setters limit assignment to code
        /// in this assembly, and with no JsonIgnore they are serialized whenever they are filled.
        /// </summary>
        public ICollection<SapCreds> SapCreds { get; internal set; }
        public ICollection<SapCreds> SapCreds_CreatedBy { get; internal set; }
        public ICollection<SapCreds> SapCreds_ModifiedBy { get; internal set; }
        [JsonIgnore]
        public virtual ICollection<ActivationCode> ActivationCodes { get; set; }
        /// <summary>
        /// The two delegation collections are the two directions of OutOfOfficeDelegation, each
        /// bound to a different user key on that type, and both are left out of JSON.
        /// </summary>
        [JsonIgnore]
        public virtual ICollection<OutOfOfficeDelegation> DelegationToUser { get; set; }
        [JsonIgnore]
        public virtual ICollection<OutOfOfficeDelegation> DelegationFromUser { get; set; }
    }

    /// <summary>
    /// Has no Table or Key attribute, so it carries no table binding of its own.
    /// </summary>
    public class UsersForRole
    {
        public Guid UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// The explicit backing field behaves like an auto-property; SSID is null until a value is
        /// assigned.
        /// </summary>
        private Guid? ssId;
        public Guid? SSID
        {
            get { return ssId; }
            set { ssId = value; }
        }
    }

    /// <summary>
    /// Repeats User's scalar columns without the audit fields, row version or navigations. Int16 is
    /// the same type as User.State's short, so values copy across unchanged.
    /// </summary>
    public class UsersForRoleDef
    {
        public Guid UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Department { get; set; }
        public string Designation { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string SecondaryEmail { get; set; }
        public Int16 State { get; set; }
        public Guid? ManagerId { get; set; }
        public Guid TenantId { get; set; }
    }

    /// <summary>
    /// Unlike the other user projections, this one carries audit fields and an explicit key.
    /// </summary>
    public class UsersForPermission
    {
        public Guid UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string Department { get; set; }
        public string Designation { get; set; }
        public Guid? ManagerId { get; set; }
        public Guid TenantId { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid? ModifiedBy { get; set; }
        /// <summary>
        /// Key sits on UserName rather than UserId, so EF identifies these rows by user name. In a
        /// tracked query, two rows with the same UserName resolve to a single instance.
        /// </summary>
        [Key]
        public string UserName { get; set; }
        public DateTime ModifiedDate { get; set; }
        public Int16 State { get; set; }
        public Guid? CreatedBy { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string SecondaryEmail { get; set; }
    }

    /// <summary>
    /// The counts are nullable, so a missing count stays null instead of reading as zero.
    /// </summary>
    public class LicensesAppsSummary
    {
        public Guid UserId { get; set; }
        public int? LicensesCount { get; set; }
        public int? AppsCount { get; set; }
    }

    /// <summary>
    /// Bound to the UserProfile table and keyed by its own UserProfileId rather than by UserId.
    /// </summary>
    [Table("UserProfile")]
    public class UserProfile
    {
        [Key]
        public Guid UserProfileId { get; set; }
        /// <summary>
        /// A plain Guid with no navigation property, so the profile links to a user by value only
        /// and EF loads no User object through it.
        /// </summary>
        public Guid UserId { get; set; }
        /// <summary>
        /// Every preference is nullable, so null means the profile has no value for that setting.
        /// </summary>
        public Guid? DefaultTeamspaceId { get; set; }
        public int? LocaleId { get; set; }
        public int? TimezoneId { get; set; }
        public int? PreferredDateFormat { get; set; }
        public int? PreferredTimeFormat { get; set; }
        public int? LanguageId { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public Guid TenantId { get; set; }
    }

    /// <summary>
    /// AssignId is the key, so each row is one assignment even when several rows share the same
    /// solution, library and actor.
    /// </summary>
    [Table("[AppSolutionsLibraryTask]")]
    public class AppSolutionsLibraryTask
    {
        public string SolutionName { get; set; }
        public Guid LibraryId { get; set; }
        public Guid SolutionId { get; set; }
        [Key]
        public Guid AssignId { get; set; }
        public string LibraryName { get; set; }
        public Guid TeamspaceId { get; set; }
        public Guid TenantId { get; set; }
        public Guid ActorUserId { get; set; }
        /// <summary>
        /// The lowercase name maps to a column called isFavorite by convention, since no Column
        /// attribute renames it.
        /// </summary>
        public bool isFavorite { get; set; }
    }

    /// <summary>
    /// Holds three separate integer counts, OverDue, Normal and CloseToDue, for one actor in one
    /// teamspace; it has no key or table binding.
    /// </summary>
    public class TasksForOperations
    {
        public Guid ActorId { get; set; }
        public string Actor { get; set; }
        public string TeamspaceName { get; set; }
        public Guid TeamspaceId { get; set; }
        public int OverDue { get; set; }
        public int Normal { get; set; }
        public int CloseToDue { get; set; }
    }


    [Table("AssignmentViewLifeCycle")]
    public class AssignmentViewLifeCycle
    {
        /// <summary>
        /// DatabaseGenerated None means the database assigns no ID. The caller must set it before
        /// insert, or every unset row is stored with Guid.Empty and a second such insert collides.
        /// By EF's Id naming convention, ID is also the key.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid ID { get; set; }
        [Required, StringLength(512)]
        public string Name { get; set; }
        public int InternalTag { get; set; }
        /// <summary>
        /// Both dates are nullable, so an assignment that has not yet been assigned or completed
        /// can have null here.
        /// </summary>
        public DateTime? AssignedDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        public bool ProcessedAssignment { get; set; }
        public Guid ProcDefID { get; set; }
        public Guid ProcessId { get; set; }
        /// <summary>
        /// ProcessTime is nullable here, while ASSIGNMENT_LifeCycle below stores it as a
        /// non-nullable int.
        /// </summary>
        public int? ProcessTime { get; set; }
        public string Actor { get; set; }
        public Guid? ActorUserId { get; set; }
        public Guid SolutionId { get; set; }
    }


    /// <summary>
    /// Has no key or table binding; ProcessCreationDate is non-nullable, so an unset value reads as
    /// DateTime.MinValue.
    /// </summary>
    public class BulkReassignmentProcess
    {
        public Guid ProcessId { get; set; }
        public Guid UserId { get; set; }
        public string ProcessName { get; set; }
        public DateTime ProcessCreationDate { get; set; }
        public string SwimLane { get; set; }
    }

    /// <summary>
    /// With no Key attribute, Id becomes the key by EF's naming convention.
    /// </summary>
    [Table("AssignmentView")]
    public class AssignmentView
    {

        public Guid Id { get; set; }
        public string Assignee { get; set; }
        public string AssigneeUserName { get; set; }
        public string ActivityName { get; set; }
        /// <summary>
        /// AssignedDate is required while review, due and completion dates are nullable, so only
        /// the assignment time must always be present.
        /// </summary>
        public DateTime AssignedDate { get; set; }
        public DateTime? ReviewDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? CompletedDate { get; set; }
        public int status { get; set; }
        public string Comments { get; set; }
        public Guid ProcessId { get; set; }
        public byte AssignmentType { get; set; }
        public string Performer { get; set; }
        public int AssignmentTag { get; set; }
        public Guid TeamspaceId { get; set; }
        public Guid TenantId { get; set; }
        public int AllowAction { get; set; }
        public DateTime? TaskReleaseDate { get; set; }
        public int LoopOwner { get; set; }
        public string PerformerDefName { get; set; }
        public bool AutoApproved { get; set; }
        public string ProcessName { get; set; }
        public Guid UserId { get; set; }
        public string PluginName { get; set; }
        public int LoopIteration { get; set; }
    }

    /// <summary>
    /// The class name differs from the ExcelQueryDetails source it is bound to. Its key is
    /// DataFileLibraryId, so EF treats each data-file library as one row.
    /// </summary>
    [Table("ExcelQueryDetails")]
    public class ExcelSolutionDetails
    {
        public string DataFileLibraryName { get; set; }
        public Guid SolutionId { get; set; }
        public string SolutionName { get; set; }
        [Key]
        public Guid DataFileLibraryId { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
    }

    [Table("WF_Form")]
    public class Form
    {
        /// <summary>
        /// ID is the key by naming convention.
        /// </summary>
        public Guid ID { get; set; }
        [StringLength(100)]
        public string ListGUID { get; set; }
        public int ItemId { get; set; }
        public string FormData { get; set; }
        /// <summary>
        /// TimeStamp is a nullable TimeSpan with no Timestamp attribute, so EF takes no part in
        /// concurrency checks through it.
        /// </summary>
        public TimeSpan? TimeStamp { get; set; }
        public Guid? ProcessId { get; set; }
        public Guid? ProcessDefId { get; set; }
        [StringLength(100)]
        public string ProcDefName { get; set; }
        [StringLength(225)]
        public string WebID { get; set; }
    }

    [Table("WF_PerformerDef")]
    public class PerformerDef
    {
        /// <summary>
        /// The key is supplied by the application, as DatabaseGenerated None disables database
        /// generation.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid ID { get; set; }
        public Guid ProcDefID { get; set; }
        [StringLength(256), Required]
        public string Name { get; set; }
        [StringLength(256)]
        public string Description { get; set; }
        /// <summary>
        /// Type and Team are single bytes, 0 to 255 each.
        /// </summary>
        public byte Type { get; set; }
        public byte Team { get; set; }
        /// <summary>
        /// RoleID, UserID and TaskID are stored as strings of up to 50 characters, not as Guids, so
        /// comparing them with the Guid keys elsewhere needs a conversion.
        /// </summary>
        [StringLength(50)]
        public string RoleID { get; set; }
        [StringLength(50)]
        public string UserID { get; set; }
        [StringLength(50)]
        public string TaskID { get; set; }
        public bool SelfIncluded { get; set; }
        [StringLength(256)]
        public string RoleResolution { get; set; }
        public string RoleResolutionArguments { get; set; }
        public string Options { get; set; }

        /// <summary>
        /// LockingType goes together with LockDuration and its unit text of up to 10 characters;
        /// both duration fields can be null.
        /// </summary>
        public byte LockingType { get; set; }
        public int? LockDuration { get; set; }
        [StringLength(10)]
        public string LockDurationUnit { get; set; }

        /// <summary>
        /// Virtual, so EF proxies can lazy-load the owning process definition when proxy creation
        /// is on.
        /// </summary>
        public virtual ProcDef WfProcDef { get; set; }
    }

    /// <summary>
    /// Bound to FormSolutionsWithCreatePermission, with ID as its key by naming convention.
    /// </summary>
    [Table("FormSolutionsWithCreatePermission")]
    public class ProcDefWithPermissionView
    {
        public string FileName { get; set; }
        public Guid UserId { get; set; }
        public Guid ScriptSolutionId { get; set; }
        /// <summary>
        /// Favorite is a string and Favoritesuser a nullable Guid, so this row can carry both a
        /// favorite marker and the user it belongs to.
        /// </summary>
        public string Favorite { get; set; }
        public DateTime? CreationDate { get; set; }
        public string DefaultViewName { get; set; }
        public string Description { get; set; }
        public bool HasZenteVexPreProcessView { get; set; }
        public Guid ID { get; set; }
        public string Name { get; set; }
        public Guid SolutionId { get; set; }
        public Guid? LibraryId { get; set; }
        public Guid TenantId { get; set; }
        public Guid Context { get; set; }
        public bool IsExcelWorkflow { get; set; }
        /// <summary>
        /// SystemWorkflow is nullable here but non-nullable in ProcessView and UserTaskDetails, so
        /// copying across needs a default for null.
        /// </summary>
        public bool? SystemWorkflow { get; set; }
        public byte Status { get; set; }
        public Guid? Favoritesuser { get; set; }
    }

    [Table("ProcessLifeCycle")]
    public class ProcessLifeCycle
    {
        /// <summary>
        /// The ID must be supplied before insert, since DatabaseGenerated None turns off database
        /// generation.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        public Guid ID { get; set; }
        public Guid DefId { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
        [StringLength(512)]
        public string ProcessName { get; set; }
        public Guid ProcessId { get; set; }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// CompletionDate is non-nullable, so an unset value reads as DateTime.MinValue, not null.
        /// </summary>
        public DateTime CompletionDate { get; set; }
        public Guid SolutionId { get; set; }
        public Guid DataFileId { get; set; }
        public Guid LibraryId { get; set; }
        public double ProcessTime { get; set; }
        public string Route { get; set; }
        public int RouteWeightage { get; set; }
        public int RouteID { get; set; }
        /// <summary>
        /// Variance and StandardDeviation are doubles alongside ProcessTime; they are related as
        /// standard deviation squared equals variance, so 4.0 pairs with 2.0.
        /// </summary>
        public double Variance { get; set; }
        public double StandardDeviation { get; set; }
        /// <summary>
        /// NotMapped keeps these collections out of the database. EF never fills them, so they stay
        /// null until code assigns them.
        /// </summary>
        [NotMapped]
        public virtual ICollection<AssignmentViewLifeCycle> Assignments { get; set; }
        [NotMapped]
        public virtual ICollection<AssignmentViewLifeCycle> FurtureAssignments { get; set; }
    }

    [Table("ASSIGNMENT_LifeCycle")]
    public class ASSIGNMENT_LifeCycle
    {
        /// <summary>
        /// The ID must be assigned by code, as in the other lifecycle classes.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        public Guid ID { get; set; }
        public int InternalTag { get; set; }
        public Guid AssignmentId { get; set; }
        public string AssignmentName { get; set; }
        public Guid ProcessId { get; set; }
        public DateTime AssignedDate { get; set; }
        /// <summary>
        /// Both dates are non-nullable here, unlike AssignmentViewLifeCycle, so every row carries a
        /// completion time or DateTime.MinValue.
        /// </summary>
        public DateTime CompletedDate { get; set; }
        public string Actor { get; set; }
        public int BlockID { get; set; }
        public Guid SolutionId { get; set; }
        public Guid ActorUserId { get; set; }
        public int ProcessTime { get; set; }
    }

    [Table("SVNameGen")]
    public class SVNameGen
    {
        /// <summary>
        /// Identity makes the database assign the long ID on insert, and EF writes it back to the
        /// object after SaveChanges.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long ID { get; set; }
        /// <summary>
        /// Name, Template and SeedValue are each capped at 256 characters.
        /// </summary>
        [StringLength(256)]
        public string Name { get; set; }
        [StringLength(256)]
        public string Template { get; set; }
        [StringLength(256)]
        public string SeedValue { get; set; }
        public System.Data.SqlTypes.SqlBinary TStamp { get; set; }
        /// <summary>
        /// Solution, teamspace and tenant are all nullable, so a row can be scoped to any of them
        /// or to none.
        /// </summary>
        public Guid? SolutionId { get; set; }
        public Guid? TeamSpaceId { get; set; }
        public Guid? TenantID { get; set; }
        public int Type { get; set; }
    }

    /// <summary>
    /// Has no key or table binding. Assignees is null until assigned, and MultiUser is a separate
    /// flag stored apart from the list.
    /// </summary>
    public class SwimlaneList
    {
        public string Name { get; set; }
        public byte Type { get; set; }
        public List<WFPerformerProjection> Assignees { get; set; }
        public bool MultiUser { get; set; }
    }


    [Table("ProcessView")]
    public class ProcessView
    {
        /// <summary>
        /// Id is the key by EF naming convention.
        /// </summary>
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime? CompletionDate { get; set; }
        public byte Type { get; set; }
        public string TaskItemTitle { get; set; }
        public string Comments { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// ParentProcessId is a non-nullable Guid while ParentAssignmentId is nullable, so a
        /// missing parent process shows up as Guid.Empty rather than null.
        /// </summary>
        public Guid ParentProcessId { get; set; }
        public Guid TeamspaceId { get; set; }
        public Guid TenantId { get; set; }
        public string DefName { get; set; }
        /// <summary>
        /// IsForced is a string, not a bool, so it is read as text.
        /// </summary>
        public string IsForced { get; set; }
        public DateTime? DueDate { get; set; }
        public Guid FileId { get; set; }
        public Guid StoreId { get; set; }
        public Guid LibraryId { get; set; }
        public string DocOrForm { get; set; }
        public string Originator { get; set; }
        public bool SystemWorkflow { get; set; }
        public Guid? ParentAssignmentId { get; set; }
    }


    /// <summary>
    /// Bound to UserTaskDetails, with Id as its key by naming convention.
    /// </summary>
    [Table("UserTaskDetails")]
    public class UserTaskDetails
    {
        public int AllowAction { get; set; }
        public bool AllowTeamAddition { get; set; }
        public bool AllowReassignment { get; set; }
        public bool AllowReplacement { get; set; }
        public string AssignedTo { get; set; }
        public byte CommentRequirement { get; set; }
        public string Comments { get; set; }
        public DateTime? CreatedDate { get; set; }
        public string Description { get; set; }
        public Guid? FileId { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Id, UniqueId, AssignmentId and ProcessId are four separate Guids. Only Id identifies the
        /// row to EF, so tracked rows that share an Id are merged.
        /// </summary>
        public Guid Id { get; set; }
        public Guid ListId { get; set; }
        public bool RequireReview { get; set; }
        public DateTime? ReviewDate { get; set; }
        public int StatusType { get; set; }
        public string Title { get; set; }
        public Guid UniqueId { get; set; }
        public string WorkflowLink { get; set; }
        public Guid UserId { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
        public Guid AssignmentId { get; set; }
        public Guid ProcessId { get; set; }
        public string ScriptName { get; set; }
        public string DefName { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? AssignedDate { get; set; }
        public bool SystemWorkflow { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// AssignmentType and ProcessDataItemType are bytes, 0 to 255 each.
        /// </summary>
        public byte AssignmentType { get; set; }
        public byte ProcessDataItemType { get; set; }
        public Guid SolutionLibraryId { get; set; }
        public Guid ComposerPkgId { get; set; }
        public bool HasExternalFile { get; set; }
        public string DefaultViewName { get; set; }
        public Guid ProcDefId { get; set; }
        public string FormView { get; set; }
        /// <summary>
        /// InternalTag is a plain int, while TaskReleaseDate is nullable and is null when the row
        /// has no release time.
        /// </summary>
        public int InternalTag { get; set; }
        public DateTime? TaskReleaseDate { get; set; }
    }

    #endregion
}
