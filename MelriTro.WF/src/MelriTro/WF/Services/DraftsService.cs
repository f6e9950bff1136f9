/*
 * Creates, reads, lists and deletes workflow drafts for the caller's tenant, teamspace and user,
 * all taken from the injected context. CreateDraft first runs ValidateDraftSanity, which checks
 * the process definition's status and the tenant-scoped older-versions setting, and only then does
 * AddDraft save the new row and map it to a model. GetDrafts reads the same setting to decide
 * whether drafts tied to another definition version are listed and whether they are flagged as
 * valid. Create and delete both save through the repository before writing an audit entry, and
 * write one only when auditing is enabled.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities.WF;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.SharedInfra.Services;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.Workflow.Shared.Models;
using MelriTro.WF.Interfaces;

namespace MelriTro.WF.Services
{
    public class DraftsService : IDraftsService
    {
        readonly IProcDefService procDefService;
        readonly IDraftsRepository draftsRepository;
        /// <summary>
        /// Request context whose tenant, teamspace and logged-in user ids stamp new drafts, scope
        /// the GetDrafts filter and name the actor in audit entries.
        /// </summary>
        FinxContext finxContext;
        readonly ILogger<DraftsService> logger;
        readonly SharedInfra.IServices.IApplicationDefaultsService applicationDefaultsService;
        private readonly IAuditLog AuditLogger = null;

        public DraftsService(IDraftsRepository idraftsRepository, IProcDefService theProcDefService, SharedInfra.IServices.IApplicationDefaultsService theApplicationDefaults, FinxContext currentFinxContext, ILogger<DraftsService> draftsLogger, IAuditLog auditLogger)
        {
            draftsRepository = idraftsRepository;
            finxContext = currentFinxContext;
            logger = draftsLogger;
            procDefService = theProcDefService;
            applicationDefaultsService = theApplicationDefaults;
            AuditLogger = auditLogger;
        }

        #region private members

        /// <summary>
        /// Add draft to the data base
        /// </summary>        
        private async Task<DraftModel> AddDraft(string processDefinitionName, Guid dataItemId, Guid procDefId)
        {
            logger.LogDebug("Entering");
            Draft createdDraft = new Draft();
            createdDraft.Id = Guid.NewGuid();
            // The context must already carry tenant, teamspace and user ids, which are read
            // through Value, so a draft is built only for an identified caller.
            createdDraft.TenantId = finxContext.TenantId.Value;
            createdDraft.TeamspaceId = finxContext.TeamspaceId.Value;
            createdDraft.ProcDefName = processDefinitionName;
            createdDraft.CreatedBy = finxContext.LoggedInUserId.Value;
            createdDraft.ProcDefId = procDefId;
            createdDraft.CreationDate = DateTime.UtcNow;
            createdDraft.DataItemId = dataItemId;

            draftsRepository.Add(createdDraft);
            // Changes are saved before auditing, so an audit entry is written only for a draft
            // that was stored; a failed save throws before that point.
            await draftsRepository.SaveChangesAsync();

            if (AuditLogger.IsAuditEnabled())
            {
                // The serialized entity becomes the audit's new values, and the old values are
                // empty because nothing existed before.
                var newValues = JsonConvert.SerializeObject(createdDraft);
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.DraftSolution, createdDraft.Id, "", newValues, "Creating new Draft", EnumActivity.Create);
            }

            logger.LogDebug("Exiting");
            // The model is mapped from the saved entity, so it carries the generated Id and the
            // UTC creation date.
            return WFMap.mapper.Map<Draft, DraftModel>(createdDraft);
        }

        #endregion

        #region public members

        /// <summary>
        /// Delete draft from db
        /// </summary>        
        public async Task<DraftModel> DeleteDraft(Guid draftId)
        {
            logger.LogDebug("Entering");
            Draft draft = await draftsRepository.GetSingle(d => d.Id == draftId);
            // Starts empty so that the delete audit has no old values when auditing is off.
            var oldValues = string.Empty;
            if (AuditLogger.IsAuditEnabled())
            {
                // The snapshot is taken before Delete and the save, so it records the row as it
                // was loaded.
                oldValues = JsonConvert.SerializeObject(draft);
            }

            logger.LogDebug("Received draft.");
            draftsRepository.Delete(draft);
            logger.LogDebug("Deleted draft.");
            await draftsRepository.SaveChangesAsync();

            if (AuditLogger.IsAuditEnabled())
            {
                // Audited under the requested id with an empty new-values string, which marks a
                // removal.
                AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.DraftSolution, draftId, oldValues, "", "Deleting Draft", EnumActivity.Delete);
            }

            logger.LogDebug("Exiting");
            // Maps the entity loaded before deletion, so the caller gets the removed draft's last
            // values.
            return WFMap.mapper.Map<Draft, DraftModel>(draft);
        }

        #endregion

        #region Interface implementation
        /// <summary>
        /// Create new draft and add to the data base
        /// </summary>        
        public async Task<ServiceResponse<DraftModel>> CreateDraft(Guid procDefId, string procDefName, Guid dataItemId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<DraftModel> serviceResponse = new ServiceResponse<DraftModel>();
            try
            {
                // Throws WorkflowException when the definition is not installed and older versions
                // are not allowed; the catch below turns that into an ERROR response carrying its
                // Errors, and no draft is added.
                await ValidateDraftSanity(procDefId);
                logger.LogDebug("Validated draft sanity.");

                string processDefinitionName = procDefName;

                DraftModel draftCreated = await AddDraft(processDefinitionName, dataItemId, procDefId);
                logger.LogDebug("Added new draft.");

                serviceResponse.Result = draftCreated;
                serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
            }
            catch (WorkflowException WFException)
            {
                logger.LogError(WFException, "Received error in CreateDraft");
                serviceResponse.ResponseStatus = ResponseStatus.ERROR;
                serviceResponse.Errors = WFException.Errors;
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Returns drafts by the loggedInIdentityId.
        /// </summary>        
        public async Task<ServiceResponse<IQueryable<DraftSolutionModel>>> GetDrafts()
        {
            logger.LogDebug("Entering");
            // The tenant setting controls both the filter chosen here and the
            // HasValidProcDefVersion flag set below.
            bool allowWorkingInOlderVersions = await AllowWorkingInOlderDrafts();
            Expression<Func<DAL.Entities.WF.DraftView, bool>> filter;
            if (allowWorkingInOlderVersions)
            {
                // With older versions allowed, every draft of this user in the tenant and
                // teamspace is listed, whatever definition version it points to.
                filter = x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.UserId == finxContext.LoggedInUserId;
            }
            else
            {
                // Otherwise a draft is listed only when its ProcDefId equals the view's
                // DefinitionId, on top of the same tenant, teamspace and user match.
                filter = x => x.TenantId == finxContext.TenantId && x.TeamspaceId == finxContext.TeamspaceId && x.ProcDefId == x.DefinitionId && x.UserId == finxContext.LoggedInUserId;
            }

            ServiceResponse<IQueryable<DraftSolutionModel>> serviceResponse = new ServiceResponse<IQueryable<DraftSolutionModel>>();
            try
            {                
                serviceResponse.Result = draftsRepository.GetDraftsWithoutRespectingProcDefId(filter).Select(draft => new DraftSolutionModel
                {
                    CreationDate = draft.CreationDate,
                    DataItemId = draft.DataItemId,
                    DefaultViewName = draft.DefaultViewName,
                    Description = draft.Description,
                    HasZenteVexPreProcessView = draft.HasZenteVexPreProcessView,
                    Id = draft.Id,
                    Name = draft.Name,
                    ProcDefId = draft.DefinitionId,
                    ComposerPkgId = draft.ComposerPkgID,
                    ModifiedDate = draft.ModifiedDate,
                    HasValidProcDefVersion = (draft.Status == 1 || allowWorkingInOlderVersions), 
                    SolutionId = draft.SolutionId,
                    HasExternalFile = draft.FileName != null,
                    LibraryId = draft.LibraryId
                }).AsQueryable();
                logger.LogDebug("Created Query.");
                serviceResponse.ResponseStatus = ResponseStatus.SUCCESS;
            }
            catch (WorkflowException WFException)
            {
                logger.LogError(WFException, "Received error in GetDrafts");
            }

            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Get draft based of the draft id passed.
        /// </summary>        
        public async Task<DraftModel> GetDraft(Guid draftId)
        {
            logger.LogDebug("Entering");
            Draft draft = await draftsRepository.GetSingle(d => d.Id == draftId);
            logger.LogDebug("Exiting");
            return WFMap.mapper.Map<DAL.Entities.WF.Draft, DraftModel>(draft);
        }

        private async Task<bool> AllowWorkingInOlderDrafts()
        {
            logger.LogDebug("Entering");
            // Stays false unless a tenant-scope entry holds text that parses as a boolean.
            bool allowWorking = false;
            var defaultValue = await applicationDefaultsService.GetDefaultsOfWorkflowForKey(Constants.AllowOlderVersionDrafts);
            if (defaultValue.Result.Count > 0)
            {
                // Only the entry with tenant scope counts; entries for other scopes are ignored
                // even when they are present.
                SharedInfra.Models.GetWorkflowDefaults valueResult = defaultValue.Result.FirstOrDefault(r => r.Scope == Constants.TenantScope);
                if (valueResult != null)
                {
                    logger.LogDebug("Received key from db.");
                    // TryParse accepts "true" or "false" in any letter case, so "True" gives true,
                    // while any other text, such as "yes" or "1", leaves the result false.
                    bool.TryParse(valueResult.KeyValue, out allowWorking);
                }
            }
            logger.LogDebug("Exiting");
            return allowWorking;
        }

        public async Task ValidateDraftSanity(Guid procDefId)
        {
            logger.LogDebug("Entering");
            // Only a definition whose status is not Installed is checked against the setting; an
            // installed one passes without reading it.
            var procDef = await procDefService.GetProcDef(procDefId);
            if (procDef.Status != WFDefinitionState.Installed)
            {
                var allowedWorking = await AllowWorkingInOlderDrafts();
                if (!allowedWorking)
                {
                    logger.LogError("User is not allowed to keep working in this version of draft.");
                    // This is the failure that CreateDraft catches and reports back in its
                    // response.
                    throw new WorkflowException("Invalid_Draft_Version", "Invalid_Draft_Version");
                }
            }
            logger.LogDebug("Exiting");
        }
        #endregion
    }
}
