/*
 * Validates the first OData query options argument with default ODataValidationSettings and turns
 * any exception into a 400 that carries the exception message.
 */
using Microsoft.AspNet.OData.Query;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace MelriTro.SharedInfra.Validators
{
    public class ValidateOdataQuery : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            try
            {
                // Matching on the direct BaseType finds ODataQueryOptions<T> arguments. With no
                // match, FirstOrDefault gives a default pair whose Value is null, so validation is
                // skipped.
                var queryOptions = actionContext.ActionArguments.Where(x => x.Value != null && x.Value.GetType().BaseType == typeof(ODataQueryOptions)).FirstOrDefault().Value;
                if (queryOptions != null)
                {
                    (queryOptions as ODataQueryOptions).Validate(new ODataValidationSettings());
                }
            }
            catch (Exception ex)
            {
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Your request is invalid: Odata query validation error: " + ex.Message);
            }
        }
    }
}
