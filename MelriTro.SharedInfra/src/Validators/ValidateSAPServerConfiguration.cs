/*
 * Answers any invalid ModelState with a 400 and the fixed text "Your request is invalid", without
 * listing the individual errors.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace MelriTro.SharedInfra.Validators
{
    public class ValidateSAPServerConfiguration : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (!actionContext.ModelState.IsValid)
            {
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Your request is invalid");
            }
        }
    }
}
