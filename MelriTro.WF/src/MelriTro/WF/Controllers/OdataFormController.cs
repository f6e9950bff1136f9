/*
 * Serves two read-only OData GET endpoints, one for draft solutions and one for form solutions,
 * each gated by account and user validation and Access-level authorization. Each action hands off
 * to an injected service and returns the queryable carried in its response. EnableQuery then
 * applies the client's filter, sort and paging options, with $top capped at 100.
 */
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models.WF;
using MelriTro.Workflow;
using MelriTro.Auth;
using MelriTro.SharedInfra.Validators;
using Microsoft.AspNet.OData;
using System.Web.Http;
using MelriTro.WF.Interfaces;
using System.Linq;
using System.Threading.Tasks;
using System.Resources;

namespace MelriTro.WF.Controllers
{
    public class OdataFormController : FinxOdataController
    {
        private readonly FinxContext finxContext = null;        
        private readonly IDraftsService draftService = null;
        private readonly IProcDefService procDefService = null;

        public OdataFormController(FinxContext finxContext, IDraftsService currentDraftService, IProcDefService currentProcDefService) : base(finxContext)
        {
            this.finxContext = finxContext;            
            this.draftService = currentDraftService;
            this.procDefService = currentProcDefService;
        }

        /// <summary>
        /// This method is used to get drafts solution model data
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Access)]
        [EnableQuery(MaxTop = 100)]
        public async Task<IQueryable<DraftSolutionModel>> GetDrafts()
        {
            // The draft service is awaited and the queryable in its Result is returned; OData
            // query options are applied to it afterwards.
            var response = await this.draftService.GetDrafts();
            return response.Result;
        }


        [HttpGet]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.Access)]
        [EnableQuery(MaxTop = 100)]
        public IQueryable<FormSolutionModel> GetFormSolutions()
        {
            // This action is synchronous and, unlike GetDrafts, passes the request context to the
            // service explicitly.
            var response = this.procDefService.GetFormSolutions(finxContext);
            return response.Result;
        }
    }
}
