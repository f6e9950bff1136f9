using System;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using MelriTro.DAL;

namespace MelriTro.Auth
{
    /// <summary>
    /// Attribute class to validate Finx user with permissions
    /// </summary>
    public class FinxSolutionAuthorizationAttribute : AuthorizeAttribute
    {
        private readonly IAuthorizationRepository iAuthorizationRepository;
        private string permissionToCheck, parameterToCheck;
        private int solutionAuthLevel;
        private bool checkForCreatedByOnItem;
        private string checkForCreatedByOnItemParameter;
        private string type;
        private bool verifyTaskFromQueryString;
        private readonly string _assignmentIdString = "assignmentId";

        /// <summary>
        /// Book authorization is of 3 levels
        /// Library, solution and item
        /// For the authorization to succeed at eahc level atleast one user permutation should have true permission
        /// </summary>
        /// <param name="PermissionToCheck">Permission to check for the user</param>
        public FinxSolutionAuthorizationAttribute(string PermissionToCheck)
        {
            iAuthorizationRepository = new AuthorizationRepository();
            permissionToCheck = PermissionToCheck;
        }

        /// <summary>
        /// Book authorization is of 3 levels
        /// Library, solution and item
        /// For the authorization to succeed at eahc level atleast one user permutation should have true permission
        /// </summary>
        /// <param name="SolutionAuthLevel">Authorization level, library, solution or item</param>
        /// <param name="ParameterToCheck">Parameter that needs to be passed to check for the authorization eg solutionid, Itemid</param>
        /// <param name="PermissionToCheck">Permission to check for the user</param>
        /// <param name="CheckForCreatedByOnItem">Check to validate the user over the createdby</param>
        /// <param name="CheckForCreatedByOnItemParameter">Context param that has the user guid to determine if the current user is an owner of of the object</param>
        /// <param name="Type">Type of the system if authorization is for System or other</param>
        /// <param name="verifyAssignmentIdFromQueryString"></param>
        public FinxSolutionAuthorizationAttribute(SolutionAuthLevel SolutionAuthLevel, string ParameterToCheck, EnumAuthorization PermissionToCheck
            , bool CheckForCreatedByOnItem = false, string CheckForCreatedByOnItemParameter = null, string Type = null,
           bool verifyAssignmentIdFromQueryString = false)
        {
            iAuthorizationRepository = new AuthorizationRepository();
            permissionToCheck = Enum.GetName(typeof(EnumAuthorization), PermissionToCheck);
            parameterToCheck = ParameterToCheck;
            solutionAuthLevel = (int)SolutionAuthLevel;
            checkForCreatedByOnItem = CheckForCreatedByOnItem;
            checkForCreatedByOnItemParameter = CheckForCreatedByOnItemParameter;
            type = Type;
            verifyTaskFromQueryString = verifyAssignmentIdFromQueryString;
        }

        /// <summary>
        /// Authorization at the given level for the object named by Param
        /// </summary>
        public FinxSolutionAuthorizationAttribute(SolutionAuthLevel Level, string Param)
        {
            iAuthorizationRepository = new AuthorizationRepository();
            parameterToCheck = Param;
            solutionAuthLevel = (int)Level;
        }

        /// <summary>
        /// Authorization at the given level; the parameter and permission come from SolIdParameterName and Authorization
        /// </summary>
        public FinxSolutionAuthorizationAttribute(SolutionAuthLevel Level, bool allowDownloadSupportingDoc = false)
        {
            iAuthorizationRepository = new AuthorizationRepository();
            solutionAuthLevel = (int)Level;
            this.allowDownloadSupportingDoc = allowDownloadSupportingDoc;
        }

        private bool allowDownloadSupportingDoc;

        /// <summary>
        /// Parameter that holds the solution id
        /// </summary>
        public string SolIdParameterName
        {
            get { return parameterToCheck; }
            set { parameterToCheck = value; }
        }

        /// <summary>
        /// Permission to check for the user
        /// </summary>
        public EnumAuthorization Authorization
        {
            get { return (EnumAuthorization)Enum.Parse(typeof(EnumAuthorization), permissionToCheck); }
            set { permissionToCheck = Enum.GetName(typeof(EnumAuthorization), value); }
        }
    }
}
