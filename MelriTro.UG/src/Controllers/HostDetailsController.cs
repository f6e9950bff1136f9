/*
 * Answers GET api/v1/ug/hostdetails by reading the HostName query value and returning whatever
 * HostDetailsService finds for it. The action carries no authorization or validation attributes,
 * and the service is injected as a concrete class rather than through an interface.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.UG.Services;

namespace MelriTro.UG.Controllers
{
    [RoutePrefix("api/v1/ug/hostdetails")]
    public class HostDetailsController : FinxApiController
    {
        private readonly FinxContext bradadorContext = null;
        private readonly ILogger<HostDetailsController> logger = null;
        private readonly HostDetailsService HostDetailsService = null;

        #region Defalut Constructor
        public HostDetailsController(
                               FinxContext bradadorContext, 
                               ILogger<HostDetailsController> logger, 
                               HostDetailsService HostDetailsService) : base(bradadorContext)
        {
            this.bradadorContext = bradadorContext;
            this.logger = logger;
            this.HostDetailsService = HostDetailsService;
        }
        #endregion Defalut Constructor

        #region GetHostDetails
        /// <summary>
        /// To Get Host Details 
        /// </summary>
        [HttpGet]
        [Route("")]
        public async Task<IHttpActionResult> GetHostDetails()
        {
            logger.LogDebug("Get Host Details method started.");

            // The host name is read straight from the current request's query string instead of
            // arriving as a bound action parameter. For example, ?HostName=web01 passes "web01" to
            // the service. If HostName is absent, this value is null and goes to the service
            // unchanged.
            string hostname = HttpContext.Current.Request.QueryString["HostName"];
            var result = await HostDetailsService.GetByHostName(hostname);

            logger.LogDebug("Get Host Details method completed.");
            return GetResponse(result);
        }
        #endregion GetHostDetails
    }
}
