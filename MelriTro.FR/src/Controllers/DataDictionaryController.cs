/*
 * Exposes two HTTP endpoints under the data dictionary route that hand the request context to an
 * injected service and turn the service's response into an HTTP result through the base class's
 * GetResponse. The GET reads a file name from the raw query string, and the POST passes its JSON
 * body to an asynchronous submit.
 */
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using MelriTro.Auth;
using MelriTro.FR.Services;
using MelriTro.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Validators;

namespace MelriTro.FR.Controllers
{
    [RoutePrefix("api/v1/fr/DataDictionary")]
    public class DataDictionaryController : FinxApiController
    {
        private readonly IDataDictionaryService DataDictionaryService = null;
        private readonly FinxContext finxContext = null;
        public DataDictionaryController(IDataDictionaryService DataDictionaryService, FinxContext finxContext) : base(finxContext)
        {
            this.DataDictionaryService = DataDictionaryService;
            this.finxContext = finxContext;
        }

        [HttpGet]
        [ValidateAccountAndUserAttribute]
        [Route("")]
        [FinxAuthorization(EnumAuthorization.None)]
        public IHttpActionResult GetByName()
        {

            // The name comes straight from the query string, not from a bound action parameter, so
            // when FileName is absent the service receives null.
            string FileName = HttpContext.Current.Request.QueryString["FileName"];
            ServiceResponse<object> serviceResponse = DataDictionaryService.GetDataDictionaryByName(this.finxContext, FileName);
            return GetResponse(serviceResponse);
        }


        [HttpPost]
        [Route("syncsubmit")]
        [ValidateAccountAndUserAttribute]
        [FinxAuthorization(EnumAuthorization.None)]
        public async Task<IHttpActionResult> SubmitSync([FromBody] JObject JsonData)
        {
            // The body is passed on as an untyped JObject with no shape checks at this level.
            ServiceResponse<bool> serviceResponse = await DataDictionaryService.SubmitSync(this.finxContext, JsonData);
            return GetResponse(serviceResponse);
        }

    }
}
