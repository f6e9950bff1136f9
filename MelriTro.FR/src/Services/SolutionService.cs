/*
 * Looks up a solution script by name within a library for the caller's tenant and teamspace, as
 * part of a partial service class whose constructor only stores injected repositories and
 * services. The lookup queries the file-info script repository for the latest version and projects
 * a small summary. The caller learns of a match through ResponseStatus.Success with the summary as
 * Result, or of a miss through NotFound with an error entry.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.IServices.UG;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Scheduler;

namespace MelriTro.FR.Services
{
    public partial class SolutionService : ISolutionService
    {
        private readonly ILogger<SolutionService> Logger;
        private readonly IAuditLog AuditLogger;
        /// <summary>
        /// The injected context. CheckSolutionByNameAsync takes its own context parameter with the
        /// same name, so that lookup reads tenant and teamspace from the argument, not from this
        /// field.
        /// </summary>
        private readonly FinxContext finxContext;
        private readonly ILibraryService libraryServiceNew;
        private readonly IFileInfoScriptRepository iFileInfoScriptRepository;
        private readonly IApplicationDefaultsService ApplicationDefaultsService;
        private readonly IFinxQueueSender<QueueMessage> sender;
        private readonly IGroupRoleMapRepository groupRoleMapRepository;
        private readonly ILibraryRepository libraryRepository;
        private readonly IComposerPackageRepository composerPackageRepository;
        private IRolesRepository rolesRepository;
        private ITeamSpaceService teamSpaceService;
        private ITenantRepository tenantRepository;
        private IGroupRepository groupRepository;
        private IUserRepository userRepository;
        private IJobManager jobManager;
        private readonly IDeletedMarkedObjectsService deletedMarkedObjectsService;

        /// <summary>
        /// Copies each dependency into its field with no null checks, so a null argument only fails
        /// once a member dereferences that field.
        /// </summary>
        public SolutionService(IFileInfoScriptRepository iFileInfoScriptRepository, FinxContext finxContext, ILogger<SolutionService> Logger, ILibraryService libraryServiceNew, IApplicationDefaultsService ApplicationDefaultsService, IFinxQueueSender<QueueMessage> Sender,
             IGroupRoleMapRepository groupRoleMapRepository, ILibraryRepository libraryRepository, IRolesRepository rolesRepository, ITeamSpaceService teamSpaceService, ITenantRepository tenantRepository,
             IGroupRepository groupRepository, IComposerPackageRepository composerPackageRepository, IUserRepository userRepository, IAuditLog AuditLogger, IJobManager jobManager,
            IDeletedMarkedObjectsService deletedMarkedObjectsService)
        {
            this.iFileInfoScriptRepository = iFileInfoScriptRepository;
            this.finxContext = finxContext;
            this.Logger = Logger;
            this.libraryServiceNew = libraryServiceNew;
            this.ApplicationDefaultsService = ApplicationDefaultsService;
            this.sender = Sender;
            this.groupRoleMapRepository = groupRoleMapRepository;
            this.libraryRepository = libraryRepository;
            this.composerPackageRepository = composerPackageRepository;
            this.rolesRepository = rolesRepository;
            this.groupRepository = groupRepository;
            this.teamSpaceService = teamSpaceService;
            this.tenantRepository = tenantRepository;
            this.userRepository = userRepository;
            this.AuditLogger = AuditLogger;
            this.jobManager = jobManager;
            this.deletedMarkedObjectsService = deletedMarkedObjectsService;
        }

        /// <summary>
        /// This method will check if Solution with same name is available in DB and it will not check for User / Folder permissions.
        /// </summary>
        /// <param name="LibraryId">Library to search in.</param>
        /// <param name="Title">Name of the solution to search for.</param>
        public async Task<ServiceResponse<object>> CheckSolutionByNameAsync(FinxContext finxContext, Guid LibraryId, string Title)
        {
            Logger.LogDebug("Entering");
            var Response = new ServiceResponse<object>();

            // Filters on tenant, teamspace, library id, exact file name and the IsLatest flag, and
            // selects only the summary columns. For example, if "Payroll" exists in library L as
            // versions 1 and 2 and only version 2 has IsLatest set, the result carries version 2's
            // id, version and status. The filter and projection are built with EF6 LINQ against
            // the repository's query and awaited with FirstOrDefaultAsync, which yields null when
            // no row matches.
            var isSolutionAvailable = await iFileInfoScriptRepository.Get(x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.StoreId == LibraryId && x.FileName == Title && x.IsLatest == true)
             .Select(x => new CheckScriptByName
             {
                 FileId = x.ScriptId,
                 Version = x.Version,
                 CreatedBy = x.CreatedBy,
                 Status = x.Status,
                 SapConnectionName = x.SapConnectionName,
                 ScriptType = x.ScriptType
             })
             .FirstOrDefaultAsync();

            // A non-null summary means a latest-version script with this exact name exists in the
            // given library.
            if (isSolutionAvailable != null)
            {
                Response.ResponseStatus = ResponseStatus.Success;
                Response.Result = isSolutionAvailable;
                Logger.LogDebug($"Solution with solution name {Title} exists");
                Logger.LogInformation($"Solution object searched for: {isSolutionAvailable}");

                Logger.LogDebug("Exiting");
                return Response;
            }

            // On a miss Result is left unset and the error is recorded under the code
            // Solution_NOT_FOUND, so callers should branch on ResponseStatus rather than test
            // Result.
            Response.ResponseStatus = ResponseStatus.NotFound;
            Response.AddError("Solution_NOT_FOUND", $"Solution {Title} does not exists");

            Logger.LogDebug("Exiting");
            return Response;
        }
    }
}
