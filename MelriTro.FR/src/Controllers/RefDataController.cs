/*
 * Serves one GET endpoint that returns reference data content for a solution; route values and the
 * request go to the injected data store service, and its ServiceResponse becomes the HTTP result
 * through the base GetResponse.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.DAL;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.FR.Controllers
{
    /// <summary>
    /// The libraryId segment of this prefix binds to the action's libraryId parameter.
    /// </summary>
    [RoutePrefix("api/v1/fr/library/{libraryId}/refDataSolutions")]
    public class RefDataController : FinxApiController
    {
        private readonly IDataStoreService DataStoreService = null;
        public RefDataController(FinxContext finxContext, IDataStoreService dataStoreService) : base(finxContext)
        {
            DataStoreService = dataStoreService;
        }

        [HttpGet]
        [Route("tenant/{tenantId}/teamspace/{teamspaceId}/solution/{solutionName}/Content")]
        [WindowsAuthorization(true)]
        public async Task<IHttpActionResult> GetReferenceDataForODC(string libraryId, string tenantId, string teamspaceId, string solutionName)
        {
            // The current Request is handed to the service together with the four route values.
            ServiceResponse<Newtonsoft.Json.Linq.JObject> serviceResponse = await DataStoreService.GetDataValuesForOdcAsync(libraryId, tenantId, teamspaceId, solutionName, Request);
            return GetResponse(serviceResponse);
        }

    }
}
