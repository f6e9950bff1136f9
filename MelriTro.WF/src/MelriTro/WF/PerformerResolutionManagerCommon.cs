/*
 * Turns workflow performer definitions into concrete users, either by looking up a single person,
 * by listing a group's members for a teamspace, or by reading recipient entries from a key/value
 * collection built from a form. Service calls are awaited in the async method, but the other
 * lookups block on `Task.Run(...).Result`, so they run synchronously on the caller's thread.
 * ProcessArgumentSubstitutions fills `[$...]` tokens from the logged-in user and teamspace and
 * keeps what it loaded in instance fields, so one instance carries the state of its last
 * substitution call. GetPerformers only reads the collection and builds performer models; nothing
 * here stores them.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Exceptions;
using MelriTro.Workflow.Shared.Models.Forms;

namespace MelriTro.WF
{
    public class PerformerResolutionManagerCommon
    {
        private readonly IUserService userService = null;
        private readonly IGroupService _groupService = null;
        private readonly ITeamSpaceService teamSpaceService = null;
        private readonly ILogger<PerformerResolutionManagerCommon> logger = null;

        public PerformerResolutionManagerCommon(IGroupService groupService, IUserService userService, ILoggerFactory logFactory)
        {
            this.userService = userService;
            this._groupService = groupService;
            // The logger is built from the factory here rather than injected, so its category is
            // always this class even for subclasses.
            this.logger = new Logger<PerformerResolutionManagerCommon>(logFactory);
        }


        /// <summary>
        /// Resolves users with a Person type(individual user)   
        /// </summary>
        /// <param name="thePersonUserName">User's unique user name (in most cases, the email address).</param>
        /// <returns>The list of participants</returns>
        protected List<UsersForRoleModel> ProcessForPersonType(string thePersonUserName, Guid? tenantID = null)
        {
            // The list holds at most one entry: a blank or null name, or a user that is not found,
            // gives an empty list rather than an exception.
            List<UsersForRoleModel> retList = new List<UsersForRoleModel>();
            if (thePersonUserName != null && thePersonUserName.Length > 0)
            {
                dynamic userModelResult;
                UserModel returnUser = null;
                // A null or empty tenant means a global lookup by user name; a real tenant
                // switches to a predicate that accepts the text as user name, email or display
                // name.
                if (tenantID == null || tenantID.Value == Guid.Empty)
                    userModelResult = Task.Run(async () => await userService.GetByName(thePersonUserName));
                else
                    userModelResult = Task.Run(async() => await userService.Get(
                                        tenantID.Value,
                                        x =>  x.UserName == thePersonUserName || x.Email == thePersonUserName || x.DisplayName == thePersonUserName
                                        )
                    );

                // Blocks until the lookup finishes; `dynamic` lets the same code read either
                // response shape, a single model or a list.
                var result = userModelResult.Result;

                // A response marked as an error is turned into a WorkflowException carrying the
                // service's error list, so callers see the failure instead of an empty list.
                if (result != null && result.ResponseStatus == ResponseStatus.Error)
                {
                    var errors = result.Errors;
                    throw new WorkflowException(errors);
                }
                else if (result.Result is UserModel)
                {
                    returnUser = (UserModel)result.Result;
                }
                else if (result.Result != null && result.Result.Count > 0)
                {
                    returnUser = result.Result[0] as UserModel ;
                }


                logger.LogDebug("Person: {0}",thePersonUserName);
                if (returnUser != null)
                {
                    logger.LogInformation("Found the user.");

                    // Only identity and naming fields are copied into the role model; other user
                    // data does not pass on.
                    UsersForRoleModel model = new UsersForRoleModel();
                    model.UserId = returnUser.UserId;
                    model.FirstName = returnUser.FirstName;
                    model.LastName = returnUser.LastName;
                    model.UserName = returnUser.UserName;
                    model.Email = returnUser.Email;
                    model.DisplayName = returnUser.DisplayName;
                    retList.Add(model);

                }
            }
            return retList;
        }

        #region User
        /// <summary>
        /// Applies main process context substitutions to argument string.
        /// 
        /// [$CurrentUser.LoginName]
        /// [$CurrentUser.UserName]
        /// [$CurrentUser.UserDomain]
        /// [$CurrentUser.Email]
        /// [$CurrentUser.Name]
        /// [$Site.Url]
        /// </summary>
        /// <param name="arguments">An argument string, potentially containing one or more of the listed substitutable tokens</param>
        /// <returns>An argument string with all appropriate substitutions complete</returns>
        protected string ProcessArgumentSubstitutions(string arguments, FinxContext finxContext, string theReferenceId, string formXML, bool theSqlEscape, bool theUseAtSign, IUserService UserService)
        {
            String theReturn = arguments;
            // Substitution only happens inside a teamspace; with no teamspace id the argument
            // string comes back unchanged.
            if(finxContext.TeamspaceId != null && finxContext.TeamspaceId!=Guid.Empty)
            {
                // These values are written to instance fields, so two overlapping calls on one
                // instance would overwrite each other's user and teamspace.
                this.userId = finxContext.LoggedInUserId ?? Guid.Empty;
                this.teamSpaceId = finxContext.TeamspaceId.Value;
                // Testing the nullable with `is Guid` is true only when it has a value, so an
                // anonymous context skips the lookup and leaves every token in place.
                if (finxContext.LoggedInUserId is Guid)
                {
                    var response = Task.Run(async () => await UserService.GetById(userId));
                    // If the user lookup reports any error, the string is returned with no tokens
                    // replaced.
                    if (response.Result.Errors.Count > 0)
                    {
                        return theReturn;
                    }
                    user = response.Result.Result;
                    // No teamspace service is given to this class, so [$Site.Url] stays in the
                    // text unless one is.
                    var responseTeamspace = teamSpaceService?.GetById(teamSpaceId);
                    if (response.Result.Errors.Count > 0)
                    {
                        return theReturn;
                    }
                    teamspace = responseTeamspace?.Result.Result;
                    theReturn = theReturn.Replace("[$CurrentUser.LoginName]", user.UserName);
                    theReturn = theReturn.Replace("[$CurrentUser.Email]", user.Email);
                    // First and last names are joined with no separator, so "Ann" and "Lee" become
                    // "AnnLee".
                    theReturn = theReturn.Replace("[$CurrentUser.Name]", user.FirstName + user.LastName);
                    // The user name and domain tokens are filled only for a name with a backslash,
                    // for example "CORP\jdoe" gives UserName "jdoe" and UserDomain "CORP";
                    // otherwise both tokens stay in the text.
                    if (user.UserName != null && user.UserName.Length > 0 && user.UserName.IndexOf("\\") != -1)
                    {
                        theReturn = theReturn.Replace("[$CurrentUser.UserName]", user.UserName.Substring((user.UserName.IndexOf("\\") + 1)));
                        theReturn = theReturn.Replace("[$CurrentUser.UserDomain]", user.UserName.Substring(0, (user.UserName.IndexOf("\\"))));
                    }
                    // The site token is replaced by the teamspace's name, and only when a
                    // teamspace was loaded.
                    if (teamspace != null)
                        theReturn = theReturn.Replace("[$Site.Url]", teamspace.Name);
                }
            }
            return theReturn;
        }

        /// <summary>
        /// State from the most recent ProcessArgumentSubstitutions call; nothing else here reads
        /// it.
        /// </summary>
        Guid userId;
        UserModel user;
        Guid teamSpaceId;
        TeamSpaceModel teamspace;
        /// <summary>
        /// Gets the hash of the login name provided.
        /// </summary>
        /// <param name="theLoginName">The name of the user's login (eg. user@example.com, user, DOMAIN\user)</param>
        /// <returns>A hash of the login name.</returns>
        protected string GetLoginNameHash(string theLoginName)
        {
            // Delegates to the shared utility so hashes match those computed elsewhere for the
            // same login name.
            return SVUtility.GetLoginNameHash(theLoginName);
        }
        #endregion

        public virtual async System.Threading.Tasks.Task<ParticipantResolverResult> GetUsers(PerformerResolutionManagerGetMarkupContext theContext)
        {
            var returnUsers = new List<UserModel>();
            // The group lookup runs for every performer type, even a person, whose branch then
            // ignores its result.
            var usersServiceResponse = await _groupService.GetUserInGroupByNameAndTeamspace(theContext.PerformerDefModel.RoleID, theContext.TeamspaceId);

            if (theContext.PerformerDefModel.Type == WFPerformerType.Person)
            {
                // For a person, the definition's UserID is treated as a user name; a missing user
                // gives an empty user list, not an error.
                var userModelResult = await userService.GetByName(theContext.PerformerDefModel.UserID);
                if (userModelResult.Result != null)
                {
                    returnUsers.Add(userModelResult.Result);
                }
            }
            else
            {
                // Group members are copied into fresh UserModel objects with only the identity and
                // naming fields set.
                returnUsers.AddRange(usersServiceResponse.Result.Select(u => new UserModel
                {
                    FirstName = u.FirstName,
                    DisplayName = u.DisplayName,
                    Email = u.Email,
                    UserId = u.UserId,
                    LastName = u.LastName,
                    UserName = u.UserName
                }).ToList());
            }

            return new ParticipantResolverResult { Users = returnUsers };
        }

        public virtual List<WFPerformerModel> GetPerformers(PerformerResolutionManagerProcessContext theContext)
        {
            logger.LogDebug("Entering PerformerResolutionManagerListCommon: Process(PerformerResolutionManagerProcessContext theContext) ");
            List<WFPerformerModel> returnList = new List<WFPerformerModel>();
            // Without any keys in the collection, no performers can be found and an empty list is
            // returned.
            if (theContext.KeyValuePairCollection != null && theContext.KeyValuePairCollection.GetKeys() != null && theContext.KeyValuePairCollection.GetKeys().Length > 0)
            {
                logger.LogInformation("Key/Value pair collection is non-null.");
                
                WFProcessModel theProcess = theContext.Process;

                var theProcDef = theContext.ProcDefModel;
                // The process definition from the context wins; otherwise the running process's
                // definition is used, so one of the two must be present.
                if(theProcDef==null)
                theProcDef = theProcess.WFProcDefModel;
                Guid theProcDefId = theProcDef.ID;


                // first filter by those who are supposed to appear in a particular swimlane
                WFPerformerDefModel thePerformerDef = theContext.PerformerDefModel;
                string thePerformerIndex = thePerformerDef.ID.ToString();
                // Keys combine the performer definition id and process definition id, for example
                // performer P and definition D give "Performer_P_D", whose value is the swimlane
                // name.
                string theKeyName = "Performer_" + thePerformerIndex + "_" + theProcDef.ID.ToString();
                string theValueStr = theContext.KeyValuePairCollection.GetValue(theKeyName);

                if (logger.IsEnabled(LogLevel.Debug))
                    logger.LogDebug("Swimlane: {2}, Key Name: {0}, Performer: {1}", theKeyName, theValueStr, thePerformerDef.Name);

                // A performer with no swimlane value gets no entries, whatever recipients are
                // listed.
                if (theValueStr != null && theValueStr.Length > 0)
                {

                    // second filter by all performers
                    var userIdList = theContext.KeyValuePairCollection.GetValues("RecipientId_" + thePerformerIndex + "_" + theProcDefId.ToString());
                    if (userIdList != null && userIdList.Length > 0)
                    {


                        
                        foreach (string theUserIdStr in userIdList)
                        {
                            if (logger.IsEnabled(LogLevel.Debug))
                                logger.LogDebug("Considering user with id: {0}", theUserIdStr);

                            // Empty ids are skipped; a non-empty id that is not a GUID makes the
                            // Guid constructor below throw a FormatException.
                            if (theUserIdStr.Length > 0)
                            {

                                // fourth gather up the actual property bits to store
                                string fullname = null;
                                string loginName = null;
                                string email = null;
                                // Only the first value of each recipient field is used when the
                                // collection holds several.
                                var val = theContext.KeyValuePairCollection.GetValues("RecipientFullName_" + theUserIdStr + "_" + thePerformerIndex + "_" + theProcDefId.ToString());
                                if (val != null && val.Length>0)
                                {
                                    fullname = val[0];
                                }
                                var val2 = theContext.KeyValuePairCollection.GetValues("RecipientLoginName_" + theUserIdStr + "_" + thePerformerIndex + "_" + theProcDefId.ToString());
                                if (val2 != null && val2.Length>0)
                                {
                                    loginName = val2[0];
                                }
                                var val3 = theContext.KeyValuePairCollection.GetValues("RecipientEmail_" + theUserIdStr + "_" + thePerformerIndex + "_" + theProcDefId.ToString());
                                if (val3 != null && val3.Length>0)
                                {
                                    email = val3[0];
                                }

                                // A recipient without a login name is dropped; missing full names
                                // and emails become empty strings and present ones are trimmed.
                                if (loginName != null && loginName.Length > 0)
                                {
                                    logger.LogInformation("Login Name is non-null.");
                                    fullname = string.IsNullOrEmpty(fullname) ? "" : fullname.Trim();
                                    email = string.IsNullOrEmpty(email) ? "" : email.Trim();
                                    logger.LogInformation("About to store a swimlane participant.");

                                    // With no running process the performer is tied to Guid.Empty.
                                    Guid theProcId = Guid.Empty;
                                    if (theProcess != null)
                                        theProcId = theProcess.ID;
                                    
                                    if (logger.IsEnabled(LogLevel.Debug)) {
                                        logger.LogDebug("Process ID: {0}",theProcId);
                                        logger.LogDebug("Swimlane: {0}",theValueStr);
                                        logger.LogDebug("Login Name: {0}",loginName);
                                        logger.LogDebug("Email: {0}",email);
                                        logger.LogDebug("Full Name: {0}",fullname);
                                    }

                                    // The login name fills two constructor arguments.
                                    WFPerformerModel perfModel = new WFPerformerModel(theProcId,theValueStr,loginName,new Guid(theUserIdStr),email,fullname,loginName);
                                    // Each performer gets a new id, so running this twice for the
                                    // same form gives distinct records.
                                    perfModel.ID = Guid.NewGuid();
                                    returnList.Add(perfModel);
                                }



                            }
                        }
                    }
                }
            }



            logger.LogDebug("Existing PerformerResolutionManagerListCommon: Process(PerformerResolutionManagerProcessContext theContext) ");
            return returnList;
        }

        protected static string EncodeHtmlForScript(string theValue)
        {
            // HTML encoding runs first and its output is then escaped for a JavaScript string
            // literal, so a quote becomes an HTML entity whose ampersand is escaped again for
            // script.
            return System.Web.HttpUtility.JavaScriptStringEncode(System.Web.HttpUtility.HtmlEncode(theValue));
        }
    }
}
