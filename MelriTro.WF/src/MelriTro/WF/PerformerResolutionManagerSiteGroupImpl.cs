/*
 * Resolves the people for a workflow swimlane. The source is either one named person or the
 * members of a site group, looked up by role name within a teamspace. When the swimlane picks a
 * person from a role, the group is narrowed to one member. GetMarkup turns the result into
 * JavaScript that appends hidden inputs and a selection control to an html string. GetPerformers
 * later reads those posted fields back into new performer records, or resolves the users again on
 * the server when nothing was posted, and Process stores what it returns against the running
 * process. Constructor arguments set the random, least-busy and display switches these paths read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using MelriTro.Workflow;
using System.Collections;
using Microsoft.Extensions.Logging;
using MelriTro.Workflow.Shared.Models.Forms;
using MelriTro.Workflow.Shared;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.IServices;
using MelriTro.Workflow.Shared.Exceptions;

namespace MelriTro.WF
{
    /// <summary>
    /// Swimlane resolver backed by site groups. GetMarkup, GetUsers and the server-side branch of
    /// GetPerformers repeat the same lookup, sort, self-exclusion and single-pick steps, so a
    /// change to one of them needs the same change in the other two.
    /// </summary>
    public class PerformerResolutionManagerSiteGroupImpl : PerformerResolutionManagerCommon, IPerformerResolutionManager
    {
        /// <summary>
        /// Raw argument string as passed to the constructor; it is only parsed there, and the
        /// parsed switches below are what the methods use.
        /// </summary>
        private string arguments = null;
        private static Random RANDOM = new Random((int)default(DateTime).Ticks);
        /// <summary>
        /// Defaults to true, so markup shows a visible swimlane row unless the arguments turn it
        /// off; when false, GetMarkup writes one hidden RecipientId input per user instead.
        /// </summary>
        private bool isDisplay = true;
        /// <summary>
        /// Only matters for PersonFromRole swimlanes; when false the first user in UserName order
        /// is chosen.
        /// </summary>
        private bool isRandom = false;
        /// <summary>
        /// Read only inside the isRandom branch, so least-busy selection takes effect only when
        /// random is also switched on.
        /// </summary>
        private bool isLeastBusy = false;
        private readonly IUserService userService = null;
        private readonly IAssignmentService assignmentService = null;
        private readonly IGroupService groupService = null;
        private readonly IPerformerService performerService = null;
        private readonly ILogger<PerformerResolutionManagerSiteGroupImpl> logger = null;
        public PerformerResolutionManagerSiteGroupImpl(String args
            , IUserService userService
            , IGroupService groupService
            , IPerformerService performerService
            , ILoggerFactory logFactory
            , IAssignmentService assignmentRepository
        ) : base(groupService, userService, logFactory)
        {
            arguments = args;
            this.userService = userService;
            this.groupService = groupService;
            this.performerService = performerService;
            this.assignmentService = assignmentRepository;
            this.logger = new Logger<PerformerResolutionManagerSiteGroupImpl>(logFactory);

            // Each quoted-aware token is expected as key=value. Keys are matched
            // case-insensitively, unknown keys are ignored, and a later duplicate key overwrites
            // an earlier one. For example, an entry whose key is written Random still sets
            // isRandom, from IsAffirmative of the text after the '='.
            string[] split = SVUtility.SplitQuoted(arguments);
            for (int counter = 0; counter < split.Length; counter++)
            {
                string theString = split[counter];
                // Only the first two parts are read. A value that itself contains '=' is cut at
                // that point, because only s[1] is passed on.
                string[] s = theString.Split('=');
                if (s[0].ToLower() == "random")
                {
                    isRandom = SVUtility.IsAffirmative(s[1]);
                }
                else if (s[0].ToLower() == "display")
                {
                    isDisplay = SVUtility.IsAffirmative(s[1]);
                }
                else if (s[0].ToLower() == "leastbusy")
                {
                    isLeastBusy = SVUtility.IsAffirmative(s[1]);
                }
            }
        }

        /// <summary>
        /// Prepares text for placement inside a double-quoted JavaScript string that builds HTML.
        /// HtmlEncode runs first, so a double quote becomes &amp;quot; and cannot end the literal,
        /// and angle brackets become entities.
        /// </summary>
        private static string EscapeForScript(string value)
        {
            string encoded = System.Net.WebUtility.HtmlEncode(value ?? string.Empty);
            // Backslashes are doubled before \r and \n are rewritten; reversing the order would
            // double the backslashes that those replacements add. Example: a\b becomes a\\b, and a
            // line break becomes the two characters \n. U+2028 and U+2029 are escaped because
            // JavaScript string literals may not always contain them raw.
            return encoded.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
        }

        /// <summary>
        /// Render the markup to be displayed in the browser for the specified swimlane.
        /// </summary>
        /// <param name="theContext"></param>
        /// <returns>The HTML to render.</returns>
        public string GetMarkup(PerformerResolutionManagerGetMarkupContext theContext)
        {
            var thePerformerDef = theContext.PerformerDefModel;
            var theProcessDef = theContext.ProcDefModel;
            var theOptions = theContext.Options;
            String theCurrentUserName = theContext.CurrentUserName;
            // Collects JavaScript statements rather than HTML. They assume the page script has
            // already declared an html string variable and defines SVCreateGroup, neither of which
            // is created here.
            StringWriter theStringWriter = new StringWriter();

            try
            {
                List<UsersForRoleModel> theUsers = new List<UsersForRoleModel>();

                // A Person swimlane uses only the configured UserID. Sorting, IncludeSelf
                // filtering and the single-pick logic below apply only to group-based types.
                if (thePerformerDef.Type == WFPerformerType.Person)
                {
                    logger.LogInformation("The type is person.");
                    string thePersonUserName = thePerformerDef.UserID;
                    if (thePersonUserName != null && thePersonUserName.Length > 0)
                    {
                        logger.LogDebug("Person: {0}", thePersonUserName);
                        // With an empty or null UserID this branch leaves theUsers empty, which
                        // leads to the warning at the end and an empty script.
                        theUsers = ProcessForPersonType(thePersonUserName, theContext.TenantId);
                    }
                }
                else
                {
                    logger.LogInformation("About to get all of the user in the site group.");
                    // The async group lookup runs on a thread-pool thread and Result blocks on it,
                    // so this synchronous method can call the async service. A failure surfaces as
                    // an AggregateException, which the catch below logs and rethrows.
                    var task = System.Threading.Tasks.Task.Run(async () =>
                    {
                        return await groupService.GetUserInGroupByNameAndTeamspace(thePerformerDef.RoleID, theContext.TeamspaceId);
                    });
                    var groupResponse = task.Result;

                    // A Failure response is turned into a WorkflowException that carries the
                    // service errors, so callers see the group lookup error rather than an empty
                    // swimlane.
                    if (groupResponse != null && groupResponse.ResponseStatus == ResponseStatus.Failure)
                    {
                        throw new WorkflowException(groupResponse.Errors);
                    }

                    // Copies each group member into the model used by the rest of the method; no
                    // de-duplication happens here.
                    foreach (DAL.UsersForPermission user in groupResponse.Result)
                    {
                        var theInfo = new UsersForRoleModel()
                        {
                            UserId = user.UserId,
                            FirstName = user.FirstName,
                            LastName = user.LastName,
                            UserName = user.UserName,
                            Email = user.Email,
                            DisplayName = user.DisplayName
                        };
                        theUsers.Add(theInfo);
                    }


                    //force sort of user collection
                    theUsers.Sort((UsersForRoleModel x, UsersForRoleModel y) => x.UserName.CompareTo(y.UserName));

                    // Theusers were sorted by UserName just above, so index 0 is the
                    // alphabetically first member. Example: members bob and alice sort to alice,
                    // bob, and a non-random PersonFromRole swimlane picks alice. A missing
                    // IncludeSelf option counts as "true", keeping the current user.
                    string theIncludeSelfString =
                        (theOptions["IncludeSelf"] != null) ? theOptions["IncludeSelf"].ToString() : "true";
                    bool theIncludeSelf = SVUtility.IsAffirmative(theIncludeSelfString);

                    if (!theIncludeSelf)
                    {
                        // This is an exact, case-sensitive match on UserName. If the current user
                        // is the only member, the list becomes empty and no markup is produced.
                        theUsers.RemoveAll(x => x.UserName == theCurrentUserName);
                    }

                    // Any other group-based type keeps every remaining member. PersonFromRole
                    // reduces the list to exactly one.
                    if (thePerformerDef.Type == WFPerformerType.PersonFromRole)
                    {
                        logger.LogInformation("Type is PersonFromRole.");
                        if (theUsers.Count > 0)
                        {
                            UsersForRoleModel user = null;
                            int theSelectedIndex = 0;

                            if (isRandom)
                            {
                                if (isLeastBusy)
                                {
                                    // The least-busy username is looked up among the candidates
                                    // for this solution. If it matches no candidate, user stays
                                    // null and the check below falls back to index 0.
                                    string username = assignmentService.GetLeastBusyActorForSolution(theProcessDef.SolutionId, theUsers.Select(x => x.UserName).ToList());
                                    user = theUsers.Where(x => x.UserName.Equals(username)).FirstOrDefault();
                                }
                                else
                                {
                                    // Next returns a value from 0 to Count-1. With 3 users, for
                                    // example, the index is 0, 1 or 2, so the bounds check below
                                    // always passes on this path.
                                    theSelectedIndex = RANDOM.Next(theUsers.Count);
                                }
                            }

                            if ((theUsers != null) && (theUsers.Count > theSelectedIndex) && (user == null))
                            {
                                // This is reached when random is off (index 0), when a random
                                // index was drawn, or when the least-busy name was not found among
                                // the candidates.
                                user = (UsersForRoleModel)theUsers[theSelectedIndex];
                            }

                            // The list is replaced in place, so everything after this sees a
                            // single-user swimlane.
                            theUsers.Clear();
                            theUsers.Add(user);
                        }
                    }
                }

                if (theUsers != null && theUsers.Count > 0)
                {
                    // The unique identifier and the process definition ID are suffixed onto every
                    // field name below, so several swimlanes and processes can share one form
                    // without their inputs colliding.
                    string theUniqueIdentifier = thePerformerDef.GetUniqueIdentifier();
                    // The hidden Performer_ field carries the swimlane name. GetPerformers reads
                    // it back as the performer name for stored records.
                    theStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" name=\\\"Performer_" + theUniqueIdentifier.ToString() + "_" + theProcessDef.ID.ToString() + "\\\" value=\\\"" + EscapeForScript(thePerformerDef.Name) + "\\\">\";");

                    theStringWriter.WriteLine("var users = new Array();");
                    // Tracks which RecipientFullName_ keys were already written. Two entries with
                    // the same login hash produce their hidden detail fields only once, although
                    // both are still pushed into the users array.
                    Hashtable theHashtable = new Hashtable();
                    foreach (UsersForRoleModel user in theUsers)
                    {
                        theStringWriter.WriteLine("var user = new Object();");
                        // GetPerformers passes each posted RecipientId value to new Guid and uses
                        // it inside the RecipientFullName_, RecipientLoginName_ and
                        // RecipientEmail_ keys. The hash written here is therefore what links a
                        // selection to its detail fields.
                        string theLoginNameHash = GetLoginNameHash(user.UserName);
                        theStringWriter.WriteLine("user.id = \"" + theLoginNameHash + "\";");
                        theStringWriter.WriteLine("user.name = \"" + EscapeForScript(user.DisplayName) + "\";");
                        theStringWriter.WriteLine("users.push(user);");

                        string theKey = "RecipientFullName_" + theLoginNameHash + "_" + theUniqueIdentifier + "_" + theProcessDef.ID.ToString();
                        if (!theHashtable.Contains(theKey))
                        {
                            theHashtable.Add(theKey, null);
                            theStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + theKey + "\\\" name=\\\"" + theKey + "\\\" value=\\\"" + EscapeForScript(user.DisplayName) + "\\\">\";");

                            theKey = "RecipientLoginName_" + theLoginNameHash + "_" + theUniqueIdentifier + "_" + theProcessDef.ID.ToString();
                            theStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + theKey + "\\\" name=\\\"" + theKey + "\\\" value=\\\"" + EscapeForScript(user.UserName) + "\\\">\";");

                            theKey = "RecipientEmail_" + theLoginNameHash + "_" + theUniqueIdentifier + "_" + theProcessDef.ID.ToString();
                            theStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + theKey + "\\\" name=\\\"" + theKey + "\\\" value=\\\"" + EscapeForScript(user.Email) + "\\\">\";");
                        }

                        // Without a visible control nothing lets the person choose, so every
                        // resolved user is pre-selected by a hidden RecipientId input. All of them
                        // share one name and post as multiple values.
                        if (!isDisplay)
                        {
                            theKey = "RecipientId_" + theUniqueIdentifier.ToString() + "_" + theProcessDef.ID.ToString();
                            theStringWriter.WriteLine("html += \"<input type=\\\"hidden\\\" id=\\\"" + theKey + "\\\" name=\\\"" + theKey + "\\\" value=\\\"" + theLoginNameHash + "\\\">\";");
                        }
                    }
                    // The visible row is a two-column table row: the swimlane name and description
                    // on the left, and the selection control on the right.
                    if (isDisplay)
                    {
                        theStringWriter.WriteLine(
                            @"
								html += ""<tr>"";
								html += ""<td class=\""ms-authoringcontrols\"" style=\""width: 20%\"" align=\""right\"">"";");
                        theStringWriter.WriteLine(@"
								html += ""<table cellspacing=\""5\"" height=\""100%\""><tr><td align=\""center\"" class=\""sv-swimlane-name\"">"";");
                        theStringWriter.WriteLine("html += \"" + EscapeForScript(thePerformerDef.Name) + "\";");
                        theStringWriter.WriteLine("html += \"</td></tr><tr class=\\\"sv-swimlane-description\\\"><td class=\\\"sv-swimlane-description\\\">\";");
                        theStringWriter.WriteLine("html += \"" + EscapeForScript(thePerformerDef.Description) + "\";");
                        theStringWriter.WriteLine("html += \"</td></tr></table>\";");

                        theStringWriter.WriteLine(@"
								html += ""</td>"";
								html += ""<td style=\""width: 80%\"">"";");
                        theStringWriter.Write("html += ");
                        // The control is given the RecipientId_ name as its second argument.
                        // GetPerformers reads that same name, with the posted values being the ids
                        // from the users array.
                        theStringWriter.WriteLine("SVCreateGroup(users, \"RecipientId_" + theUniqueIdentifier.ToString() + "_" + theProcessDef.ID.ToString() + "\");");
                        theStringWriter.WriteLine(@"
								html += ""</td>"";
								html += ""</tr>"";");
                    }
                }
                else
                {
                    // No exception is raised for an empty swimlane. The caller receives an empty
                    // string and only this log entry records why.
                    logger.LogWarning("No users were found for the swimlane '{0}'.  Possible causes could be an" +
                        " empty site group, or not including self when self is the only user in the site group.",
                        thePerformerDef.Name);
                }

                theStringWriter.Close();
                return theStringWriter.ToString();
            }
            catch (Exception error)
            {
                // Errors are logged with full detail and rethrown unchanged, so callers still see
                // the original failure.
                logger.LogError("Exception thrown: {0}", error.ToString());
                throw;
            }
        }

        /// <summary>
        /// Resolve the users of the specified swimlane.
        /// </summary>
        /// <param name="theContext"></param>
        /// <returns>The resolved users.</returns>
        public override async Task<ParticipantResolverResult> GetUsers(PerformerResolutionManagerGetMarkupContext theContext)
        {

            var thePerformerDef = theContext.PerformerDefModel;
            var theProcessDef = theContext.ProcDefModel;
            var theOptions = theContext.Options;
            String theCurrentUserName = theContext.CurrentUserName;

            try
            {
                var theUsers = new List<UsersForRoleModel>();

                if (thePerformerDef.Type == WFPerformerType.Person)
                {
                    logger.LogInformation("The type is person.");
                    string thePersonUserName = thePerformerDef.UserID;
                    if (thePersonUserName != null && thePersonUserName.Length > 0)
                    {
                        logger.LogDebug("Person: {0}", thePersonUserName);
                        theUsers = ProcessForPersonType(thePersonUserName, theContext.TenantId);
                    }
                }
                else
                {
                    logger.LogInformation("About to get all of the user in the site group.");
                    // Because this is awaited, service errors propagate as the original exception
                    // rather than an AggregateException.
                    var groupResponse = await groupService.GetUserInGroupByNameAndTeamspace(thePerformerDef.RoleID, theContext.TeamspaceId);

                    if (groupResponse != null && groupResponse.ResponseStatus == ResponseStatus.Failure)
                    {
                        throw new WorkflowException(groupResponse.Errors);
                    }
                    foreach (DAL.UsersForPermission user in groupResponse.Result)
                    {
                        var theInfo = new UsersForRoleModel()
                        {
                            UserId = user.UserId,
                            FirstName = user.FirstName,
                            LastName = user.LastName,
                            UserName = user.UserName,
                            Email = user.Email,
                            DisplayName = user.DisplayName
                        };
                        theUsers.Add(theInfo);
                    }

                    //force sort of user collection
                    theUsers.Sort((UsersForRoleModel x, UsersForRoleModel y) => x.UserName.CompareTo(y.UserName));

                    string theIncludeSelfString =
                        (theOptions["IncludeSelf"] != null) ? theOptions["IncludeSelf"].ToString() : "true";
                    bool theIncludeSelf = SVUtility.IsAffirmative(theIncludeSelfString);

                    if (!theIncludeSelf)
                    {
                        // This is the same case-sensitive exclusion as in GetMarkup. It can leave
                        // the list empty, in which case the result holds no users.
                        theUsers.RemoveAll(x => x.UserName == theCurrentUserName);
                    }

                    if (thePerformerDef.Type == WFPerformerType.PersonFromRole)
                    {
                        logger.LogInformation("Type is PersonFromRole.");
                        if (theUsers.Count > 0)
                        {
                            UsersForRoleModel user = null;
                            int theSelectedIndex = 0;

                            if (isRandom)
                            {
                                if (isLeastBusy)
                                {
                                    string username = assignmentService.GetLeastBusyActorForSolution(theProcessDef.SolutionId, theUsers.Select(x => x.UserName).ToList());
                                    user = theUsers.Where(x => x.UserName.Equals(username)).FirstOrDefault();
                                }
                                else
                                {
                                    theSelectedIndex = RANDOM.Next(theUsers.Count);
                                }
                            }

                            // As in GetMarkup, a least-busy name that matches no candidate falls
                            // back to the alphabetically first user.
                            if ((theUsers != null) && (theUsers.Count > theSelectedIndex) && (user == null))
                            {
                                user = theUsers[theSelectedIndex];
                            }

                            theUsers.Clear();
                            theUsers.Add(user);
                        }
                    }
                }

                // This only copies the six user fields. The result type is always Users, including
                // when the list is empty.
                return new ParticipantResolverResult
                {
                    ResultType = ParticipantResolverResultType.Users,
                    Users = theUsers
                    .Select(u => new UserModel
                    {
                        DisplayName = u.DisplayName,
                        Email = u.Email,
                        FirstName = u.FirstName,
                        LastName = u.LastName,
                        UserId = u.UserId,
                        UserName = u.UserName
                    })
                    .ToList()
                };
            }
            catch (Exception error)
            {
                logger.LogError("Exception thrown: {0}", error.ToString());
                throw;
            }
        }

        /// <summary>
        /// Process the specified swimlane.
        /// </summary>
        /// <param name="theContext"></param>
        /// <returns>Always true.</returns>
        public bool Execute(PerformerResolutionManagerProcessContext theContext)
        {
            return true;
        }

        /// <summary>
        /// Process the specified swimlane.
        /// </summary>
        /// <param name="theContext"></param>
        /// <returns>True for success, False on failure.</returns>
        public bool Process(PerformerResolutionManagerProcessContext theContext)
        {
            logger.LogDebug("Entering : Process(PerformerResolutionManagerProcessContext theContext) ");
            List<WFPerformerModel> thePerformers = GetPerformers(theContext);
            foreach (WFPerformerModel performer in thePerformers)
            {
                // This reads theContext.Process.ID for every performer, so the context must carry
                // a process whenever GetPerformers returns anything.
                performer.OriginalProcId = theContext.Process.ID;
                performer.ProcId = theContext.Process.ID;
                performerService.Store(performer);
            }
            logger.LogDebug("Exiting : Process(PerformerResolutionManagerProcessContext theContext) ");
            return true;
        }

        public List<UserModel> GetPool(PerformerResolutionManagerGetPoolContext theContext)
        {
            return null;
        }

        /// <summary>
        /// Build the performers of the specified swimlane.
        /// </summary>
        /// <param name="theContext"></param>
        /// <returns></returns>
        public override List<WFPerformerModel> GetPerformers(PerformerResolutionManagerProcessContext theContext)
        {
            logger.LogDebug("Entering : GetPerformers(PerformerResolutionManagerProcessContext theContext) ");

            var theOptions = theContext.Options;
            var theProcess = theContext.Process;
            var thePerformerDef = theContext.PerformerDefModel;
            var theProcessDef = theContext.ProcDefModel;

            // A missing process definition falls back to the one on the process, because both
            // branches below need its ID or SolutionId.
            if (theProcessDef == null)
            {
                theProcessDef = theProcess.WFProcDefModel;
            }

            List<WFPerformerModel> performerModels = new List<WFPerformerModel>();

            if (theContext.KeyValuePairCollection != null && theContext.KeyValuePairCollection.GetKeys() != null && theContext.KeyValuePairCollection.GetKeys().Length > 0)
            {
                logger.LogInformation("In a Web context.");
                Guid theProcId = theProcessDef.ID;
                string theSwimlane = thePerformerDef.ID.ToString();
                // Despite its name, theUsers holds the posted Performer_ value, the swimlane name
                // GetMarkup wrote. It becomes the performer name for the existence check and for
                // new records. If it is absent, nothing from the post is stored.
                var theUsers = theContext.KeyValuePairCollection.GetValue("Performer_" + theSwimlane + "_" + theProcessDef.ID.ToString());
                if (theUsers != null && theUsers.Length > 0)
                {
                    string[] ids = theContext.KeyValuePairCollection.GetValues("RecipientId_" + theSwimlane + "_" + theProcId.ToString());
                    if (ids != null && ids.Length > 0)
                    {
                        foreach (string idI in ids)
                        {
                            string theId = idI;

                            // An empty id is skipped. Any other id must parse as a GUID at the
                            // constructor below, and since this branch has no catch, a malformed
                            // value throws out of the method.
                            if (theId.Length > 0)
                            {
                                string theFullName = null;
                                string theKey = null;
                                string theEmail = null;

                                string[] recipientFullNames = theContext.KeyValuePairCollection.GetValues("RecipientFullName_" + theId.ToString() + "_" + theSwimlane + "_" + theProcId.ToString());
                                if ((recipientFullNames != null) && (recipientFullNames.Length > 0))
                                {
                                    // Only the first value of each detail field is used, even if
                                    // the form posted several.
                                    theFullName = recipientFullNames[0];
                                }


                                string[] recipientLoginNames = theContext.KeyValuePairCollection.GetValues("RecipientLoginName_" + theId.ToString() + "_" + theSwimlane + "_" + theProcId.ToString());
                                if ((recipientLoginNames != null) && (recipientLoginNames.Length > 0))
                                {
                                    theKey = recipientLoginNames[0];
                                }


                                string[] recipientEmails = theContext.KeyValuePairCollection.GetValues("RecipientEmail_" + theId.ToString() + "_" + theSwimlane + "_" + theProcId.ToString());
                                if ((recipientEmails != null) && (recipientEmails.Length > 0))
                                {
                                    theEmail = recipientEmails[0];
                                }

                                // Without a posted login name the selection is skipped entirely.
                                // The login name serves as both the lookup key and the last
                                // constructor argument.
                                if (theKey != null && theKey.Length > 0)
                                {
                                    logger.LogInformation("About to check existence of user in swimlane.");
                                    Guid thePerfId = Guid.Empty;
                                    // With no process in the context, the existence check and the
                                    // new record use Guid.Empty as the process id.
                                    if (theProcess != null)
                                        thePerfId = theProcess.ID;
                                    logger.LogDebug("Swimlane: {0}", theUsers);
                                    logger.LogDebug("Process ID: {0}", thePerfId);
                                    logger.LogDebug("Key: {0}", theKey);
                                    IEnumerable<WFPerformerModel> performersEnumerable = performerService.QueryByPerformerNameAndKey(theUsers, theKey, thePerfId);

                                    // An existing performer with the same name, key and process id
                                    // means the selection was already stored, so no duplicate
                                    // record is created.
                                    if (performersEnumerable == null || performersEnumerable.Count() == 0)
                                    {
                                        logger.LogInformation("User in swimlane does not exist.  About to store.");
                                        // Missing values become empty strings and present ones are
                                        // trimmed, so the stored record never holds null for these
                                        // two fields.
                                        theFullName = (String.IsNullOrEmpty(theFullName)) ? "" : theFullName.Trim();
                                        theEmail = (String.IsNullOrEmpty(theEmail)) ? "" : theEmail.Trim();
                                        WFPerformerModel performer = new WFPerformerModel(thePerfId
                                            , theUsers
                                            , theKey
                                            , new Guid(theId)
                                            , theEmail
                                            , theFullName
                                            , theKey);
                                        // Each new record gets a fresh id here; the constructor's
                                        // id is overwritten.
                                        performer.ID = Guid.NewGuid();
                                        performerModels.Add(performer);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (theProcess != null)
            {
                string theCurrentUserName = theContext.CurrentUserName;
                try
                {

                    List<UsersForRoleModel> theUsers = new List<UsersForRoleModel>();


                    if (thePerformerDef.Type == WFPerformerType.Person)
                    {
                        // Unlike GetMarkup, this passes null as the tenant id to
                        // ProcessForPersonType.
                        theUsers = ProcessForPersonType(thePerformerDef.UserID, null);
                    }
                    else
                    {
                        // As in GetMarkup, the async group call is blocked on via Result. The
                        // surrounding catch logs and rethrows whatever it raises.
                        var task = System.Threading.Tasks.Task.Run(async () =>
                        {
                            return await groupService.GetUserInGroupByNameAndTeamspace(thePerformerDef.RoleID, theContext.TeamspaceId);
                        });
                        var groupResponse = task.Result;

                        if (groupResponse != null && groupResponse.ResponseStatus == ResponseStatus.Failure)
                        {
                            throw new WorkflowException(groupResponse.Errors);
                        }

                        foreach (DAL.UsersForPermission user in groupResponse.Result)
                        {
                            var theInfo = new UsersForRoleModel()
                            {
                                UserId = user.UserId,
                                FirstName = user.FirstName,
                                LastName = user.LastName,
                                UserName = user.UserName,
                                Email = user.Email,
                                DisplayName = user.DisplayName
                            };
                            theUsers.Add(theInfo);
                        }


                        //force sort of user collection
                        theUsers.Sort((UsersForRoleModel x, UsersForRoleModel y) => x.UserName.CompareTo(y.UserName));

                        // A missing IncludeSelf option again counts as "true". The inner braces
                        // only scope theIncludeSelf.
                        String theIncludeSelfString =
                            (theOptions["IncludeSelf"] != null) ? theOptions["IncludeSelf"].ToString() : "true";
                        {
                            bool theIncludeSelf = SVUtility.IsAffirmative(theIncludeSelfString);

                            if (!theIncludeSelf)
                            {
                                theUsers.RemoveAll(x => x.UserName == theCurrentUserName);
                            }
                        }


                        // This combines the two checks GetMarkup nests, so an empty list after
                        // self-exclusion skips the pick and produces no performers.
                        if (thePerformerDef.Type == WFPerformerType.PersonFromRole && theUsers.Count > 0)
                        {
                            UsersForRoleModel user = null;
                            int theSelectedIndex = 0;

                            if (isRandom)
                            {
                                if (isLeastBusy)
                                {
                                    string username = assignmentService.GetLeastBusyActorForSolution(theProcessDef.SolutionId, theUsers.Select(x => x.UserName).ToList());
                                    user = theUsers.Where(x => x.UserName.Equals(username)).FirstOrDefault();
                                }
                                else
                                {
                                    theSelectedIndex = RANDOM.Next(theUsers.Count);
                                }
                            }

                            if ((theUsers != null) && (theUsers.Count > theSelectedIndex) && (user == null))
                            {
                                user = theUsers[theSelectedIndex];
                            }

                            theUsers.Clear();
                            theUsers.Add(user);
                        }
                    }

                    if (theUsers != null && theUsers.Count > 0)
                    {
                        // Every remaining user is checked against stored performers by swimlane
                        // name and username for this process. Only users not yet stored become new
                        // records.
                        for (int i = 0; i < theUsers.Count; i++)
                        {
                            var user = theUsers[i];
                            logger.LogInformation("About to check existence of user in swimlane.");
                            string theUsername = user.UserName;
                            logger.LogDebug("Swimlane: {0}", thePerformerDef.Name);
                            logger.LogDebug("Process ID: {0}", theProcess.ID);
                            logger.LogDebug("Key: {0}", theUsername);
                            IEnumerable<WFPerformerModel> performersEnumerable = performerService.QueryByPerformerNameAndKey(thePerformerDef.Name, theUsername, theProcess.ID);

                            if (performersEnumerable == null || performersEnumerable.Count() == 0)
                            {
                                logger.LogInformation("User in swimlane does not exist.  About to store.");
                                string theFullName = user.DisplayName;
                                string theEmail = user.Email;
                                // Here the swimlane name comes from the definition rather than
                                // from a posted field. The username is used both as key and as the
                                // last argument, mirroring the web branch.
                                WFPerformerModel performer = new WFPerformerModel(theProcess.ID
                                    , thePerformerDef.Name
                                    , theUsername
                                    , user.UserId
                                    , theEmail
                                    , theFullName
                                    , theUsername);
                                // As in the web branch, the record id is replaced with a fresh
                                // GUID before it is returned for storing.
                                performer.ID = Guid.NewGuid();

                                performerModels.Add(performer);
                            }
                        }
                    }
                }
                catch (Exception error)
                {
                    // Only the server-side branch is wrapped, so errors there are logged here
                    // before being rethrown, while errors in the web branch propagate unlogged.
                    logger.LogError("Exception thrown: {0}", error.ToString());
                    throw;
                }
            }

            logger.LogDebug("Exiting : GetPerformers(PerformerResolutionManagerProcessContext theContext) ");
            // The caller decides what to do with these records. Process stores each one, and
            // nothing here persists them.
            return performerModels;
        }
    }
}
