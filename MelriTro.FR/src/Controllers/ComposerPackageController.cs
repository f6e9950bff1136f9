/*
 * Exposes solution files over HTTP under the api/v1/fr/solutions prefix, with every action
 * accepting POST. Each action hands its work to the injected IComposerPackageService and turns the
 * returned ServiceResponse into an HTTP result through the inherited GetResponse. The create and
 * update actions first map the request body onto a SolutionFile and then fill in tenant, user and
 * teamspace from the request's FinxContext.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Http;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Services;
using System.Threading.Tasks;

namespace MelriTro.FR.Controllers
{
    [RoutePrefix("api/v1/fr/solutions")]
    public class ComposerPackageController : FinxApiController
    {
        private readonly IComposerPackageService ComposerPackageService = null;
        private readonly FinxContext finxContext = null;

        /// <summary>
        /// The same FinxContext instance is kept here and also passed to the base controller.
        /// </summary>
        public ComposerPackageController(IComposerPackageService ComposerPackageService, FinxContext finxContext) : base(finxContext)
        {
            this.ComposerPackageService = ComposerPackageService;
            this.finxContext = finxContext;
        }

        [HttpPost]
        [Route("check")]
        [Authorize]
        [ValidateAccountAndUser]
        public async Task<IHttpActionResult> CheckSolution(SolutionCheckName name)
        {
            // The service receives the whole context plus the posted name, and its integer result
            // goes back unchanged.
            ServiceResponse<int> result = await ComposerPackageService.SolutionFileExistsAsync(finxContext, name);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("get")]
        [Authorize]
        [ValidateAccountAndUser]
        public IHttpActionResult Get(SolutionCheckName name)
        {
            // Only FileName from the posted body reaches the service.
            ServiceResponse<SolutionFile> result = ComposerPackageService.GetLatestSolutionFileAsync(finxContext, name.FileName);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("")]
        [ValidateAccountAndUser]
        [ValidateModel]
        public async Task<IHttpActionResult> Post(SolutionFilePost solutionFilePost)
        {
            SolutionFile solutionFile = FRMap.mapper.Map<SolutionFilePost, SolutionFile>(solutionFilePost);
            // These values come from the request context, so they replace anything the mapper
            // copied from the body.
            solutionFile.TenantId = finxContext.TenantId.Value;
            solutionFile.CreatedBy = finxContext.LoggedInUserId.Value;
            solutionFile.TeamspaceID = finxContext.TeamspaceId.Value;
            ServiceResponse<SolutionFile> result = await ComposerPackageService.SaveSolutionFileAsync(solutionFile);
            return GetResponse(result);
        }

        [HttpPost]
        [Route("{id}/update")]
        [ValidateAccountAndUser]
        [ValidateModel]
        public async Task<IHttpActionResult> Put(Guid id,[FromBody] SolutionFilePut solutionFilePut)
        {
            // The id comes from the route and is passed to the service separately from the mapped
            // body.
            SolutionFile solutionFile = FRMap.mapper.Map<SolutionFilePut, SolutionFile>(solutionFilePut);
            solutionFile.TenantId = finxContext.TenantId.Value;
            // Updates record ModifiedBy where creation records CreatedBy.
            solutionFile.ModifiedBy = finxContext.LoggedInUserId.Value;
            solutionFile.TeamspaceID = finxContext.TeamspaceId.Value;
            ServiceResponse<SolutionFile> result = await ComposerPackageService.UpdateSolutionFileAsync(solutionFile, id, false);
            return GetResponse(result);
        }

    }
}
