/*
 * Exposes HTTP endpoints for workflow process instances under a library and solution route:
 * completing, cancelling, aborting, reassigning performers, launching form processes, and reading
 * actions, history, performers, locked-task counts and the lifecycle view. Each action binds
 * route, query and body values and hands them to IProcessOperationService, or to
 * IAssignmentService for unlocking tasks. Most results go through the base class's GetResponse,
 * while a few return bare values. The injected FinxContext is passed explicitly to some service
 * calls, and the admin history endpoint writes a teamspace into it before querying.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json.Linq;

using MelriTro.Auth;
using MelriTro.SharedInfra;
using MelriTro.Shared;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.SharedInfra.Validators;
using MelriTro.Workflow;

namespace MelriTro.WF.Controllers
{
    /// <summary>
    /// The prefix supplies libraryid and solutionid, which Web API binds case-insensitively to
    /// parameters such as solutionId and libraryId in the actions below.
    /// </summary>
    [RoutePrefix("api/v1/wf/library/{libraryid}/solutions/{solutionid}")]
    [ValidateAccountAndUser]
    public class ProcessController : FinxApiController
    {
        /// <summary>
        /// Shared request context, also handed to the base constructor; passed to service calls
        /// that take it as an argument and modified by ProcessesHistoryForAdmin.
        /// </summary>
        private readonly FinxContext finxContext;
        private readonly IProcessOperationService processOperationService;
        private readonly IAssignmentService iAssignmentService;
        public ProcessController(IProcessQueryService process, 
                                IProcessOperationService processOperation,
                                IAssignmentService iAssignmentService,
                                FinxContext finxContext) : base(finxContext)
        {
            this.finxContext = finxContext;
            this.processOperationService = processOperation;
            this.iAssignmentService = iAssignmentService;
        }
        [HttpPost]
        [Route("dataitem/{dataitemid}/process/{processid}/CompleteAction")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.View, Scope: -1)]
        [FinxSolutionAuthorization(SolutionAuthLevel.ChildNode, "dataitemid", EnumAuthorization.ExecuteProcess)]
        [ValidateModel]
        public async Task<IHttpActionResult> CompleteAction([FromBody]JObject JsonData, [FromUri]Guid libraryid, [FromUri]Guid solutionid, [FromUri]Guid dataitemid, [FromUri]Guid processid)
        {
            var response = await processOperationService.ForcedComplete(JsonData, libraryid, solutionid, dataitemid, processid);
            return GetResponse(response);
        }

        [HttpPost]
        [Route("dataitem/{dataitemid}/process/{processid}/CancelAction")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.View, Scope: -1)]
        public async Task<IHttpActionResult> CancelAction([FromBody]JObject JsonData, [FromUri]Guid libraryid, [FromUri]Guid solutionid, [FromUri]Guid dataitemid, [FromUri]Guid processid)
        {
            var response = await processOperationService.CancelProcess(JsonData, libraryid, solutionid, dataitemid, processid);
            return GetResponse(response);
        }

        [HttpGet]
        [Route("dataitem/{dataitemid}/process/{processid}/ProcessActions")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.View, Scope: -1)]
        [FinxSolutionAuthorization(SolutionAuthLevel.ChildNode, "dataitemid", EnumAuthorization.ViewSolution)]
        [ValidateModel]
        public async Task<IHttpActionResult> GetProcessActionsByDataItem([FromUri]Guid libraryid, [FromUri]Guid solutionid, [FromUri]Guid dataitemid, [FromUri]Guid processId)
        {
            // The explicit cast means the returned object must be a Task<ServiceResponse<object>>
            // at run time, or an InvalidCastException is thrown before anything is awaited.
            var result = await (Task<ServiceResponse<object>>)processOperationService.GetProcessActionsByDataItem(finxContext, libraryid, solutionid, dataitemid, processId);

            return GetResponse(result);
        }

        /// <summary>
        ///Get child process exists or not based on process id
        /// </summary>
        /// <param name="processId"></param>
        /// <returns>
        /// Returns boolean true - exists
        ///         boolean false - not exists
        /// </returns>
        [HttpGet]
        [Route("dataitem/{dataitemid}/process/{processid}/ChildProcessExists")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.View, Scope: -1)]
        [FinxSolutionAuthorization(SolutionAuthLevel.ChildNode, "dataitemid", EnumAuthorization.ViewSolution)]
        public bool ChildProcessExists([FromUri]Guid processId)
        {
            // Returns the bool directly instead of going through GetResponse, so the caller
            // receives a bare true or false. The route's dataitemid is not bound here; it is only
            // referenced by name in the solution authorization attribute.
            return processOperationService.GetChildProcesssExists(processId);
        }

        [HttpPost]
        [Route("procdef/{procDefId}/formprocess")]
        [ValidateAccountAndUser]
        [FinxSolutionAuthorization(SolutionAuthLevel.SolutionNode, "solutionid", EnumAuthorization.ExecuteSolution)]
        public async Task<bool> LaunchFormProcess([FromUri]Guid libraryid, [FromUri]Guid solutionId, [FromUri]Guid procDefId, [FromBody]FormProcessRequestModel formProcessRequestModel)
        {
            // Copies the request body into the start model, filling ListId from the route's
            // solution id and ProcDefId and SolutionLibraryId from the route. The body must be
            // present because its properties are read directly.
            var formProcessStartModel = new FormProcessStartModel
            {
                Comments = formProcessRequestModel.Comments,
                ItemId = formProcessRequestModel.ItemId,
                ItemTitle = formProcessRequestModel.ItemTitle,
                ListId = solutionId,
                ProcessName = formProcessRequestModel.ProcessName,
                ProcDefId = procDefId,
                SolutionLibraryId = libraryid,
                ParticipantsInfo = formProcessRequestModel.ParticipantsInfo
            };

            // Any exception from starting the process propagates out of the action, so true is
            // returned only after StartFormProcess has completed.
            await processOperationService.StartFormProcess(formProcessStartModel);

            return true;
        }

        [HttpGet]
        [Route("dataitem/{dataitemid}/process/{processid}/ProcessesHistory")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.View, Scope: -1)]
        [FinxSolutionAuthorization(SolutionAuthLevel.ChildNode, "dataitemid", EnumAuthorization.ViewSolution)]
        public IHttpActionResult HistoryByProcessId([FromUri]Guid solutionId, [FromUri]Guid processid, Guid? ParentAssignmentId = null, bool IsChild = false)
        {
            // A missing ParentAssignmentId query value becomes Guid.Empty, so the service always
            // receives a concrete Guid. For example, a request with no query string calls the
            // service with IsChild false and Guid.Empty.
            if (!ParentAssignmentId.HasValue) ParentAssignmentId = Guid.Empty;

            ServiceResponse<System.Collections.Generic.List<ProcessHistoryModel>> response = processOperationService.GetProcessHistoryByProcessId(solutionId,processid, IsChild, ParentAssignmentId.Value);
            return GetResponse(response);
        }

        [HttpPost]
        [Route("dataitem/{dataitemid}/process/{processid}/ProcessesHistoryForAdmin")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.Manage, Scope: -1)]
        public IHttpActionResult ProcessesHistoryForAdmin([FromBody]JObject teamspaceId, [FromUri]Guid solutionId, [FromUri]Guid processid, Guid? ParentAssignmentId = null, bool IsChild = false)
        {
            if (!ParentAssignmentId.HasValue) ParentAssignmentId = Guid.Empty;

            // Overwrites TeamspaceId on the shared context before the history query runs, so this
            // request's context carries the teamspace from the body. The body must hold a
            // teamspaceId value in a form the Guid constructor accepts, or the constructor throws.
            finxContext.TeamspaceId = new Guid(teamspaceId["teamspaceId"].ToString());
            // Uses the same service call as HistoryByProcessId; only the context's teamspace and
            // the attributes on the action differ.
            ServiceResponse<System.Collections.Generic.List<ProcessHistoryModel>> response = processOperationService.GetProcessHistoryByProcessId(solutionId, processid, IsChild, ParentAssignmentId.Value);
            return GetResponse(response);
        }

        [HttpGet]
        [Route("dataitem/{dataitemid}/process/{processid}/Performers")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.View, Scope: -1)]
        [FinxSolutionAuthorization(SolutionAuthLevel.ChildNode, "dataitemid", EnumAuthorization.ExecuteProcess)]
        public IHttpActionResult PerformersbyProcessId([FromUri]Guid processid)
        {
            ServiceResponse<System.Collections.Generic.IList<SwimlaneListModel>> response = processOperationService.GetAllPerformersByProcessId(processid);
            return GetResponse(response);
        }

        [HttpPost]
        [Route("dataitem/{dataitemid}/process/{processid}/ReassignPerformer")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.View, Scope: -1)]
        [FinxSolutionAuthorization(SolutionAuthLevel.ChildNode, "dataitemid", EnumAuthorization.ExecuteProcess)]
        public async Task<IHttpActionResult> ReassignPerformer([FromBody]ReassignPerformerData JsonData, [FromUri]Guid processid)
        {
            var response = await processOperationService.ReassignPerformer(JsonData, processid);
            return GetResponse(response);
        }

        [HttpGet]
        [Route("extended")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.View, Scope: -1)]
        public async Task<IHttpActionResult> Get(Guid libraryId, Guid solutionid)
        {
            // Passes the current HttpRequestMessage along with the context, so the service has
            // access to the incoming request itself.
            var serviceResponse = await processOperationService.GetLibrarayProcessesExtendedAsync(finxContext, libraryId, solutionid, Request);

            return GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("dataitem/{dataitemid}/process/{processid}/AbortAction")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.View, Scope: -1)]
        [FinxSolutionAuthorization(SolutionAuthLevel.ChildNode, "dataitemid", EnumAuthorization.ExecuteProcess)]
        [ValidateModel]
        public async Task<IHttpActionResult> AbortAction([FromBody]JObject JsonData, [FromUri]Guid libraryid, [FromUri]Guid solutionid, [FromUri]Guid dataitemid, [FromUri]Guid processid)
        {
            // Of the bound values, only the body and the process id are forwarded; the other route
            // ids are not passed to the service.
            var response = await processOperationService.Abort(JsonData, processid);
            return GetResponse(response);
        }

        [HttpGet]
        [Route("process/lockedTaskCount/{processid}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.View, Scope: -1)]
        [ValidateModel]
        public int GetProcessLockedTaskCount([FromUri] Guid processid)
        {
            // Returns the count as a bare int rather than wrapping it with GetResponse.
            return processOperationService.GetProcessLockedTaskCount(processid);
        }

        [HttpGet]
        [Route("process/UnlockAllTask/{processid}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.View, Scope: -1)]
        [ValidateModel]
        public bool UnlockAllTask([FromUri] Guid processid)
        {
            // Delegates to the assignment service, not the process operation service, and returns
            // its bool directly.
            return iAssignmentService.UnlockAllTasks(processid);
        }

        [HttpGet]
        [Route("ProcDef/{procdefid}/process/{processid}/ProcessLifeCycleView")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.View, Scope: -1)]
        public async Task<IHttpActionResult> GetProcessLifeCycleView([FromUri] Guid solutionId, [FromUri] Guid processid, [FromUri] Guid procdefid)
        {
            // The service takes the ids in the order process, solution, process definition, which
            // differs from their order in the route.
            var response = await processOperationService.GetProcessLifeCycleView(processid, solutionId, procdefid);
            return GetResponse(response);
        }
    }
}
