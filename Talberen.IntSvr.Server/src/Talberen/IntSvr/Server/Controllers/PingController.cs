/*
 * Serves three routes under api/v1/is/ping: a bare HEAD check, a version query and a SAP
 * connection test. Only the connection test carries the account, user and authorisation
 * attributes. The other two routes have none of them. The version and connection routes delegate
 * to the injected ping service and convert its result through the base controller.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices.IS;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;

namespace Talberen.IntSvr.Server.Controllers
{
    [RoutePrefix("api/v1/is/ping")]
    public class PingController : FinxApiController
    {
        private readonly IPingService _iPingService = null;

        public PingController(IPingService iPingService, FinxContext context) : base(context)
        {
            _iPingService = iPingService;
        }

        /// <summary>
        /// It answers 200 with an empty body and never calls the ping service, so it reports only
        /// that the host is routing requests.
        /// </summary>
        [HttpHead]
        [Route("")]
        public HttpResponseMessage Head()
        {
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// GET api/v1/is/ping/version has no validation or authorisation attributes, unlike the
        /// connection test below.
        /// </summary>
        [HttpGet]
        [Route("version")]
        public async Task<IHttpActionResult> Get()
        {
            var result = await _iPingService.GetServerVersion();
            return GetResponse(result);
        }
        
        /// <summary>
        /// The parameter has no [FromBody], but Web API binds complex types from the body by
        /// default.
        /// </summary>
        [HttpPost]
        [Route("checkSapConnection")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ISInternalAPI)]
        public async Task<IHttpActionResult> TestSAPConnection(SAPServerConfigurationTestConnection logonInformation)
        {
            var result = await _iPingService.TestSAPConnection(logonInformation);
            return GetResponse(result);
        }
    }
}
