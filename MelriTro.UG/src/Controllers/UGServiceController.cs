/*
 * A Web API controller routed under api/ug/UGService. Only the POST action calls a service: it
 * passes the body string to IUGService.CreatePolicy and maps the returned number to a 200 or a
 * 400. The GET, PUT and DELETE actions return fixed or id-formatted text without calling the
 * service or changing any state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Results;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;

namespace MelriTro.UG.Controllers
{
    [RoutePrefix("api/ug/UGService")]
    public class UGServiceController : MelriTro.Shared.FinxApiController
    {

        private readonly ILogger<UGServiceController> Logger;

        private readonly MelriTro.SharedInfra.IServices.IUGService UGService = null;
        private readonly FinxContext finxContext = null;
        /// <summary>
        /// The same FinxContext instance goes both to the base controller and to the local field.
        /// </summary>
        public UGServiceController(IUGService UGService, ILogger<UGServiceController> logger, FinxContext finxContext) : base(finxContext)
        {
            this.UGService = UGService;
            Logger = logger;
            this.finxContext = finxContext;
        }

        // GET api/<controller>
        [Route("")]
        public async Task<IHttpActionResult> Get()
        {
            Logger.LogDebug("Test from UGServiceController get method.");
            // Task.FromResult wraps a synchronous result so that the action fits its async
            // signature.
            return await Task.FromResult(Ok(new string[] { "value1", "value2" }));
        }

        // GET api/<controller>/5
        [Route("{id:int}")]
        public async Task<IHttpActionResult> Get(int id)
        {
            Logger.LogDebug("Test from UGServiceController get by id method.");
            return await Task.FromResult(Ok(string.Format("value: {0}", id)));
        }

        // POST api/<controller> 
        [Route("")]
        public async Task<IHttpActionResult> Post([FromBody] string value)
        {
            var response = await UGService.CreatePolicy(value);
            // Any result below 5, including zero and negative values, counts as success. A result
            // of 5 or more yields a 400 that names the value, so 4 gives OK and 5 gives
            // BadRequest.
            if (response < 5)
            {
                return Ok("Policy: " + value + " created successfull");
            }
            return BadRequest("Policy Name: " + value + " is not valid.");
        }

        // PUT api/<controller>/5
        [Route("{id:int}")]
        public async Task<IHttpActionResult> Put(int id, [FromBody] string value)
        {
            // The id and body are neither stored nor validated, so the reply is always OK with the
            // id echoed back.
            return await Task.FromResult(Ok(string.Format("ID {0} updated successfully", id)));
        }

        // DELETE api/<controller>/5
        [Route("{id:int}")]
        public async Task<IHttpActionResult> Delete(int id)
        {
            // No deletion takes place; any integer id gets the same success text.
            return await Task.FromResult(Ok(string.Format("ID {0} deleted successfully", id)));
        }
    }
}
