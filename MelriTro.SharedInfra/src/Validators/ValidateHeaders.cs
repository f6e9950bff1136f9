/*
 * Two action filters answer with a 400 when identity headers are absent. The first needs TenantId
 * and UserId; the second also needs TeamspaceId. Only presence is checked: nothing is parsed, and
 * a header sent as an empty string passes.
 */
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace MelriTro.SharedInfra.Validators
{
    public class ValidateAccountAndUserAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // Headers come from HttpContext.Current, which is null outside System.Web hosting, so
            // these filters need that hosting.
            NameValueCollection headers = HttpContext.Current.Request.Headers;
            if (headers["TenantId"] == null || headers["UserId"] == null)
            {
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, "TenantId or UserId is missing");
            }
        }
    }

    public class ValidateAllHeaderAttributes : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            NameValueCollection headers = HttpContext.Current.Request.Headers;
            if (headers["TenantId"] == null || headers["UserId"] == null || headers["TeamspaceId"] == null)
            {
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Request doesn't contains all the required headers");
            }
        }
    }
}
