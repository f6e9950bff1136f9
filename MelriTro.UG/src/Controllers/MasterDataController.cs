/*
 * Serves the time zone list at GET api/v1/masterdata/timezones to any caller that passes the
 * standard Authorize check. The action logs debug lines around a single IMasterDataService call
 * and returns its ServiceResponse through GetResponse.
 */
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using Microsoft.Extensions.Logging;
using System;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Web.Http;

namespace MelriTro.UG.Controllers
{
    [RoutePrefix("api/v1/masterdata")]
    public class MasterDataController : FinxApiController
    {
        private readonly IMasterDataService masterDataService = null;
        private readonly FinxContext bradadorContext = null;
        private readonly ILogger<MasterDataController> logger = null;

        public MasterDataController(IMasterDataService masterDataService, 
                                    ILogger<MasterDataController> logger, 
                                    FinxContext context) : base(context)
        {
            this.bradadorContext = context;
            this.masterDataService = masterDataService;
            this.logger = logger;

        }

        [HttpGet]
        [Route("timezones")]
        [Authorize]
        public async Task<IHttpActionResult> Get()
        {
            logger.LogDebug("MasterDataController Get method Started.");

            var result = await masterDataService.GetTimeZones();

            logger.LogDebug("UserContoller Get method completed.");

            return GetResponse(result);
        }
    }
}
