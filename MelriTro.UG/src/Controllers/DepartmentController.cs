/*
 * Exposes admin-only HTTP endpoints that create, bulk-delete and update departments, each a thin
 * pass-through to the injected IDepartmentService. Every action writes a debug log line on entry
 * and on exit, awaits one service call and hands the returned ServiceResponse to the base class's
 * GetResponse to build the HTTP result.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using Microsoft.Extensions.Logging;

namespace MelriTro.UG.Controllers
{
    /// <summary>
    /// All three routes below hang off this prefix, so a create is a POST to api/v1/ug/department
    /// and an update is a POST to api/v1/ug/department/{id}/update.
    /// </summary>
    [RoutePrefix("api/v1/ug/department")]
    public class DepartmentController : FinxApiController
    {
        private readonly IDepartmentService DepartmentService = null;
        private readonly FinxContext bradadorContext = null;
        private readonly ILogger<DepartmentController> logger = null;

        public DepartmentController(IDepartmentService DepartmentService, FinxContext bradadorContext, ILogger<DepartmentController> logger) : base(bradadorContext)
        {
            this.DepartmentService = DepartmentService;
            this.bradadorContext = bradadorContext;
            this.logger = logger;
        }

        [HttpPost]
        [Route("")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.Admin)]
        public async Task<IHttpActionResult> Post([FromBody] CreateDepartmentModel dept)
        {
            logger.LogDebug("Entering");
            ServiceResponse<Department_Model> serviceResponse = await DepartmentService.CreateDepartment(dept, true);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Deletion is a POST to the delete route, with a JSON array of department Guids in the
        /// body; the whole array goes to the service in one call rather than one call per id.
        /// </summary>
        [HttpPost]
        [Route("delete")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Admin)]
        public async Task<IHttpActionResult> DeleteMultipleDepartments([FromBody] Guid[] departmentIds)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = await DepartmentService.DeleteMultipleDepartments(departmentIds);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// The {id} route segment fills the Id parameter because Web API matches parameter names
        /// without regard to case; the body carries the new values and the id picks which
        /// department the service updates.
        /// </summary>
        [HttpPost]
        [Route("{id}/update")]
        [ValidateModel]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Admin)]
        public async Task<IHttpActionResult> EditDepartment([FromBody] CreateDepartmentModel dept, [FromUri] Guid Id)
        {
            logger.LogDebug("Entering");
            ServiceResponse<bool> serviceResponse = await DepartmentService.UpdateDepartment(dept, Id);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }
    }
}
