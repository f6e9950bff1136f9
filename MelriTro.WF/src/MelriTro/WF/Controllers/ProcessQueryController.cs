/*
 * Exposes two process endpoints outside any library or solution route: process history looked up
 * by store and file, and bulk reassignment of work. History queries go through
 * IProcessQueryService with debug log lines before and after the call, and reassignment goes
 * through IProcessOperationService together with the injected FinxContext. Both results are
 * returned through the base class's GetResponse.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Extensions.Logging;

using MelriTro.Auth;
using MelriTro.SharedInfra;
using MelriTro.Shared;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.WF.Controllers
{
    [RoutePrefix("api/v1/wf/process")]
    public class ProcessQueryController : FinxApiController
    {
        private readonly IProcessQueryService processQueryService = null;
        private readonly IProcessOperationService processOperationService = null;
        private readonly FinxContext finxContext = null;
        private readonly ILogger<ProcessQueryController> Logger;

        public ProcessQueryController(IProcessQueryService processQueryService,
            ILogger<ProcessQueryController> logger,
            FinxContext finxContext,
            IProcessOperationService processOperationService) : base(finxContext)
        {
            this.processQueryService = processQueryService;
            this.finxContext = finxContext;
            Logger = logger;
            this.processOperationService = processOperationService;
        }

        [HttpGet]
        [Route("HistoryByFileId")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.View, Scope: -1)]
        public IHttpActionResult HistoryByFileId(Guid StoreId, Guid FileId, bool IncludeChild = false)
        {
            Logger.LogDebug("Entering");

            // StoreId, FileId and IncludeChild are bound from the query string; when IncludeChild
            // is omitted it is false.
            var response = processQueryService.GetProcessHistoryByFileId(StoreId, FileId, IncludeChild);

            Logger.LogDebug("Exiting");

            return GetResponse(response);
        }

        [HttpPost]
        [Route("bulkreassignment")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.Manage, Scope: -1)]
        public async Task< IHttpActionResult> BulkReassignment([FromBody]BulkReassingmentModel JsonData)
        {
            // The shared request context is passed explicitly alongside the body model, so the
            // service works against this request's context.
            var response = await processOperationService.BulkReassignmentAsync(finxContext, JsonData);

            return GetResponse(response);
        }
    }
}
