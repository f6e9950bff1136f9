/*
 * Resolves workflow performers for a process and renders swimlane assignment controls as
 * JavaScript source for a page script to run. Process stores the performers returned by
 * GetPerformers against the running process, while GetUser and GetUsers look users up through the
 * user service and block until the asynchronous call finishes. GetMarkup does most of the work. It
 * reads configuration and the markup context, then picks a group list, a single person, or a user
 * pool from the subclass's GetUserList or GetPool. It writes statements that push user objects
 * into a client-side users array and append HTML to a client-side html string. Hidden inputs are
 * written once per recipient through a table shared with GetUserData. The reassignment and
 * add-to-team lists number their options from the context's CurrentIndex and write the next free
 * index back.
 */
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using System.Text.RegularExpressions;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.DAL;
using MelriTro.Workflow.Shared.Models;
using MelriTro.WF.Performers;
using System.IO;
using MelriTro.WF;
using MelriTro.Workflow.Shared.Models.Forms;

namespace MelriTro.WF
{
    /// <summary>
    /// Base for performer resolvers that offer a list of candidate users. Subclasses decide where
    /// users come from by implementing GetUserList, used while assigning, and GetPool, used when
    /// completing a running process and when building reassignment choices.
    /// </summary>
    public abstract class PerformerResolutionManagerListCommon : PerformerResolutionManagerCommon
    {
        object rm;
        
        #region Private Implementation

        /// <summary>
        /// Returns the users offered when the context is not complete or the process is not
        /// running. GetMarkup writes each one into the client users array, subject to the
        /// IncludeSelf option.
        /// </summary>
        public abstract List<UserModel> GetUserList(PerformerResolutionManagerGetMarkupContext theContext);
        /// <summary>
        /// Returns the user pool for a performer. A null return makes GetPerformerDefInfo return
        /// null, which the reassignment and add-to-team branches of GetMarkup render as a blank
        /// cell.
        /// </summary>
        public abstract List<UserModel> GetPool(PerformerResolutionManagerGetPoolContext theContext);

        #endregion
        /// <summary>
        /// Persists the performer models produced in Process.
        /// </summary>
        readonly IPerformerService performerService = null;
        /// <summary>
        /// Also handed to the base constructor; used here for the blocking user lookups in GetUser,
        /// GetUsers and GetMarkup.
        /// </summary>
        readonly IUserService userService = null;
        /// <summary>
        /// Supplies the configuration that GetMarkup reads for the team list height and for the
        /// swimlanes allowed to stay unassigned.
        /// </summary>
        readonly ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl = null;
        /// <summary>
        /// GetMarkup logs each branch it takes at Information level, so the chosen rendering path
        /// can be followed in the logs.
        /// </summary>
        private readonly ILogger<PerformerResolutionManagerListCommon> logger;

        /// <summary>
        /// The group service, user service and logger factory also go to the base class; the
        /// remaining services are kept for this class's own lookups and storage.
        /// </summary>
        public PerformerResolutionManagerListCommon(IPerformerService performerService, IGroupService groupService, IUserService userService, ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl, ILoggerFactory logFactory) : base( groupService, userService, logFactory)
        {
            this.performerService = performerService;
            this.userService = userService;
            this.configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            // The logger category is this class even when a subclass is the instance being
            // created.
            this.logger = new Logger<PerformerResolutionManagerListCommon>(logFactory);
        }
        /// <summary>
        /// Resolves the performers for the context's process through GetPerformers and stores each
        /// one with both its process ID and original process ID set to the current process. Returns
        /// true once the loop ends. An empty performer list stores nothing and still returns true,
        /// and any exception from the store call propagates to the caller.
        /// </summary>
        public virtual bool Process(PerformerResolutionManagerProcessContext theContext)
        {
            logger.LogDebug("Entering PerformerResolutionManagerListCommon: Process(PerformerResolutionManagerProcessContext theContext) ");

            List<WFPerformerModel> models = GetPerformers(theContext);

            foreach(var model in models)
            {
                model.ProcId = theContext.Process.ID;
                model.OriginalProcId = theContext.Process.ID;
                performerService.Store(model);
            }

            logger.LogDebug("Existing PerformerResolutionManagerListCommon: Process(PerformerResolutionManagerProcessContext theContext) ");
            return true;
        }

        /// <summary>
        /// Finds active users of the tenant whose user ID, email, user name, or first and last name
        /// joined by one space equal the given text, ignoring case on both sides. For example, a
        /// user with first name 'A' and last name 'B' matches the text 'a B', because both sides
        /// become 'a b'. Returns an empty list when the service result is null.
        /// </summary>
        public List<UserModel> GetUser(string theLoginName, Guid TenantId)
        {
            logger.LogDebug("Entering");

            logger.LogDebug("Getting the User");
            logger.LogDebug("theLoginName : {0} ", theLoginName);

            // Lowercased once so the filter compares against a fixed value; a null login name
            // throws here before any query runs.
            string sValueLower = theLoginName.ToString().ToLower();

            // Task.Run moves the asynchronous call onto the thread pool and .Result blocks this
            // thread until it finishes, so the method stays synchronous for its callers. A fault
            // in the service surfaces here as an AggregateException.
            var result = Task.Run(async () => await userService.Get(TenantId, x => (x.State == UserStates.Active && (x.UserId.ToString().ToLower() == sValueLower || x.Email.ToLower() == sValueLower || x.UserName.ToLower() == sValueLower || (x.FirstName + " " + x.LastName).ToLower() == sValueLower)))).Result;

            if (result != null)
            {
                logger.LogDebug("Got the UserList");
            }
            else {
                logger.LogInformation("The theUser returned null.");
                logger.LogDebug("The unknown user is '{0}'.", theLoginName);
                return new List<UserModel>();
            }

            logger.LogDebug("Exiting");

            // The service result carries the matched users in its own Result property. Each entry
            // is cast to UserModel, and an entry of another type throws InvalidCastException.
            return result.Result.Cast<UserModel>().ToList();
            
        }

        /// <summary>
        /// Returns the tenant users whose user name appears in the given list. Unlike GetUser, it
        /// applies no lowercasing and does not filter on the active state. A null service result
        /// yields an empty list.
        /// </summary>
        public List<UserModel> GetUsers(List<String> theLoginNames, Guid TenantId)
        {
            logger.LogDebug("Entering");

            logger.LogDebug("Getting the User");

            // The filter tests membership in theLoginNames for each candidate, so an empty name
            // list matches no user.
            var result = Task.Run(async () => (await userService.Get(TenantId, x => theLoginNames.Contains(x.UserName)))).Result;

            if (result != null)
            {
                logger.LogDebug("Got the UserList");
            }
            else
            {
                logger.LogInformation("The theUser returned null.");
                return new List<UserModel>();
            }

            logger.LogDebug("Exiting");

            return result.Result.Cast<UserModel>().ToList();

        }

        /// <summary>
        /// Builds JavaScript source for one swimlane: statements that fill a client-side users
        /// array and append table-row HTML to a client-side html variable, which the surrounding
        /// script must already declare. Returns a single blank-cell statement when a process exists
        /// but is not running. Returns an empty string for the Originator and ProcessOwner
        /// performers, because nothing is written for them.
        /// </summary>
        public virtual string GetMarkup(PerformerResolutionManagerGetMarkupContext theContext)
        {
            #region Code
            // Get from configuration the default value for the number of rows to display for the control.
            SVConfigurationContext configurationContext = new SVConfigurationContext();
            // A fresh, empty configuration context is used, so values read without scope arguments
            // come from whatever the factory resolves by default.
            IConfiguration configuration = configurationFactoryDefaultImpl.GetConfiguration(configurationContext);

            // The debug-level checks skip formatting the context when debug logging is off.
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Get Markup Context: {0}", theContext.ToString());
            }

            // Handle the user data.
            WFPerformerDefModel modelPerformerDef = theContext.PerformerDefModel;

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Performer Name: {0}", modelPerformerDef.Name);
                logger.LogDebug("Performer Role: {0}", modelPerformerDef.RoleID);
            }

            // A null ProcessModel passes this check, so markup is still built when no process
            // instance exists yet.
            if (theContext.ProcessModel != null && theContext.ProcessModel.Status != WFProcessState.Running)
            {
                logger.LogInformation("BRANCH: Process is not null and not running.");

                // The returned text is a complete script statement that appends a non-breaking
                // space to html, leaving the cell blank.
                return "html += \"&nbsp;\";";
            }

            // Read as text with a default of 5 and later written unquoted as the last argument of
            // SVCreateTeamFromRoleSelector, so it must hold a valid script expression such as a
            // number.
            string teamHeight = configuration.GetValue("TeamAssignmentListBoxHeight", "5");

            // A table to keep track of the user IDs that have been rendered.
            Hashtable userIdTable = new Hashtable();
            
            // Handle the user data.
            WFProcDefModel modelProcessDef = theContext.ProcDefModel;

            // Handle the special parameters.
            Hashtable options = theContext.Options;

            // Get the current login name.
            String currentUserName = theContext.CurrentUserName;

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogInformation("Current User: {0}", currentUserName);
            }

            #region Loading function

            // All script is gathered in this writer and returned as one string at the end.
            StringWriter sw = new StringWriter();
            // This identifier and the process definition ID are joined into every control name, as
            // in RecipientId_<identifier>_<definition ID>. That keeps names distinct when several
            // swimlanes or definitions share one page.
            string swimLaneHash = modelPerformerDef.GetUniqueIdentifier();
            // User data is written when completing, or when loading is not deferred. With Complete
            // false and DeferLoading true this is false, so no user objects are written and the
            // person and team cases emit SVCreateDeferredSelector instead.
            bool bIncludeUserInformation = (theContext.Complete || !theContext.DeferLoading);

            // Neither of these two names gets any markup; the writer stays empty and an empty
            // string is returned.
            if (modelPerformerDef.Name != "Originator" && modelPerformerDef.Name != "ProcessOwner")
            {
                logger.LogInformation("BRANCH: Performer is not Originator or ProcessOwner.");

                

                // Set once any group member matches a tenant user. It then skips the selector
                // setup below and turns the control into an SVCreateGroup list.
                bool bGroupUsed = false;
                // Reset for each actor so that only a match in the current pass writes user data.
                bool bAddUser = false;
                
                // GroupData maps a performer name to the list of login names in its group; a
                // missing name gives a null list, which is only logged.
                Hashtable htActorInfo = theContext.GroupData;
                // The stored value is cast to IList, so a value of any other type throws
                // InvalidCastException here.
                IList lActors = (IList)htActorInfo[modelPerformerDef.Name];

                // Declares the client array that the user objects below are pushed into and that
                // the SVCreate calls take as their first argument.
                sw.WriteLine("var users = new Array();");
                // Sends the performer name back with the form, under a name built from the
                // swimlane identifier and the process definition ID.
                sw.WriteLine("html += \"<input type=\\\"hidden\\\" name=\\\"" + "Performer_" + swimLaneHash.ToString() + "_" + modelProcessDef.ID.ToString() + "\\\" value=\\\"" + EncodeHtmlForScript(modelPerformerDef.Name) + "\\\">\";");

                // When false, no group members are written at all, so bGroupUsed stays false and
                // the selector logic below runs instead.
                if (bIncludeUserInformation)
                {
                    logger.LogInformation("BRANCH: User information should be included.");

                    if (lActors != null)
                    {
                        logger.LogInformation("BRANCH: Actor list is not null.");

                        for (int jj = 0; jj < lActors.Count; jj++)
                        {
                            if (logger.IsEnabled(LogLevel.Debug))
                            {
                                logger.LogDebug("About to process actor '{0}'.", lActors[jj]);
                            }

                            bAddUser = false;

                            string loginNameHash = "";
                            string fullName = "";
                            // Each entry is cast to string and trimmed, so an entry with
                            // surrounding spaces still matches; a non-string entry throws
                            // InvalidCastException.
                            string loginName = ((string)lActors[jj]).Trim();
                            string loginNameLower = loginName.ToLower();
                            string email = "";


                            #region Commenting for Dashboard - Rendering

                            List<UserModel> userList = new List<UserModel>();

                            // Every user of the tenant is fetched with a null filter and scanned
                            // for a user name equal to the actor's login name, ignoring case. This
                            // fetch repeats for each actor in the group.
                            var userResult = Task.Run(async () => await userService.Get(theContext.TenantId, null)).Result;
                            userList = userResult.Result.Cast<UserModel>().ToList();

                            foreach (var user in userList)
                            {
                                String spUserName = user.UserName.ToLower();
                                if (logger.IsEnabled(LogLevel.Debug))
                                {
                                    logger.LogDebug("SP User Name: {0}", spUserName);
                                }

                                // The first case-insensitive match wins and ends the scan; its
                                // full name and email are kept for GetUserData.
                                if (loginNameLower == spUserName)
                                {
                                    logger.LogInformation("BRANCH: Login name and SP user name are the same.");

                                    bGroupUsed = true;
                                    bAddUser = true;

                                    loginNameHash = GetLoginNameHash(user.UserName);
                                    fullName = user.FirstName + " " + user.LastName;
                                    email = user.Email;
                                    break;
                                }
                            }

                            #endregion

                            if (bAddUser)
                            {
                                logger.LogInformation("BRANCH: User was added.");

                                // Writes the user object and, once per recipient, the hidden full
                                // name, login name and email inputs. The shared userIdTable
                                // prevents duplicate hidden inputs when a login appears twice in
                                // the group.
                                sw.WriteLine(GetUserData(modelProcessDef, loginNameHash, swimLaneHash, fullName, loginName, email, userIdTable));
                            }
                            else
                            {
                                // An unmatched entry is only logged. If no entry in the group
                                // matches, bGroupUsed stays false and the code falls through to
                                // the ordinary selector logic below.
                                logger.LogWarning("ADVISORY: Could not find the user '{0}' from the Labeled Assignment Group '{1}' in the site.  Check that the domain names are correct.", loginName, theContext.LabeledAssignmentName);
                            }
                        }
                    }
                    else
                    {
                        logger.LogWarning("Actor list was null.");
                    }
                }

                #region Set selectors

                // Any exception from the selector setup is logged and rethrown, so no partial
                // markup is returned.
                try
                {
                    // Runs only when no group member was matched, which includes every call where
                    // user information is not included.
                    if (!bGroupUsed)
                    {
                        logger.LogInformation("BRANCH: Group was not used.");

                        // Set the control based on the type of the performer
                        if (modelPerformerDef.Type == WFPerformerType.Person)
                        {
                            // For a Person performer, the performer name itself is looked up as a
                            // user name.
                            logger.LogInformation("BRANCH: Type is a person.");

                            string nameValue = modelPerformerDef.Name;
                            if (logger.IsEnabled(LogLevel.Debug))
                            {
                                logger.LogDebug("User: {0}", nameValue);
                            }

                            string loginNameHash = "";
                            string fullName = nameValue;
                            string userName = "";
                            string email = "";

                            #region Code to Render Person (Only DisplayName)

                            // GetByName is blocked on with .Result, and the second Result unwraps
                            // the service result. When no user is found, the performer name stays
                            // as the full name and the ID, user name and email stay empty.
                            UserModel user = userService.GetByName(nameValue).Result.Result;

                            // Found the user.
                            if (user != null)
                            {
                                logger.LogInformation("Got associated User.");
                                loginNameHash = user.UserId.ToString();
                                userName = user.UserName;
                                email = user.Email;
                            }

                            #endregion

                            // Written the same way as a group member, so the client gets one users
                            // entry for the fixed person.
                            sw.WriteLine(GetUserData(modelProcessDef, loginNameHash, swimLaneHash, fullName, userName, email, userIdTable));
                        }
                        else
                        {
                            // Don't do anything special when no allow none is specified.
                            if (!theContext.AllowNone)
                            {
                                // Only when unassigned is disallowed are the swimlane exceptions
                                // looked up. If this swimlane is not among them, a client
                                // validator is registered.
                                logger.LogInformation("BRANCH: AllowNone was null.");

                                // Get the lists that are commonly used in swimlanes.  Build a double-delimited array of list IDs from the current context (URL), then iterate through and always do the configuration check.
                                string listGuid = string.Empty;

                                // ReferenceId is turned into text and, when that text is
                                // non-empty, parsed back as a ReferenceId to get its list GUID.
                                // Otherwise the current HTTP request, if there is one, supplies
                                // the list.
                                if (!string.IsNullOrEmpty(theContext.ReferenceId.ToString()))
                                {
                                    listGuid = new ReferenceId(theContext.ReferenceId.ToString()).GetListGuid();
                                }
                                else if (System.Web.HttpContext.Current != null)
                                {
                                    // List postback param
                                    if (System.Web.HttpContext.Current.Request["List"] != null)
                                    {
                                        // Surrounding braces are trimmed, so a posted value '{X}'
                                        // becomes 'X' before it is used as a configuration scope.
                                        listGuid = System.Web.HttpContext.Current.Request["List"].Trim('{', '}');
                                    }
                                    // Library postback param
                                    else if (System.Web.HttpContext.Current.Request["SVLibraryName"] != null)
                                    {
                                        // The library parameter is used exactly as posted, without
                                        // trimming.
                                        listGuid = System.Web.HttpContext.Current.Request["SVLibraryName"];
                                    }
                                }

                                var lists = "";
                                
                                // Check if the connector has specified that this swimlane is allowed no assignment, if so, find the database configuration and do not display the user interface.
                                if (!string.IsNullOrEmpty(listGuid))
                                {
                                    // Looked up with an empty default and scoped by tenant,
                                    // teamspace and list, giving a comma-separated list of
                                    // swimlane names that may stay unassigned.
                                    lists = configuration.GetValue("AllowNoAssignmentSwimLanes", "", theContext.TenantId.ToString(), theContext.TeamspaceId.ToString(), listGuid);
                                }

                                bool bAllowNone = false;

                                // A null or empty value leaves bAllowNone false, so the validator
                                // is still added.
                                if (lists != null && lists.Length > 0)
                                {
                                    // Each entry is trimmed and then compared exactly and
                                    // case-sensitively with the performer name. For example,
                                    // 'Review, Approve' allows a swimlane named 'Approve' but not
                                    // one named 'approve'.
                                    string[] split = lists.Split(',');

                                    foreach (string s in split)
                                    {
                                        if (logger.IsEnabled(LogLevel.Debug))
                                        {
                                            logger.LogDebug("Considering swimlane '{0}'.", s);
                                        }

                                        if (s.Trim().Equals(modelPerformerDef.Name))
                                        {
                                            logger.LogInformation("BRANCH: Swimlanes are equal.");

                                            bAllowNone = true;
                                            break;
                                        }
                                    }
                                }

                                // Validators are added only while assigning; when completing, or
                                // when the swimlane may stay empty, none is registered.
                                if (!bAllowNone && !theContext.Complete)
                                {
                                    logger.LogInformation("BRANCH: Allow None is null and the context is not complete.");
                                    // Team and person-from-role swimlanes get different client
                                    // validators; other performer types get none.
                                    if (modelPerformerDef.Type == WFPerformerType.TeamFromRole)
                                    {
                                        logger.LogInformation("BRANCH: The type is team.");

                                        string sControlName = "Team_RecipientId_" + swimLaneHash.ToString() + "_" + modelProcessDef.ID.ToString();
                                        #region Commenting for Dashboard - Rendering

                                        //Localization moved to Js
                                        sw.WriteLine("SVAddValidator(SVValidators, new SVTeamValidator('" + EncodeForScript(modelPerformerDef.Name) + "', '" + sControlName + "'));");

                                        #endregion

                                    }
                                    else if (modelPerformerDef.Type == WFPerformerType.PersonFromRole)
                                    {
                                        logger.LogInformation("BRANCH: The type is person.");

                                        // Same name pattern as the PersonFromRole selector created
                                        // further down, so the validator refers to that control.
                                        string sControlName = "RecipientId_" + swimLaneHash.ToString() + "_" + modelProcessDef.ID.ToString();

                                        #region Commenting for Dashboard - Rendering
                                        //Localization moved to Js
                                        sw.WriteLine("SVAddValidator(SVValidators, new SVPersonValidator('" + EncodeForScript(modelPerformerDef.Name) + "', '" + sControlName + "'));");

                                        #endregion

                                    }
                                }
                            }

                            // Function to get the list of users to be included in the selector.
                            if (bIncludeUserInformation)
                            {
                                logger.LogInformation("BRANCH: User information will be included.");

                                List<UserModel> users = new List<UserModel>();

                                // Finish the process: Populate all of the users in the pool.
                                if (theContext.Complete && theContext.ProcessModel != null && theContext.ProcessModel.Status == WFProcessState.Running)
                                {
                                    logger.LogInformation("BRANCH: The context is complete and the process is running.");

                                    // The pool context is assembled field by field from the markup
                                    // context, with the fixed argument true.
                                    users = GetPool(new PerformerResolutionManagerGetPoolContext(
                                        theContext.ProcessModel, 
                                        theContext.AssignmentModel, 
                                        theContext.ProcDefModel.WFPerformerDef, 
                                        theContext.ReferenceId, 
                                        theContext.FormXml, 
                                        theContext.TeamspaceId, 
                                        theContext.TenantId, 
                                        theContext.CurrentUserName, 
                                        true,
                                        theContext.PerformerDefModel,
                                        theContext.ActivityDefModel));
                                }
                                // Reassign or add to team: Populate all of the known users on the site.
                                else
                                {
                                    logger.LogInformation("BRANCH: The context is not complete or the process is not running.");

                                    users = GetUserList(theContext);
                                }

                                // IncludeSelf defaults to 'true' when the option is absent, and
                                // its text is judged by SVUtility.IsAffirmative. When it is not
                                // affirmative, the current user is left out.
                                string includeSelf = options["IncludeSelf"] != null ? options["IncludeSelf"].ToString() : "true";
                                bool bIncludeSelf = SVUtility.IsAffirmative(includeSelf);

                                if (logger.IsEnabled(LogLevel.Debug))
                                {
                                    logger.LogDebug("Current User: {0}", currentUserName);
                                }

                                foreach (UserModel user in users)
                                {
                                    if (logger.IsEnabled(LogLevel.Debug))
                                    {
                                        logger.LogDebug("Considering user name '{0}'.", user.UserName);
                                    }

                                    // The string comparison is ordinal and case-sensitive, so the
                                    // current user is skipped only when the names match exactly.
                                    if (bIncludeSelf || currentUserName != user.UserName)
                                    {
                                        logger.LogInformation("BRANCH: Include Self is true or the current user name is not the considered name.");

                                        // The hash becomes the client-side user id and part of the
                                        // hidden input names.
                                        string loginNameHash = GetLoginNameHash(user.UserName);

                                        // Each candidate is pushed into users even when its hidden
                                        // inputs were already written, because only the inputs are
                                        // deduplicated.
                                        sw.WriteLine("user = new Object();");
                                        sw.WriteLine("user.id = \"" + loginNameHash + "\";");
                                        sw.WriteLine("user.name = \"" + EncodeForScript(user.DisplayName) + "\";");
                                        sw.WriteLine("user.loginName = \"" + EncodeForScript(user.UserName) + "\";");
                                        sw.WriteLine("users.push(user);");

                                        string id = "RecipientFullName_" + loginNameHash + "_" + swimLaneHash + "_" + modelProcessDef.ID.ToString();

                                        // The full-name key stands for all three hidden inputs of
                                        // this recipient in this swimlane and definition. The
                                        // login name and email inputs are therefore written only
                                        // together with it.
                                        if (!userIdTable.Contains(id))
                                        {
                                            logger.LogInformation("BRANCH: Table does not contain name.");

                                            userIdTable.Add(id, null);
                                            sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + id + "\\\" name=\\\"" + id + "\\\" value=\\\"" + EncodeHtmlForScript(user.DisplayName) + "\\\">\";");

                                            id = "RecipientLoginName_" + loginNameHash + "_" + swimLaneHash + "_" + modelProcessDef.ID.ToString();
                                            sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + id + "\\\" name=\\\"" + id + "\\\" value=\\\"" + EncodeHtmlForScript(user.UserName) + "\\\">\";");

                                            id = "RecipientEmail_" + loginNameHash + "_" + swimLaneHash + "_" + modelProcessDef.ID.ToString();
                                            sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + id + "\\\" name=\\\"" + id + "\\\" value=\\\"" + EncodeHtmlForScript(user.Email) + "\\\">\";");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The bare throw keeps the original stack trace after logging.
                    logger.LogError("Exception thrown: {0}", ex);
                    throw;
                }

                #endregion

                // Verbatim strings double their quotes, so this emits script that opens a row and
                // a right-aligned label cell 20% wide.
                sw.WriteLine(@"
                                                                                                                                html += ""<tr>"";
                                                                                                                                html += ""<td class=\""ms-authoringcontrols\"" style=\""width: 20%\"" align=\""right\"">"";");

                // When completing with display type 0 and swimlane behavior 0, the label and
                // description are blank. In every other case the performer name and description
                // are shown, HTML-encoded for the script string.
                if (theContext.Complete && theContext.DisplayType == 0 && theContext.SwimlaneBehavior == 0)
                {
                    logger.LogInformation("BRANCH: Context is complete and the Display Type is 0 and the Swimlane Behavior is 0.");

                    sw.WriteLine("html += \"&nbsp;\";");
                    sw.WriteLine("html += \"</td></tr><tr><td>\";");
                    sw.WriteLine("html += \"&nbsp;\";");
                }
                else {
                    logger.LogInformation("BRANCH: Context is not complete or the Display Type is not 0 or the Swimlane Behavior is not 0.");

                    sw.WriteLine("html += \"" + EncodeHtmlForScript(modelPerformerDef.Name) + "\";");
                    sw.WriteLine("html += \"</td></tr><tr class=\\\"sv-swimlane-description\\\"><td class=\\\"sv-swimlane-description\\\">\";");
                    sw.WriteLine("html += \"" + EncodeHtmlForScript(modelPerformerDef.Description) + "\";");
                }

                // Closes the label cell, then opens the 80% cell that receives the control.
                sw.WriteLine("html += \"</td></tr></table>\";");
                sw.WriteLine(@"
                                                                                                                                html += ""</td>"";
                                                                                                                                html += ""<td class=\""ms-authoringcontrols\"" style=\""width: 80%\"">"";");


                // Writes an unfinished statement; each branch below completes it with an
                // expression such as a function call or a quoted string.
                sw.Write("html += ");
                if (bGroupUsed)
                {
                    logger.LogInformation("BRANCH: Group is used.");
                    // Group members already sit in users, so the control is built from that array.
                    sw.WriteLine("SVCreateGroup(users, \"RecipientId_" + swimLaneHash.ToString() + "_" + modelProcessDef.ID.ToString() + "\");");
                }
                else
                {
                    logger.LogInformation("BRANCH: Group is NOT used.");

                    // While assigning, or when a swimlane behavior is set, a selector for the
                    // performer type is created. Completing with behavior 0 goes through the
                    // display-type mapping instead.
                    if (!theContext.Complete || theContext.SwimlaneBehavior != 0)
                    {
                        logger.LogInformation("BRANCH: Context is not complete or the Swimlane Behavior is not 0.");

                        switch (modelPerformerDef.Type)
                        {
                            case WFPerformerType.PersonFromRole:

                                logger.LogInformation("BRANCH: Type is PersonFromRole.");

                                if (theContext.DeferLoading)
                                {
                                    logger.LogInformation("BRANCH: Defer Loading is true.");

                                    // With deferred loading, the client builds the selector later
                                    // from the binding and the control swimlane instead of the
                                    // users written here.
                                    sw.WriteLine("SVCreateDeferredSelector(\"" + theContext.Binding + "\", \"" + theContext.ControlSwimLane + "\");");
                                }
                                else
                                {
                                    logger.LogInformation("BRANCH: Defer Loading is false.");

                                    string loginNameHashMatch = "";
                                    if (theContext.SelectedUsers != null && theContext.SelectedUsers.Count > 0)
                                    {
                                        logger.LogInformation("BRANCH: Selected Users is non-null and greater than zero.");

                                        // A person selector preselects only the first selected
                                        // entry.
                                        loginNameHashMatch = theContext.SelectedUsers[0];
                                    }

                                    // Passes the users array, the control name, whether no one may
                                    // be chosen, the preselected entry escaped for script, and
                                    // whether the process is running, each rendered as a script
                                    // literal.
                                    sw.WriteLine("SVCreatePersonFromRoleSelector(users, \"RecipientId_" + swimLaneHash.ToString() + "_" + modelProcessDef.ID.ToString() + "\", " + (theContext.AllowNone ? "true" : "false") + ", \"" + EncodeForScript(loginNameHashMatch) + "\", " + (theContext.ProcessModel != null && theContext.ProcessModel.Status == WFProcessState.Running ? "true" : "false") + ");");
                                }
                                break;
                            case WFPerformerType.TeamFromRole:
                                
                                logger.LogInformation("BRANCH: Type is TeamFromRole.");

                                if (theContext.DeferLoading)
                                {
                                    logger.LogInformation("BRANCH: Defer Loading is true.");

                                    sw.WriteLine("SVCreateDeferredSelector(\"" + theContext.Binding + "\", \"" + theContext.ControlSwimLane + "\");");
                                }
                                else
                                {
                                    logger.LogInformation("BRANCH: Defer Loading is false.");

                                    string loginNameHashMatch = "";
                                    
                                    if (theContext.SelectedUsers != null && theContext.SelectedUsers.Count > 0)
                                    {
                                        logger.LogInformation("BRANCH: Selected Users is non-null and greater than zero.");

                                        // All selected entries are joined with commas and no
                                        // spaces, so entries a and b give 'a,b' to preselect
                                        // several team members.
                                        for (int jj = 0; jj < theContext.SelectedUsers.Count; jj++)
                                        {
                                            if (loginNameHashMatch.Length > 0)
                                            {
                                                loginNameHashMatch += ",";
                                            }

                                            loginNameHashMatch += theContext.SelectedUsers[jj];
                                        }
                                    }

                                    // The configured list height goes in unquoted as the last
                                    // argument.
                                    sw.WriteLine("SVCreateTeamFromRoleSelector(users, \"RecipientId_" + swimLaneHash.ToString() + "_" + modelProcessDef.ID.ToString() + "\", " + (theContext.AllowNone ? "true" : "false") + ", \"" + EncodeForScript(loginNameHashMatch) + "\", " + teamHeight + ");");
                                }
                                break;
                            case WFPerformerType.Person:
                                
                                logger.LogInformation("BRANCH: Type is Person");

                                sw.WriteLine("SVCreatePersonSelector(user, \"RecipientId_" + swimLaneHash.ToString() + "_" + modelProcessDef.ID.ToString() + "\");");
                                break;
                        }
                    }
                    else
                    {
                        logger.LogInformation("BRANCH: Context is complete and the Swimlane Behavior is 0.");

                        #region Local compute display type

                        logger.LogInformation("About to compute the local display type.");

                        // 0 means no control. DisplayType values outside 0 to 3 match no case and
                        // keep this default.
                        int iLocalDisplayType = 0;

                        // Maps the display type to the control rendered below: 0 a blank cell, 1
                        // the selected participants as text, 2 a reassignment list, 3 an
                        // add-to-team list.
                        switch (theContext.DisplayType)
                        {
                            case 0:
                                logger.LogInformation("BRANCH: Display is 0.  Display nothing.");
                                logger.LogInformation("When already assigned says to display nothing.");

                                iLocalDisplayType = 0;

                                // Swimlane behavior 2 on a team swimlane promotes the display to
                                // the add-to-team list, and behavior 1 promotes it to the
                                // reassignment list.
                                if (theContext.SwimlaneBehavior == 2 && modelPerformerDef.Type == WFPerformerType.TeamFromRole)
                                {
                                    logger.LogInformation("Swimlane behavior says to add to the swimlane and the type is a team from role.");

                                    iLocalDisplayType = 3;
                                }
                                else if (theContext.SwimlaneBehavior == 1)
                                {
                                    logger.LogInformation("Swimlane behavior says to replace the swimlane participant.");

                                    iLocalDisplayType = 2;
                                }
                                break;
                            case 1:
                                logger.LogInformation("BRANCH: Display is 1.  Display the participants.");
                                logger.LogInformation("When already assigned says to display participants.");

                                iLocalDisplayType = 1;

                                if (theContext.SwimlaneBehavior == 2 && modelPerformerDef.Type == WFPerformerType.TeamFromRole)
                                {
                                    logger.LogInformation("Swimlane behavior says to add to the swimlane and the type is a team from role.");

                                    iLocalDisplayType = 3;
                                }
                                else if (theContext.SwimlaneBehavior == 1)
                                {
                                    logger.LogInformation("Swimlane behavior says to replace the swimlane participant.");

                                    iLocalDisplayType = 2;
                                }
                                break;
                            case 2:
                                logger.LogInformation("BRANCH: Display is 2.  Display the reassignment UI.");
                                logger.LogInformation("When already assigned says to allow a reassignment.");

                                iLocalDisplayType = 2;
                                break;
                            case 3:
                                logger.LogInformation("BRANCH: Display is 3.  Display the add to team UI.");
                                logger.LogInformation("When already assigned says to add to team.");

                                iLocalDisplayType = 3;
                                break;
                        }

                        logger.LogInformation("Computed the local display type.");

                        if (logger.IsEnabled(LogLevel.Debug))
                        {
                            logger.LogDebug("Local display type: {0}", iLocalDisplayType);
                        }

                        #endregion

                        // Each case completes the pending html += statement.
                        switch (iLocalDisplayType)
                        {
                            case 0:

                                logger.LogInformation("BRANCH: Display is 0.");

                                // Completes the pending statement with a non-breaking space.
                                sw.WriteLine("\"&nbsp;\";");
                                break;

                            case 1:

                                logger.LogInformation("BRANCH: Display is 1.");

                                // Selected actors are gathered separately so they can be wrapped
                                // in a single span.
                                StringWriter actors = new StringWriter();

                                List<ActorInfo> listActorInfos = theContext.ActorInfos;
                                if (listActorInfos != null)
                                {
                                    logger.LogInformation("BRANCH: Actor Infos is non-null.");

                                    // Puts ', ' before every selected actor except the first, so
                                    // three selected actors give 'A, B, C'.
                                    bool addDelimiter = false;
                                    
                                    foreach (ActorInfo ai in listActorInfos)
                                    {
                                        if (logger.IsEnabled(LogLevel.Debug))
                                        {
                                            logger.LogDebug("Consider ActorInfo: {0}", ai);
                                        }

                                        if (ai.Selected)
                                        {
                                            logger.LogInformation("BRANCH: Actor is selected.");

                                            if (addDelimiter)
                                            {
                                                actors.Write(", ");
                                            }
                                            addDelimiter = true;

                                            // The user name is preferred and the email used
                                            // otherwise. An actor with neither still takes a
                                            // delimiter slot but adds no text.
                                            if (ai.UserName != null)
                                            {
                                                actors.Write(EncodeHtmlForScript(ai.UserName));
                                            }
                                            else if (ai.UserName != null)
                                            {
                                                actors.Write(EncodeHtmlForScript(ai.UserName));
                                            }
                                            else if (ai.UserEmail != null)
                                            {
                                                actors.Write(EncodeHtmlForScript(ai.UserEmail));
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    logger.LogInformation("BRANCH: Actor Infos is null.");

                                    // A null actor list shows a non-breaking space, while a list
                                    // with no selected actors gives an empty span.
                                    actors.Write("&nbsp;");
                                }

                                actors.Close();

                                // The span is written as one quoted string that completes the html
                                // += statement.
                                sw.Write("\"<span class=sv-text>");
                                sw.Write(actors.ToString());
                                sw.Write("</span>\"");
                                break;

                            case 2:

                                logger.LogInformation("BRANCH: Display is 2.");

                                // Reassignment is offered only on a running process and only for
                                // the swimlane the control belongs to; otherwise the cell is
                                // blank.
                                if (theContext.ProcessModel != null && theContext.ProcessModel.Status == WFProcessState.Running)
                                {
                                    logger.LogInformation("BRANCH: Process is running.");

                                    if (theContext.CurrentSwimLane == theContext.ControlSwimLane)
                                    {
                                        logger.LogInformation("BRANCH: Current and control swimlanes are the same.");

                                        // The candidates come from the subclass pool, through
                                        // GetPerformerDefInfo.
                                        PerformerDefInfo info = this.GetPerformerDefInfo(theContext);

                                        // A null or empty pool shows a blank cell instead of an
                                        // empty list.
                                        if (info != null && info.ActorInfos != null && info.ActorInfos.Count > 0)
                                        {
                                            bool readOnly = false;
                                            string sDisabled = string.Empty;

                                            #region Check Current Action if Reasign is allowed 

                                            // When the assignment's allowed actions do not include
                                            // Reassign, the list is still rendered but disabled.
                                            if (!isCurrentActionAllow(theContext.AssignmentModel.AllowAction, WFAllowAction.Reassign))
                                            {
                                                readOnly = true;
                                                sDisabled = "Disabled";
                                            }

                                            #endregion /Check Current Action if Reasign is allowed

                                            logger.LogInformation("BRANCH: PerformerDefInfo is non-null and ActorInfos is non-zero.");

                                            // ReassignSwimLane is lowercased to the script literal
                                            // true or false and set before OnChangeReassignment
                                            // runs. The first option, with an empty value, is
                                            // selected by default.
                                            sw.WriteLine("\"<select onchange=\\\"javascript:reassignSwimLane=" + theContext.ReassignSwimLane.ToString().ToLower()
                                                + ";javascript:OnChangeReassignment(this);\\\" name=\\\"ReassignmentActor\\\"" + sDisabled
                                                + "><option value=\\\"\\\" selected>getLocalizedString('SharePoint.Impl.PerformerResolutionManagerListCommon.None')</option>\";");
                                            
                                            // Option values continue from the context's running
                                            // index, so lists from several swimlanes on one page
                                            // never reuse a value. For example, CurrentIndex 4
                                            // with three actors gives values 4, 5 and 6.
                                            int iActorInfo = theContext.CurrentIndex;
                                            foreach (ActorInfo ai in info.ActorInfos)
                                            {
                                                sw.WriteLine("html += \"<option value=\\\"" + iActorInfo.ToString() + "\\\">" + EncodeHtmlForScript(ai.UserName) + "</option>\";");
                                                iActorInfo++;
                                            }

                                            sw.WriteLine("html += \"</select>\";");

                                            // The index is rewound so each hidden LoginName_,
                                            // UserId_, Email_ and FullName_ input carries the same
                                            // number as its option, letting the chosen value find
                                            // its details.
                                            iActorInfo = theContext.CurrentIndex;
                                            foreach (ActorInfo ai in info.ActorInfos)
                                            {
                                                sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"LoginName_" + iActorInfo.ToString() + "\\\" name=\\\"LoginName_" + iActorInfo.ToString() + "\\\" value=\\\"" + EncodeHtmlForScript(ai.UserLoginName) + "\\\">\";");
                                                sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"UserId_" + iActorInfo.ToString() + "\\\" name=\\\"UserId_" + iActorInfo.ToString() + "\\\" value=\\\"" + EncodeHtmlForScript(ai.UserLoginName) + "\\\">\";");
                                                sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"Email_" + iActorInfo.ToString() + "\\\" name=\\\"Email_" + iActorInfo.ToString() + "\\\" value=\\\"" + EncodeHtmlForScript(ai.UserEmail) + "\\\">\";");
                                                sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"FullName_" + iActorInfo.ToString() + "\\\" name=\\\"FullName_" + iActorInfo.ToString() + "\\\" value=\\\"" + EncodeHtmlForScript(ai.UserName) + "\\\">\";");

                                                iActorInfo++;
                                            }

                                            // Stores the next free index, 7 in the example above,
                                            // for the next swimlane rendered with this context.
                                            theContext.CurrentIndex = iActorInfo;

                                            // Records which performer definition the reassignment
                                            // belongs to.
                                            sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"Performer\\\" name=\\\"Performer\\\" value=\\\"" + EncodeHtmlForScript(info.PerformerDefName) + "\\\">\";");
                                            sw.WriteLine("");
                                        }
                                        else
                                        {
                                            logger.LogInformation("BRANCH: PerformerDefInfo is null or ActorInfos is null.");

                                            sw.WriteLine("\"&nbsp;\";");
                                        }
                                    }
                                    else
                                    {
                                        logger.LogInformation("BRANCH: Current and control swimlanes are NOT the same.");

                                        sw.WriteLine("\"&nbsp;\";");
                                    }
                                }
                                else
                                {
                                    sw.WriteLine("\"&nbsp;\";");
                                }
                                break;
                            case 3:

                                logger.LogInformation("BRANCH: Display is 3.");

                                // Same running-process and matching-swimlane conditions as the
                                // reassignment case.
                                if (theContext.ProcessModel != null && theContext.ProcessModel.Status == WFProcessState.Running)
                                {
                                    logger.LogInformation("BRANCH: Process is running.");

                                    if (theContext.CurrentSwimLane == theContext.ControlSwimLane)
                                    {
                                        logger.LogInformation("BRANCH: Current and control swimlanes are the same.");

                                        PerformerDefInfo info = this.GetPerformerDefInfo(theContext);

                                        if (info != null && info.ActorInfos != null && info.ActorInfos.Count > 0)
                                        {
                                            logger.LogInformation("BRANCH: PerformerDefInfo is non-null and ActorInfos is non-null.");

                                            // Same layout as the reassignment list, but a
                                            // multiple-choice list named AddToTeamActor, with no
                                            // check against the allowed actions.
                                            sw.WriteLine("\"<select name=\\\"AddToTeamActor\\\" multiple><option value=\\\"\\\" selected>getLocalizedString('SharePoint.Impl.PerformerResolutionManagerListCommon.None')</option>\";");

                                            int iActorInfo = theContext.CurrentIndex;
                                            foreach (ActorInfo ai in info.ActorInfos)
                                            {
                                                sw.WriteLine("html += \"<option value=\\\"" + iActorInfo.ToString() + "\\\">" + EncodeHtmlForScript(ai.UserName) + "</option>\";");
                                                iActorInfo++;
                                            }

                                            sw.WriteLine("html += \"</select>\";");

                                            iActorInfo = theContext.CurrentIndex;
                                            foreach (ActorInfo ai in info.ActorInfos)
                                            {
                                                sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"LoginName_" + iActorInfo.ToString() + "\\\" name=\\\"LoginName_" + iActorInfo.ToString() + "\\\" value=\\\"" + EncodeHtmlForScript(ai.UserLoginName) + "\\\">\";");
                                                sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"UserId_" + iActorInfo.ToString() + "\\\" name=\\\"UserId_" + iActorInfo.ToString() + "\\\" value=\\\"" + EncodeHtmlForScript(ai.UserLoginName) + "\\\">\";");
                                                sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"Email_" + iActorInfo.ToString() + "\\\" name=\\\"Email_" + iActorInfo.ToString() + "\\\" value=\\\"" + EncodeHtmlForScript(ai.UserEmail) + "\\\">\";");
                                                sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"FullName_" + iActorInfo.ToString() + "\\\" name=\\\"FullName_" + iActorInfo.ToString() + "\\\" value=\\\"" + EncodeHtmlForScript(ai.UserName) + "\\\">\";");

                                                iActorInfo++;
                                            }

                                            // Advances the shared index as in the reassignment
                                            // case.
                                            theContext.CurrentIndex = iActorInfo;

                                            sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"Performer\\\" name=\\\"Performer\\\" value=\\\"" + EncodeHtmlForScript(info.PerformerDefName) + "\\\">\";");
                                            sw.WriteLine("");
                                        }
                                        else
                                        {
                                            logger.LogInformation("BRANCH: PerformerDefInfo is null or ActorInfos is null.");

                                            sw.WriteLine("\"&nbsp;\";");
                                        }
                                    }
                                    else
                                    {
                                        logger.LogInformation("BRANCH: Current and control swimlanes are not the same.");

                                        sw.WriteLine("\"&nbsp;\";");
                                    }
                                }
                                else
                                {
                                    sw.WriteLine("\"&nbsp;\";");
                                }
                                break;
                        }
                    }
                }

                // Closes the control cell and the row opened above.
                sw.WriteLine(@"
                                                                                                                                                html += ""</td>"";
                                                                                                                                                html += ""</tr>"";");
            }
            #endregion

            // Close releases the writer; ToString still returns the collected text afterwards.
            sw.Close();

            return sw.ToString();
            #endregion
        }

        /// <summary>
        /// Builds the reassignment candidates from the subclass pool for the performer in the
        /// context. Each pool user becomes an ActorInfo holding a login-name hash, user name,
        /// display name and email. The result pairs these with the activity's performer and the
        /// performer type. A null pool gives null, while an empty pool gives an info with no
        /// actors, which GetMarkup renders as a blank cell.
        /// </summary>
        public PerformerDefInfo GetPerformerDefInfo(PerformerResolutionManagerGetMarkupContext theContext)
        {
            PerformerDefInfo result = null;
            List<ActorInfo> actorInfos = new List<ActorInfo>();

            // The pool context is derived from the markup context by its own constructor.
            PerformerResolutionManagerGetPoolContext rmCtx = new PerformerResolutionManagerGetPoolContext(theContext);
            List<UserModel> lstUsers = this.GetPool(rmCtx);

            if (lstUsers != null)
            {
                foreach (UserModel user in lstUsers)
                {
                    actorInfos.Add(new ActorInfo(0, SVUtility.GetLoginNameHash(user.UserName), user.UserName, user.DisplayName, user.Email));
                }
            }
            else
            {
                actorInfos = null;
            }

            if (actorInfos != null)
            {
                result = new PerformerDefInfo(theContext.ActivityDefModel.Performer, actorInfos, theContext.PerformerDefModel.Type);
            }

            return result;
        }

        /// <summary>
        /// Treats WFAllowAction as a set of flags. All permits everything; otherwise the action is
        /// allowed when it shares at least one bit with the allowed set. For example, an allowed
        /// set that combines Reassign with another action permits Reassign, and a current action
        /// with no bits set is permitted only by All.
        /// </summary>
        public static bool isCurrentActionAllow(WFAllowAction allowAction, WFAllowAction currentAction)
        {
            bool bResult = false;
            if (allowAction == WFAllowAction.All)
            {
                bResult = true;
            }
            else if ((allowAction & currentAction) != 0)
            {
                bResult = true;
            }
            else
                bResult = false;

            return bResult;
        }

        #region Private Methods

        /// <summary>
        /// Writes the script for one recipient: a user object with the login-name hash as id and
        /// the full name, pushed into the client users array, followed by hidden full name, login
        /// name and email inputs. The inputs are written only the first time their key appears in
        /// theUserIdTable, which GetMarkup shares across all recipients of one call. Repeated
        /// recipients therefore add to users without duplicating form fields.
        /// </summary>
        private string GetUserData(WFProcDefModel theProcessDef, string theId, string theSwimLaneHash, string theFullName, string theLoginName, string theEmail, Hashtable theUserIdTable)
        {


            StringWriter sw = new StringWriter();

            sw.WriteLine("user = new Object();");
            // The id is derived from theLoginName through SVUtility, so recipients with the same
            // login name share one set of hidden inputs.
            string loginNameHash = SVUtility.GetLoginNameHash(theLoginName);
            sw.WriteLine("user.id = \"" + loginNameHash + "\";");
            sw.WriteLine("user.name = \"" + EncodeForScript(theFullName) + "\";");
            sw.WriteLine("users.push(user);");

            string id = "RecipientFullName_" + loginNameHash + "_" + theSwimLaneHash + "_" + theProcessDef.ID.ToString();

            if (!theUserIdTable.Contains(id))
            {
                theUserIdTable.Add(id, null);
                sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + id + "\\\" name=\\\"" + id + "\\\" value=\\\"" + EncodeHtmlForScript(theFullName) + "\\\">\";");

                id = "RecipientLoginName_" + loginNameHash + "_" + theSwimLaneHash + "_" + theProcessDef.ID.ToString();
                sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + id + "\\\" name=\\\"" + id + "\\\" value=\\\"" + EncodeHtmlForScript(theLoginName) + "\\\">\";");

                id = "RecipientEmail_" + loginNameHash + "_" + theSwimLaneHash + "_" + theProcessDef.ID.ToString();
                sw.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + id + "\\\" name=\\\"" + id + "\\\" value=\\\"" + EncodeHtmlForScript(theEmail) + "\\\">\";");
            }


            sw.Flush();

            string sResult = sw.ToString();

            // The generated snippet is logged only at debug level.
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Return: {0}", sResult);
            }

            return sResult;
        }

        /// <summary>
        /// Escapes text, including quotes and backslashes, for placement inside a JavaScript string
        /// literal. Values written between the quotes of the generated script then cannot end the
        /// literal early.
        /// </summary>
        private static string EncodeForScript(string theValue)
        {
            return System.Web.HttpUtility.JavaScriptStringEncode(theValue);
        }

        /// <summary>
        /// Exposes the base class's GetUsers to subclasses under a separate name. Its task is
        /// returned unawaited, so the caller decides how to wait for the participants.
        /// </summary>
        protected Task<ParticipantResolverResult> GetSiteGroupUsers(PerformerResolutionManagerGetMarkupContext theContext)
        {
            return base.GetUsers(theContext);
        }
        #endregion
    }
}
