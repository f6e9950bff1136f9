/*
 * Defines the Entity Framework 6 context for the FinxDB SQL Server database. It exposes one DbSet
 * per table or view, and in OnModelCreating it sets the keys, relationships, join tables, column
 * types and concurrency tokens that EF cannot infer from the entity classes alone. Unity builds it
 * through the parameterless constructor, which reads the connection string named FinxDB from
 * configuration; the other constructor wraps a connection the caller already holds. Callers typed
 * as IFinxDbContext reach change tracking and raw database access through the explicitly
 * implemented Entry and Database members. EF builds the model once per context type and caches it,
 * so every mapping here applies to all later instances and must agree with the existing schema.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using MelriTro.DAL.Entities.UG;
using Unity;
using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.IS;
using MelriTro.DAL.Entities.WF;
using System.Data.Entity.Infrastructure;
using DataModelValidation = MelriTro.DAL.DataModelValidation;
using System.Data.SqlClient;

namespace MelriTro.DAL
{
    public class FinxDbContext : DbContext, IFinxDbContext
    {
        /// <summary>
        /// Unity resolves the context through this constructor. With the "name=" form, EF6 looks
        /// only for a connection string called FinxDB in the application configuration and throws
        /// if none is found, rather than falling back to a database named by convention.
        /// </summary>
        [InjectionConstructor]
        public FinxDbContext()
            : base("name=FinxDB")
        {
        }

        /// <summary>
        /// Passing true makes the context own the connection, so disposing the context also
        /// disposes existingConnection. The caller must not use that connection after the context
        /// is gone.
        /// </summary>
        public FinxDbContext(DbConnection existingConnection) : base(existingConnection, true) {
        }

        /// <summary>
        /// Explicit interface implementation: it is reachable only through an IFinxDbContext
        /// reference and forwards to DbContext.Entry, which returns the change-tracking entry for
        /// any entity, tracked or not.
        /// </summary>
        DbEntityEntry IFinxDbContext.Entry(object entity)
        {
            return this.Entry(entity);
        }
        /// <summary>
        /// Also reachable only through the interface. It hands back the same Database object the
        /// context uses, so raw SQL and transactions issued through it share this context's
        /// connection.
        /// </summary>
        Database IFinxDbContext.Database
        {
            get { return this.Database; }
        }

        /// <summary>
        /// Each DbSet property adds its entity type to the model and is the name LINQ queries start
        /// from. The properties are virtual, so a derived class can override them.
        /// </summary>
        public virtual DbSet<Tenant> Tenant { get; set; }
        public virtual DbSet<TeamSpace> TeamSpace { get; set; }
        public virtual DbSet<User> User { get; set; }
        public virtual DbSet<Group> Group { get; set; }
        public virtual DbSet<Policy> Policy { get; set; }
        public virtual DbSet<PolicySchedule> PolicySchedules { get; set; }
        public virtual DbSet<SapServerConfiguration> SapServerConfiguration { get; set; }
        public virtual DbSet<ApplicationDefaults> ApplicationDefaults { get; set; }
        public virtual DbSet<ApplicationMaster> ApplicationMaster { get; set; }
        public virtual DbSet<ActivationCode> ActivationCodes { get; set; }
        public virtual DbSet<Product> Products { get; set; }
        public virtual DbSet<Capability> Capabilities { get; set; }
        public virtual DbSet<Order> Orders { get; set; }
        public virtual DbSet<License> Licenses { get; set; }
        public virtual DbSet<LicenseMovesLog> LicenseMovesLogs { get; set; }
        public virtual DbSet<TenantLicConfiguration> TenantLicConfigurations { get; set; }
        public virtual DbSet<OrderArchive> OrderArchives { get; set; }
        public virtual DbSet<SystemConfiguration> SystemConfigurations { get; set; }
        public virtual DbSet<OrderItem> OrderItems { get; set; }
        public virtual DbSet<ProductFamily> ProductFamilies { get; set; }
        public virtual DbSet<Foundation> Foundations { get; set; }
        public virtual DbSet<Department> Department { get; set; }
        public virtual DbSet<Title> Title { get; set; }
        public virtual DbSet<TimeZone> TimeZones { get; set; }
        public virtual DbSet<Locale> Locales { get; set; }
        public virtual DbSet<LicenseDetails> LicenseDetails { get; set; }
        public virtual DbSet<HostDetails> HostDetails { get; set; }
        public virtual DbSet<DeletedMarkedObjects> DeletedMarkedObjects { get; set; }
        public virtual DbSet<LicenseType> LicenseType { get; set; }
        public virtual DbSet<OutOfOfficeDelegation> OutOfOfficeDelegation { get; set; }
        public virtual DbSet<DataItemAccessUsers> DataItemAccessUsers { get; set; }

        //INFRA Entites
        public virtual DbSet<Databases> Databases { get; set; }

        //Zapp entities
        public virtual DbSet<ExternalWebServices> ExternalWebServices { get; set; }

        //External Integration
        public virtual DbSet<WFTypeLookup> WFTypeLookups { get; set; }

        //Real views
        public virtual DbSet<GetUserByRoleOnResource> GetUserByRoleOnResource { get; set; }
        public virtual DbSet<InfraServiceDetails> InfraServiceDetails { get; set; }
        public virtual DbSet<InfraNodeDetails> InfraNodeDetails { get; set; }
        public virtual DbSet<DataModelValidation> DataModelValidation { get; set; }

        public virtual DbSet<FR_FileBlob_SolutionFiles> FR_FileBlob_SolutionFiles { get; set; }
        public virtual DbSet<FR_FileInfo_ComposerPkg> FR_FileInfo_ComposerPkg { get; set; }
        public virtual DbSet<FrLibrary> FrLibraries { get; set; }

        //Fin Repository
        public virtual DbSet<FR_Image> FR_Image { get; set; }
        /// <summary>
        /// The property name does not follow the type name here: queries over
        /// FR_FileInfo_ReferenceSchemaInfo rows go through DataStoreSchemaColumns.
        /// </summary>
        public virtual DbSet<FR_FileInfo_ReferenceSchemaInfo> DataStoreSchemaColumns { get; set; }
        public virtual DbSet<FR_ZipFiles> FR_ZipFiles { get; set; }
        public virtual DbSet<FR_FileBlob_ScriptFiles> FR_FileBlob_ScriptFiles { get; set; }
        public virtual DbSet<FR_FileInfo_ScriptFiles> FR_FileInfo_ScriptFiles { get; set; }
        public virtual DbSet<FR_MetaInfo_ScriptFiles> FR_MetaInfo_ScriptFiles { get; set; }
        public virtual DbSet<FR_FileInfo_ReferenceData> FR_FileInfo_ReferenceData { get; set; }
        public virtual DbSet<FR_FileBlob_DataTemplates> FR_FileBlob_DataTemplates { get; set; }
        public virtual DbSet<FR_FileInfo_DataTemplates> FR_FileInfo_DataTemplates { get; set; }
        public virtual DbSet<FR_FileInfo_SupportingDocuments> FR_FileInfo_SupportingDocuments { get; set; }
        public virtual DbSet<FR_FileBlob_SupportingDocuments> FR_FileBlob_SupportingDocuments { get; set; }
        public virtual DbSet<FR_FileInfo_InputFiles> FR_FileInfo_InputFiles { get; set; }
        public virtual DbSet<FR_FileBlob_InputFiles> FR_FileBlob_InputFiles { get; set; }
        public virtual DbSet<FR_FileBlob_DataFiles> FR_FileBlob_DataFiles { get; set; }
        public virtual DbSet<FR_FileInfo_DataFiles> FR_FileInfo_DataFiles { get; set; }
        public virtual DbSet<FR_FileInfo_DataDictionary> FR_FileInfo_DataDictionary { get; set; }
        public virtual DbSet<FR_FileBlob_DataDictionary> FR_FileBlob_DataDictionary { get; set; }
        public virtual DbSet<LibraySolutionPermissionEntities> LibraySolutionPermissionEntities { get; set; }
        public virtual DbSet<FR_FileInfo_DataItemDetailsView> FR_FileInfo_DataItemDetailsViews { get; set; }

        //DataSet apis
        public virtual DbSet<FR_SolutionDataset> FR_SolutionDataset { get; set; }

        //Finx Workflow
        public virtual DbSet<ActDef> ActDef { get; set; }
        public virtual DbSet<PerformerDef> PerformerDef { get; set; }
        public virtual DbSet<ProcDef> ProcDef { get; set; }
        public virtual DbSet<ProcDefWithPermissionView> ProcDefWithPermissionView { get; set; }
        //Runtime
        public virtual DbSet<WF_Process> WFProcess { get; set; }
        public virtual DbSet<WF_Assignment> WFAssignment { get; set; }
        public virtual DbSet<WF_Performer> WFPerformer { get; set; }
        public virtual DbSet<ProcessStatus> ProcessStatus { get; set; }
        //Transition
        public virtual DbSet<TransDef> TransDef { get; set; }

        //ServerProcessDiscovery
        public virtual DbSet<ServerConfiguration> ServerConfiguration { get; set; }
        //Sap Creds
        public virtual DbSet<SapCreds> SapCreds { get; set; }
        public virtual DbSet<SapCredsView> SapCredsView { get; set; }
        public virtual DbSet<SapCredsTeamspaceView> SapCredsViewTeamspace { get; set; }
        public virtual DbSet<SapConnectionNameView> SapConnectionNameView { get; set; }

        public virtual DbSet<GroupRoleMap> GroupRoleMap { get; set; }
        public virtual DbSet<PermissionMask> PermissionMask { get; set; }
        public virtual DbSet<RoleMask> RoleMask { get; set; }

        public virtual DbSet<SchedulerJobDetails> SchedulerJobDetails { get; set; }
        public virtual DbSet<ScheduledJobsHistory> ScheduledJobsHistory { get; set; }
        //Process and Assignment Views
        public virtual DbSet<ProcessView> ProcessView { get; set; }
        public virtual DbSet<AssignmentView> AssignmentView { get; set; }

        //User Queries
        public virtual DbSet<UserPermissionMaskDetails> UserPermissionMaskDetails { get; set; }
        public virtual DbSet<GetUserRoleMaskDetails> GetUserRoleMaskDetails { get; set; }
        public virtual DbSet<UserTaskDetails> TaskQueryDetails { get; set; }
        public virtual DbSet<UserRoleDetails> RoleQueryDetails { get; set; }
        public virtual DbSet<ExcelSolutionDetails> ExcelQueryDetails { get; set; }
        public virtual DbSet<GroupRoleView> GroupRoleView { get; set; }
        //svnname
        public virtual DbSet<SVNameGen> SVNameGen { get; set; }


        //Integration Service details
        public virtual DbSet<IS_ServiceScriptsInfo> IS_ServiceScriptsInfo { get; set; }
        public virtual DbSet<IS_ServiceData> IS_ServiceData { get; set; }
        public virtual DbSet<IS_JobDetail> IS_JobDetails { get; set; }


        /// <summary>
        /// User Management
        /// </summary>
        public virtual DbSet<UserProfile> UserProfile { get; set; }

        //App Template
        public virtual DbSet<AppTemplate> AppTemplate { get; set; }

        //Form file
        public virtual DbSet<FR_FileBlob_FormsFile> FR_FileBlob_FormsFile { get; set; }
        public virtual DbSet<WF_ProcessDetailsView> WF_ProcessDetailsView { get; set; }
        public virtual DbSet<AssignmentViewLifeCycle> AssignmentViewLifeCycle { get; set; }
        public virtual DbSet<WF_ProcessDetailsView_DataItemPermission> WF_ProcessDetailsView_DataItemPermission { get; set; }
        public virtual DbSet<WF_ProcessDetailsView_withoutPermission> WF_ProcessDetailsView_withoutPermission { get; set; }
        /// <summary>
        /// Namespace-qualified so these resolve to the WF types whatever else the using directives
        /// bring in.
        /// </summary>
        public virtual DbSet<Entities.WF.Draft> Draft { get; set; }
        public virtual DbSet<Entities.WF.DraftView> DraftView { get; set; }
        

        public virtual DbSet<IdentityConfiguration> IdentityConfiguration { get; set; }
        public virtual DbSet<SigningKeys> SigningKeys { get; set; }
        public virtual DbSet<Identifiers> Identifiers { get; set; }
        public virtual DbSet<AppSolutionsLibraryProcesseswithPermission> AppSolutionsWithProcessCount { get; set; }
        public virtual DbSet<AppSolutionsLibraryTask> AppSolutionsLibraryTask { get; set; }
        public virtual DbSet<LibrariesWithSolutionCount> LibrariesWithSolutionCount { get; set; }
        public virtual DbSet<Favorites> Favorites { get; set; }
        /// <summary>
        /// Both sets map DAO types from the UG namespace; callers query them as TransactionRoi and
        /// QueryRoi.
        /// </summary>
        public virtual DbSet<Entities.UG.TransactionLogDAO> TransactionRoi { get; set; }
        public virtual DbSet<Entities.UG.QueryLogDAO> QueryRoi { get; set; }
        public virtual DbSet<UsersFavorites> UserFavoritesView { get; set; }
        public virtual DbSet<ProcessLifeCycle> ProcessLifeCycle { get; set; }
        public virtual DbSet<ASSIGNMENT_LifeCycle> ASSIGNMENT_LifeCycle { get; set; }




        /// <summary>
        /// No convention is removed, so EF6 defaults still apply. One of them turns cascade delete
        /// on for every required relationship unless a mapping here turns it off. Each call below
        /// adds to or overrides what the conventions inferred for one relationship or property.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            var providerServices = System.Data.Entity.SqlServer.SqlProviderServices.Instance;
            // A Tenant's Groups each require a Tenant through TenantId. With cascade off, deleting
            // a Tenant that still has Group rows fails at the database foreign key instead of
            // removing the groups.
            modelBuilder.Entity<Tenant>().HasMany(e => e.Groups).WithRequired(e => e.Tenant).HasForeignKey(e => e.TenantId).WillCascadeOnDelete(false);
            // A TeamSpace must have a creating User, stored in its CreatedBy column. The User side
            // sees these through its TeamSpace collection.
            modelBuilder.Entity<User>().HasMany(e => e.TeamSpace).WithRequired(e => e.User).HasForeignKey(e => e.CreatedBy).WillCascadeOnDelete(false);
            // Self-reference: ManagerId is nullable, and a User's Users collection holds the users
            // whose ManagerId points at them. On deleting a manager, EF nulls ManagerId only on
            // reports it is tracking; untracked reports still referencing the row make the delete
            // fail.
            modelBuilder.Entity<User>().HasMany(u => u.Users).WithOptional(u => u.Manager).HasForeignKey(m => m.ManagerId).WillCascadeOnDelete(false);
            // No HasForeignKey is given, so the foreign key column is chosen by convention from
            // the Tenant navigation, for example a TenantId property if the entity declares one.
            modelBuilder.Entity<Tenant>().HasMany(e => e.SapServerConfiguration).WithRequired(e => e.Tenant).WillCascadeOnDelete(false);
            modelBuilder.Entity<Tenant>().HasMany(e => e.SapCreds).WithRequired(e => e.Tenant).WillCascadeOnDelete(false);
            modelBuilder.Entity<Tenant>().HasMany(e => e.ActivationCodes).WithRequired(e => e.Tenant).WillCascadeOnDelete(false);
            // User has two collections over the same entity, one for creator and one for modifier.
            // Each relationship names its own key property, so EF cannot pair CreatedBy with the
            // wrong collection.
            modelBuilder.Entity<User>().HasMany(e => e.SapServerConfiguration).WithRequired(e => e.CreatedByUser).HasForeignKey(e => e.CreatedBy).WillCascadeOnDelete(false);
            modelBuilder.Entity<User>().HasMany(e => e.SapServerConfiguration1).WithRequired(e => e.ModifiedByUser).HasForeignKey(e => e.ModifiedBy).WillCascadeOnDelete(false);
            // SapCreds has three required links to User (UserId, CreatedBy, ModifiedBy). Cascade
            // is off on all three. If EF generated the schema with cascading on, SQL Server would
            // reject the table for having multiple cascade paths.
            modelBuilder.Entity<User>().HasMany(e => e.SapCreds).WithRequired(e => e.User).HasForeignKey(e => e.UserId).WillCascadeOnDelete(false);
            modelBuilder.Entity<User>().HasMany(e => e.SapCreds_CreatedBy).WithRequired(e => e.CreatedbyUser).HasForeignKey(e => e.CreatedBy).WillCascadeOnDelete(false);
            modelBuilder.Entity<User>().HasMany(e => e.SapCreds_ModifiedBy).WithRequired(e => e.ModifiedByUser).HasForeignKey(e => e.ModifiedBy).WillCascadeOnDelete(false);
            // The many-to-many between users and groups has no entity class; EF keeps it in the
            // UserGroup table. The left key is the User side (UserId) and the right key the Group
            // side (GroupId).
            modelBuilder.Entity<User>().HasMany(u => u.Groups).WithMany(g => g.Users).Map(ug =>
            {
                ug.MapLeftKey("UserId");
                ug.MapRightKey("GroupId");
                ug.ToTable("UserGroup");
            });

            // One-to-one: a ServiceScriptsInfo cannot exist without its ServiceData, while
            // ServiceData may have none. In EF6 the dependent ServiceScriptsInfo shares its
            // primary key with ServiceData, and that key is the foreign key.
            modelBuilder.Entity<IS_ServiceData>()
                            .HasOptional(s => s.ServiceScriptsInfo)
                                .WithRequired(ad => ad.ServiceData);

            #region FIN Repository start

            // Optional self-reference: a Product may point at another Product through
            // AddOnParentId. WithMany() with no argument means the parent keeps no collection of
            // its add-ons.
            modelBuilder.Entity<Product>().HasOptional(e => e.AddOnParent).WithMany()
                .HasForeignKey(m => m.AddOnParentId);

            // Required with no inverse collection on Tenant. Cascade is left to the convention,
            // which turns it on for required relationships, so deleting a Tenant also deletes its
            // tracked License entities.
            modelBuilder.Entity<License>().HasRequired(e => e.Tenant).WithMany().HasForeignKey(e => e.TenantId);

            // Every Order needs a fulfillment contact, stored in its UserId column. User has no
            // navigation back to orders.
            modelBuilder.Entity<Order>().HasRequired(e => e.FulfillmentContact).WithMany().HasForeignKey(e => e.UserId);

            // An owner and a product family are required, but the assigned User is optional: a
            // null UserId leaves a license with no User while it still has an owner.
            modelBuilder.Entity<License>().HasRequired(e => e.LicenseOwner).WithMany(e => e.OwnedLicenses).HasForeignKey(e => e.LicenseOwnerId);
            modelBuilder.Entity<License>().HasRequired(e => e.ProductFamily).WithMany(e => e.Licenses).HasForeignKey(e => e.ProductFamilyId);
            modelBuilder.Entity<License>().HasOptional(e => e.User).WithMany(e => e.AssignedLicenses).HasForeignKey(e => e.UserId);



            // The composite key is (ScriptId, Version), so one script id can hold many versions
            // and each pair is unique. The foreign keys and join-table keys that point here list
            // their columns in this same order.
            modelBuilder.Entity<FR_FileInfo_ScriptFiles>()
            .HasKey(e => new
            {
                e.ScriptId,
                e.Version
            });

            // Each ScriptFiles child carries both parts of its parent's key. EF matches the
            // anonymous type's properties to the principal key by position, so ScriptId must come
            // before Version; with cascade off, a script version that still has children cannot be
            // deleted.
            modelBuilder.Entity<FR_FileInfo_ScriptFiles>()
                 .HasMany(e => e.ScriptFiles)
                 .WithRequired(e => e.FR_FileInfo_ScriptFiles)
                 .HasForeignKey(e => new
                 {

                     ScriptId = e.ScriptId,
                     Version = e.Version
                 })
                 .WillCascadeOnDelete(false);

            // Optional composite reference: a script may name a data template by DataTemplateID
            // and DataTemplateVersion. The two properties must follow the order of the
            // DataTemplates key, since EF pairs them by position.
            modelBuilder.Entity<FR_FileInfo_DataTemplates>()
                .HasMany(e => e.FR_FileInfo_ScriptFiles)
                .WithOptional(e => e.DataTemplate)
                .HasForeignKey(e => new
                {
                    DataTemplateID = e.DataTemplateID,
                    DataTemplateVersion = e.DataTemplateVersion
                });

            // Libraries must record both a creating and a modifying user. Because these are
            // required, convention leaves cascade delete on for them.
            modelBuilder.Entity<FrLibrary>()
                .HasRequired(e => e.CreatedByUser)
                .WithMany(g => g.FrlibraryCreatedBy)
                .HasForeignKey(s => s.CreatedBy);

            modelBuilder.Entity<FrLibrary>()
                .HasRequired(e => e.ModifiedByUser)
                .WithMany(g => g.FrlibraryModifiedBy)
                .HasForeignKey(s => s.ModifiedBy);

            // Composer packages follow the same required creator/modifier pattern as libraries,
            // with their own inverse collections on the user side.
            modelBuilder.Entity<FR_FileInfo_ComposerPkg>()
                .HasRequired(e => e.CreatedByUser)
                .WithMany(g => g.SolutionFileCreatedBy)
                .HasForeignKey(s => s.CreatedBy);

            modelBuilder.Entity<FR_FileInfo_ComposerPkg>()
                .HasRequired(e => e.ModifiedByUser)
                .WithMany(g => g.SolutionFileModifiedBy)
                .HasForeignKey(s => s.ModifiedBy);

            // For script file info the creator, modifier and reviewer are all optional, so rows
            // can be saved with any of CreatedBy, ModifiedBy or ReviewerId null.
            modelBuilder.Entity<FR_FileInfo_ScriptFiles>()
            .HasOptional(e => e.CreatedByUser)
                .WithMany(g => g.ScriptFileInfoCreatedBy)
                .HasForeignKey(s => s.CreatedBy);

            modelBuilder.Entity<FR_FileInfo_ScriptFiles>()
            .HasOptional(e => e.ModifiedByUser)
                .WithMany(g => g.ScriptFileInfoModifiedBy)
                .HasForeignKey(s => s.ModifiedBy);

            modelBuilder.Entity<FR_FileInfo_ScriptFiles>()
             .HasOptional(e => e.ReviewedByUser)
                 .WithMany(g => g.ScriptFileInfoReviewedBy)
                 .HasForeignKey(s => s.ReviewerId);

            // Data templates carry optional audit users, each paired with its own inverse
            // collection so EF keeps the two links apart.
            modelBuilder.Entity<FR_FileInfo_DataTemplates>()
                .HasOptional(e => e.CreatedByUser)
                .WithMany(g => g.DataTemplateCreatedBy)
                .HasForeignKey(s => s.CreatedBy);

            modelBuilder.Entity<FR_FileInfo_DataTemplates>()
               .HasOptional(e => e.ModifiedByUser)
               .WithMany(g => g.DataTemplateModifiedBy)
               .HasForeignKey(s => s.ModifiedBy);

            // Data files carry optional creator, modifier and LockedBy links; a null LockedBy
            // leaves the file with no locking user.
            modelBuilder.Entity<FR_FileInfo_DataFiles>()
             .HasOptional(e => e.CreatedByUser)
             .WithMany(g => g.DataFileCreatedBy)
             .HasForeignKey(s => s.CreatedBy);

            modelBuilder.Entity<FR_FileInfo_DataFiles>()
            .HasOptional(e => e.ModifiedByUser)
                .WithMany(g => g.DataFileModifiedBy)
                .HasForeignKey(s => s.ModifiedBy);

            modelBuilder.Entity<FR_FileInfo_DataFiles>()
            .HasOptional(e => e.LockedByUser)
                .WithMany(g => g.DataFileLockedby)
                .HasForeignKey(s => s.LockedBy);

            // Group audit links are optional, so a Group may be saved without CreatedBy or
            // ModifiedBy.
            modelBuilder.Entity<Group>()
            .HasOptional(e => e.CreatedByUser)
                .WithMany(g => g.GroupCreatedBy)
                .HasForeignKey(s => s.CreatedBy);

            modelBuilder.Entity<Group>()
            .HasOptional(e => e.ModifiedByUser)
                .WithMany(g => g.GroupModifiedBy)
                .HasForeignKey(s => s.ModifiedBy);

            // Policy audit links are optional, but every Policy needs a TimeZone through
            // TimeZoneId.
            modelBuilder.Entity<Policy>()
                .HasOptional(p => p.CreatedByUser)
                .WithMany(u => u.PolicyCreatedBy)
                .HasForeignKey(u => u.CreatedBy);

            modelBuilder.Entity<Policy>()
                .HasOptional(p => p.ModifiedByUser)
                .WithMany(u => u.PolicyModifiedBy)
                .HasForeignKey(u => u.ModifiedBy);

            modelBuilder.Entity<Policy>()
                .HasRequired(p => p.TimeZone)
                .WithMany(tz => tz.Policies)
                .HasForeignKey(t => t.TimeZoneId);


            // Policies link to users and to groups through two separate join tables, UG_PolicyUser
            // and UG_PolicyGroup. Each uses PolicyId as its left key.
            modelBuilder.Entity<Policy>()
                .HasMany(p => p.Users)
                .WithMany(u => u.Policies)
                .Map(ug =>
                {
                    ug.MapLeftKey("PolicyId");
                    ug.MapRightKey("UserId");
                    ug.ToTable("UG_PolicyUser");
                });

            modelBuilder.Entity<Policy>()
               .HasMany(p => p.Groups)
               .WithMany(g => g.Policies)
               .Map(ug =>
               {
                   ug.MapLeftKey("PolicyId");
                   ug.MapRightKey("GroupId");
                   ug.ToTable("UG_PolicyGroup");
               });

            // Optional self-references on User for audit: CreatedBy and ModifiedBy point at other
            // User rows and may be null.
            modelBuilder.Entity<User>()
                       .HasOptional(e => e.CreatedByUser)
                           .WithMany(g => g.UserCreatedBy)
                           .HasForeignKey(s => s.CreatedBy);

            modelBuilder.Entity<User>()
                       .HasOptional(e => e.ModifiedByUser)
                           .WithMany(g => g.UserModifiedBy)
                           .HasForeignKey(s => s.ModifiedBy);


            // The left key lists two columns because the script side has the composite key
            // (ScriptId, Version), in that order. The column names must match the join table's
            // columns exactly as written.
            modelBuilder.Entity<FR_FileInfo_ScriptFiles>()
                .HasMany(e => e.FR_FileInfo_SupportingDocuments).WithMany(e => e.FR_FileInfo_ScriptFiles)
                .Map(m => m.ToTable("FR_Map_ScriptSupportingDocs").MapLeftKey("ScriptId", "Version").MapRightKey("SuportingDocumentID"));

            // Same join-table pattern for data files. The number of left-key names must equal the
            // number of columns in the data file's key, or EF rejects the model.
            modelBuilder.Entity<FR_FileInfo_DataFiles>()
                .HasMany(e => e.FR_FileInfo_SupportingDocuments).WithMany(e => e.FR_FileInfo_DataFiles)
                .Map(m => m.ToTable("FR_Map_DataFileSupportingDocs").MapLeftKey("DataFileID", "Version").MapRightKey("SuportingDocumentID"));

            // Entity<T>() with no further calls only registers the type; its mapping comes
            // entirely from conventions and attributes.
            modelBuilder.Entity<IS_JobDetail>();

            // Every service row must belong to a node through NodeId, and the node lists its
            // services in InfraServices.
            modelBuilder.Entity<InfraServiceDetails>()
                .HasRequired(x => x.InfraNode)
                .WithMany(y => y.InfraServices)
                .HasForeignKey(t => t.NodeId);
            // This restates the same navigation from the node side and adds no key of its own, so
            // the NodeId mapping just above governs it.
            modelBuilder.Entity<InfraNodeDetails>()
                .HasMany(p => p.InfraServices);


            #endregion FIN Repository end

            // Supporting documents have optional creator and modifier links, like the other
            // repository file-info types.
            modelBuilder.Entity<FR_FileInfo_SupportingDocuments>()
                .HasOptional(e => e.CreatedByUser)
                .WithMany(g => g.SupportingDocumentCreatedBy)
                .HasForeignKey(s => s.CreatedBy);

            modelBuilder.Entity<FR_FileInfo_SupportingDocuments>()
                .HasOptional(e => e.ModifiedByUser)
                .WithMany(g => g.SupportingDocumentModifiedBy)
                .HasForeignKey(s => s.ModifiedBy);

            // Scripts and input files are many-to-many through FR_Map_ScriptInputFiles. As with
            // supporting docs, the script side needs both key columns.
            modelBuilder.Entity<FR_FileInfo_ScriptFiles>()
                .HasMany(e => e.FR_FileInfo_InputFiles).WithMany(e => e.FR_FileInfo_ScriptFiles)
                .Map(m => m.ToTable("FR_Map_ScriptInputFiles").MapLeftKey("ScriptId", "Version").MapRightKey("InputFileID"));

            // Input files and data dictionaries have optional creator and modifier links, each
            // with its own inverse collection on the user side.
            modelBuilder.Entity<FR_FileInfo_InputFiles>()
                .HasOptional(e => e.CreatedByUser)
                .WithMany(g => g.InputFileCreatedBy)
                .HasForeignKey(s => s.CreatedBy);

            modelBuilder.Entity<FR_FileInfo_InputFiles>()
                .HasOptional(e => e.ModifiedByUser)
               .WithMany(g => g.InputFileModifiedBy)
               .HasForeignKey(s => s.ModifiedBy);

            modelBuilder.Entity<FR_FileInfo_DataDictionary>()
                .HasOptional(e => e.CreatedByUser)
                .WithMany(g => g.DataDictionaryCreatedBy)
                .HasForeignKey(s => s.CreatedBy);

            modelBuilder.Entity<FR_FileInfo_DataDictionary>()
           .HasOptional(e => e.ModifiedByUser)
               .WithMany(g => g.DataDictionaryModifiedBy)
               .HasForeignKey(s => s.ModifiedBy);

            // For each entity marked here, EF adds the RowVersion value it loaded to the WHERE
            // clause of its UPDATE and DELETE. If another writer changed RowVersion in the
            // meantime, no row matches and SaveChanges throws DbUpdateConcurrencyException. This
            // works only if RowVersion changes on every write; IsConcurrencyToken alone does not
            // make the database generate it.
            modelBuilder.Entity<FR_FileInfo_DataFiles>()
                .Property(p => p.RowVersion).IsConcurrencyToken();
            modelBuilder.Entity<Tenant>()
                .Property(p => p.RowVersion).IsConcurrencyToken();
            modelBuilder.Entity<ApplicationDefaults>()
                .Property(p => p.RowVersion).IsConcurrencyToken();
            modelBuilder.Entity<Group>()
                .Property(p => p.RowVersion).IsConcurrencyToken();
            modelBuilder.Entity<Policy>()
                .Property(p => p.RowVersion).IsConcurrencyToken();
            modelBuilder.Entity<SapCreds>()
                .Property(p => p.RowVersion).IsConcurrencyToken();
            modelBuilder.Entity<SapServerConfiguration>()
                .Property(p => p.RowVersion).IsConcurrencyToken();
            modelBuilder.Entity<TeamSpace>()
                .Property(p => p.RowVersion).IsConcurrencyToken();
            modelBuilder.Entity<User>()
                .Property(p => p.RowVersion).IsConcurrencyToken();
            modelBuilder.Entity<SchedulerJobDetails>()
                .Property(p => p.RowVersion).IsConcurrencyToken();
            modelBuilder.Entity<FR_FileInfo_DataDictionary>()
                .Property(p => p.RowVersion).IsConcurrencyToken();


            // Maps RoleName as non-Unicode (varchar rather than nvarchar), so EF also sends
            // non-Unicode parameters when filtering on it.
            modelBuilder.Entity<RoleMask>().Property(e => e.RoleName)
                    .IsUnicode(false);

            #region Start WorkFlows

            // Each assignment requires its process through ProcessId. With cascade off, a process
            // with assignments cannot be deleted until those rows are gone.
            modelBuilder.Entity<WF_Process>()
                .HasMany(e => e._WFAssignment)
                .WithRequired(e => e.WFProcess)
                .HasForeignKey(e => e.ProcessId)
                .WillCascadeOnDelete(false);

            // Performers reference their process through OriginalProcId, which is also part of the
            // performer's composite key.
            modelBuilder.Entity<WF_Process>()
                .HasMany(e => e.WFPerformer)
                .WithRequired(e => e.WFProcess)
                .HasForeignKey(e => e.OriginalProcId)
                .WillCascadeOnDelete(false);

            // A performer row is identified by (PerformerDefName, OriginalProcId, LookupKey), so a
            // second row with the same three values is rejected as a duplicate key.
            modelBuilder.Entity<WF_Performer>()
                .HasKey(u => new { u.PerformerDefName, u.OriginalProcId, u.LookupKey });

            // Activity, performer and transition definitions each require their ProcDef through
            // ProcDefID. Cascade is off on all three, so deleting a ProcDef fails while any of
            // them remain.
            modelBuilder.Entity<ProcDef>()
               .HasMany(e => e.WFActivityDef)
               .WithRequired(e => e.WfProcDef)
               .HasForeignKey(e => e.ProcDefID)
               .WillCascadeOnDelete(false);

            // A ProcDef needs a creating user; this required link keeps the conventional cascade
            // delete.
            modelBuilder.Entity<ProcDef>()
            .HasRequired(e => e.CreatedByUser).WithMany(g => g.ProcDefCreatedBy)
            .HasForeignKey(s => s.CreatedBy);

            modelBuilder.Entity<ProcDef>()
                .HasMany(e => e.WFPerformerDef)
                .WithRequired(e => e.WfProcDef)
                .HasForeignKey(e => e.ProcDefID)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<ProcDef>()
               .HasMany(e => e.WFTransDef)
               .WithRequired(e => e.WfProcDef)
               .HasForeignKey(e => e.ProcDefID)
               .WillCascadeOnDelete(false);

            // Optional composite reference from SapCreds to a server configuration by
            // (ConnectionName, TenantId). The anonymous type must list these in the order of the
            // configuration's key, since EF pairs them by position.
            modelBuilder.Entity<SapServerConfiguration>()
            .HasMany(e => e.SapCreds)
            .WithOptional(e => e.SapServerConfiguration)
            .HasForeignKey(e => new
            {
                ConnectionName = e.ConnectionName,
                TenantId = e.TenantId
            });

            // An ApplicationDefaults row must belong to a Tenant; its TeamspaceId and UserId links
            // are optional and may both be null. Cascade is off on all three.
            modelBuilder.Entity<TeamSpace>()
                .HasMany(e => e.ApplicationDefaults)
                .WithOptional(e => e.TeamSpace)
                .HasForeignKey(e => e.TeamspaceId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<User>()
                .HasMany(e => e.ApplicationDefaults)
                .WithOptional(e => e.User)
                .HasForeignKey(e => e.UserId)
                .WillCascadeOnDelete(false);

            modelBuilder.Entity<Tenant>()
                .HasMany(e => e.ApplicationDefaults)
                .WithRequired(e => e.Tenant)
                .HasForeignKey(e => e.TenantId)
                .WillCascadeOnDelete(false);


            // Each activation code must record who activated it through ActivatedBy, in addition
            // to its required Tenant.
            modelBuilder.Entity<ActivationCode>()
                .HasRequired(e => e.ActivatedByUser).WithMany(u => u.ActivationCodes)
                .HasForeignKey(s => s.ActivatedBy);

            // A delegation needs both a FromUser and a ToUser, mapped as two separate required
            // relationships, each with its own inverse collection.
            modelBuilder.Entity<OutOfOfficeDelegation>()
            .HasRequired(e => e.FromUser).WithMany(g => g.DelegationFromUser)
            .HasForeignKey(s => s.FromUserId);

            modelBuilder.Entity<OutOfOfficeDelegation>()
            .HasRequired(e => e.ToUser).WithMany(g => g.DelegationToUser)
            .HasForeignKey(s => s.ToUserId);

            // These calls only register the types with default mapping; no keys or relationships
            // are changed for them.
            modelBuilder.Entity<FR_FileInfo_ReferenceData>();
            modelBuilder.Entity<Favorites>();
            modelBuilder.Entity<Entities.UG.TransactionLogDAO>();
            modelBuilder.Entity<Entities.UG.QueryLogDAO>();

            #endregion End WorkFlows
        }

    }
}
