/*
 * Exposes workflow task operations over HTTP: completing a task, reassigning it, setting a review
 * date, listing possible reassignees, fetching a solution's tasks with custom columns, and locking
 * or unlocking a form. Each action unpacks its input, awaits one ITaskService call and wraps the
 * resulting ServiceResponse with GetResponse. The admin reassignee lookup is the only action that
 * changes the injected FinxContext before calling the service.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Microsoft.AspNet.OData.Routing;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using MelriTro.Workflow.Interfaces;

namespace MelriTro.WF.Controllers
{
    [RoutePrefix("api/v1/wf/Task")]
    public class TaskController : FinxApiController
    {
        private readonly ILogger<TaskController> Logger;
        private readonly ITaskService taskService = null;
        private readonly FinxContext finxContext = null;

        public TaskController(ITaskService taskService, ILogger<TaskController> logger, FinxContext finxContext) : base(finxContext)
        {
            this.taskService = taskService;
            this.finxContext = finxContext;
            Logger = logger;
        }

        [HttpPost]
        [Route("CompleteTask")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.Edit)]
        public async Task<IHttpActionResult> CompleteTask([FromBody] CompleteTaskModel completeTask)
        {
            Logger.LogDebug("Entering CompleteTask");

            var serviceResponse = await taskService.CompleteTask(completeTask);
            Logger.LogDebug("Exiting CompleteTask");
            return this.GetResponse(serviceResponse);
        }


        [HttpPost]
        [Route("reassignTask")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.Edit)]
        public async Task<IHttpActionResult> reassignTask([FromBody] ReassignTask reassignTask)
        {
            Logger.LogDebug("Entering CompleteTask");

            // Only the assignment ID, actor ID and note are passed on from the body model.
            var serviceResponse = await taskService.ReAssignment(reassignTask.AssignmentId, reassignTask.ActorId, reassignTask.Note);
            Logger.LogDebug("Exiting CompleteTask");
            return this.GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("SetReviewDate/{AssignmentId:Guid}")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.Edit)]
        public async Task<IHttpActionResult> SetReviewDate(Guid AssignmentId)
        {
            Logger.LogDebug("Entering CompleteTask");

            // Only a GUID-shaped path segment matches this route, so AssignmentId arrives already
            // parsed.
            var serviceResponse = await taskService.SetReviewDate(AssignmentId);
            Logger.LogDebug("Exiting CompleteTask");
            return this.GetResponse(serviceResponse);
        }

        [HttpGet]
        [Route("GetReassignees/{AssignmentId:Guid}")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.Edit)]
        public async Task<IHttpActionResult> GetReassignees(Guid AssignmentId)
        {
            Logger.LogDebug("Entering GetReassignees");
            var result = await taskService.GetReassignees(AssignmentId);
            Logger.LogDebug("Exiting GetReassignees");
            return this.GetResponse(result);
        }


        [HttpGet]
        [Route("GetReassignees/Admin/{TeamspaceId:Guid}/{UserId:Guid}/{AssignmentId:Guid}")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.TeamAdminEdit)]
        public async Task<IHttpActionResult> GetReassignees(Guid TeamspaceId, Guid UserId,Guid AssignmentId)
        {
            Logger.LogDebug("Entering GetReassignees");
            // This overload overwrites the context's teamspace and logged-in user with the route
            // values before the shared lookup, so reassignees are computed as for that user; it
            // needs TeamAdminEdit rather than Edit.
            finxContext.TeamspaceId = TeamspaceId;
            finxContext.LoggedInUserId = UserId;
            var result = await taskService.GetReassignees(AssignmentId);
            Logger.LogDebug("Exiting GetReassignees");
            return this.GetResponse(result);
        }

        [HttpGet]
        [Route("extended/{solutionid}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Edit)]
        public async Task<IHttpActionResult> Get(Guid solutionid)
        {
            // The whole request message is handed to the service along with the solution ID.
            var serviceResponse = await taskService.GetMyAppTasksWithCustomColumn(solutionid, Request);
            return this.GetResponse(serviceResponse);
        }

        [HttpPost]
        [Route("lock")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Edit)]
        public async Task<IHttpActionResult> LockForm([FromBody] JObject JObject)
        {
            // ProcessId, AssignmentId, InternalTag and lockForm must all be present in the body; a
            // missing key gives a null token and an exception, and new Guid throws on text that is
            // not a GUID.
            Guid ProcessId = new Guid(JObject["ProcessId"].ToString());
            Guid AssignmentId = new Guid(JObject["AssignmentId"].ToString());
            int InternalTag = Convert.ToInt32((int)JObject["InternalTag"]);
            bool LockForm = (bool)JObject["lockForm"];

            // One service call covers both locking and unlocking, chosen by the lockForm flag.
            var serviceResponse = await taskService.LockTask(ProcessId, AssignmentId, InternalTag, LockForm);
            return this.GetResponse(serviceResponse);
        }
    }
}
