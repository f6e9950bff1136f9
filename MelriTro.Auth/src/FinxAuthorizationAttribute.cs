using System;
using System.Net.Http;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using MelriTro.DAL;

namespace MelriTro.Auth
{
    /// <summary>
    /// Attribute to validate user's finx authorization
    /// </summary>
    public class FinxAuthorizationAttribute : AuthorizeAttribute
    {
        private readonly IAuthorizationRepository iAuthorizationRepository;
        private string permissionToCheck;
        /// <summary>
        /// -1 is the scope used when the caller gives none.
        /// </summary>
        private int scope = -1;
        /// <summary>
        /// Constructor to validate finx authorization 1) Flexible
        /// </summary>
        /// <param name="PermissionToCheck"></param>
        /// <param name="Scope"></param>
        public FinxAuthorizationAttribute(string PermissionToCheck, int Scope = -1)
        {
            // Each attribute instance creates its own repository.
            iAuthorizationRepository = new AuthorizationRepository();
            permissionToCheck = PermissionToCheck;
            scope = Scope;
        }
        /// <summary>
        /// Constructor to validate finx authorization 
        /// </summary>
        /// <param name="PermissionToCheck"></param>
        /// <param name="Scope"></param>
        public FinxAuthorizationAttribute(EnumAuthorization PermissionToCheck, int Scope = -1)
        {
            iAuthorizationRepository = new AuthorizationRepository();
            // Enum.GetName gives the member name, so this matches the string constructor called
            // with that name. A value that is not defined in the enum gives null.
            permissionToCheck = Enum.GetName(typeof(EnumAuthorization), PermissionToCheck);
            scope = Scope;
        }
    }
}
