/*
 * Maps HTTP routes for solutions in a library onto calls to an injected solution service. Every
 * action reads its inputs from route values, the query string or the request body, makes one
 * service call, and returns that call's result through the base class's GetResponse. Most calls
 * also receive the per-request FinxContext held in a field. The Post and Put actions first map the
 * body to a SolutionFile and stamp it with tenant, user and teamspace ids from that context before
 * saving. Attribute filters on each action set which permission the request must carry.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;
using Newtonsoft.Json.Linq;

namespace MelriTro.FR.Controllers
{
    /// <summary>
    /// The prefix supplies the libraryId route value for the routes below, bound to any action
    /// parameter named libraryId. The one route starting with "~" replaces the prefix instead of
    /// extending it.
    /// </summary>
    [RoutePrefix("api/v1/fr/library/{libraryId}/solutions")]
    public class SolutionsController : FinxApiController
    {
        /// <summary>
        /// All lookups and writes happen in this service; the controller only gathers arguments and
        /// forwards them.
        /// </summary>
        ISolutionService SolutionService = null;
        /// <summary>
        /// The same context instance is also given to the base constructor. Actions pass it as the
        /// first argument to most service calls, and Post and Put read tenant, user and teamspace
        /// ids from it.
        /// </summary>
        FinxContext finxContext = null;
        public SolutionsController(ISolutionService SolutionService, FinxContext finxContext) : base(finxContext)
        {
            this.SolutionService = SolutionService;
            this.finxContext = finxContext;
        }

    
        [HttpGet, Route("checkbyname")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public async Task<IHttpActionResult> Head(Guid libraryId)
        {
            // The name comes straight from the query string, not from a bound parameter. If the
            // parameter is absent, the collection returns null and that null is forwarded to the
            // service unchanged.
            string name = HttpContext.Current.Request.QueryString["name"];
            // The explicit cast lets the awaited value be used as a ServiceResponse<object>. If
            // the returned object is some other task type, the cast throws InvalidCastException
            // before anything is awaited. The same pattern recurs in the other actions that cast.
            var solutionResponse = await (Task<ServiceResponse<object>>)SolutionService.CheckSolutionByNameAsync(finxContext, libraryId, name);
            return base.GetResponse(solutionResponse);
        }

        [HttpGet, Route("{solutionid}/content")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public IHttpActionResult GetSolutionById(Guid libraryId, Guid solutionid)
        {
            // This action is synchronous, so whatever the service returns goes to GetResponse as
            // is, without an await.
            var solutionResponse = SolutionService.GetSolutionByIdAsync(finxContext, libraryId, solutionid);
            return base.GetResponse(solutionResponse);
        }

        /// <summary>
        /// Besides read permission, this route also requires Execute at solution level, with the
        /// library taken from the libraryId route value.
        /// </summary>
        [HttpGet, Route("{solutionid}/workflow/content")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        [FinxSolutionAuthorization(SolutionAuthLevel.Solution, "libraryId", EnumAuthorization.Execute)]
        public async Task<IHttpActionResult> GetWorkflowBySolutionId(Guid libraryId, Guid solutionid)
        {
            var solutionResponse = await SolutionService.GetWorkflowBySolutionIdAsync(finxContext, libraryId, solutionid);
            return base.GetResponse(solutionResponse);
        }

        [HttpPost, Route("{solutionid}/workflow/syncsubmit")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        [FinxSolutionAuthorization(SolutionAuthLevel.Solution, "libraryId", EnumAuthorization.Execute)]
        [ValidateModel]
        public async Task<IHttpActionResult> Post(SolutionFilePost solutionFilePost)
        {
            // The shared mapper builds a new SolutionFile from the validated body. The ownership
            // fields are filled in after mapping, so values from the context replace anything the
            // mapping set for them.
            var solutionFile = FRMap.mapper.Map<SolutionFilePost, SolutionFile>(solutionFilePost);
            // Calling .Value throws InvalidOperationException if the id has no value, so the
            // request needs a context with tenant, user and teamspace set before anything is
            // saved.
            solutionFile.TenantId = finxContext.TenantId.Value;
            // Post stamps CreatedBy, while Put stamps ModifiedBy; the tenant and teamspace
            // stamping is the same in both.
            solutionFile.CreatedBy = finxContext.LoggedInUserId.Value;
            solutionFile.TeamspaceID = finxContext.TeamspaceId.Value;
            var solutionResponse = await SolutionService.SaveSolutionFileAsync(solutionFile);
            return base.GetResponse(solutionResponse);
        }

        /// <summary>
        /// This route is a POST on the bare solution id; the GET on the same template is
        /// GetSolutionWithoutContentById, and the HTTP verb chooses between them.
        /// </summary>
        [HttpPost, Route("{solutionid}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        [FinxSolutionAuthorization(SolutionAuthLevel.Solution, "libraryId", EnumAuthorization.Execute)]
        [ValidateModel]
        public async Task<IHttpActionResult> Put([FromBody]SolutionFilePut solutionFilePut, Guid solutionid)
        {
            // The body binds from the request and solutionid from the route. The id is handed to
            // the service as its own argument rather than written onto the mapped SolutionFile.
            var solutionFile = FRMap.mapper.Map<SolutionFilePut, SolutionFile>(solutionFilePut);
            solutionFile.TenantId = finxContext.TenantId.Value;
            solutionFile.ModifiedBy = finxContext.LoggedInUserId.Value;
            solutionFile.TeamspaceID = finxContext.TeamspaceId.Value;
            var solutionResponse = await SolutionService.UpdateSolutionFileAsync(solutionFile, solutionid);
            return base.GetResponse(solutionResponse);
        }

        /// <summary>
        /// The trailing "/content" segment separates this route from the next one. This one goes to
        /// the internal-script-file call, and the next goes to the info-only call.
        /// </summary>
        [HttpGet, Route("{solutionid}/scripts/{scriptfileid}/content")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public async Task<IHttpActionResult> GetSolutionInternalScriptById(Guid libraryId, Guid solutionid, Guid scriptfileid)
        {
            var solutionResponse = await (Task<ServiceResponse<object>>)SolutionService.GetInternalScriptFileByIdAsync(finxContext, libraryId, solutionid, scriptfileid);
            return base.GetResponse(solutionResponse);
        }

        [HttpGet, Route("{solutionid}/scripts/{scriptfileid}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public IHttpActionResult GetSolutionLinkedScriptById(Guid libraryId, Guid solutionid, Guid scriptfileid)
        {
            // This goes to the info-only script call for the same three ids, and the result is
            // passed on without an await.
            var solutionResponse = SolutionService.GetScriptWithInfoOnlyAsync(finxContext, libraryId, solutionid, scriptfileid);
            return base.GetResponse(solutionResponse);
        }


        /// <summary>
        /// The leading "~" drops the class prefix, so the path has no libraryId. The library is
        /// named by the libraryname query value instead, and either value is null when it is
        /// missing.
        /// </summary>
        [HttpGet, Route("~/api/v1/fr/library/solutions/content")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public IHttpActionResult GetSolutionByName()
        {
            string libraryName = HttpContext.Current.Request.QueryString["libraryname"];
            string solutionName = HttpContext.Current.Request.QueryString["solutionname"];
            // The service takes the solution name first and the library name second, the reverse
            // of the order the two values are read above.
            var solutionResponse = SolutionService.GetScriptByName(finxContext, solutionName, libraryName);
            return base.GetResponse(solutionResponse);
        }


        [HttpGet, Route("{solutionid}/inputfiles/{inputfileid}/content")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public async Task<IHttpActionResult> GetSolutionInputFiles(Guid libraryId, Guid solutionid, Guid inputfileid)
        {
            var solutionResponse = await (Task<ServiceResponse<object>>)SolutionService.GetSolutionInputfile(finxContext, libraryId, solutionid, inputfileid);
            return base.GetResponse(solutionResponse);
        }

        [HttpGet, Route("{solutionid}/ver/{version}/content")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public IHttpActionResult GetSolutionByIdWithVersion(Guid libraryId, Guid solutionid, short version)
        {
            var solutionResponse = SolutionService.GetSolutionByIdAsync(finxContext, libraryId, solutionid);
            return base.GetResponse(solutionResponse);
        }

        /// <summary>
        /// The version segment binds to a short, so only numeric values from -32768 to 32767
        /// convert into the version parameter.
        /// </summary>
        [HttpGet, Route("{solutionid}/ver/{version}/scripts/{scriptfileid}/content")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public async Task<IHttpActionResult> GetSolutionInternalScriptByIdWithVersion(Guid libraryId, Guid solutionid, Guid scriptfileid, short version)
        {
            // The version is forwarded together with the three ids, so this call looks up a script
            // file within a specific solution version.
            var solutionResponse = await (Task<ServiceResponse<object>>)SolutionService.GetInternalScriptFileByIdVersionAsync(finxContext, libraryId, solutionid, scriptfileid, version);
            return base.GetResponse(solutionResponse);
        }

        [HttpGet, Route("{solutionid}/ver/{version}/scripts/{scriptfileid}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public IHttpActionResult GetSolutionInternalScriptWithoutBlobByIdWithVersion(Guid libraryId, Guid solutionid, Guid scriptfileid, short version)
        {
            var solutionResponse = SolutionService.GetScriptWithInfoOnlyVersionAsync(finxContext, libraryId, solutionid, scriptfileid, version);
            return base.GetResponse(solutionResponse);
        }


        [HttpGet, Route("{solutionid}/ver/{version}/inputfiles/{inputfileid}/content")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public async Task<IHttpActionResult> GetSolutionInputFilesWithVersion(Guid libraryId, Guid solutionid, Guid inputfileid, short version)
        {
            // This is the versioned form of GetSolutionInputFiles; it adds the short version as
            // the final argument.
            var solutionResponse = await (Task<ServiceResponse<object>>)SolutionService.GetSolutionVersionInputfile(finxContext, libraryId, solutionid, inputfileid, version);
            return base.GetResponse(solutionResponse);
        }

        /// <summary>
        /// The permission routes below check ManagePermission instead of ReadSolution.
        /// </summary>
        [HttpGet]
        [Route("{solutionid}/permissions")]
        [FinxAuthorization(EnumAuthorization.ManagePermission)]
        public async Task<IHttpActionResult> GetSolutionPermission(Guid libraryId,Guid solutionid)
        {
            // Library and solution ids both come from the route; the service returns the
            // permission list wrapped in its response.
            var libraryPermResponse = await SolutionService.GetSolutionPermissionPermissionsAsync(finxContext,libraryId, solutionid);
            return base.GetResponse(libraryPermResponse);
        }

        [HttpPost]
        [Route("{solutionid}/permissions/reset")]
        [FinxAuthorization(EnumAuthorization.ManagePermission)]
        public async Task<IHttpActionResult> ResetSolutionPermission(Guid libraryId,Guid solutionid)
        {
            // Only the two ids and the context are sent; the request carries no body.
            var libraryPermResponse = await SolutionService.ResetSolutionPermission(finxContext, libraryId,solutionid);
            return base.GetResponse(libraryPermResponse);
        }

        [HttpPost]
        [Route("{solutionid}/permissions/createunique")]
        [FinxAuthorization(EnumAuthorization.ManagePermission)]
        public async Task<IHttpActionResult> CreateSolutionUniquePermission(Guid libraryId,Guid solutionid, [FromBody] List<PermissionModel> libPermission)
        {
            // The permission list from the body is forwarded unchanged, with no validation here.
            var libraryPermResponse = await SolutionService.CreateSolutionUniquePermission(finxContext,libraryId, solutionid, libPermission);
            return base.GetResponse(libraryPermResponse);
        }

        [HttpPost]
        [Route("{solutionid}/permissions/update")]
        [FinxAuthorization(EnumAuthorization.ManagePermission)]
        public async Task<IHttpActionResult> UpdateSolutionPermission(Guid libraryId,Guid solutionId, [FromBody] List<PermissionModel> libpermission)
        {
            var libraryPermResponse = await SolutionService.UpdateSolutionPermission(finxContext, libraryId,solutionId, libpermission);
            return base.GetResponse(libraryPermResponse);
        }

        /// <summary>
        /// Attribute routing ranks the literal "syncsubmit" segment above the unconstrained
        /// {solutionid} parameter. A POST to .../solutions/syncsubmit therefore reaches this
        /// action, not Put; the same ranking sends "delete" and "delete/validate" to their own
        /// actions.
        /// </summary>
        [HttpPost, Route("syncsubmit")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        [FinxSolutionAuthorization(SolutionAuthLevel.Solution, "libraryId", EnumAuthorization.Execute)]
        public async Task<IHttpActionResult> SubmitSync([FromBody]JObject JsonData, [FromUri]Guid libraryId)
        {
            // The raw JSON body is forwarded untyped with true as the second argument, as
            // ReSubmitSync also does. The template route below passes false.
            var response = await SolutionService.SubmitSync(finxContext, true, JsonData, libraryId);
            return base.GetResponse(response);
        }

        [HttpPost, Route("{solutionid}/template/syncsubmit")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        [FinxSolutionAuthorization(SolutionAuthLevel.Solution, "libraryId", EnumAuthorization.Execute)]
        public async Task<IHttpActionResult> TemplateReviseSubmitSync([FromBody]JObject JsonData,[FromUri] Guid libraryId, [FromUri] Guid solutionid)
        {
            // The solution id comes from the route here, while the library-level submit above
            // takes only libraryId.
            var response = await SolutionService.TemplateReviseSubmitSync(finxContext, false, JsonData, libraryId, solutionid);
            return base.GetResponse(response);
        }

        [HttpGet, Route("{solutionid}/supportingdocs/{supportingdocid}/content")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public async Task<IHttpActionResult> GetSolutionSupportingDocument(Guid libraryId, Guid solutionid, Guid supportingdocid)
        {
            // Supporting documents follow the same content pattern as scripts and input files,
            // with the same cast on the returned task.
            var response = await (Task<ServiceResponse<object>>)SolutionService.GetSolutionSupportingDocument(finxContext, libraryId, solutionid, supportingdocid);
            return base.GetResponse(response);

        }

        [HttpGet, Route("{solutionid}/ver/{version}/supportingdocs/{supportingdocid}/content")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public async Task<IHttpActionResult> GetSolutionSupportingFilesWithVersion(Guid libraryId, Guid solutionid, Guid supportingdocid, short version)
        {
            // This is the versioned counterpart of the call above; version binds as a short from
            // the route.
            var response = await (Task<ServiceResponse<object>>)SolutionService.GetSolutionVersionSupportingDocument(finxContext, libraryId, solutionid, supportingdocid, version);
            return base.GetResponse(response);

        }

        [HttpGet, Route("{solutionid}/template/content")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public async Task<IHttpActionResult> GetSolutionDataTemplate(Guid libraryId, Guid solutionid)
        {
            // The data template is fetched by solution id alone, with no file id in the path.
            var response = await (Task<ServiceResponse<object>>)SolutionService.GetSolutionDataTemplate(finxContext, libraryId, solutionid);
            return base.GetResponse(response);

        }

        [HttpPost, Route("syncsubmit/update")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        [FinxSolutionAuthorization(SolutionAuthLevel.Solution, "libraryId", EnumAuthorization.Execute)]
        public async Task<IHttpActionResult> ReSubmitSync([FromBody]JObject JsonData, [FromUri]Guid libraryId)
        {
            // The "syncsubmit/update" path ranks above "{solutionid}/..." for the same
            // literal-segment reason as SubmitSync. Its body and arguments have the same shape as
            // SubmitSync.
            var response = await SolutionService.ReSubmitSync(finxContext, true, JsonData, libraryId);
            return base.GetResponse(response);
        }

        [HttpGet, Route("{solutionid}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public IHttpActionResult GetSolutionWithoutContentById(Guid libraryId, Guid solutionid)
        {
            // The solution is returned without its content and without an await, like the other
            // synchronous actions.
            var solutionResponse = SolutionService.GetSolutionWithoutContentByIdAsync(finxContext, libraryId, solutionid);
            return base.GetResponse(solutionResponse);
        }


        /// <summary>
        /// Updating custom fields checks ManagePermission, while reading them checks ReadSolution.
        /// </summary>
        [HttpPost, Route("{solutionid}/customfields/update")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ManagePermission)]
        public async Task<IHttpActionResult> UpdateCustomFields(List<PutPPF> pPFProperties, Guid libraryId, Guid solutionid)
        {
            var response = await SolutionService.UpdateCustomFields(finxContext, libraryId, solutionid, pPFProperties);
            return base.GetResponse(response);
        }


        [HttpGet, Route("{solutionid}/customfields")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public async Task<IHttpActionResult> GetCustomFields(Guid solutionid)
        {
            // The fieldviewtype query value is null when absent and is forwarded unchanged. The
            // service gets the solution id but no library id.
            var fieldviewtype = HttpContext.Current.Request.QueryString["fieldviewtype"];
            var response = await SolutionService.GetCustomFieldsForFieldViewtype(finxContext, solutionid, fieldviewtype);
            return base.GetResponse(response);
        }

        [HttpGet]
        [Route("{solutionid}/userpermissions"),FinxAuthorization(EnumAuthorization.ReadSolution)]
        public async Task<IHttpActionResult> GetUserSolutionPermission(Guid libraryId,Guid solutionid)
        {
            // The flag is read from the query string as raw text rather than bound as a bool.
            var IncludeLibraryPermissions = HttpContext.Current.Request.QueryString["IncludeLibraryPermissions"];
            bool IncludeLibraryPermissionsBool = false;
            // Only the text "true" in any letter case turns the flag on. For example, "TRUE" gives
            // true, while "1", "yes", an empty value or a missing parameter all leave it false.
            if(!string.IsNullOrEmpty(IncludeLibraryPermissions)&& string.Equals(IncludeLibraryPermissions, "true", StringComparison.InvariantCultureIgnoreCase))
            {
                IncludeLibraryPermissionsBool = true;
            }
            var libraryPermResponse = await SolutionService.GetUserSolutionPermissionPermissionsAsync(finxContext,libraryId, solutionid, IncludeLibraryPermissionsBool);
            return base.GetResponse(libraryPermResponse);
        }

        [HttpPost, Route("{solutionid}/scripts/download")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public async Task<IHttpActionResult> DownloadScriptFile(Guid libraryId, Guid solutionid, [FromBody]DownloadFile scriptFile)
        {
            // The download request body is a DownloadFile that names what to fetch. It is
            // forwarded with the route ids, and the same cast pattern applies.
            var response = await (Task<ServiceResponse<object>>)SolutionService.DownloadScriptFile(finxContext, libraryId, solutionid, scriptFile);
            return base.GetResponse(response);

        }


        [HttpPost, Route("{solutionid}/supportingdocs/download")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public async Task<IHttpActionResult> DownloadSupportingDocument(Guid libraryId, Guid solutionid, [FromBody]DownloadFile supportingFile)
        {
            // This route has the same shape as the script download but calls the
            // supporting-document download.
            var response = await (Task<ServiceResponse<object>>)SolutionService.DownloadSupportingDocument(finxContext, libraryId, solutionid, supportingFile);
            return base.GetResponse(response);

        }

        [HttpPost, Route("{solutionid}/inputfiles/download")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.ReadSolution)]
        public async Task<IHttpActionResult> DownloadInputFiles(Guid libraryId, Guid solutionid, [FromBody]DownloadFile inputFile)
        {
            // This route has the same shape as the two downloads above, aimed at input files.
            var response = await (Task<ServiceResponse<object>>)SolutionService.DownloadInputFile(finxContext, libraryId, solutionid, inputFile);
            return base.GetResponse(response);

        }

        [HttpPost]
        [Route("delete/validate"),FinxAuthorization(EnumAuthorization.ManagePermission)]

        public async Task<IHttpActionResult> ValidateDeleteItem([FromBody]Guid[] SolutionIds, Guid libraryId)
        {
            // The ids array binds from the body and libraryId from the route. Unlike most calls
            // here, the service receives no context.
            ServiceResponse<Boolean> result = await SolutionService.ValidateDeleteItemAsync(SolutionIds, libraryId);

            return base.GetResponse(result);
        }

        [HttpPost]
        [Route("delete"),FinxAuthorization(EnumAuthorization.ManagePermission)]
        public async Task<IHttpActionResult> DeleteSolutionFiles([FromBody] Guid[] SolutionIDs, Guid libraryId)
        {
            // The delete call takes the same array-and-library inputs as the validate route and
            // also receives no context. Its Boolean result is wrapped by GetResponse like every
            // other action.
            ServiceResponse<Boolean> result = await SolutionService.DeleteSolutionFiles(SolutionIDs, libraryId);

            return base.GetResponse(result);
        }
    }
}
