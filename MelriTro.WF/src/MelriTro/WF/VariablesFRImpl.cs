/*
 * Resolves workflow variable names for a single document. Three current-user names, matched
 * without regard to case, are answered from the logged-in user's profile, and other names are
 * looked up in the document's file properties. The constructor fixes the tenant, teamspace,
 * library, library type and document ids, so every lookup targets that one document whatever
 * reference or item ids a caller passes. The user profile is fetched through GetUserModel on first
 * need and cached in the user field for later calls on the same instance. Each property lookup
 * fetches the properties afresh by running the async service on the thread pool and blocking on
 * its result. The overloads differ in how they treat names starting with a slash, how they treat
 * lookup failures, and the shape of the result.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.IServices.FR;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;

namespace MelriTro.WF
{
    /// <summary>
    /// One instance is bound to one document and, once fetched, to one user profile, since both are
    /// kept in fields that are never reset.
    /// </summary>
    public class VariablesFRImpl : IWFVariables
    {
       
        /// <summary>
        /// TeamspaceId and TenantId, like context below, are not read by the lookups here; they are
        /// only passed on to the FormDataImpl built by getSubVariableInt.
        /// </summary>
        private Guid TeamspaceId;
        private Guid TenantId;
        /// <summary>
        /// DocumentLibraryId, DocumentId and LibraryType together select the file whose properties
        /// every non-user lookup reads.
        /// </summary>
        private Guid DocumentLibraryId;
        private Guid DocumentId;
        private WFContext context;
        private LibraryType LibraryType;
        /// <summary>
        /// Set from the document id in the constructor, so the string overloads guarded by it
        /// resolve against the same fixed document.
        /// </summary>
        private string referenceId = null;
        /// <summary>
        /// Supplies LoggedInUserId for the user lookup and is handed to every GetFileProperties
        /// call.
        /// </summary>
        private readonly FinxContext finxContext = null;
        private readonly IUserService userService = null;
        /// <summary>
        /// Cache for the logged-in user's profile: null until the first current-user variable is
        /// requested, then reused for the lifetime of this instance.
        /// </summary>
        private UserModel user = null;
        IFilePropertiesService FilePropertiesService = null;
        private readonly ILogger<VariablesFRImpl> logger = null;
        /// <summary>
        /// Only stores the ids and services and calls none of them, so no user or property fetch
        /// happens until a variable is requested.
        /// </summary>
        public VariablesFRImpl(Guid TeamspaceId,Guid TenantId,  Guid documentId, Guid libraryGuid, WFContext theContext, IFilePropertiesService FilePropertiesService, LibraryType LibraryType, FinxContext finxContext, IUserService userService, ILogger<VariablesFRImpl> logger)
        {
            logger.LogDebug("Entering :" + System.Reflection.MethodBase.GetCurrentMethod().Name);

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Context: {0}", theContext);
                logger.LogDebug("List Guid: {0}", libraryGuid);
            }

            this.TeamspaceId = TeamspaceId;
            this.TenantId = TenantId;
            DocumentId = documentId;
            referenceId = documentId.ToString();
            DocumentLibraryId = libraryGuid;
            context = theContext;
            this.finxContext = finxContext;
            this.LibraryType = LibraryType;
            this.logger = logger;
            this.userService = userService;
            this.FilePropertiesService = FilePropertiesService;
            logger.LogDebug("Exiting:" + System.Reflection.MethodBase.GetCurrentMethod().Name);
            

        }


        /// <summary>
        /// Returns the passed-in user unchanged when it is not null; otherwise calls
        /// userService.GetById for finxContext.LoggedInUserId and waits for it. The cast to Guid
        /// throws InvalidOperationException when LoggedInUserId has no value, and a Failure
        /// response becomes a WorkflowException carrying the response errors. Callers assign the
        /// result back to the user field, which is what limits the fetch to the first request.
        /// </summary>
        private UserModel GetUserModel(UserModel user)
        {
            if (user is null)
            {
                var getUserByIdTask = Task.Run(async () => await userService.GetById((Guid)finxContext.LoggedInUserId));
                // Reading .Result blocks the calling thread; an exception thrown inside GetById
                // reaches the caller wrapped in an AggregateException.
                var getUserByIdTaskResult = getUserByIdTask.Result;
                if (getUserByIdTaskResult != null && getUserByIdTaskResult.ResponseStatus == ResponseStatus.Failure)
                {
                    throw new WorkflowException(getUserByIdTaskResult.Errors);
                }

                user = getUserByIdTaskResult.Result;
            }

            return user;
        }
         
      
        /// <summary>
        /// Ignores theReferenceId and itemId and always reads from the constructor's document.
        /// Unlike getVariable it has no slash bypass and does not swallow lookup errors: a failing
        /// property fetch or a name the property set rejects is logged and rethrown.
        /// </summary>
        public object GetNativeVariable(Guid theReferenceId, Guid itemId, string theVarName)
        {

            logger.LogDebug("Entering");
            object val = null;
            try
            {
                // ToLower makes the user names case-insensitive, so "$CurrentUser.Email" matches;
                // a null name throws here, inside the try, and is logged and rethrown.
                switch (theVarName.ToLower())
                {
                    case "$currentuser.loginname":
                        {
                            if (user is null) user = GetUserModel(user);
                            val = user.UserName;
                        }
                        break;
                    case "$currentuser.name":
                        {
                            if (user is null)
                                user = GetUserModel(user);
                            // String concatenation treats a null part as empty, so a user with no
                            // last name yields the first name followed by a trailing space.
                            val = user.FirstName + " " + user.LastName;

                        }
                        break;
                    case "$currentuser.email":
                        {
                            if (user is null) user = GetUserModel(user);
                            val = user.Email;
                        }
                        break;
                    default:
                        {
                            // Properties are fetched again on every call, and the caller's
                            // original-case name, not the lowered copy, is used as the key.
                            var getFilePropertiesTask = Task.Run(async () => await FilePropertiesService.GetFileProperties(finxContext, DocumentLibraryId, LibraryType, DocumentId));
                           
                            // A null property set leaves val null, so the method returns null
                            // instead of throwing.
                            if (getFilePropertiesTask.Result != null)
                            {
                                var FileProperties = getFilePropertiesTask.Result;
                                val = FileProperties[theVarName].Value;
                               
                            }
                         }
                        break;
                }
            }
            catch (Exception e)
            {
                logger.LogError("Exception thrown: {0}", e.ToString());
                throw;
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", val);
            }
            logger.LogDebug("Exiting");
            return val;
        }
        
        /// <summary>
        /// Same user handling as GetNativeVariable, but names beginning with '/' return null
        /// without any lookup. Errors from the property fetch or key lookup are logged as warnings
        /// and give a null result, while errors from the user lookup still reach the outer catch
        /// and are rethrown.
        /// </summary>
        public object getVariable(Guid referenceID, Guid itemId, string varName)
        {
            logger.LogDebug("Entering");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Reference ID: {0}", referenceID);
                logger.LogDebug("Variable Name: {0}", varName);
            }
 
            object val = null;
            try
            {
                switch (varName.ToLower())
                {
                    case "$currentuser.loginname":
                        {
                            if (user is null) user = GetUserModel(user);
                            val = user.UserName;
                        }
                        break;
                    case "$currentuser.name":
                        {
                            if (user is null)
                                user = GetUserModel(user);
                            val = user.FirstName + " " + user.LastName;

                        }
                        break;
                    case "$currentuser.email":
                        {
                            if (user is null) user = GetUserModel(user);
                            val = user.Email;
                        }
                        break;
                    default:
                        {
                            // if the reference name starts with a leading slash ('/'), bypass the meta-data lookup
                            // and assume it is a form (or other repository) element.
                            if (!varName.StartsWith("/"))
                            {
                                // This inner catch is what separates getVariable from
                                // GetNativeVariable: a name the property set cannot resolve gives
                                // null instead of an exception.
                                try
                                {
                                    var getFilePropertiesTask = Task.Run(async () => await FilePropertiesService.GetFileProperties(finxContext, DocumentLibraryId, LibraryType, DocumentId));

                                    if (getFilePropertiesTask.Result != null)
                                    {
                                        var FileProperties = getFilePropertiesTask.Result;
                                        val = FileProperties[varName].Value;

                                    }

                                }
                                catch (Exception mde)
                                {
                                    logger.LogWarning("Exception thrown (continuing): {0}", mde.ToString());
                                    // ignore exceptions fetching fields
                                    // as they are may actually be meta fields, etc.
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                logger.LogError("Exception thrown: {0}", e.ToString());
                throw;
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", val);
            }

            logger.LogDebug("Exiting");
            return val;
        }
        
        public void setVariable(string referenceID, string varName, object val)
        {
            logger.LogDebug("Entering");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Reference ID: {0}", referenceID);
                logger.LogDebug("Variable Name: {0}", varName);
                logger.LogDebug("Value: {0}", val);
            }
            logger.LogDebug("Exiting");
        }
        
        /// <summary>
        /// Wraps the result in an array, with one element on a match and an empty array otherwise,
        /// so callers test Length rather than null. Document property values are converted with
        /// ToString before being returned.
        /// </summary>
        public Object[] getVariables(string varName)
        {
            logger.LogDebug("Entering");

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Variable Name: {0}", varName);
            }

            Object[] rtn = new Object[0];

            // referenceId is set in the constructor, so this guard passes for every instance.
            if ((referenceId != null) && (referenceId.Length > 0))
            {
                try
                {
                    // rs stays null unless the property lookup succeeds, and that null is what
                    // selects the empty-array result below.
                    Object rs = null;
                    switch (varName.ToLower())
                    {
                        case "$currentuser.loginname":
                            {
                                if (user is null) user = GetUserModel(user);
                                rtn = new object[] { user.UserName };
                            }
                            break;
                        case "$currentuser.name":
                            {
                                if (user is null)
                                    user = GetUserModel(user);
                                rtn = new object[] { user.FirstName + " " + user.LastName };
                            }
                            break;
                        case "$currentuser.email":
                            {
                                if (user is null)
                                    user = GetUserModel(user);
                                rtn = new object[] { user.Email };
                            }
                            break;
                        default:
                            {
                                // if the reference name starts with a leading slash ('/'), bypass the meta-data lookup
                                // and assume it is a form (or other repository) element.
                                if (!varName.StartsWith("/"))
                                {
                                    // The task is started outside the inner try, but its faults
                                    // surface only when .Result is read inside it, so they are
                                    // still caught and logged as warnings.
                                    var getFilePropertiesTask = Task.Run(async () => await FilePropertiesService.GetFileProperties(finxContext, DocumentLibraryId, LibraryType, DocumentId));
             
                                    try
                                    {
                                        if (getFilePropertiesTask.Result!= null)
                                        {
                                            var FileProperties = getFilePropertiesTask.Result;
                                            rs = FileProperties[varName].Value;
                                            // A null property value makes ToString throw; the
                                            // inner catch logs it and rs is already null, so the
                                            // method returns an empty array rather than an array
                                            // holding null.
                                            rs = rs.ToString();
                                        }
                                    }
                                    catch (Exception mde)
                                    {
                                        logger.LogWarning("Exception thrown (continuing): {0}", mde.ToString());
                                        // ignore exceptions fetching fields
                                        // as they are may actually be meta fields, etc.
                                    }
                                }

                                // Example: a property whose value is 42 gives an array holding the
                                // string "42"; a slash-prefixed name skips the lookup and gives an
                                // empty array.
                                if (!(rs is null))
                                {
                                    rtn = new Object[1];
                                    rtn[0] = rs;
                                }
                            }
                            break;
                    }

                }
                catch (Exception e)
                {
                    logger.LogError("Exception thrown: {0}", e.ToString());
                    throw;
                }
            }

            logger.LogDebug("Return: {0}", rtn);
            logger.LogDebug("Exiting");
            return rtn;
        }
        
        /// <summary>
        /// String-only counterpart of GetNativeVariable(Guid, Guid, string) with the same behaviour
        /// inside the referenceId guard: no slash bypass, and any error is logged and rethrown.
        /// </summary>
        public Object GetNativeVariable(string theVarName)
        {
            logger.LogDebug("Entering");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Variable Name: {0}", theVarName);
            }
            object val = null;
            // Gated on referenceId in the same way as getVariables.
            if ((referenceId != null) && (referenceId.Length > 0))
            {
                try
                {

                    switch (theVarName.ToLower())
                    {
                        case "$currentuser.loginname":
                            {
                                if (user is null) user = GetUserModel(user);
                                val = user.UserName;
                            }
                            break;
                        case "$currentuser.name":
                            {
                                if (user is null)
                                    user = GetUserModel(user);
                                val = user.FirstName + " " + user.LastName;

                            }
                            break;
                        case "$currentuser.email":
                            {
                                if (user is null) user = GetUserModel(user);
                                val = user.Email;
                            }
                            break;
                        default:
                            {
                                var getFilePropertiesTask = Task.Run(async () => await FilePropertiesService.GetFileProperties(finxContext, DocumentLibraryId, LibraryType, DocumentId));

                                if (getFilePropertiesTask.Result != null)
                                {
                                    var FileProperties = getFilePropertiesTask.Result;
                                    val = FileProperties[theVarName].Value;
                                    
                                }

                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    logger.LogError("Exception thrown: {0}", e.ToString());
                    throw;
                }
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", val);
            }

            logger.LogDebug("Exiting");
            return val;
        }
        

        /// <summary>
        /// Counterpart of getVariable(Guid, Guid, string) without the slash bypass: every non-user
        /// name goes to the property lookup, and lookup failures give null instead of an exception.
        /// </summary>
        public object getVariable(string varName)
        {
            logger.LogDebug("Entering");
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Variable Name: {0}", varName);
            }

            object val = null;

            if ((referenceId != null) && (referenceId.Length > 0))
            {
                try
                {
                    switch (varName.ToLower())
                    {
                        case "$currentuser.loginname":
                            {
                                if (user is null) user = GetUserModel(user);
                                val = user.UserName;
                            }
                            break;
                        case "$currentuser.name":
                            {
                                if (user is null)
                                    user = GetUserModel(user);
                                val = user.FirstName + " " + user.LastName;

                            }
                            break;
                        case "$currentuser.email":
                            {
                                if (user is null) user = GetUserModel(user);
                                val = user.Email;
                            }
                            break;
                        default:
                            {
                                // Only this overload passes the name through
                                // SVUtility.StripBrackets before using it as the property key; the
                                // key is built from the caller's original-case name, not the
                                // lowered switch value.
                                varName = SVUtility.StripBrackets(varName);
                                try
                                {
                                    var getFilePropertiesTask = Task.Run(async () => await FilePropertiesService.GetFileProperties(finxContext, DocumentLibraryId, LibraryType, DocumentId));

                                    if (getFilePropertiesTask.Result != null)
                                    {
                                        var FileProperties = getFilePropertiesTask.Result;
                                        val = FileProperties[varName].Value;

                                    }
                                }
                                catch (Exception mde)
                                {
                                    logger.LogWarning("Exception thrown (continuing): {0}", mde.ToString());
                                    // ignore exceptions fetching fields
                                    // as they are may actually be meta fields, etc.
                                    val = null;
                                }
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    logger.LogError("Exception thrown: {0}", e.ToString());
                    throw;
                }
            }

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", val);
            }

            logger.LogDebug("Exiting");
            return val;
        }
        
        public void setVariable(string varName, object val)
        {
            

        }
       
        /// <summary>
        /// Builds a new FormDataImpl on each call, bound to the same teamspace, tenant, library,
        /// document and WFContext; it takes the library id before the document id, the reverse of
        /// this class's constructor order.
        /// </summary>
        public IWFVariables getSubVariableInt()
        {

            return new FormDataImpl(TeamspaceId,TenantId, DocumentLibraryId, DocumentId, context);
        }
       
        public bool isRejected(string activityName)
        {
            return false;
        }
        
        public int getRejectedVotes(string activityName)
        {
            return 0;
        }
        
        public int getApprovedVotes(string activityName)
        {
            return 0;
        }
        
        public bool isApproved(string activityname)
        {
            return false;
        }
        
        public bool isAutoApproved(string activityname)
        {
            return false;
        }
        
        public bool isExplicitlyApproved(string activityname)
        {
            return false;
        }
        
        public bool IsAssignmentValid(string theSwimLane)
        {
            throw new NotImplementedException();
        }
        
        public string SwimlaneParticipants(string theSwimLane)
        {
            throw new NotImplementedException();
        }
        
        public bool inRole(string swimLane, string roleName)
        {
            throw new NotImplementedException();
        }
    }
}
