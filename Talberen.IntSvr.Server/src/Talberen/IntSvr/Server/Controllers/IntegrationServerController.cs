/*
 * Exposes one authorised HTTP endpoint that passes a job update from the request body to the
 * integration server service and turns the service result into the HTTP response. The controller
 * only routes calls and holds no state of its own beyond the injected service and context.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices.IS;
using MelriTro.SharedInfra.Models.IS;
using MelriTro.SharedInfra.Validators;

namespace Talberen.IntSvr.Server.Controllers
{
    /// <summary>
    /// Combined with the action route this yields POST api/v1/is/job/update.
    /// </summary>
    [RoutePrefix("api/v1/is")]
    public class IntegrationServerController : FinxApiController
    {
        private readonly IIntegrationServerService _integrationServerService = null;
        private readonly FinxContext finxContext = null;

        /// <summary>
        /// The context goes both to the base controller and to a local field.
        /// </summary>
        public IntegrationServerController(IIntegrationServerService integrationServerService, FinxContext context) : base(context)
        {
            finxContext = context;
            _integrationServerService = integrationServerService;
        }

        [HttpPost]
        [Route("job/update")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ISInternalAPI)]
        public async Task<IHttpActionResult> Update([FromBody] UpdateServerTaskData jobData)
        {
            // The body is handed to the service unchanged, and the awaited result is converted by
            // the base class.
            var result = await _integrationServerService.UpdateTask(jobData);
            return GetResponse(result);
        }
    }
}
