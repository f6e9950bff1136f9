/*
 * Looks up the newest data-file record by title within one library and solution, and reports the
 * result through a ServiceResponse. The constructor takes its collaborators by injection and
 * stores each in a readonly field. The lookup method filters on the caller's tenant and teamspace
 * and returns Success with a small projection when a record is found. Otherwise it returns
 * NotFound with an error entry.
 */
namespace MelriTro.FR.Services
{
    using MelriTro.DAL;
    using AutoMapper;
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Linq;
    using System.Threading.Tasks;
    using MelriTro.DAL.Entities;
    using MelriTro.QMS;
    using MelriTro.QMS.QueueContracts;
    using MelriTro.SharedInfra;
    using MelriTro.SharedInfra.IServices;
    using MelriTro.SharedInfra.IServices.FR;
    using MelriTro.SharedInfra.IServices.UG;
    using MelriTro.SharedInfra.Models;
    using MelriTro.SharedInfra.Scheduler;
    using Microsoft.Extensions.Logging;
    using System.Data;

    public partial class NewDataItemService : INewDataItemService
    {
        /// <summary>
        /// Every field below is assigned exactly once in the constructor, so the null initialisers
        /// are always replaced by whatever the container supplies.
        /// </summary>
        private readonly IFilePropertiesService filePropertiesService = null;
        private readonly IFormFileService _formFileService;
        private readonly IFileInfoSupportingDocumentRepository _supportingFileRepository;
        private readonly IFileInfoDataFileRepository fileInfoDataFileRepository = null;
        private readonly IApplicationDefaultsService ApplicationDefaultsService = null;
        private readonly IFinxQueueSender<QueueMessage> sender = null;
        private readonly IFileInfoScriptRepository fileInfoScriptRepository = null;
        private readonly IComposerPackageRepository composerPackageRepository = null;
        private readonly IAuthorizationService authorizationService = null;
        private readonly IAuditLog AuditLogger = null;
        /// <summary>
        /// This stored context is not what CheckDataItemByNameAsync filters on; that method takes
        /// its own context argument, which shadows this field.
        /// </summary>
        private readonly FinxContext finxContext;
        private readonly ILibraryRepository libraryRepository;
        private readonly IJobManager jobManager;
        private readonly IDeletedMarkedObjectsService deletedMarkedObjectsService = null;
        private readonly IRoiService roiService;
        private readonly ILogger<NewDataItemService> Logger;
        private readonly ISolutionService solutionService;
        /// <summary>
        /// No argument is null-checked, so a missing registration surfaces only when a member that
        /// uses that field runs.
        /// </summary>
        public NewDataItemService(IFileInfoDataFileRepository fileInfoDataFileRepository, FinxContext finxContext, ILogger<NewDataItemService> Logger, IFileInfoSupportingDocumentRepository supportingFileRepository,
            ISolutionService solutionService, IApplicationDefaultsService ApplicationDefaultsService, IFinxQueueSender<QueueMessage> Sender, IFilePropertiesService filePropertiesService, IFileInfoScriptRepository fileInfoScriptRepository,
            IComposerPackageRepository composerPackageRepository, IAuthorizationService authorizationService, IAuditLog auditLogger, ILibraryRepository libraryRepository,IJobManager jobManager,IDeletedMarkedObjectsService deletedMarkedObjectsService, IRoiService roiService, IFormFileService formFileService)
        {
            this.fileInfoDataFileRepository = fileInfoDataFileRepository;
            this.finxContext = finxContext;
            this.Logger = Logger;
            this.solutionService = solutionService;
            this.ApplicationDefaultsService = ApplicationDefaultsService;
            this.sender = Sender;
            this.filePropertiesService = filePropertiesService;
            this.fileInfoScriptRepository = fileInfoScriptRepository;
            this.composerPackageRepository = composerPackageRepository;
            this.authorizationService = authorizationService;
            this.AuditLogger = auditLogger;
            this._supportingFileRepository = supportingFileRepository;
            this.libraryRepository = libraryRepository;
            this.jobManager = jobManager;
            this.deletedMarkedObjectsService = deletedMarkedObjectsService;
            this.roiService = roiService;
            this._formFileService = formFileService;
        }

        /// <summary>
        /// The finxContext parameter hides the field of the same name, so tenant and teamspace come
        /// from the caller's context, not the injected one.
        /// </summary>
        public async Task<ServiceResponse<object>> CheckDataItemByNameAsync(FinxContext finxContext, Guid LibraryId, Guid SolutionId, string Title)
        {
            Logger.LogDebug("Entering");
            ServiceResponse<object> response = new ServiceResponse<object>();

            // LibraryId is matched against ScriptStoreId and SolutionId against StoreId. IsLatest
            // == true skips older versions of the same title. The projection fetches only four
            // columns, and FirstOrDefaultAsync yields null when nothing matches. There is no
            // OrderBy, so if several rows qualify, which one comes back is left to the database.
            var result = await this.fileInfoDataFileRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.ScriptStoreId == LibraryId && x.StoreId == SolutionId && x.Title == Title && x.IsLatest == true).Select(x => new CheckDatafileByName() { FileId = x.DataFileID, Version = x.Version, CreatedBy = x.CreatedBy, Status = x.Status }).FirstOrDefaultAsync();
            if (result != null)
            {
                // Success carries the projected CheckDatafileByName object as Result, giving the
                // file id, version, creator and status.
                response.ResponseStatus = ResponseStatus.Success;
                response.Result = result;
                Logger.LogDebug("Exiting CheckDataItemByNameAsync");
                return response;
            }
            else
            {
                // On a miss, Result is never assigned. The error entry's message includes the
                // teamspace, library id and title, so callers can tell which lookup failed.
                response.ResponseStatus = ResponseStatus.NotFound;
                response.AddError("ScriptFile_NOT_FOUND", $"Solution with TeamSpace: {finxContext.TeamspaceId}, LibraryId: {LibraryId} and solution name: {Title} doesn't exists");
                Logger.LogDebug("Exiting");
                return response;
            }
        }
    }
}
