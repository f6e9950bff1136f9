/*
 * Serves the infrastructure API under api/v1/common/infra. Services use it to register and to
 * report state, sub-state, health, worker settings and queue journaling. Callers use it to read
 * connection, SQL Server, node, data model and queue details. Each action forwards its route id
 * and body to IInfraService and wraps the service's result with GetResponse; only the ping action
 * builds its own response. Registration is guarded by handshake validation, and the later
 * per-service calls take the service's Guid from the route.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.DAL;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.SharedInfra.Validators;
using Microsoft.Extensions.Logging;

namespace MelriTro.UG.Controllers
{
    [RoutePrefix("api/v1/common/infra")]
    public class InfraController : FinxApiController
    {
        private readonly FinxContext bradadorContext = null;
        private readonly ILogger<InfraController> logger = null;
        private readonly IInfraService infraService = null;
        private readonly IInfraNodeRepository infraNodeRepository = null;
        private readonly IInfraServiceRepository infraServiceRepository = null;
        private readonly IAuthorizationService authorizationService = null;
        private IJobManager jobManager = null;

        public InfraController(FinxContext context,
                               ILogger<InfraController> logger,
                               IInfraService infraService,
                               IJobManager jobManager,
                               IInfraNodeRepository infraNodeRepository,
                               IInfraServiceRepository infraServiceRepository,
                               IAuthorizationService authorizationService) : base(context)
        {
            this.bradadorContext = context;
            this.logger = logger;
            this.infraService = infraService;
            this.infraNodeRepository = infraNodeRepository;
            this.infraServiceRepository = infraServiceRepository;
            this.authorizationService = authorizationService;
            this.jobManager = jobManager;
        }

        [HttpGet]
        [Route("connectionstring")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.UGController)]
        public IHttpActionResult GetConnectionString()
        {
            // The service returns its response synchronously here, and the result is wrapped as it
            // is.
            var result = infraService.GetConnectionString();
            return GetResponse(result);
        }


        /// <summary>
        /// This is the only action guarded by ValidateHandshake instead of ValidateAccountAndUser,
        /// and it declares no FinxAuthorization level. nodeDetails has no [FromBody], yet Web API
        /// binds a complex type from the body by default.
        /// </summary>
        [HttpPost]
        [Route("service/register")]
        [ValidateHandshake]
        public async Task<IHttpActionResult> RegisterService(InfraServicePostModel nodeDetails)
        {
            var infraNodeData = await infraService.RegisterService(nodeDetails);
            return GetResponse(infraNodeData);
        }

        /// <summary>
        /// The route template names its segment servideId, and that name must match the action's
        /// parameter for binding to fill it.
        /// </summary>
        [HttpPost]
        [Route("service/{servideId}/unregister")]
        [FinxAuthorization(EnumAuthorization.UGController)]
        public async Task<IHttpActionResult> UnRegisterService(Guid servideId)
        {
            var result = await infraService.UnRegisterService(servideId);
            return GetResponse(result);
        }


        /// <summary>
        /// The update, updatestatus and updatehealth routes each call a different service method
        /// (state, sub-state and health). Each has its own body model, and all are keyed by the
        /// same route Guid.
        /// </summary>
        [HttpPost]
        [Route("service/{servideId}/update")]
        [FinxAuthorization(EnumAuthorization.UGController)]
        public async Task<IHttpActionResult> UpdateServiceStatus(Guid servideId, [FromBody] InfraServiceStatusPutModel infraServicePutModel)
        {
            var result = await infraService.UpdateServiceState(servideId, infraServicePutModel);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("service/{servideId}/updatestatus")]
        [FinxAuthorization(EnumAuthorization.UGController)]
        public async Task<IHttpActionResult> UpdateServiceRunningStatus(Guid servideId, [FromBody] InfraServiceSubStatusPutModel infraServicePutModel)
        {
            var result = await infraService.UpdateServiceSubState(servideId, infraServicePutModel);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("service/{servideId}/updatehealth")]
        [FinxAuthorization(EnumAuthorization.UGController)]
        public async Task<IHttpActionResult> UpdateServiceHealth(Guid servideId, [FromBody] InfraServiceHealthPutModel infraServicePutModel)
        {
            var result = await infraService.UpdateServiceHealth(servideId, infraServicePutModel);
            return GetResponse(result);
        }

        /// <summary>
        /// The ping action has no authorization or validation attributes and never calls the
        /// service; it reports only the configured auth mode.
        /// </summary>
        [HttpGet]
        [Route("pinghost")]
        public IHttpActionResult Get()
        {
            logger.LogDebug("Checking the auth mode");
            var result = new ServiceResponse<PingModel>();
            var mode = UtilityFunctions.GetAuthMode();
            // A null or empty setting is not treated as an error. A warning is logged and
            // "Windows" is used, so a missing setting still yields AuthMode "Windows" with a
            // Success status.
            if (string.IsNullOrEmpty(mode))
            {
                logger.LogWarning("Auth Mode setting missing in config file");
                mode = "Windows";
            }
            result.Result = new PingModel { AuthMode = mode };
            result.ResponseStatus = ResponseStatus.Success;
            logger.LogDebug("Auth mode is " + mode);
            return GetResponse(result);
        }

        [HttpGet]
        [Route("sqlserverdetails")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.UGController)]
        public async Task<IHttpActionResult> GetSQLServerDetails()
        {
            // The SQL Server details come from a synchronous service call, even though the action
            // is declared async.
            var sqlserver= infraService.GetSQLServerDetails();
            return GetResponse(sqlserver);
        }

        [HttpGet]
        [Route("getActiveNodes")]
        public async Task<IHttpActionResult> GetActiveNodes()
        {
            // Returns the service's list of nodes together with their endpoints; this action and
            // the data model action below declare no authorization attribute.
            var data = await infraService.GetNodesWithEndpoints();
            return GetResponse(data);
        }

        [HttpGet]
        [Route("getDataModel")]
        public async Task<IHttpActionResult> GetDataModel()
        {
            var data= await infraService.GetDataModelValidationDetails();
            return GetResponse(data);
        }

        [HttpPost]
        [Route("service/{serviceId}/workercapability")]
        [FinxAuthorization(EnumAuthorization.UGController)]
        public async Task<IHttpActionResult> UpdateWFEWorkerCapability(Guid serviceId, [FromBody] bool workerCapability)
        {
            var result = await infraService.UpdateWFEWorkerCapability(serviceId, workerCapability);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("service/{serviceId}/workerstate")]
        [FinxAuthorization(EnumAuthorization.UGController)]
        public async Task<IHttpActionResult> UpdateWorkerState(Guid serviceId, [FromBody] bool workerState)
        {
            var result = await infraService.UpdateWorkerState(serviceId, workerState);
            return GetResponse(result);
        }

        /// <summary>
        /// Unlike the service/... routes, this route and the next one put the serviceId straight
        /// after the prefix, e.g. api/v1/common/infra/{serviceId}/UpdateQueueJournaling.
        /// </summary>
        [HttpPost]
        [Route("{serviceId}/UpdateQueueJournaling")]
        [FinxAuthorization(EnumAuthorization.UGController)]
        public async Task<IHttpActionResult> UpdateQueueJournaling(Guid serviceId, [FromBody] InfraNodeQueuesDetail infraNodeQueuesDetail)
        {
            // The body must be present, because its MachineName, QueueName and UseJournalQueue are
            // read directly. They are passed to the service as three separate arguments alongside
            // the route's serviceId.
            var result = await infraService.UpdateQueueJournaling(serviceId, infraNodeQueuesDetail.MachineName, infraNodeQueuesDetail.QueueName, infraNodeQueuesDetail.UseJournalQueue);
            return GetResponse(result);
        }
        
        [HttpGet]
        [Route("{serviceId}/GetInfraNodeQueuesDetail")]
        [FinxAuthorization(EnumAuthorization.UGController)]
        public async Task<IHttpActionResult> GetInfraNodeQueuesDetail(Guid serviceId)
        {
            var apiResult = await infraService.GetQueuesDetail(serviceId); 
            return GetResponse(apiResult);
        }
    }
}
