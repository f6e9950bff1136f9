/*
 * Stores and reads key/value defaults for the tenant and teamspace held in FinxContext, at two
 * levels: application defaults, scoped to a solution and team or to the whole tenant, and per-user
 * copies of them. The create, get and update methods here first run checkFinxContextExists, which
 * confirms a teamspace id is set and can be read through TeamSpaceService.GetById, and they stop
 * on any error it adds. GetUsersDefaults creates a user's copies the first time it finds none,
 * from the team-scope defaults or, when there are none, from the global ones. UpdateUserDefaults
 * then edits only those copies and writes an audit entry.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using MelriTro.Caching;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Scheduler;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MelriTro.UG.Services
{
    public partial class ApplicationDefaultsService : IApplicationDefaultsService, IEmailSettingStore
    {
        #region Private fields
        private readonly IServerConfigurationRepository configRepository = null;
        private readonly ILogger<ApplicationDefaultsService> logger;
        private readonly IApplicationDefaultsRepository applicationDefaultDal = null;
        private readonly IImageService imageRep = null;
        private readonly ITeamSpaceRepository teamSpaceDal = null;
        private readonly ITeamSpaceService teamSpaceService = null;
        /// <summary>
        /// Request context supplying the tenant, teamspace and logged-in user ids that stamp new
        /// rows and filter every query in this class.
        /// </summary>
        private readonly FinxContext finxContext = null;
        private readonly IUserRepository userRepository = null;
        private IEncryption encryption = null;
        private readonly IApplicationMasterService applicationMasterService = null;
        private readonly IAuditLog AuditLogger = null;
        private IImpersonator impersonator = null;
        private ITenantLicConfigurationRepository tenantLicConfigurationRepository = null;
        private ICacheKeyGenerator cacheKeyGenerator;
        private IInfraServiceRepository infraServiceRepository = null;
        private IJobManager jobManager;
        private ICacheService cacheService;
        #endregion

        #region Constructor
        /// <summary>
        /// Keeps each injected dependency in its field; the keyGeneartor argument is stored as
        /// cacheKeyGenerator.
        /// </summary>
        public ApplicationDefaultsService(IApplicationDefaultsRepository applicationDefaultDal, FinxContext finxContext, IApplicationMasterService applicationMasterService,
            ITeamSpaceService teamSpaceService, IUserRepository userRepository, ITeamSpaceRepository teamSpaceDal, IImageService imageRep, ILogger<ApplicationDefaultsService> logger,
            IEncryption encryption, ICacheService cacheService, ICacheKeyGenerator keyGeneartor, IAuditLog auditLogger,
            IImpersonator impersonator, ITenantLicConfigurationRepository tenantLicConfigurationRepository, IInfraServiceRepository infraServiceRepository, IJobManager jobManager)
        {
            this.teamSpaceService = teamSpaceService;
            this.applicationDefaultDal = applicationDefaultDal;
            this.finxContext = finxContext;
            this.logger = logger;
            this.userRepository = userRepository;
            this.applicationMasterService = applicationMasterService;
            this.teamSpaceDal = teamSpaceDal;
            this.encryption = encryption;
            this.cacheService = cacheService;
            this.cacheKeyGenerator = keyGeneartor;
            this.imageRep = imageRep;
            this.AuditLogger = auditLogger;
            this.impersonator = impersonator;
            this.tenantLicConfigurationRepository = tenantLicConfigurationRepository;
            this.infraServiceRepository = infraServiceRepository;
            this.jobManager = jobManager;
        }
        #endregion

        #region Public Functions
        #region ApplicationSetting
        /// <summary>
        /// Adds one application-default row per entry in categoryDetails and returns only the rows
        /// newly added. All rows share the request's SolutionId, Category and Scope.
        /// </summary>
        public async Task<ServiceResponse<List<GetApplicationDefaults>>> CreateAppDefaults(CreateApplicationDefaults ResourceDefaults)
        {
            ServiceResponse<List<GetApplicationDefaults>> serviceResponse = new ServiceResponse<List<GetApplicationDefaults>>();
            IFinxDBTransactionManager unitOfWork = null;
            // The tenant is checked before the teamspace, so a missing tenant answers BAD_REQUEST
            // with TENANT_NOT_FOUND without calling the teamspace service.
            if (finxContext.TenantId == null)
            {
                logger.LogDebug("Tenant Details not found");
                serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                serviceResponse.AddError(ServiceErrorCodes.SST.TENANT_NOT_FOUND, "No Tenant details found");
                return serviceResponse;
            }
            else
            {
                serviceResponse.TenantCode = finxContext.TenantCode;
                // The same response object goes in and comes back, so errors from the teamspace
                // check are returned with TenantCode already set.
                serviceResponse = await checkFinxContextExists(serviceResponse);
                if (serviceResponse.Errors.Count() > 0) return serviceResponse;
                // The managed transaction is opened only after both checks pass, so the early
                // returns leave nothing open; it is committed after SaveChangesAsync.
                unitOfWork = applicationDefaultDal.BeginTransManaged();
            }
            List<ApplicationDefaults> applicationDefaults = new List<ApplicationDefaults>();
            // One timestamp for the whole batch, so every row created by this call has identical
            // CreatedDate and ModifiedDate.
            DateTime dateTimeOfOperation = DateTime.UtcNow;
            foreach (CategoryDetails defaults in ResourceDefaults.categoryDetails)
            {
                ApplicationDefaults applicationDefault = new ApplicationDefaults()
                {
                    ApplicationDefaultsId = Guid.NewGuid(),
                    TenantId = finxContext.TenantId.Value,
                    CreatedBy = finxContext.LoggedInUserId,
                    ModifiedBy = finxContext.LoggedInUserId,
                    ResourceType = (byte)ResourceType.ApplicationDefaults,
                    UserId = null,
                    CreatedDate = dateTimeOfOperation,
                    ModifiedDate = dateTimeOfOperation,
                    TeamspaceId = finxContext.TeamspaceId.Value,
                    SolutionId = ResourceDefaults.SolutionId,
                    Key = defaults.KeyName,
                    KeyCategory = (byte)ResourceDefaults.Category,
                    KeyValue = defaults.KeyValue,
                    Scope = (byte)ResourceDefaults.Scope
                };

                // A row counts as existing only when key and value both match, together with
                // solution, category, teamspace, tenant and resource type; scope is not compared.
                // Example: with (Theme, Dark) stored, input (Theme, Dark) is skipped, but (Theme,
                // Light) is added as a second Theme row.
                List<ApplicationDefaults> existingApplicationDefaults = applicationDefaultDal.Get(x => x.SolutionId == ResourceDefaults.SolutionId && x.Key == defaults.KeyName &&
                                                                     x.KeyValue == defaults.KeyValue && x.KeyCategory == (byte)ResourceDefaults.Category &&
                                                                     x.TeamspaceId == finxContext.TeamspaceId.Value && x.TenantId == finxContext.TenantId.Value &&
                                                                     x.ResourceType == (byte)ResourceType.ApplicationDefaults)?.ToList();

                if (existingApplicationDefaults == null || existingApplicationDefaults.Count == 0)
                {
                    // The entity returned by Add is what gets mapped into the result, so skipped
                    // entries do not appear in the response; if every entry was skipped, the
                    // result is an empty list with status OK.
                    applicationDefaults.Add(applicationDefaultDal.Add(applicationDefault));
                }
            }
            await applicationDefaultDal.SaveChangesAsync();
            unitOfWork?.CommitTran();
            List<GetApplicationDefaults> getApplicationDefaults = new List<GetApplicationDefaults>();
            applicationDefaults.ForEach(x => getApplicationDefaults.Add(UGMap.mapper.Map<ApplicationDefaults, GetApplicationDefaults>(x)));
            serviceResponse.ResponseStatus = ResponseStatus.OK;
            serviceResponse.Result = getApplicationDefaults;
            return serviceResponse;
        }

        /// <summary>
        /// Builds a JSON array for audit logs, one object per row with Key, Value, Scope and an
        /// Ownership label. Ownership prefers the solution id, then the teamspace id, and reads
        /// "Global" when both are null; for example, a row with no solution and teamspace T gives
        /// Ownership T.
        /// </summary>
        private string GetAuditAppDefaultValues(List<ApplicationDefaults> applicationDefaults)
        {
            var applicationDefaultsValues = applicationDefaults.Select(objAppDefaults => new
            {
                Key = objAppDefaults.Key,
                Value = objAppDefaults.KeyValue,
                Scope = objAppDefaults.Scope,
                Ownership = objAppDefaults.SolutionId.HasValue ? objAppDefaults.SolutionId.ToString() : (objAppDefaults.TeamspaceId.HasValue ? objAppDefaults.TeamspaceId.ToString() : "Global")
            });

            return JsonConvert.SerializeObject(applicationDefaultsValues);
        }
        #endregion

        #region Get
        /// <summary>
        /// Returns the team-scope application defaults of one solution in the current tenant and
        /// teamspace. An empty match is an error (BAD_REQUEST, No_Defaults_Found), not an empty OK
        /// list.
        /// </summary>
        public async Task<ServiceResponse<List<GetApplicationDefaults>>> GetAppDefaults(Guid SolutionId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<List<GetApplicationDefaults>> serviceResponse = new ServiceResponse<List<GetApplicationDefaults>>();
            serviceResponse = await checkFinxContextExists(serviceResponse);
            if (serviceResponse.Errors.Count() > 0) return serviceResponse;
            List<ApplicationDefaults> response = new List<ApplicationDefaults>();

            response = applicationDefaultDal.Get(x => x.ResourceType == (byte)ResourceType.ApplicationDefaults && x.Scope == (byte)ResourceScope.Team && x.TenantId == finxContext.TenantId.Value && x.TeamspaceId == finxContext.TeamspaceId.Value && x.SolutionId == SolutionId).ToList();
            if (response.Count == 0)
            {
                serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                serviceResponse.AddError("No_Defaults_Found", "There are no application defaults for this app");
                return serviceResponse;
            }

            List<GetApplicationDefaults> defaults = new List<GetApplicationDefaults>();
            response.ForEach(x => defaults.Add(UGMap.mapper.Map<ApplicationDefaults, GetApplicationDefaults>(x)));

            serviceResponse.ResponseStatus = ResponseStatus.OK;
            serviceResponse.Result = defaults;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }

        /// <summary>
        /// Returns a user's defaults in the current teamspace, creating them from application
        /// defaults on the first request that finds none.
        /// </summary>
        public async Task<ServiceResponse<List<GetApplicationDefaults>>> GetUsersDefaults(Guid SolutionId, Guid UserId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<List<GetApplicationDefaults>> serviceResponse = new ServiceResponse<List<GetApplicationDefaults>>();
            // Held as Guid? so it can be assigned to the nullable SolutionId of each copied row.
            Guid? SolutionIdResponse = SolutionId;
            serviceResponse = await checkFinxContextExists(serviceResponse);
            if (serviceResponse.Errors.Count() > 0) return serviceResponse;

            // A user in the Deleted state counts as not found.
            User user = await userRepository.GetSingle(x => x.UserId == UserId && x.State != (short)EnumUserState.Deleted);
            if (user == null)
            {
                serviceResponse.AddError("User_NotFound", String.Format("Username doesn't exists", ""));
                serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                return serviceResponse;
            }

            List<ApplicationDefaults> userDefaultsInDB = new List<ApplicationDefaults>();
            // Matches the user's copies in this teamspace across all solutions; SolutionId is not
            // in the filter, so copies made under one solution are returned for any other.
            userDefaultsInDB = applicationDefaultDal.Get(
                                                                        x => x.ResourceType == (byte)ResourceType.UserDefaults &&
                                                                        x.UserId == UserId &&
                                                                        x.TenantId == finxContext.TenantId.Value &&
                                                                        x.TeamspaceId == finxContext.TeamspaceId.Value).ToList();

            if (userDefaultsInDB.Count() == 0)
            {
                // The source is the team-scope application defaults of the current teamspace, from
                // every solution. Only when there are none does the method fall back to
                // global-scope defaults of the whole tenant, which has no teamspace filter.
                List<ApplicationDefaults> defaultsOfAppAtTeamspace = await applicationDefaultDal.Get(x => x.ResourceType == (byte)ResourceType.ApplicationDefaults &&
                                            x.Scope == (byte)ResourceScope.Team && x.TenantId == finxContext.TenantId.Value && x.TeamspaceId == finxContext.TeamspaceId.Value).ToListAsync();
                if (defaultsOfAppAtTeamspace == null || defaultsOfAppAtTeamspace.Count() == 0)
                {
                    defaultsOfAppAtTeamspace = await applicationDefaultDal.Get(x => x.ResourceType == (byte)ResourceType.ApplicationDefaults &&
                                                x.Scope == (byte)ResourceScope.Global && x.TenantId == finxContext.TenantId.Value).ToListAsync();
                }
                DateTime dateTimeOfOperation = DateTime.UtcNow;
                foreach (var x in defaultsOfAppAtTeamspace)
                {
                    ApplicationDefaults Appdefaults = new ApplicationDefaults();
                    Appdefaults.ApplicationDefaultsId = Guid.NewGuid();
                    Appdefaults.TenantId = finxContext.TenantId.Value;
                    Appdefaults.CreatedBy = finxContext.LoggedInUserId;
                    Appdefaults.ModifiedBy = finxContext.LoggedInUserId;
                    // Each copy becomes a UserDefaults row owned by UserId and stamped with the
                    // requested SolutionId, whatever solution the source row had. Key, category,
                    // value and scope are carried over.
                    Appdefaults.ResourceType = (byte)ResourceType.UserDefaults;
                    Appdefaults.UserId = UserId;
                    Appdefaults.CreatedDate = dateTimeOfOperation;
                    Appdefaults.ModifiedDate = dateTimeOfOperation;
                    Appdefaults.TeamspaceId = finxContext.TeamspaceId.Value;
                    Appdefaults.SolutionId = SolutionIdResponse;
                    Appdefaults.Key = x.Key;
                    Appdefaults.KeyCategory = x.KeyCategory;
                    Appdefaults.KeyValue = x.KeyValue;
                    Appdefaults.Scope = x.Scope;
                    userDefaultsInDB.Add(applicationDefaultDal.Add(Appdefaults));
                }
                // Saved in one batch, so the next call finds these rows and skips this step. If
                // both sources were empty, nothing is added and the result is an empty list with
                // status OK.
                await applicationDefaultDal.SaveChangesAsync();
            }
            List<GetApplicationDefaults> defaults = new List<GetApplicationDefaults>();
            userDefaultsInDB.ForEach(x => defaults.Add(UGMap.mapper.Map<ApplicationDefaults, GetApplicationDefaults>(x)));

            serviceResponse.ResponseStatus = ResponseStatus.OK;
            serviceResponse.Result = defaults;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }
        #endregion

        #region Update
        /// <summary>
        /// Edits existing user-default rows identified by ApplicationDefaultsId; no rows are
        /// created or deleted.
        /// </summary>
        public async Task<ServiceResponse<List<GetApplicationDefaults>>> UpdateUserDefaults(UpdateApplicationDefaults[] updateResourceModel, Guid UserId)
        {
            logger.LogDebug("Entering");
            ServiceResponse<List<GetApplicationDefaults>> serviceResponse = new ServiceResponse<List<GetApplicationDefaults>>();
            serviceResponse = await checkFinxContextExists(serviceResponse);
            if (serviceResponse.Errors.Count() > 0) return serviceResponse;

            User user = await userRepository.GetSingle(x => x.UserId == UserId && x.State != (short)EnumUserState.Deleted);
            if (user == null)
            {
                serviceResponse.AddError("User_NotFound", String.Format("Username doesn't exists", ""));
                serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                return serviceResponse;
            }

            List<ApplicationDefaults> response = new List<ApplicationDefaults>();
            List<ApplicationDefaults> returnResponse = new List<ApplicationDefaults>();

            var applicationDefaultsIdsInInput = updateResourceModel.Select(x => new ApplicationDefaultsProjection() { ApplicationDefaultsId = x.ApplicationDefaultsId });
            // The candidate rows are all of the user's copies in the current teamspace; the tenant
            // is not part of this filter.
            response = applicationDefaultDal.Get(x => x.UserId == UserId && x.ResourceType == (byte)ResourceType.UserDefaults
                        && x.TeamspaceId == finxContext.TeamspaceId.Value).ToList();
            var responseIdsInDatabase = response.Select(x => new ApplicationDefaultsProjection() { ApplicationDefaultsId = x.ApplicationDefaultsId });
            var applicationDefaultIdsInDB = responseIdsInDatabase.Select(x => x.ApplicationDefaultsId);
            var applicationDefaultIdsInList = applicationDefaultsIdsInInput.Select(x => x.ApplicationDefaultsId);
            // Ids in the request that are not among the candidate rows.
            var unwantedIds = (applicationDefaultIdsInList.Where(x => !applicationDefaultIdsInDB.Contains(x)));

            // Rejects with INVALID_INPUT when the user has no rows, when any requested id is
            // unknown, or when there are more inputs than rows. Example: with rows {A, B}, input
            // [A, C] fails on C; input [A, A] passes, A is edited twice with the last values kept,
            // and A appears twice in the result.
            if (response.Count() < applicationDefaultsIdsInInput.Count() || unwantedIds.Count() != 0 || response.Count() == 0)
            {
                serviceResponse.ResponseStatus = ResponseStatus.INVALID_INPUT;
                serviceResponse.AddError("Request_Not_Valid", "Your Request cannot be processed as there is some unwanted data in your Request");
                logger.LogDebug("Unwanted data in the Request");
                return serviceResponse;
            }

            foreach (var input in updateResourceModel)
            {
                // First() finds a match for every input, because each id was checked against
                // response above. Category, key and value are replaced; Scope and SolutionId are
                // kept.
                ApplicationDefaults obj = response.Where(x => x.ApplicationDefaultsId == input.ApplicationDefaultsId).First();
                obj.KeyCategory = input.Category;
                obj.Key = input.KeyName;
                obj.KeyValue = input.KeyValue;
                // .Value throws InvalidOperationException when FinxContext has no logged-in user
                // id.
                obj.ModifiedBy = finxContext.LoggedInUserId.Value;
                obj.ModifiedDate = DateTime.UtcNow;
                returnResponse.Add(obj);
            }

            // Persists the edits made on the entities read above.
            await applicationDefaultDal.SaveChangesAsync();

            // Audit logging
            string newValues = GetAuditAppDefaultValues(response);
            // The audit entry serializes every candidate row, edited or not, with Guid.Empty as
            // the resource id and no old values.
            AuditLogger.Audit(finxContext.LoggedInUserId, EnumResourceType.UserDefaults, Guid.Empty, string.Empty, newValues, "", EnumActivity.Update);

            List<GetApplicationDefaults> defaults = new List<GetApplicationDefaults>();
            returnResponse.ForEach(x => defaults.Add(UGMap.mapper.Map<ApplicationDefaults, GetApplicationDefaults>(x)));

            serviceResponse.ResponseStatus = ResponseStatus.OK;
            serviceResponse.Result = defaults;
            logger.LogDebug("Exiting");
            return serviceResponse;
        }
        #endregion
        #endregion

        #region Private Functions
        /// <summary>
        /// Adds at most one error to the given response and returns that same object; callers test
        /// Errors to decide whether to stop. With no teamspace id it sets INVALID_INPUT. If GetById
        /// returns errors, because the teamspace is missing, is disabled or lacks ViewTeams access
        /// for the user, it sets BAD_REQUEST.
        /// </summary>
        private async Task<ServiceResponse<List<GetApplicationDefaults>>> checkFinxContextExists(ServiceResponse<List<GetApplicationDefaults>> serviceResponse)
        {
            logger.LogDebug("Entering");
            if (!finxContext.TeamspaceId.HasValue)
            {
                serviceResponse.ResponseStatus = ResponseStatus.INVALID_INPUT;
                serviceResponse.AddError("Teamspace_Not_Present", "Unable to find TeamSpace");
                logger.LogDebug("Teamspace is null");
            }
            else
            {
                ServiceResponse<TeamSpaceModel> validatedModel =
                    await teamSpaceService.GetById(finxContext.TeamspaceId.Value);
                if (validatedModel.Errors.Count() > 0)
                {
                    serviceResponse.ResponseStatus = ResponseStatus.BAD_REQUEST;
                    serviceResponse.AddError("Teamspace_Not_Associated", "There is no associated Teamspace");
                    logger.LogDebug("Teamspace not associated");
                }
            }
            logger.LogDebug("Exiting");
            return serviceResponse;
        }
        #endregion
    }
}
