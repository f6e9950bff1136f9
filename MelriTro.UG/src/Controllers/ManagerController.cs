/*
 * Serves manager relationships under api/v1/ug/managers: listing the account's managers with OData
 * query options, listing the reportees of one manager, and assigning a manager to a user. Each
 * action brackets a single IManagerService call with debug logs and converts the service result
 * with GetResponse.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using Microsoft.AspNet.OData.Query;
using MelriTro.Shared;
using Microsoft.Extensions.Logging;

namespace MelriTro.UG.Controllers
{
    [RoutePrefix("api/v1/ug/managers")]
    public class ManagerController : FinxApiController
    {
        private readonly IManagerService managerService = null;
        private readonly FinxContext finxContext = null;
        private readonly ILogger<ManagerController> logger = null;

        public ManagerController(IManagerService managerService, FinxContext finxContext, ILogger<ManagerController> logger) : base(finxContext)
        {
            this.managerService = managerService;
            this.finxContext = finxContext;
            this.logger = logger;
        }

        /// <summary>
        /// The OData options bound from the query string are forwarded unchanged, so any filtering,
        /// ordering or paging they describe is left to GetAllManagersForAccount.
        /// </summary>
        [HttpGet, Route("")]
        [ValidateAccountAndUser]
        [ValidateOdataQuery]
        [FinxAuthorization(EnumAuthorization.ManageUser)]
        public async Task<IHttpActionResult> Get(ODataQueryOptions<UserModel> odataQueryOptions)
        {
            logger.LogDebug("Manager Controller Get method Started.");
            var result = await managerService.GetAllManagersForAccount(odataQueryOptions);
            logger.LogDebug("Manager Controller Get method completed.");
            return GetResponse(result);
        }

        /// <summary>
        /// Unlike the other actions this one is synchronous: GetAllReporteeForManager is called
        /// without await, and its result goes straight to GetResponse.
        /// </summary>
        [HttpGet, Route("{managerId}/users")]
        [ValidateAccountAndUser]
        [ValidateOdataQuery]
        [FinxAuthorization(EnumAuthorization.ManageUser)]
        public IHttpActionResult Get(Guid managerId)
        {
            logger.LogDebug("Manager Controller Get by id method Started.");
            var result = managerService.GetAllReporteeForManager(managerId);
            logger.LogDebug("Manager Controller Get by id method completed.");
            return GetResponse(result);
        }

        /// <summary>
        /// Both ids come from the route, but the service receives the user id first and the manager
        /// id second, reversing the URL order.
        /// </summary>
        [HttpPost, Route("{managerId}/users/{userId}")]
        [ValidateAccountAndUser]
        [ValidateOdataQuery]
        [FinxAuthorization(EnumAuthorization.EditUser)]
        public async Task<IHttpActionResult> Post(Guid managerId, Guid userId)
        {
            logger.LogDebug("Manager Controller Post method Started.");
            var result = await managerService.UpdateManagerOfUser(userId, managerId);
            logger.LogDebug("Manager Controller Post method completed.");
            return GetResponse(result);
        }
    }
}
