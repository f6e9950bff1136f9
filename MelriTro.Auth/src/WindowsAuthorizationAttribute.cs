using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Results;
using MelriTro.DAL;

namespace MelriTro.Auth
{
    /// <summary>
    /// Attribute class to validate authorized users 
    /// Authorized users - Exist in db/ or user is of db is of type service user in the tenant
    /// Authtype - openid, means jwt auth
    /// Windows - windows authentication 
    /// </summary>
    public class WindowsAuthorizationAttribute : AuthorizeAttribute
    {
        private readonly IAuthorizationRepository iAuthorizationRepository;
        private readonly bool CheckUserInDB;
        /// <summary>
        /// Constructor to validate user authorization
        /// </summary>
        /// <param name="CheckUserInDB"></param>
        public WindowsAuthorizationAttribute(bool CheckUserInDB = true)
        {
            iAuthorizationRepository = new AuthorizationRepository();
            this.CheckUserInDB = CheckUserInDB;
        }

        /// <summary>
        /// Method to validate the user
        /// </summary>
        /// <param name="actionContext"></param>
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            // Authtype web, jwt compliant
            string authType = ConfigurationManager.AppSettings["AuthType"];
            if (string.IsNullOrEmpty(authType) || string.Equals(authType.ToUpperInvariant(), "WINDOWS"))
            {
                base.OnAuthorization(actionContext);
                if (actionContext.RequestContext.Principal.Identity != null && !string.IsNullOrEmpty(actionContext.RequestContext.Principal.Identity.Name))
                {
                    // The logged in user to access the database
                    string username = actionContext.RequestContext.Principal.Identity.Name;

                    bool IsAuthorizedUser = true;

                    if (CheckUserInDB)
                    {
                        IsAuthorizedUser = iAuthorizationRepository.CheckWindowsUserPermission(username);
                    }
                    if (IsAuthorizedUser)
                    {
                        // user is in db, authorized
                        HttpContext.Current.Response.AddHeader("AuthenticationStatus", "Authorized");
                    }
                    else
                    {
                        // forbidden response
                        HttpContext.Current.Response.AddHeader("AuthenticationStatus", "NotAuthorized");
                        actionContext.Response = actionContext.Request.CreateResponse(System.Net.HttpStatusCode.Forbidden);
                    }
                }
            }
            else
            {
                HttpContext.Current.Response.AddHeader("AuthenticationStatus", "Authorized");
            }
        }
    }
}
