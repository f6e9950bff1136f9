/*
 * Exposes the HTTP endpoints for the data items of one solution inside a library: a name check,
 * item content and metadata, version history, supporting documents, submit and resubmit, an
 * extended listing, file downloads and deletion. Most actions take route, query or body values and
 * pass them to INewDataItemService. All but one turn the resulting ServiceResponse into an HTTP
 * result through the base class's GetResponse; the inline supporting-document action builds its
 * own HttpResponseMessage. Attributes on each action gate access by account, page and solution or
 * data item permission. The admin download checks the teamspace permission itself and then sets
 * that teamspace on the shared FinxContext before calling the service.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.DAL.Entities;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.FR.Controllers
{
    /// <summary>
    ///  New Data item controller
    /// </summary>
    [RoutePrefix("api/v1/fr/library/{libraryId}/solutions/{solutionid}")]
    public class NewDataItemController : FinxApiController
    {

        /// <summary>
        /// Set once in the constructor and never reassigned; the same FinxContext is also passed to
        /// the base constructor.
        /// </summary>
        private readonly SharedInfra.IServices.INewDataItemService newDataItemService = null;
        private readonly SharedInfra.FinxContext finxContext = null;
        private readonly SharedInfra.IServices.IAuthorizationService authorizationService = null;

        /// <summary>
        /// Receives the service, request context and authorization service, and forwards the
        /// context to FinxApiController.
        /// </summary>
        public NewDataItemController(SharedInfra.IServices.INewDataItemService newDataItemService, SharedInfra.FinxContext finxContext, SharedInfra.IServices.IAuthorizationService authorizationService)
            : base(finxContext)
        {
            this.newDataItemService = newDataItemService;
            this.finxContext = finxContext;
            this.authorizationService = authorizationService;
        }

        /// <summary>
        /// This method check is dataitem name valid based on dataitem name
        /// </summary>
        /// <param name="libraryId"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("checkbyname")]

        // Below is new Authorization 
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.FLRLOADPAGE)]
        [FinxSolutionAuthorization(SolutionAuthLevel.Solution, SolIdParameterName = "solutionid", Authorization = EnumAuthorization.FRSDEFINEDATA)]

        public async Task<IHttpActionResult> Head(Guid libraryId, Guid solutionid)
        {
            // The name comes from the raw query string rather than a bound parameter, so a request
            // without it passes null to the service unchanged.
            var name = HttpContext.Current.Request.QueryString["name"];
            var serviceResponse = await newDataItemService.CheckDataItemByNameAsync(finxContext, libraryId, solutionid, name);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// This method Get  native data stores file by libraryId, solid ,itemid
        /// </summary>
        /// <param name="libraryId"></param>
        /// <param name="solutionid"></param>
        /// <param name="itemid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("dataitem/{itemid}/content")]

        // Below is new Authorization 
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.FLRLOADPAGE)]
        [FinxSolutionAuthorization(SolutionAuthLevel.DataItem,
            SolIdParameterName = "itemid",
            Authorization = EnumAuthorization.FRSDATADOWNLOAD)]

        public IHttpActionResult GetById(Guid libraryId, Guid solutionid, Guid itemid)
        {
            // The service call returns its ServiceResponse directly instead of a Task, so this
            // action runs synchronously. The DataItem-level authorization reads the item id from
            // the itemid route value.
            ServiceResponse<object> lstServiceResponse = newDataItemService.GetDataFileByIdAsync(finxContext, libraryId, solutionid, itemid);
            return GetResponse(lstServiceResponse);
        }

        /// <summary>
        /// Get DataitemWithoutBlob
        /// </summary>
        /// <param name="libraryId"></param>
        /// <param name="solutionid"></param>
        /// <param name="itemid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("dataitem/{itemid}")]

        // Below is new Authorization 
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.FLRLOADPAGE)]
        [FinxSolutionAuthorization(SolutionAuthLevel.DataItem, SolIdParameterName = "itemid", Authorization = EnumAuthorization.FRSDATAEVIEW)]

        public async Task<IHttpActionResult> GetByIdWithoutblob(Guid libraryId, Guid solutionid, Guid itemid)
        {
            // Returns the item's stored details without its file content, and needs view rather
            // than download permission.
            var serviceResponse = await newDataItemService.GetDataFileWithoutBlobByIdAsync(finxContext, libraryId, solutionid, itemid);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Get Version Historie
        /// </summary>
        /// <param name="libraryId"></param>
        /// <param name="solutionid"></param>
        /// <param name="itemid"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("dataitem/{itemid}/versionhistory")]

        // Below is new Authorization 
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.FLRLOADPAGE)]
        [FinxSolutionAuthorization(SolutionAuthLevel.DataItem, SolIdParameterName = "itemid", Authorization = EnumAuthorization.FRSDATAEVIEW)]

        public async Task<IHttpActionResult> versionhistory(Guid libraryId, Guid solutionid, Guid itemid)
        {
            // Uses the same view-level permission as the metadata call; the shape of the history
            // depends entirely on the service.
            var serviceResponse = await newDataItemService.GetVersionhistory(finxContext, libraryId, solutionid, itemid);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// This method Get supporting document file by libraryId, solid ,itemid, supportingdocid
        /// </summary>
        /// <param name="libraryId"></param>
        /// <returns></returns>
        [HttpGet()]
        [Route("dataitem/{itemid}/supportingdocs/{supportingdocid}/content")]

        // Below is new Authorization 
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.FLRLOADPAGE)]
        [FinxSolutionAuthorization(SolutionAuthLevel.DataItem, SolIdParameterName = "itemid", Authorization = EnumAuthorization.FRSDATADOWNLOAD)]

        public async Task<IHttpActionResult> GetById(Guid libraryId, Guid solutionid, Guid itemid, Guid supportingdocid)
        {
            // This overload of GetById is told apart from the content download by its longer route
            // with supportingdocid, and looks the document up by id.
            var serviceResponse = await newDataItemService.GetDataFileSupportingDocument(finxContext, libraryId, solutionid, itemid, supportingdocid);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// POST variant that finds a supporting document by file name taken from the JSON body; its
        /// authorization sets allowDownloadSupportingDoc.
        /// </summary>
        [HttpPost]
        [Route("dataitem/{itemid}/supportingdocs/download")]

        // Below is new Authorization 
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.FLRLOADPAGE)]
        [FinxSolutionAuthorization(SolutionAuthLevel.DataItem, allowDownloadSupportingDoc: true, SolIdParameterName = "itemid", Authorization = EnumAuthorization.FRSDATADOWNLOAD)]

        public async Task<IHttpActionResult> GetSupportingFileByName(Guid libraryId, Guid solutionid, Guid itemid, [FromBody] JObject SupportingFileName)
        {
            // The body must be an object with a SupportingFileName property. ToString on a JSON
            // string token gives the bare text, so {"SupportingFileName":"a.pdf"} passes a.pdf.
            var serviceResponse = await newDataItemService.GetDataFileSupportingDocument(finxContext, libraryId, solutionid, itemid, SupportingFileName["SupportingFileName"].ToString());
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Submits new item data for the solution; only account, user and page checks apply here,
        /// with no solution-level permission.
        /// </summary>
        [HttpPost()]
        [Route("syncsubmit")]

        // Below is new Authorization 
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.FLRLOADPAGE)]
        public async Task<IHttpActionResult> SubmitSync([FromBody] JObject JsonData, [FromUri] Guid libraryId, [FromUri] Guid solutionid)
        {
            // The flag is fixed to true in all three submit actions; what it changes lies inside
            // the service.
            bool processAsync = true;
            var serviceResponse = await newDataItemService.SubmitSync(finxContext, processAsync, JsonData, libraryId, solutionid);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Resubmits an existing item identified by the dataitemid route value, through the
        /// service's ResubmitSync.
        /// </summary>
        [HttpPost]
        [Route("dataitem/{dataitemid}/syncsubmit")]

        // Below is new Authorization 
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.FLRLOADPAGE)]
        public async Task<IHttpActionResult> ReSubmitSync([FromBody] JObject JsonData, [FromUri] Guid libraryId, [FromUri] Guid solutionid, [FromUri] Guid dataitemid)
        {
            bool processAsync = true;
            var serviceResponse = await newDataItemService.ResubmitSync(finxContext, processAsync, JsonData, libraryId, solutionid, dataitemid);
            return GetResponse(serviceResponse);
        }
        /// <summary>
        /// Similar to the action above but under a resubmit route with itemid, and calls the
        /// separately named ReSubmitSync.
        /// </summary>
        [HttpPost]
        [Route("dataitem/{itemid}/resubmit/syncsubmit")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.FLRLOADPAGE)]
        public async Task<IHttpActionResult> ReSubmitSubmitSync([FromBody] JObject JsonData, [FromUri] Guid libraryId, [FromUri] Guid solutionid, [FromUri] Guid itemid)
        {
            bool processAsync = true;
            var serviceResponse = await newDataItemService.ReSubmitSync(finxContext, processAsync, JsonData, libraryId, solutionid, itemid);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// The current Request is handed to the service so it can read any extra request details
        /// itself.
        /// </summary>
        [HttpGet()]
        [Route("extended")]

        // Below is new Authorization 
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.FLRLOADPAGE)]

        public async Task<IHttpActionResult> Get(Guid libraryId, Guid solutionid)
        {
            var serviceResponse = await newDataItemService.GetSolutionDataItemsExtendedAsync(finxContext, libraryId, solutionid, Request);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// The ~ prefix makes this route ignore the controller's RoutePrefix. Plain [Authorize] is
        /// the only check, and the ids arrive as strings.
        /// </summary>
        [HttpGet()]
        [Route("~/api/v1/fr/downloadfile/{libraryId}/{fileId}")]
        [AuthorizeAttribute]
        public IHttpActionResult GetDataFileByFileGuid([FromUri] string libraryId, [FromUri] string fileId)
        {
            // A file id may carry an extension, for example "<guid>.pdf". IndexOf finds the first
            // dot, and everything before it is kept. If there is no dot, IndexOf returns -1, and a
            // leading dot gives 0; in both cases the value stays as it is.
            var fileExt = fileId.IndexOf(".");
            if (fileExt > 0)
                fileId = fileId.Substring(0, fileExt);

            // Converting the string to a Guid throws a FormatException if the remaining text is
            // not a Guid. The same applies to libraryId on the next line.
            Guid dataStoreFileGuid = new Guid(fileId);
            ServiceResponse<DownloadDataFile> serviceResponse = newDataItemService.DownloadFileByIdAsync(new Guid(libraryId), dataStoreFileGuid);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// This action will be used instead of the above one where we have to pass in the teamspaceid for the authentication. 
        /// </summary>
        /// <param name="libraryId"></param>
        /// <param name="fileId"></param>
        /// <param name="jObject"></param>
        /// <returns></returns>
        [HttpPost()]
        [Route("~/api/v1/fr/downloadfile/{libraryId}/{fileId}/admin")]
        [AuthorizeAttribute]
        public IHttpActionResult GetDataFileByFileGuidForAdmin([FromUri] string libraryId, [FromUri] string fileId, [FromBody] JObject jObject)
        {
            // Strips the extension the same way as the non-admin download.
            var fileExt = fileId.IndexOf(".");
            if (fileExt > 0)
                fileId = fileId.Substring(0, fileExt);

            Guid dataStoreFileGuid = new Guid(fileId);
            // The body must hold a teamspaceId property parseable as a Guid. Permission is checked
            // for that teamspace with the current user name, tenant and logged-in user id.
            Guid teamspaceId = new Guid(jObject["teamspaceId"].ToString());
            if (!authorizationService.CheckPermission(User.Identity.Name, finxContext.TenantId.GetValueOrDefault(), teamspaceId, finxContext.LoggedInUserId.GetValueOrDefault(), (int)EnumAuthorization.AccessTeamspace))
                return StatusCode(HttpStatusCode.Forbidden);
            // The teamspace is written into the shared context only after the permission passes,
            // so the download below runs in the requested teamspace.
            finxContext.TeamspaceId = teamspaceId;
            ServiceResponse<DownloadDataFile> serviceResponse = newDataItemService.DownloadFileByIdAsync(new Guid(libraryId), dataStoreFileGuid);
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Returns the supporting document's bytes directly, so a browser can open it in place. It
        /// is guarded only by [Authorize].
        /// </summary>
        [HttpGet()]
        [Route("dataitem/{itemid}/supportingdocs/download")]
        [AuthorizeAttribute]

        public async Task<HttpResponseMessage> GetSupportingFileInlineByName(Guid libraryId, Guid solutionid, Guid itemid)
        {
            // The query-string fileName is used three times: to find the document, as the
            // Content-Disposition file name, and to choose the content type.
            var fileName = HttpContext.Current.Request.QueryString["fileName"];

            var serviceResponse = await newDataItemService.GetDataFileSupportingDocument(finxContext, libraryId, solutionid, itemid, fileName);

            // Any status other than RequestSuccessful, whatever its cause, becomes a bare 500 with
            // no body.
            if (serviceResponse.ResponseStatus == ResponseStatus.RequestSuccessful)
            {

                // The service result is typed as object, so it is cast to the entity that carries
                // the file bytes.
                var data = (SupportingDocumentWithFileEnt)serviceResponse.Result;

                var response = Request.CreateResponse(HttpStatusCode.OK);
                response.Content = new ByteArrayContent(data.FileContent);
                response.Content.Headers.ContentLength = data.FileContent.Length;
                // The "inline" disposition asks the browser to display the file rather than save
                // it.
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("inline");
                response.Content.Headers.ContentDisposition.FileName = fileName;
                // MimeMapping picks the type from the file name's extension, for example
                // "report.pdf" gives application/pdf; an unknown extension gives
                // application/octet-stream.
                response.Content.Headers.ContentType = new MediaTypeHeaderValue(MimeMapping.GetMimeMapping(fileName));
                return response;
            }
            else
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError);
            }

        }

        /// <summary>
        /// Checks whether the listed data files may be deleted. It needs FRSDATANEW, and the shared
        /// context is not passed to the service.
        /// </summary>
        [Route("delete/validate")]
        // Below is new Authorization 
        [HttpPost]
        [FinxAuthorization(EnumAuthorization.FRSDATANEW)]


        public async Task<IHttpActionResult> ValidateDeleteItem([FromBody] Guid[] dataFileIds, Guid libraryId, Guid solutionid)
        {
            
            var result = await newDataItemService.ValidateDeleteItemAsync(dataFileIds, libraryId, solutionid);
            return GetResponse(result);
        }

        /// <summary>
        /// Deletes the data files whose ids are posted as a JSON array, under the same FRSDATANEW
        /// permission as the validation call.
        /// </summary>
        [Route("delete")]
        [HttpPost]

        // Below is new Authorization 
        [FinxAuthorization(EnumAuthorization.FRSDATANEW)]
        public async Task<IHttpActionResult> DeletDataFiles([FromBody] Guid[] dataFileIds, [FromUri] Guid libraryId, [FromUri] Guid solutionid)
        {
            // Like the validation call, this passes only the ids, library and solution; the result
            // is mapped through GetResponse.
            var result = await newDataItemService.DeleteDataFiles(dataFileIds, libraryId, solutionid);
            return GetResponse(result);
        }
	}
}
