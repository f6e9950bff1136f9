/*
 * Handles solution deployment, server information, solution validation and name template upkeep
 * for a library's solutions. Deploy, server information and validation await IWorkflowService and
 * pass its ServiceResponse to GetResponse. Name template save, update and delete call
 * ISVNameGenService, read the Result of what it returns, and send back that string or an exception
 * message as the whole response. Routes starting with ~ bypass the library prefix, so they carry
 * no libraryId. The name service receives the request's FinxContext in the constructor, before any
 * action runs.
 */
using AutoMapper;
using IISOle;
using MelriTro.Auth;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using MelriTro.Shared;
using MelriTro.WF.Controllers;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared.Models;
using MelriTro.SharedInfra.IServices.WF;
using MelriTro.Workflow;
using MelriTro.ComposerFormPackager;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using MelriTro.SharedInfra.IServices;

namespace MelriTro.WF.Controllers
{
    /// <summary>
    /// Workflow API Controller
    /// </summary>
    /// <response code="400">Bad Request</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="422">Unprocessable entity</response>
    /// <response code="500">Internal Server Error</response>
    [RoutePrefix("api/v1/wf/library/{libraryId}/solutions")]
    [ValidateAccountAndUser]
    public class WorkflowController : FinxApiController
    {
        private FinxContext finxContext;
        private readonly IWorkflowService workflowService = null;
        private readonly ISVNameGenService svNameGenService = null;


        public WorkflowController(IWorkflowService workflowService,
            FinxContext finxContext, ISVNameGenService svNameGenService) : base(finxContext)
        {
            this.finxContext = finxContext;
            this.workflowService = workflowService;
            this.svNameGenService = svNameGenService;
            // Handing over the context here means every later name template call in this
            // controller works with this request's FinxContext.
            svNameGenService.setfinxContext(finxContext);
        }

        /// <summary>
        /// Deploys the solution
        /// </summary>
        /// <param name="solutionModel">Solution Model </param>
        /// <returns></returns>
        [Route("{solutionid}/Deploy")]
        [FinxAuthorization(EnumAuthorization.Edit)]
        [FinxSolutionAuthorization(SolutionAuthLevel.Library, "libraryId", EnumAuthorization.Deploy, false, null, null, false)]
        [ValidateModel]
        [HttpPost]
        public async Task<IHttpActionResult> POST([FromBody]SolutionModelWithGraph solutionModel) 
        {
            var response = await workflowService.Deploy(finxContext, solutionModel);

            return this.GetResponse(response);
        }

        [Route("~/api/v1/wf/solution/GetServerInfo")]
        [Authorize]
        [HttpGet]
        public async Task<IHttpActionResult> GetServerInfo()
        {
            var response = await workflowService.GetServerConfiguration(finxContext);
            return this.GetResponse(response);
        }

        [Route("~/api/v1/wf/solution/ValidateSolution")]
        [Authorize]
        [HttpPost]
        [ValidateModel]
        public async Task<IHttpActionResult> ValidateSolution(ValidateSolutionRequest file)
        {
            var response = await workflowService.ValidateSolution(file);
            return this.GetResponse(response);
        }

        [Route("~/api/v1/wf/solution/GetOOBSolutions")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Edit)]
        [HttpGet]
        public IHttpActionResult GetWorkFlows()
        {
            // Display names returned as a fixed list; they differ from the identifiers
            // WFServiceController.GetWorkFlows returns, such as NoDataReview.
            List<string> processDefList = new List<string>();
            processDefList.Add("No Data Review Process");
            processDefList.Add("Review And Post - One Step");
            processDefList.Add("Review And Post – Separately");
            processDefList.Add("Custom Workflow");
            return Ok(processDefList);
        }

        /// <summary>
        /// Gets the list of NameTemplates
        /// </summary>    
        /// <returns></returns>
        [Authorize]
        [Route("NameTemplate/{type}")]
        [HttpGet]
        public IHttpActionResult GetNameTemplates([FromUri] int Type)
        {
            // The {type} route segment binds to the Type parameter because Web API matches
            // parameter names without regard to case.
            var response = svNameGenService.GetNameTemplates(Type);
            return this.GetResponse(response);
        }


        [Authorize]
        [Route("NameTemplate/save")]
        [HttpPost]
        public string SaveNameTemplate([FromBody] SVNameGenModel svNameGen)
        {
            string returnMessage = "";
            try
            {
                // A template is saved only when the posted ID is null; a model that already has an
                // ID gets an empty string back and nothing is saved.
                if (svNameGen.ID == null)
                {                   
                    var responseResult = svNameGenService.saveNameTemplate(svNameGen);                    
                    returnMessage = responseResult.Result;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write(ex);
                // No HTTP error status is produced here: the exception message becomes the
                // response string and is returned like a normal result.
                returnMessage = ex.Message;
            }
            return returnMessage;
        }

        [Authorize]
        [Route("NameTemplate/{id}/update")]
        [HttpPost]
        public string UpdateNameTemplate([FromBody] SVNameGenModel svNameGen, [FromUri] int id)
        {
            string returnMessage = "";
            try
            {
                // The route ID selects the template to update, and the body model supplies the new
                // values.
                var responseResult = svNameGenService.updateTemplateObject(id,svNameGen);
                returnMessage = responseResult.Result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write(ex);
                returnMessage = ex.Message;
            }
            return returnMessage;
        }


        [Authorize]
        [Route("NameTemplate/{id}/delete")]
        [HttpDelete]
        public string DeleteNameTemplate([FromUri] int Id)
        {
            string response = "";
            try
            {
                // Same shape as update: the service's result string, or the exception message on
                // failure, is the whole response.
                var responseResult = svNameGenService.DeleteNameTemplate(Id);
                response= responseResult.Result;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write(ex);
                response = ex.Message;
            }
            return response;
        }

        [Authorize]
        [Route("~/api/v1/wf/tmplate/newName/{template}/{typeid}")]
        [HttpPost]
        public string newNameTemplate([FromUri] int typeid,[FromBody] string solutionid, [FromUri] string template)
        {
            Guid? formid;
            // An empty body means no solution and gives a null form ID; any other text must be a
            // GUID, or Guid.Parse throws, and that exception is not caught here.
            if (string.IsNullOrEmpty(solutionid)) formid = null;
            else formid= Guid.Parse(solutionid);

            string returnValue = "";
            // The template text comes from the URL path, and the generated name is returned as a
            // plain string.
            returnValue = this.svNameGenService.MakeNameFromTemplate(template,formid, Convert.ToInt32(typeid));
            return returnValue;
        }
        
    }
}
