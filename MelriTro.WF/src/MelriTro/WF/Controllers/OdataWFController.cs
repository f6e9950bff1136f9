using Microsoft.AspNet.OData;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Workflow;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.Auth;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.SharedInfra.Validators;
using MelriTro.Workflow.Interfaces;

namespace MelriTro.WF.Controllers
{
    /// <summary>
    /// OData query endpoints for tasks, solutions, processes, assignments and workflow
    /// configuration. Each one is guarded by account, authorization or solution-level attributes.
    /// </summary>
    public class OdataWFController : FinxOdataController
    {
        private readonly ITaskService taskService = null;
        private readonly FinxContext finxContext = null;        
        private readonly IProcDefService procDefService = null;
        private readonly IServerConfigurationService configurationService = null;
        private readonly IProcessOperationService processOperationService = null;
        private readonly ISVNameGenService svNameGenService = null;

        public OdataWFController(ITaskService taskService, FinxContext finxContext, 
                            IProcDefService procDefService,
                            IServerConfigurationService configurationService,
                            IProcessOperationService processService, ISVNameGenService svNameGenService) : base(finxContext)
        {
            this.taskService = taskService;
            this.finxContext = finxContext;            
            this.procDefService = procDefService;
            this.configurationService = configurationService;
            this.processOperationService = processService;
            this.svNameGenService = svNameGenService;
        }

        /// <summary>
        /// This method is used to get all my app tasks (i.e. tasks which are not SmartView(ExcelSoln) tasks)
        /// For Portal and Mobile Apps
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Access)]
        [EnableQuery(MaxTop = 100)]
        public IQueryable<TaskModel> GetMyAppTasks()
        {
            // Result is read synchronously from the service response, as in most actions here, and
            // returned for EnableQuery to shape.
            var response = this.taskService.GetMyAppTasks();
            return response.Result;
        }

        /// <summary>
        /// This method is used to get list of excel solutions i.e. smartviews solutions
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Access)]
        [EnableQuery(MaxTop = 100)]
        public IQueryable<ExcelSolutionModel> GetExcelSolutions()
        {
            var response = this.procDefService.GetExcelSolutions(finxContext);
            return response.Result;
        }

        /// <summary>
        /// Only the framework Authorize attribute and an account check guard this action, with no
        /// FinxAuthorization level.
        /// </summary>
        [HttpGet]
        [ValidateAccountAndUser]
        [EnableQuery(MaxTop = 100)]
        [Authorize]
        public IQueryable<WFServerConfigurationModel> GetPluginsConfig()
        {
            var response = this.configurationService.GetPlugins();
            return response.Result;
        }

        /// <summary>
        /// Returns the Key details of Workflow Configuration
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Edit)]
        [EnableQuery]
        public IQueryable<WFServerConfigurationModel> GetWorkflowConfigKeyDetails()
        {
            // EnableQuery sets no MaxTop here, unlike the list endpoints above, and reading
            // requires Edit authorization.
            var response = configurationService.GetWorkflowConfigKeyDetails();
            return response.Result;
        }

        /// <summary>
        /// This is used to get mobile processes assigned to solution.
        /// </summary>
        /// <param name="libraryId"></param>
        /// <param name="solutionid"></param>
        /// <returns>IQueryable ProcessModelOData</returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Access)]
        public async Task<IQueryable<ProcessModelOData>> getsolutionprocesses([FromODataUri] string libraryId, [FromODataUri] string solutionid)
        {
            // new Guid throws FormatException for an id that is not a valid Guid, and
            // ArgumentNullException for a null one. The request then fails before the service is
            // called. The same holds for every string id parsed in this controller.
            var response = await processOperationService.GetSolutionProcesses(finxContext, new System.Guid(libraryId), new System.Guid(solutionid));
            return response.Result;
        }

        /// <summary>
        /// This method is used to fetch all processes in the system when the request type is not specified
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Access)]
        public IQueryable<ProcessModelOData> getallprocesses()
        {
            var response = processOperationService.GetAllProcesses(finxContext);
            return response.Result;
        }

        /// <summary>
        /// It is used to get all runnning processes and there assignment.
        /// </summary>
        /// <param name="processId"></param>
        /// <param name="dataitemid"></param>
        /// <returns>IQueryable<AssignmentViewModel></returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Access)]
        [FinxSolutionAuthorization(SolutionAuthLevel.Solution, "dataitemid", EnumAuthorization.ViewControlPanel)]
        public IQueryable<AssignmentViewModel> GetManageAssignmentsByProcessId([FromODataUri] string processId, [FromODataUri] string dataitemid)
        {
            // dataitemid is not read in the method body. It is consumed by
            // FinxSolutionAuthorization, which checks ViewControlPanel on that solution.
            var response = processOperationService.GetAllAssignmentsByProcessId(finxContext, new System.Guid(processId));
            return response.Result;
        }

        /// <summary>
        /// It is used to get all runnning processes and there assignment by Admin of a site
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="processId"></param>
        /// <param name="dataitemid"></param>
        /// <returns></returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Admin)]
        [FinxSolutionAuthorization(SolutionAuthLevel.Solution, "dataitemid", EnumAuthorization.ViewControlPanel)]
        public IQueryable<AssignmentViewModel> GetManageAssignmentsByProcessIdForAdmin([FromODataUri] string appId, [FromODataUri] string processId, [FromODataUri] string dataitemid)
        {
            // This overwrites the teamspace on the shared request context, so the lookup and
            // anything else using this context in the request runs against the app given in appId.
            finxContext.TeamspaceId = new System.Guid(appId);
            var response = processOperationService.GetAllAssignmentsByProcessId(finxContext, new System.Guid(processId));
            return response.Result;
        }

        /// <summary>
        /// This is used to get Assignment assigned to a specified user only.
        /// </summary>
        /// <param name="UserId"></param>
        /// <returns>IQueryable<AssignmentViewModel></returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Admin)]
        public IQueryable<AssignmentViewModel> GetAllUserAssignmentForBulkReassignment([FromODataUri] string UserId)
        {
            // The target user comes from the URI rather than the logged-in user, so Admin
            // authorization is required.
            var response = processOperationService.GetAllUserAssignmentForBulkReassignment(finxContext, new System.Guid(UserId));
            return response.Result;
        }

        /// <summary>
        /// This API is used to get all the running process which are assigned to user, used in Bulk Assignment in admin
        /// </summary>
        /// <param name="UserId"></param>
        /// <returns></returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Admin)]
        public IQueryable<BulkReassignmentProcessModel> GetAllRunningProcessOfUserForBulkReassignment([FromODataUri] string UserId)
        {
            // Returns processes rather than assignments for the same user. It pairs with the
            // assignment query above for bulk reassignment.
            var response = processOperationService.GetAllRunningProcessOfUserForBulkReassignment(finxContext, new System.Guid(UserId));
            return response.Result;
        }

        /// <summary>
        /// To get the list of MyTasks for operations(i.e. Based on the search text, fetch the apps which are sharepoint sites)
        /// To fetch 'Apps' belonging to Operations page
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Admin)]
        public IQueryable<TaskForOperationsModel> GetTasksForOperations()
        {
            // Action is declared as Admin because Admin privilege is required for getting SP sites list

            var response = taskService.GetAppTasksForOperations();
            // Admin is required here because the service lists sites, which needs Admin privilege.
            return response.Result;
        }

        /// <summary>
        /// To get the list of MyTasks for operations(i.e. Based on the search text, fetch the apps which are sharepoint sites)
        /// To fetch 'Apps' belonging to Operations page
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Admin)]
        public IQueryable<TaskModel> GetTasksForOperationsWithDetails([FromODataUri] string TeamspaceId, [FromODataUri] string UserId)
        {
            // Action is declared as Admin because Admin privilege is required for getting SP sites list

            var response = taskService.GetAppTasksForOperationsDetails(new System.Guid(TeamspaceId), new System.Guid(UserId));
            // The teamspace and user are passed as parsed Guids, not through finxContext, so the
            // query runs for the given teamspace even if it differs from the caller's.
            return response.Result;
        }

        /// <summary>
        /// This is used to get Operations Assignment assigned to a specified user only.
        /// </summary>
        /// <param name="UserId"></param>
        /// <returns>IQueryable<AssignmentViewModel></returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Admin)]
        public IQueryable<AssignmentViewModel> GetAllUserOperationsAssignmentForBulkReassignment([FromODataUri] string UserId, [FromODataUri] string TeamspaceId)
        {
            // Unlike the admin variant that sets finxContext.TeamspaceId, this passes the
            // teamspace to the service alongside the unchanged context.
            var response = processOperationService.GetAllUserOperationsAssignmentForBulkReassignment(finxContext, new System.Guid(UserId), new System.Guid(TeamspaceId));
            return response.Result;
        }

        /// <summary>
        /// This API is used to get all the running process which are in Operations (includePortalView)and User Assigned
        /// </summary>
        /// <param name="UserId"></param>
        /// <returns></returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Admin)]
        public IQueryable<BulkReassignmentProcessModel> GetAllRunningOperationsProcessOfUserForBulkReassignment([FromODataUri] string UserId, [FromODataUri] string TeamspaceId)
        {
            // The operations counterpart of the running-process query, scoped by the given
            // teamspace as well as the user.
            var response = processOperationService.GetAllRunningOperationsProcessOfUserForBulkReassignment(finxContext, new System.Guid(UserId), new System.Guid(TeamspaceId));
            return response.Result;
        }

        /// <summary>
        /// This API is used to get the process which are running and all specified days of due dates from current date for notification 
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Admin)]
        public IQueryable<ProcessDueDateCountModel> GetProcessWithDueDates()
        {
            // Returns counts of running processes grouped by upcoming due dates. The day ranges
            // are chosen inside the service.
            var response = processOperationService.GetProcessWithDueDates(finxContext);
            return response.Result;
        }

        /// <summary>
        /// This is used to get mobile process assigned to solution in site.
        /// </summary>
        /// <param name="SolutionId"></param>
        /// <param name="LibraryId"></param>
        /// <returns>IQueryable ProcessModelOData</returns>
        [HttpGet]
        [EnableQuery]
        [FinxAuthorization(EnumAuthorization.Admin)]
        public IQueryable<ProcessModelOData> getallprocessesForSolutionForSite([FromODataUri] string SolutionId, [FromODataUri] string LibraryId, [FromODataUri] string teamSpaceId)
        {
            // The context is not passed here. Scope comes only from the three ids in the URI, so
            // all of them must be valid Guids.
            var response = processOperationService.getallprocessesForSolutionForSite(new System.Guid(SolutionId), new System.Guid(LibraryId), new System.Guid(teamSpaceId));
            return response.Result;
        }
    }
}
