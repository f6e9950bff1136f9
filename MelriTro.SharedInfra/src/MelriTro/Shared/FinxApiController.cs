/*
 * Serves as a Web API controller base that turns a ServiceResponse into an HTTP result. The
 * constructor passes the incoming context through a private wrapper to
 * FinxHelper.PrepareContextFromHeader. GetResponse switches on the response status. Created and
 * Success carry Result, error statuses carry Errors, and Forbidden and NoContent send an empty
 * body. Any status not listed falls through to a 500 with a fixed message.
 */
using System.Net;
using System.Web.Http;

using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;

namespace MelriTro.Shared
{
    public class FinxApiController : ApiController
    {
        #region ---------- Constructors ----------


        public FinxApiController(FinxContext context)
        {
            context = PrepareContextFromHeader(context);
        }

        #endregion

        #region ---------- Export Properties ----------

        public TenantUser_Model AccountUser { get; }


        #endregion

        #region ---------- Export Methods ----------

        public IHttpActionResult GetResponse<T>(ServiceResponse<T> serviceResponse)
        {
            switch (serviceResponse.ResponseStatus)
            {
                case ResponseStatus.Created:
                    // The location is the request URI plus the Identifier, so a POST to .../orders
                    // with Identifier 42 returns .../orders/42.
                    return Created(Request.RequestUri + "/" + serviceResponse.Identifier, serviceResponse.Result);
                case ResponseStatus.Success:
                    return Ok(serviceResponse.Result);
                // Error and BadRequest both give 400 with Errors as the body.
                case ResponseStatus.Error:
                    return Content(HttpStatusCode.BadRequest, serviceResponse.Errors);
                case ResponseStatus.Forbidden:
                    return Content(HttpStatusCode.Forbidden, "");
                case ResponseStatus.Conflict:
                    return Content(HttpStatusCode.Conflict, serviceResponse.Errors);
                case ResponseStatus.NotFound:
                    return Content(HttpStatusCode.NotFound, serviceResponse.Errors);
                case ResponseStatus.NoContent:
                    return Content(HttpStatusCode.NoContent, "");
                case ResponseStatus.Unauthorized:
                    return Content(HttpStatusCode.Unauthorized, serviceResponse.Errors);
                case ResponseStatus.BadRequest:
                    return Content(HttpStatusCode.BadRequest, serviceResponse.Errors);
                // Reached by any ResponseStatus value that has no case above.
                default:
                    return Content(HttpStatusCode.InternalServerError, "Common Message: An error occured, contact administrator");
            }
        }

 
        #endregion

        #region ---------- Internal Implementation ----------

        private FinxContext PrepareContextFromHeader(FinxContext context)
        {
            return FinxHelper.PrepareContextFromHeader(context);
        }

        #endregion
    }
}
