/*
 * Exposes one authorized GET endpoint that reports whether bulk reassignment is available to the
 * caller. The request's FinxContext comes in through the constructor and is also handed to the
 * FinxApiController base. The context is passed whole to IBulkReassignmentService, and the base
 * class's GetResponse turns the service result into the HTTP reply.
 */
using System;
using System.Data.SqlClient;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.DAL;
using MelriTro.DAL.Entities.UG;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.UG;
using MelriTro.SharedInfra.Validators;
using System.Data.Entity;

namespace MelriTro.UG.Controllers
{
    using global::MelriTro.Shared;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;

    [RoutePrefix("api/v1/ug")]
    [ValidateAccountAndUser]
    public class BulkReassignmentController : FinxApiController
    {
        private readonly FinxContext finxContext = null;
        private readonly ILogger<BulkReassignmentController> logger = null;
        private readonly IBulkReassignmentService iBulkReassignmentService = null;

        /// <summary>
        /// The same context instance is kept here and given to the base, so both work with one
        /// request's account and user.
        /// </summary>
        public BulkReassignmentController(FinxContext finxContext, IBulkReassignmentService iBulkReassignmentService, ILogger<BulkReassignmentController> logger) : base(finxContext)
        {
            this.finxContext = finxContext;
            this.logger = logger;
            this.iBulkReassignmentService= iBulkReassignmentService;
        }

        [ValidateAccountAndUser]
        [Authorize]
        [HttpGet]
        [Route("isBulkReassignmentAccessible")]
        public async Task<IHttpActionResult> Get()
        {
            logger.LogDebug("Get Host Details method started.");
            // Debug lines surround the call, so if the service throws, the completion line is
            // never written.
            var result = await iBulkReassignmentService.IsBulkReassignmentAccessible(finxContext);
            logger.LogDebug("Get Host Details method completed.");
            return GetResponse(result);
        }
    }
}
