/*
 * Checks that the authenticated identity is an active user after the base authorize check. It
 * reads optional user, teamspace and tenant GUID headers and then looks the identity name up in
 * the repository. Access needs a permission whose mask equals AccessTeamspace; on success it adds
 * an AuthenticationStatus header.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using MelriTro.DAL;

namespace MelriTro.Auth
{
    /// <summary>
    /// Attribute to validate authorized windows users
    /// </summary>
    public class SwitchUserAuthorizationAttribute : AuthorizeAttribute
    {
        private readonly IAuthorizationRepository iAuthorizationRepository;
        public SwitchUserAuthorizationAttribute()
        {
            iAuthorizationRepository = new AuthorizationRepository();
        }

        /// <summary>
        /// Method to validate the windows user is an active finx user
        /// </summary>
        /// <param name="actionContext"></param>
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            // Runs before the lookups below; even if it rejects the request, the code below still
            // runs whenever the identity has a name.
            base.OnAuthorization(actionContext);
            // When the identity has no name, no lookup or header is added and only the base result
            // applies.
            if (actionContext.RequestContext.Principal.Identity != null && !string.IsNullOrEmpty(actionContext.RequestContext.Principal.Identity.Name))
            {
                System.Collections.Specialized.NameValueCollection reqheader = HttpContext.Current.Request.Headers;
                string username = actionContext.RequestContext.Principal.Identity.Name;

                // A missing header yields null, but a present, malformed value makes the Guid
                // constructor throw a FormatException.
                Guid? UserId = reqheader[AuthConstants.HeaderUserIdIdentifier] != null ? new Guid(reqheader[AuthConstants.HeaderUserIdIdentifier]) : (Guid?)null;
                Guid? TeamspaceId = reqheader[AuthConstants.HeaderTeamspaceIdIdentifier] != null ? new Guid(reqheader[AuthConstants.HeaderTeamspaceIdIdentifier]) : (Guid?)null;
                Guid? TenantId = reqheader[AuthConstants.HeaderTenantIdIdentifier] != null ? new Guid(reqheader[AuthConstants.HeaderTenantIdIdentifier]) : (Guid?)null;
                string LoggedInUserName = iAuthorizationRepository.GetUserNameFromUserId(UserId, TenantId);

                // The check below compares Mask with AccessTeamspace for exact equality, not as a
                // bit test, so a permission carrying that flag combined with others does not
                // count.
                User user = iAuthorizationRepository.GetUserIdFromUserName(username);

                // user doesn't exist then unauthorized occured
                if (user == null || iAuthorizationRepository.GetUserPermission(user.UserId).Where(x => x.Mask == (long)EnumAuthorization.AccessTeamspace).Count() == 0)
                {
                    HandleUnauthorizedRequest(actionContext);
                }
                else
                {
                    // Written through HttpContext.Current, so this requires the request to be
                    // hosted on System.Web.
                    HttpContext.Current.Response.AddHeader("AuthenticationStatus", "Authorized");
                }
            }
        }
    }
}
