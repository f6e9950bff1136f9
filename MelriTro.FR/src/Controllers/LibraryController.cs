/*
 * Exposes library endpoints under the api/v1/fr route prefix and forwards each request to a
 * library service, or in one case a solution service. Most actions follow the same pattern: log on
 * entry, build or forward the input, await the service, log on exit, and hand the ServiceResponse
 * to the base class's GetResponse, which turns it into the HTTP result. Create, update and delete
 * actions take tenant, user and teamspace from the per-request FinxContext rather than from the
 * request body. The permission and lookup actions instead pass the whole context, or only the ids,
 * to the service.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.FR.Controllers
{
    /// <summary>
    /// Library Controller With Http methods
    /// </summary>
    [RoutePrefix("api/v1/fr")]
    public class LibraryController : FinxApiController
    {
        /// <summary>
        /// Set once by the constructor from injected services and used by every library action.
        /// </summary>
        private readonly ILibraryService LibraryService = null;
        /// <summary>
        /// The same context object is also handed to the base controller; the actions read identity
        /// values from it at call time.
        /// </summary>
        private readonly FinxContext finxContext = null;
        private readonly ISolutionService solutionService = null;
        private readonly ILogger<LibraryController> logger = null;

        /// <summary>
        /// The context is passed to the base class as well as kept here, so both sides see the same
        /// request state.
        /// </summary>
        public LibraryController(
            ILibraryService LibraryService,
            ISolutionService solutionService,
            ILogger<LibraryController> logger,
            FinxContext finxContext) : base(finxContext)
        {
            this.LibraryService = LibraryService;
            this.finxContext = finxContext;
            this.solutionService = solutionService;
            this.logger = logger;
        }

        /// <summary>
        /// Get Library details 
        /// </summary>
        /// <param name="id">Library id</param> 
        /// <returns>Library with Library Properties as a service response</returns>
        [HttpGet]
        [Route("library/{id}")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.DataSetProperties)]
        [ValidateOdataQuery]
        public IHttpActionResult Get(Guid id)
        {
            logger.LogDebug("Entering");
            // Unlike the other actions, this lookup is synchronous, so the request thread waits
            // for the service.
            ServiceResponse<LibraryWithPropertyDetails> serviceResponse = LibraryService.GetLibraryByID(finxContext, id);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Post Library details 
        /// </summary>
        /// <param name="library">New Library </param> 
        /// <returns>New Library as a service response</returns>
        [HttpPost]
        [Route("library")]
        [ValidateAccountAndUser]
        [ValidateModel]
        [FinxAuthorization(EnumAuthorization.DataSetProperties)]
        public async Task<IHttpActionResult> Post(NewLibraryPost library)
        {
            logger.LogDebug("Entering");
            // The posted model is mapped to the service model first, so the identity fields set
            // below replace whatever the mapping produced.
            NewLibrary lib = FRMap.mapper.Map<NewLibraryPost, NewLibrary>(library);
            // Tenant, creator and teamspace come from the request context, so values supplied in
            // the body for these fields have no effect.
            lib.TenantId = finxContext.TenantId.Value;
            lib.CreatedBy = finxContext.LoggedInUserId.Value;
            lib.TeamspaceId = finxContext.TeamspaceId.Value;
            ServiceResponse<NewLibrary> serviceResponse = await LibraryService.SaveLibraryAsync(lib);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Put Library details 
        /// </summary>
        /// <param name="libraryPut">Library </param> 
        /// <returns>Library as a service response</returns>
        [HttpPost]
        [Route("library/{id}/update")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.DataSetProperties)]
        [ValidateModel]
        public async Task<IHttpActionResult> update(Guid id, [FromBody] NewLibraryPut libraryPut)
        {
            logger.LogDebug("Entering");
            // The update body goes through the same mapper as create, but into a NewLibraryPut
            // source type.
            NewLibrary library = FRMap.mapper.Map<NewLibraryPut, NewLibrary>(libraryPut);

            library.TenantId = finxContext.TenantId.Value;
            // An update records ModifiedBy, whereas create records CreatedBy; the other audit
            // field is left as the mapper produced it.
            library.ModifiedBy = finxContext.LoggedInUserId.Value;
            library.TeamspaceId = finxContext.TeamspaceId.Value;
            // The route id overwrites any id in the body, so the URL alone decides which library
            // is updated.
            library.id = id;
            ServiceResponse<NewLibrary> serviceResponse = await LibraryService.UpdateLibraryAsync(library);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Delete Library 
        /// </summary>
        /// <param name="id">Library id</param> 
        /// <returns>bool as a service response</returns>
        [HttpPost]
        [Route("library/{id}/delete")]
        [ValidateAccountAndUser]
        [FinxAuthorization(EnumAuthorization.DataSetProperties)]
        public async Task<IHttpActionResult> Delete(Guid id)
        {
            logger.LogDebug("Entering");
            // The delete is described by identity fields only: no body is read, and the teamspace
            // is carried in RefId2 rather than a TeamspaceId property.
            Library lib = new Library
            {
                TenantId = finxContext.TenantId.Value,
                ModifiedBy = finxContext.LoggedInUserId.Value,
                RefId2 = finxContext.TeamspaceId.Value,
                id = id,
            };
            ServiceResponse<bool> serviceResponse = await LibraryService.DeleteLibraryAsync(lib);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Get Library Permissions 
        /// </summary>
        /// <param name="id">Library id</param> 
        /// <returns>List of PermissionModel as a service response</returns>
        [HttpGet]
        [Route("library/{id}/permissions")]
        [FinxAuthorization(EnumAuthorization.DataSetProperties)]
        public async Task<IHttpActionResult> GetPermissionsAsync(Guid id)
        {
            logger.LogDebug("Entering");
            // Permission reads pass the whole context so the service can scope the lookup itself;
            // no fields are stamped here.
            ServiceResponse<List<PermissionModel>> serviceResponse = await LibraryService.GetLibraryPermissionsAsync(finxContext, id);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Update Library Permissions 
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="libPermission">Library Permission </param> 
        /// <returns>List of PermissionModel as a service response</returns>
        [HttpPost]
        [Route("library/{id}/permissions/update")]
        [FinxAuthorization(EnumAuthorization.DataSetProperties)]
        public async Task<IHttpActionResult> UpdateLibraryPermission(Guid id, [FromBody] List<PermissionModel> libPermission)
        {
            logger.LogDebug("Entering");
            // The posted permission list is forwarded unchanged together with the route id and the
            // context.
            ServiceResponse<List<PermissionModel>> serviceResponse = await LibraryService.UpdateLibraryPermissionAsync(finxContext, id, libPermission);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Get App Solutions with DataItem count
        /// </summary>
        /// <param name="filters">filter</param> 
        /// <returns> List of AppSolutionsWithDataItemCountModel</returns>
        [HttpPost]
        [Route("GetSolutionWithDataCount")]
        [FinxAuthorization(EnumAuthorization.DataItems)]
        public async Task<IHttpActionResult> GetAppSolutionswithDataItemCount([FromBody] JObject filters)
        {
            logger.LogDebug("Entering");
            // The body must contain a "filters" property, and its JSON is passed on as text. For
            // example, {"filters": {"a": 1}} sends the serialized inner object, while a plain
            // string value is sent without its quotes.
            string filtersString = filters["filters"].ToString();
            // This is the only action that uses the solution service; its result is a list of
            // solutions with data item counts.
            ServiceResponse<List<AppSolutionsWithDataItemCountModel>> serviceResponse = await solutionService.GetAppSolutionswithDataItemCount(finxContext, filtersString);
            logger.LogDebug("Exiting");
            return GetResponse(serviceResponse);
        }

        /// <summary>
        /// Can library be deleted or not
        /// </summary>
        /// <param name="libraryIDs">library ids</param> 
        /// <returns>service response with bool result</returns>
        [HttpPost]
        [Route("library/delete/validate")]
        [FinxAuthorization(EnumAuthorization.DataSetProperties)]
        public async Task<IHttpActionResult> ValidateDeleteItem([FromBody] Guid[] libraryIDs)
        {
            // Only the raw id array reaches the service here, with no context and no logging, so
            // any scoping to tenant or teamspace is left to the service.
            ServiceResponse<bool> result = await LibraryService.ValidateDeleteItemAsync(libraryIDs);
            return GetResponse(result);
        }

        /// <summary>
        /// Delete all selected library
        /// </summary>
        /// <param name="libraryIDs">list of library ids</param> 
        /// <returns>service response with bool result</returns>
        [HttpPost]
        [Route("library/delete")]
        [FinxAuthorization(EnumAuthorization.DataSetProperties)]
        public async Task<IHttpActionResult> DeleteLibraries([FromBody] Guid[] libraryIDs)
        {
            // Bulk delete takes the same id array as the validate endpoint above and returns a
            // single bool for the whole set.
            ServiceResponse<bool> result = await LibraryService.DeleteLibraries(libraryIDs);
            return GetResponse(result);
        }
    }
}
