/*
 * Copies the tenant, user and teamspace ids from the current HTTP request's headers into a
 * FinxContext, then returns the same instance it changed.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Http.Filters;


namespace MelriTro.SharedInfra
{
    public class FinxHelper
    {
        public static FinxContext PrepareContextFromHeader(FinxContext context)
        {
            // Needs a live ASP.NET request, because HttpContext.Current is read directly.
            NameValueCollection requestHeader = HttpContext.Current.Request.Headers;

            if (requestHeader["TenantId"] != null)
            {
                // A missing header leaves the property unchanged. A value that is present but not
                // a GUID makes new Guid throw a FormatException.
                context.TenantId = new Guid(requestHeader["TenantId"]);
            }
            if (requestHeader["UserId"] != null)
            {
                context.LoggedInUserId = new Guid(requestHeader["UserId"]);
            }
            if (requestHeader["TeamspaceId"] != null)
            {
                context.TeamspaceId = new Guid(requestHeader["TeamspaceId"]);
            }

            return context;
        }
    }
}
