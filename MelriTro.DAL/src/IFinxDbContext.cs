/*
 * Describes an Entity Framework 6 context as an interface, with one DbSet for each table or view
 * the data layer reads and writes. Beside the sets it exposes the Database handle, Entry for
 * reading and changing the tracking state of a single entity, and SaveChangesAsync to write
 * tracked changes. It extends IDisposable, so whoever creates a context must dispose it.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Threading.Tasks;

using MelriTro.DAL.Entities;
using MelriTro.DAL.Entities.WF;


namespace MelriTro.DAL
{
    /// <summary>
    /// Interface for Finx Database context.
    /// </summary>
    public interface IFinxDbContext : IDisposable
    {

        DbSet<Tenant> Tenant { get; set; }
        DbSet<TeamSpace> TeamSpace { get; set; }
        DbSet<User> User { get; set; }
        DbSet<Group> Group { get; set; }
        DbSet<SapServerConfiguration> SapServerConfiguration { get; set; }
        /// <summary>
        /// Database is the Entity Framework handle for raw SQL commands and for starting
        /// transactions on this context's connection.
        /// </summary>
        Database Database { get; }
        /// <summary>
        /// Only the async save is exposed here; there is no synchronous SaveChanges on this
        /// interface.
        /// </summary>
        Task<int> SaveChangesAsync();
        /// <summary>
        /// Entry returns the non-generic DbEntityEntry, so property values must be read by name or
        /// cast.
        /// </summary>
        DbEntityEntry Entry(object entity);
        DbSet<Department> Department { get; set; }
        DbSet<Title> Title { get; set; }
        DbSet<SchedulerJobDetails> SchedulerJobDetails { get; set; }
        DbSet<ScheduledJobsHistory> ScheduledJobsHistory { get; set; }
        DbSet<LicenseType> LicenseType { get; set; }
        DbSet<FR_FileBlob_SolutionFiles> FR_FileBlob_SolutionFiles { get; set; }
        DbSet<FR_FileInfo_ComposerPkg> FR_FileInfo_ComposerPkg { get; set; }
        DbSet<FrLibrary> FrLibraries { get; set; }
        DbSet<FR_ZipFiles> FR_ZipFiles { get; set; }
        DbSet<FR_FileBlob_ScriptFiles> FR_FileBlob_ScriptFiles { get; set; }
        DbSet<FR_FileInfo_ScriptFiles> FR_FileInfo_ScriptFiles { get; set; }
        DbSet<FR_MetaInfo_ScriptFiles> FR_MetaInfo_ScriptFiles { get; set; }
        DbSet<FR_FileBlob_DataTemplates> FR_FileBlob_DataTemplates { get; set; }
        DbSet<FR_FileInfo_DataTemplates> FR_FileInfo_DataTemplates { get; set; }
        DbSet<FR_FileBlob_DataFiles> FR_FileBlob_DataFiles { get; set; }
        DbSet<FR_FileInfo_DataFiles> FR_FileInfo_DataFiles { get; set; }
        DbSet<FR_FileInfo_DataDictionary> FR_FileInfo_DataDictionary { get; set; }
        DbSet<FR_FileBlob_DataDictionary> FR_FileBlob_DataDictionary { get; set; }

        DbSet<ActDef> ActDef { get; set; }
        DbSet<PerformerDef> PerformerDef { get; set; }
        DbSet<ProcDef> ProcDef { get; set; }
        DbSet<TransDef> TransDef { get; set; }
        DbSet<ServerConfiguration> ServerConfiguration { get; set; }
        DbSet<SapCreds> SapCreds { get; set; }
        DbSet<UserProfile> UserProfile { get; set; }
        DbSet<Draft> Draft { get; set; }
        DbSet<DraftView> DraftView { get; set; }
        DbSet<Favorites> Favorites { get; set; }
        /// <summary>
        /// The property is named UserFavoritesView while its entity type is UsersFavorites, so look
        /// it up by the property name.
        /// </summary>
        DbSet<UsersFavorites> UserFavoritesView { get; set; }


    }
}
