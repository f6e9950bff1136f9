/*
 * Accepts ROI log records from clients under api/v1/ug/roi and asks IRoiService either to store
 * them or to sync stored logs onward. Transaction and query logs arrive as JSON lists on separate
 * routes and go to separate service methods; the sync route takes no input. Each action requires
 * an end-user caller whose account and user pass validation, and the service's result is turned
 * into the HTTP response by the base GetResponse.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices.UG;
using MelriTro.SharedInfra.Models.UG;
using MelriTro.SharedInfra.Validators;
using Microsoft.Extensions.Logging;


namespace MelriTro.UG.Controllers
{
    [RoutePrefix("api/v1/ug/roi")]
    public class RoiController : FinxApiController
    {
        #region Private Variables

        private readonly IRoiService roiService = null;
        private readonly FinxContext finxContext;
        private readonly ILogger<RoiController> logger;
        #endregion

        #region Constructors
        /// <summary>
        /// RoiController
        /// </summary>
        /// <param name="finxContext"></param>
        /// <param name="logger"></param>
        /// <param name="roiService"></param>
        public RoiController(FinxContext finxContext, ILogger<RoiController> logger, IRoiService roiService):base(finxContext)
        {
            this.finxContext = finxContext;
            this.logger = logger;
            this.roiService = roiService;
        }
        #endregion

        #region HTTPPost

        /// <summary>
        /// Save data for Post transaction log data.
        /// </summary>
        /// <param name="transactionROILogs"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("transaction")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EndUser)]
        public async System.Threading.Tasks.Task<IHttpActionResult> AddRoi( [FromBody] List<TransactionROILogs> transactionROILogs)
        {
            logger.LogDebug("RoiController AddRoi method Started.");
            // No ValidateModel attribute is applied to this action, so the list reaches the
            // service as bound, including an empty list.
            var result = await roiService.AddTransactionRoi(transactionROILogs);
            logger.LogDebug("RoiController AddRoi method completed.");
            return GetResponse(result);
        }

        /// <summary>
        /// Save data for AddQueryRoi log data.
        /// </summary>
        /// <param name="queryROILogs"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("query")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EndUser)]
        public async System.Threading.Tasks.Task<IHttpActionResult> AddQueryRoi([FromBody] List<QueryROILogs> queryROILogs)
        {
            // The debug messages use the AddRoi wording, so log lines from this action cannot be
            // told apart from AddRoi by their text alone.
            logger.LogDebug("RoiController AddRoi method Started.");
            var result = await roiService.AddQueryRoi(queryROILogs);
            logger.LogDebug("RoiController AddRoi method completed.");
            return GetResponse(result);
        }

        /// <summary>
        /// Save api for sync platform data to server
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("sync")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.EndUser)]
        public async System.Threading.Tasks.Task<IHttpActionResult> SyncRoiToServer()
        {
            // Guid.Empty is passed as the service's argument because this action takes no input;
            // which logs are synced is decided inside SyncLogsToConnect. Unlike the other two
            // actions, nothing is logged here.
            var result = await roiService.SyncLogsToConnect(Guid.Empty);
            return GetResponse(result);
        }
        #endregion

    }
}
