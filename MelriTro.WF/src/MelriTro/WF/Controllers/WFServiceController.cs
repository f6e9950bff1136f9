/*
 * Offers a mix of workflow endpoints: two test gets that echo fixed values or the query user name,
 * task completion by integer ID, starting a process from the current FinxContext, completing an
 * assignment from route values, and a fixed list of workflow definition names. Put and Delete
 * check only the ID and store nothing.
 */
using MelriTro.SharedInfra;
using MelriTro.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Microsoft.Extensions.Logging;
using MelriTro.Workflow.Interfaces;
using System.Threading.Tasks;
using MelriTro.SharedInfra.IServices;

namespace MelriTro.WF.Controllers
{
    [RoutePrefix("api/wf/WFService")]
    
        public class WFServiceController : FinxApiController
    {
        private readonly ILogger<WFServiceController> Logger;
        private readonly IWFService wFService = null;
        private readonly IProcess iprocess = null;
        private readonly FinxContext finxContext = null;

        public WFServiceController(IWFService pwFService, IProcess iprocess, ILogger<WFServiceController> logger
                                    , FinxContext finxContext) : base(finxContext)
        {
            wFService = pwFService;
            this.iprocess = iprocess;
            Logger = logger;
            this.finxContext = finxContext;
        }


        [Route("")]
        public async Task<IHttpActionResult> Get()
        {   
            Logger.LogDebug("Test from wfservice controller get method.");
            return await Task.FromResult(Ok(new string[] { "value1", "value2" }));
        }

        /// <summary>
        /// Shares the empty route with the parameterless Get; Web API picks this one when a
        /// UserName query value is supplied.
        /// </summary>
        [Route("")]
        public async Task<IHttpActionResult> Get([FromUri]string UserName)
        {
            Logger.LogDebug("Test from wfservice controller get username method.");

            return await Task.FromResult(Ok(UserName));
        }


        [Authorize]
        [Route("{id:int}")]
        public IHttpActionResult Get(int id)
        {
            // The asynchronous service call runs on the thread pool while the request thread
            // blocks on Result until it finishes, so a service failure surfaces as an
            // AggregateException.
            bool result = Task.Run(async () => { return await wFService.CompleteTask(id); }).Result;
            return Ok(result);
        }

        [Authorize]
        [Route("")]
        public async Task<IHttpActionResult> Post([FromBody]string value)
        {
            // The posted string is not read; the process starts from the injected FinxContext
            // alone.
            await iprocess.Start(finxContext);
            return Ok("Process started successfull");
        }


        [HttpPost]
        [Authorize]
        [Route("Assignment/{assignmentid}/{approver}/{note}")]
        public IHttpActionResult PostAssignment([FromUri] Guid assignmentid, [FromUri] bool approver, [FromUri]string note)
        {
            // approver and note come from the URL path, so the note must fit in a single
            // URL-encoded path segment.
            iprocess.CompleteAssignment(assignmentid, approver, note);

            return Ok("Process completed successfull");
        }

        [HttpGet]
        [Route("GetWorkFlows")]
        public IHttpActionResult GetWorkFlows()
        {
            List<string> processDefList = new List<string>();
            processDefList.Add("NoDataReview");
            processDefList.Add("ReviewAndPostOneStep");
            processDefList.Add("ReviewAndPostSeparately");
            processDefList.Add("Custom");
            return Ok(processDefList);
        }

        [Route("{id:int}")]
        public IHttpActionResult Put(int id, [FromBody]string value)
        {
            // Any ID above 10 returns 404 and any other returns 200 with an empty body; nothing is
            // changed either way.
            if (id > 10)
            {
                return NotFound();
            }

            return Ok();
        }

        [Route("{id:int}")]
        public IHttpActionResult Delete(int id)
        {
            if (id > 10)
            {
                return NotFound();
            }

            return Ok();
        }
    }
}
