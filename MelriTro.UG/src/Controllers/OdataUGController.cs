/*
 * Serves read-only OData query endpoints over server connections, credentials, policies, roles,
 * licences, teamspaces, users, activation codes, groups, delegations, departments, job titles,
 * time zones, locales, workflow defaults, databases, web services, infrastructure services and
 * system jobs. Every action blocks on an injected service's task and returns the IQueryable it
 * yields without materializing it. The [EnableQuery] filter then applies the client's $filter,
 * $orderby, $select, $skip and $top to that queryable before the response is serialized. Each
 * action is guarded by [Authorize] or a FinxAuthorization permission, on top of the class-level
 * account and user check. The shared FinxContext supplies the logged-in user id to the two actions
 * that scope results to the caller.
 */
using Microsoft.AspNet.OData;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Logging;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Validators;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.IServices;

using MelriTro.SharedInfra.Enums;
using MelriTro.DAL.Entities.UG;

using MelriTro.DAL.Entities;
using MelriTro.SharedInfra.Models.UG;

namespace MelriTro.UG.Controllers
{
    /// <summary>
    /// Applied at class level, so the account and user validation runs for every action below,
    /// including the two that also carry it on the method.
    /// </summary>
    [ValidateAccountAndUser]
    public class OdataUGController : FinxOdataController
    {
        /// <summary>
        /// All service fields are readonly and set once in the constructor, so the = null
        /// initializers are always overwritten during construction and nothing changes them
        /// afterwards.
        /// </summary>
        private readonly ISAPService _sapService = null;
        private readonly IPolicyService policyService = null;
        private readonly FinxContext finxContext = null;
        private readonly ISAPCredentialsService SAPCredentialsService = null;
        private readonly ILicenseService LicenseService = null;
        private readonly ITeamSpaceService TeamspaceService = null;
        private readonly IUserService userService = null;
        private readonly IActivationCodeService activationCodeService = null;
        private readonly IGroupService groupService = null;
        private readonly IOutOfOfficeDelegationService outOfOfficeDelegationService = null;
        private readonly IDepartmentService departmentService = null;
        private readonly ITitleService titleService = null;
        private readonly ITimezoneService timeZoneService = null;
        private readonly ILocaleService localeService = null;
        private readonly IApplicationDefaultsService applicationDefaultsService = null;

        private readonly IConnectionsService connectionService = null;
        private readonly IExternalWebServicesService externalWebServices = null;
        private readonly IInfraService infraService = null;
        private readonly ISchedulerService schedulerService = null;
      

        /// <summary>
        /// The same FinxContext goes to the base controller and to the finxContext field; GetMyRole
        /// and GetMyPolicies read the caller's id from that field.
        /// </summary>
        public OdataUGController(
                                        ISAPService sapService,
                                        ITimezoneService timeZoneService,
                                        ILocaleService localeService,
                                        IPolicyService policyService, ISAPCredentialsService SAPCredentialsService,
                                        ILicenseService LicenseService, ITeamSpaceService TeamspaceService, IUserService UserService,
                                        IConnectionsService connectionsService, IExternalWebServicesService externalWebServices, IActivationCodeService activationCodeService, IGroupService groupService, IDepartmentService departmentService, IOutOfOfficeDelegationService outOfOfficeDelegationService, ITitleService titleService, ISchedulerService schedulerService,
                                        FinxContext finxContext,
                                        IApplicationDefaultsService applicationDefaultsService,
                                        IInfraService infraService
                                    ) : base(finxContext)
        {
            _sapService = sapService;
            this.policyService = policyService;
            this.finxContext = finxContext;
            this.SAPCredentialsService = SAPCredentialsService;
            this.LicenseService = LicenseService;
            this.TeamspaceService = TeamspaceService;
            userService = UserService;
            this.activationCodeService = activationCodeService;
            this.groupService = groupService;
            this.outOfOfficeDelegationService = outOfOfficeDelegationService;
            this.departmentService = departmentService;
            this.titleService = titleService;
            this.timeZoneService = timeZoneService;
            connectionService = connectionsService;
            this.externalWebServices = externalWebServices;
            this.applicationDefaultsService = applicationDefaultsService;
            this.infraService = infraService;
            this.schedulerService = schedulerService;
            this.localeService = localeService;
        }

        /// <summary>
        /// MaxTop = 100 makes the OData layer reject a request whose $top exceeds 100, for example
        /// $top=500; actions with a bare [EnableQuery] set no such cap here.
        /// </summary>
        [HttpGet]
        [EnableQuery(MaxTop = 100)]
        [FinxAuthorization(EnumAuthorization.Settings_Servers)]
        public IQueryable<SAPServerConfigurationGetAll> GetSap()
        {
            // .Result waits synchronously for the service task; if the task faults, the error
            // surfaces wrapped in an AggregateException rather than as the inner exception.
            return _sapService.GetSAPServers().Result;
        }

        [HttpGet]
        [EnableQuery(MaxTop = 100)]
        [FinxAuthorization(EnumAuthorization.Settings_Servers)]
        public IQueryable<SAPServerConfigurationGetAll> GetSapTeamspace()
        {
            return _sapService.GetSAPTeamSpace().Result;
        }

        #region Odata interface 

        /// <summary>
        /// The teamspace id is bound from the OData URI by [FromODataUri], which parses it as an
        /// OData literal; this action needs only an authenticated caller, not a specific
        /// permission.
        /// </summary>
        [HttpGet]
        [EnableQuery]
        [Authorize]
        public IQueryable<GetPolicyModelForOdata> GetPolicies([FromODataUri] Guid teamSpaceID)
        {
            return policyService.GetPolicies(teamSpaceID).Result;
        }
        [HttpGet]
        [EnableQuery]
        [Authorize]
        public IQueryable<AppRoleModel> GetMyRole()
        {
            // Roles are looked up for the caller's own id from the context, so the request itself
            // cannot name another user; the nullable id is passed as is, not unwrapped with
            // .Value.
            var result = userService.GetRolesOfUser(finxContext.LoggedInUserId).Result;

            return result;
        }



        [HttpGet]
        [EnableQuery]
        [Authorize]
        public IQueryable<GetPolicyModelForOdata> GetMyPolicies()
        {
            // Scoped the same way as GetMyRole: the user id is the logged-in user from the context
            // rather than a request parameter.
            return policyService.GetMyPolicies(finxContext.LoggedInUserId).Result;
        }

        /// <summary>
        /// Without [HttpGet], Web API still maps this action to GET because its name starts with
        /// Get; the same holds for GetCredsTeamspaces and GetConnectionNames.
        /// </summary>
        [EnableQuery(MaxTop = 100)]
        [Authorize]
        public IQueryable<SapCredsGet> GetCreds()
        {
            return SAPCredentialsService.GetAllSapCred().Result;
        }


        [EnableQuery(MaxTop = 100)]
        [Authorize]
        public IQueryable<SapCredsGet> GetCredsTeamspaces()
        {
            return SAPCredentialsService.GetAllSapCredTeamspaces().Result;
        }
        [EnableQuery(MaxTop = 100)]
        [Authorize]
        public IQueryable<SAPProjection> GetConnectionNames()
        {
            // Uses GetConnectionWithoutCreds rather than GetAllSapCred, returning SAPProjection
            // rows instead of SapCredsGet under the same [Authorize] guard and page cap.
            return SAPCredentialsService.GetConnectionWithoutCreds().Result;
        }


        [HttpGet]
        [EnableQuery]
        [Authorize]
        public IQueryable<GetLicenseModel> GetLicenses()
        {
            return LicenseService.GetLicense().Result;
        }

        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Settings_Servers)]
        public IQueryable<TeamSpaceModel> GetTeamspaces()
        {
            return TeamspaceService.GetTeamspaces().Result;
        }

        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Settings_Servers)]
        public IQueryable<OdataUserModel> GetUsers()
        {
            return userService.GetUsers().Result;
        }
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.ManageUserAndActivationCode)]
        public IQueryable<GetActivationCodeModel> GetActivationCodes()
        {
            return activationCodeService.GetActivationCodes().Result;
        }

        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Settings)]
        public IQueryable<ODataGroupModel> GetGroups()
        {
            return groupService.GetGroups().Result;
        }
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Settings_Servers)]
        public IQueryable<OdataOutOfOfficeDelegationModel> GetDelegations()
        {
            // Passes false to GetDelegations; GetDelegationsForAdmin makes the identical call with
            // true and demands ViewAllWorkFlows instead of Settings_Servers.
            return outOfOfficeDelegationService.GetDelegations(false).Result;
        }

        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.ViewAllWorkFlows)]
        public IQueryable<OdataOutOfOfficeDelegationModel> GetDelegationsForAdmin()
        {
            return outOfOfficeDelegationService.GetDelegations(true).Result;
        }
        /// <summary>
        /// ValidateAccountAndUser repeats the class-level attribute here and on GetJobTitles; both
        /// actions require the Settings permission.
        /// </summary>
        [HttpGet]
        [EnableQuery]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Settings)]
        public IQueryable<Department_Model> GetDepartments()
        {
            return departmentService.GetDepartments().Result;
        }
        [HttpGet]
        [EnableQuery]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Settings)]
        public IQueryable<Title_Model> GetJobTitles()
        {
            return titleService.GetJobTitles().Result;
        }

        /// <summary>
        /// GetTimeZone and GetLocale share the ManageTimezone permission and differ only in the
        /// service they read from.
        /// </summary>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.ManageTimezone)]
        public IQueryable<TimeZoneModel> GetTimeZone()
        {
            return timeZoneService.GetTimezone().Result;
        }

        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.ManageTimezone)]
        public IQueryable<LocaleModel> GetLocale()
        {
            return localeService.GetLocale().Result;
        }

        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.ModifyWorkFlowAdminSettings)]
        public IQueryable<GetWorkflowDefaults> GetDefaultsOfWorkflowOdata()
        {
            return applicationDefaultsService.GetDefaultsOfWorkflowOdata().Result;
        }



        /// <summary>
        /// GetDatabases and GetDatabasesTeamspace, like the web service pair below, share the
        /// Settings_Servers permission and differ only in which service method supplies the
        /// queryable.
        /// </summary>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Settings_Servers)]
        public IQueryable<DatabaseModel> GetDatabases()
        {
            return connectionService.GetDatabases().Result;
        }

        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Settings_Servers)]
        public IQueryable<DatabaseModel> GetDatabasesTeamspace()
        {
            return connectionService.GetDatabasesTeamspace().Result;
        }

        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Settings_Servers)]
        public IQueryable<ExternalWebServiceModel> GetWebServices()
        {
            return externalWebServices.GetWebServices().Result;
        }

        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Settings_Servers)]
        public IQueryable<ExternalWebServiceModel> GetWebServicesTeamspace()
        {
            return externalWebServices.GetWebServicesTeamspace().Result;
        }
        /// <summary>
        /// This action and getAllSystemJobs carry an explicit [HttpGet] and require
        /// ModifyWorkFlowAdminSettings, the same permission as GetDefaultsOfWorkflowOdata.
        /// </summary>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.ModifyWorkFlowAdminSettings)]
        public IQueryable<GetInfraServicedetails> getAllServices()
        {
            return infraService.GetAll().Result;
        }
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.ModifyWorkFlowAdminSettings)]
        public IQueryable<SystemJobDetailsGet> getAllSystemJobs()
        {
            return schedulerService.GetAllSystemJobs().Result;
        }

        /// <summary>
        /// GetGroupsList requires Settings_Servers while GetGroups requires Settings, so a caller
        /// may be allowed one group list and not the other.
        /// </summary>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Settings_Servers)]
        public IQueryable<ODataGroupListModel> GetGroupsList()
        {
            return groupService.GetGroupsList().Result;
        }

        #endregion Odata interface 
    }
}
