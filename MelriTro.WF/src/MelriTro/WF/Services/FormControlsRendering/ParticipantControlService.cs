/*
 * Turns the workflow participant controls of a form into stored performers, task reassignments and
 * added team members, and builds a display description of each control. ProcessPerformers reads
 * participant rows from the form XML. It groups them by swimlane, either per matched lane node or
 * from the configured paths read over the whole document. It resolves each row to a user of the
 * current team space, then stores performers or returns them to the caller. Both info methods go
 * through GetWorkflowParticipantInfoInternal, which asks a performer resolution manager for
 * candidate and pool users. The injected FinxContext must carry TeamspaceId and TenantId, because
 * several paths read them with .Value.
 */
using MelriTro.Workflow.Shared;
using MelriTro.Workflow;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using MelriTro.SharedInfra;
using Microsoft.Extensions.Logging;
using MelriTro.Workflow.Shared.Models.Forms;
using MelriTro.SharedInfra.Models;
using System.Threading.Tasks;
using MelriTro.WF.Interfaces;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Services;
using System.Diagnostics.CodeAnalysis;

namespace MelriTro.WF.Services.FormControlsRendering
{
    /// <summary>
    /// Turns the workflow participant controls of a form into swimlane performers and task changes,
    /// and describes each control's selectable users for display.
    /// </summary>
    public class ParticipantControlService : IParticipantControlService
    {

        /// <summary>
        /// Supplies TeamspaceId and TenantId, both read with .Value in this class, and is also
        /// handed to the configuration context and to the open-context helper for new assignments.
        /// </summary>
        private readonly FinxContext _finxContext;

        private readonly ILogger<ParticipantControlService> _logger;
        /// <summary>
        /// Not used for logging here. It is passed to the configuration context and to the
        /// performer resolution manager factory so they can create their own loggers.
        /// </summary>
        private readonly ILoggerFactory _loggerFactory;
        /// <summary>
        /// Every read and write of performer records goes through this service: the query by
        /// process, the query by lane and key, the query by lane, the bulk delete and the single
        /// store.
        /// </summary>
        private readonly IPerformerService _performerService;
        /// <summary>
        /// Used both for user lookups (by name, or the full user list) and for the team-space
        /// membership check that every match must pass.
        /// </summary>
        private readonly IUserService _userService;
        /// <summary>
        /// Builds a resolution manager from a lane's resolution type and arguments. Only the
        /// display path uses it; ProcessPerformers never does.
        /// </summary>
        private readonly IPerformerResolutionManagerFactory _performerResolutionManagerFactory;
        /// <summary>
        /// Only the reassignment branch for display type 2 calls this service.
        /// </summary>
        private readonly ITaskService _taskService;
        /// <summary>
        /// Unlike the other dependencies, this field is not readonly. Its only call is
        /// GetConfiguration in the display path.
        /// </summary>
        private ConfigurationFactoryDefaultImpl _configurationFactoryDefaultImpl;
        /// <summary>
        /// Passed through to the performer resolution manager factory; this class makes no calls on
        /// it.
        /// </summary>
        private readonly GlobalConfigurationFactory _globalConfigurationFactory;
        /// <summary>
        /// Used to open a new assignment when display type 3 adds a team member.
        /// </summary>
        private readonly IProcessService _processService;
        /// <summary>
        /// Converts the FinxContext into the open context that InsertAssignment takes.
        /// </summary>
        private readonly WFContextHelper _wfContextHelper;

        /// <summary>
        /// Loads the current team space so its SSID can be passed to every membership check.
        /// </summary>
        private readonly ITeamSpaceService _teamSpaceService;


        /// <summary>
        /// Stores each injected dependency. It makes no calls and does no argument checks, so a
        /// null dependency only fails when it is first used.
        /// </summary>
        public ParticipantControlService(FinxContext finxContext, 
            ILogger<ParticipantControlService> logger, ILoggerFactory loggerFactory, IPerformerService performerService, 
            IUserService userService, IProcessService processService, ITeamSpaceService teamSpaceService, IPerformerResolutionManagerFactory performerResolutionManagerFactory,
            GlobalConfigurationFactory globalConfigurationFactory, ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl, ITaskService taskService, WFContextHelper wFContextHelper)
        {

            _finxContext = finxContext;
            _logger = logger;
            _loggerFactory = loggerFactory;
            _performerService = performerService;
            _userService = userService;
            _performerResolutionManagerFactory = performerResolutionManagerFactory;
            _globalConfigurationFactory = globalConfigurationFactory;
            _configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            _taskService = taskService;
            _processService = processService;
            _wfContextHelper = wFContextHelper;
            _teamSpaceService = teamSpaceService;

        }

        /// <summary>
        /// Processes every participant control of the form in order. Users are matched only if they
        /// belong to the current team space, and a match is cached for the rest of this call. When
        /// wFProcessModel is null, the new performers are returned instead of stored.
        /// </summary>
        public async Task<List<WFPerformerModel>> ProcessPerformers(FormZombie fz, WFProcDefModel wFProcDefModel, WFProcessModel wFProcessModel
            , WFAssignmentModel currentAssignment, WFActivityDefModel currentActivity, XmlDocument theFormDocument, XmlNamespaceManager theFormNamespaceManager)
        {
            // One list serves every control, so the caller gets the performers of all controls
            // together, in control order and then row order.
            List<WFPerformerModel> returnPerformers = new List<WFPerformerModel>();

            // Each control is a Hashtable of settings. Every value read below is cast to string,
            // so a setting stored as another type throws InvalidCastException.
            foreach (Hashtable theWorkflowParticipantControl in fz.WorkflowParticipantControls)
            {
                // This cache lives for one control only. It is recreated for each control in the
                // outer loop.
                List<UserModel> alreadyFoundUsers = new List<UserModel>();

                // Only the stored string "-1" turns on semicolon splitting; a missing key or any
                // other value leaves it off.
                bool theCommaSeparated = (theWorkflowParticipantControl["CommaSeparated"] != null) && ((string)theWorkflowParticipantControl["CommaSeparated"] == "-1");
                // Convert.ToInt32 returns 0 for a null string, so a missing DisplayType or
                // SwimlaneBehavior counts as 0 (nothing). A non-numeric or empty value throws
                // FormatException and ends the whole call.
                int theDisplayType = Convert.ToInt32((string)theWorkflowParticipantControl["DisplayType"]);
                int theSwimlaneBehavior = Convert.ToInt32((string)theWorkflowParticipantControl["SwimlaneBehavior"]);
                // The IsEnabled check keeps the debug calls from running at all when Debug logging
                // is off.
                if (_logger.IsEnabled(LogLevel.Debug))
                {
                    _logger.LogDebug("Display Type: {0}", theDisplayType);
                    _logger.LogDebug("Swimlane Behavior: {0}", theSwimlaneBehavior);
                    _logger.LogDebug("Swimlane: {0}", (string)theWorkflowParticipantControl["SwimLane"]);
                }

                // Only "-1" here means the control reads participants from form fields. Any other
                // value, including a missing key, skips the control and logs a warning.
                if ((string)theWorkflowParticipantControl["UseAt"] == "-1")
                {
                    // TeamspaceId must have a value here, because .Value throws on an empty
                    // nullable.
                    ServiceResponse<TeamSpaceModel> currentTeamspace = await _teamSpaceService.GetById(_finxContext.TeamspaceId.Value);

                    // Index i in these three arrays describes one participant row. Starting them
                    // empty means a Length of 0 reads as nothing found for that field.
                    string[] theLoginNames = new string[0];
                    string[] theFullNames = new string[0];
                    string[] theEmails = new string[0];
                    // Guid.Empty is only the starting value; it is replaced when the team space
                    // loads.
                    Guid teamspaceSsid = Guid.Empty;

                    // If the team space cannot be loaded, the id stays Guid.Empty and is still
                    // passed to every membership check.
                    if (currentTeamspace.Result != null)
                    {
                        // The membership checks below take this SSID, not the TeamspaceId from the
                        // context.
                        teamspaceSsid = (Guid)currentTeamspace.Result.SSID;
                    }
                   

                    _logger.LogInformation("UseAt is true.");
                    // The configured LoginName, FullName and Email values are XPath expressions
                    // into the form, not user values. They are trimmed so stray spaces do not
                    // break the selections below.
                    string theLoginName = SVUtility.SafeToString((string)theWorkflowParticipantControl["LoginName"]).Trim();
                    string theFullName = SVUtility.SafeToString((string)theWorkflowParticipantControl["FullName"]).Trim();
                    string theEmail = SVUtility.SafeToString((string)theWorkflowParticipantControl["Email"]).Trim();
                    // SwimLane is a form field name here. It is turned into a "//prefix:name"
                    // XPath below and is only later replaced by lane text read from the form.
                    string theSwimLane = SVUtility.SafeToString((string)theWorkflowParticipantControl["SwimLane"]).Trim();

                    if (_logger.IsEnabled(LogLevel.Debug))
                    {
                        _logger.LogDebug("Login Name: {0}", theLoginName);
                        _logger.LogDebug("Full Name: {0}", theFullName);
                        _logger.LogDebug("Email: {0}", theEmail);
                        _logger.LogDebug("Swimlane: {0}", theSwimLane);
                    }

                    // An empty SwimLane setting skips the control with no warning and no performer
                    // change.
                    if (theSwimLane.Length > 0)
                    {
                        _logger.LogInformation("Swimlane is non-null.");

                        // This list is reused for each selection made by the fallback path.
                        XmlNodeList theFormNodeList = null;

                        // Maps a lane name to an ArrayList of three lists. The lane-node path may
                        // add several entries, one per distinct lane text; the fallback adds
                        // exactly one.
                        Hashtable theSwimlaneHashtable = new Hashtable();

                        try
                        {

                            // A "//" prefix selects every matching node anywhere in the document,
                            // so each row of a repeating group yields its own lane node.
                            string theSwimlaneXPath = "//" + fz.GetNameWithPrefix(theSwimLane);

                            _logger.LogDebug("Swimlane XPath: {0}", theSwimlaneXPath);
                            _logger.LogInformation("About to retrieve the swimlanes from the form.");

                            // A selection error is logged and leaves the list null. The check
                            // below then sets the table to null and the fallback path runs.
                            XmlNodeList theSwimlaneNodeList = null;
                            try
                            {
                                // SelectNodes throws an XPathException when the expression is
                                // invalid or uses a prefix the namespace manager does not define.
                                theSwimlaneNodeList = theFormDocument.SelectNodes(theSwimlaneXPath, theFormNamespaceManager);
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex.Message, ex);
                            }

                            _logger.LogInformation("Retrieved the swimlanes from the form.");

                            // A list with no matches takes the else branch, which also selects the
                            // fallback path.
                            if (theSwimlaneNodeList != null && theSwimlaneNodeList.Count > 0)
                            {
                                _logger.LogInformation("BRANCH: Swimlane lookup in the form was successful.");

                                // Leading slashes are stripped so the login, email and full-name
                                // paths are searched relative to each lane node, not from the
                                // document root. For example, "//my:Login" becomes "my:Login".
                                string theRelativeLoginName = theLoginName;
                                while (theRelativeLoginName.StartsWith("/"))
                                {
                                    theRelativeLoginName = theRelativeLoginName.Substring(1);
                                }

                                string theRelativeEmail = theEmail;
                                while (theRelativeEmail.StartsWith("/"))
                                {
                                    theRelativeEmail = theRelativeEmail.Substring(1);
                                }

                                string theRelativeFullName = theFullName;
                                while (theRelativeFullName.StartsWith("/"))
                                {
                                    theRelativeFullName = theRelativeFullName.Substring(1);
                                }

                                // This table spans every lane node of the control. A login
                                // repeated under the same lane text in a later row is therefore
                                // caught, even when the rows are far apart.
                                Hashtable theLoginNamesSeen = new Hashtable();

                                foreach (XmlNode theSwimlaneNode in theSwimlaneNodeList)
                                {
                                    // A lane node with empty text is skipped, so it adds no row to
                                    // any list and cannot unbalance them.
                                    if ((theSwimlaneNode.InnerText != null) && (theSwimlaneNode.InnerText.Length > 0))
                                    {
                                        _logger.LogInformation("BRANCH: Swimlane node is non-null.");

                                        // From here on the lane name is the text of the matched
                                        // form node, not the configured control value. Rows that
                                        // name different lanes are grouped separately.
                                        theSwimLane = theSwimlaneNode.InnerText;

                                        _logger.LogDebug("Swimlane: {0}", theSwimLane);

                                        // Each lane gets one entry holding three parallel lists:
                                        // [0] login names, [1] emails, [2] full names. They must
                                        // be created together because the code below indexes all
                                        // three by position.
                                        ArrayList l = (ArrayList)theSwimlaneHashtable[theSwimlaneNode.InnerText];

                                        if (l == null)
                                        {
                                            l = new ArrayList();

                                            theSwimlaneHashtable[theSwimlaneNode.InnerText] = l;

                                            l.Add(new ArrayList());
                                            l.Add(new ArrayList());
                                            l.Add(new ArrayList());
                                        }


                                        // The flag is reset before each field, so each list gains
                                        // exactly one entry per accepted lane node: a value or an
                                        // empty placeholder.
                                        bool added = false;
                                        ArrayList l0 = (ArrayList)l[0];
                                        if (theRelativeLoginName.Length > 0)
                                        {
                                            _logger.LogInformation("BRANCH: Login name length is greater than 0.");
                                            _logger.LogDebug("Login Name: {0}", theRelativeLoginName);

                                            XmlNode theLoginNameNode = SVCoreUtility.FindNode(theSwimlaneNode, theFormNamespaceManager, theRelativeLoginName);

                                            // A missing or empty login node is not a duplicate.
                                            // The row keeps an empty login slot and can still be
                                            // resolved later by email or full name.
                                            if ((theLoginNameNode != null) && (theLoginNameNode.InnerText.Length > 0))
                                            {
                                                _logger.LogInformation("BRANCH: Login name node was found.");
                                                _logger.LogDebug("Login name: {0}", theLoginNameNode.InnerText);

                                                // The duplicate key is lane plus login, both
                                                // lower-cased, so "Approvers"/"JDoe" and
                                                // "approvers"/"jdoe" collide. A repeated row is
                                                // skipped whole by the continue, so no email or
                                                // full-name slot is added for it and the three lists
                                                // stay the same length.
                                                if (theLoginNamesSeen[theSwimLane.ToLower() + theLoginNameNode.InnerText.ToLower()] == null)
                                                {
                                                    _logger.LogInformation("BRANCH: Swimlane and login name was not seen.");

                                                    l0.Add(theLoginNameNode.InnerText);

                                                    added = true;

                                                    theLoginNamesSeen[theSwimLane.ToLower() + theLoginNameNode.InnerText.ToLower()] = true;
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }
                                        }

                                        // An empty placeholder keeps the login, email and
                                        // full-name lists aligned by row. Index i in each list
                                        // always refers to the same form row.
                                        if (!added)
                                        {
                                            l0.Add(string.Empty);
                                        }

                                        // Emails on this path have no duplicate check of their
                                        // own; only a repeated login removes a row.
                                        added = false;
                                        ArrayList l1 = (ArrayList)l[1];
                                        // An empty email path gives every row an empty email slot.
                                        if (theRelativeEmail.Length > 0)
                                        {
                                            XmlNode theEmailNode = SVCoreUtility.FindNode(theSwimlaneNode, theFormNamespaceManager, theRelativeEmail);

                                            if ((theEmailNode != null) && (theEmailNode.InnerText.Length > 0))
                                            {
                                                _logger.LogInformation("BRANCH: Email node was found.");
                                                _logger.LogDebug("Email: {0}", theEmailNode.InnerText);

                                                l1.Add(theEmailNode.InnerText);

                                                added = true;
                                            }
                                        }

                                        if (!added)
                                        {
                                            l1.Add(string.Empty);
                                        }

                                        // Full names follow the same rule as emails: one slot per
                                        // row, empty when the node is missing or blank.
                                        added = false;
                                        ArrayList l2 = (ArrayList)l[2];

                                        // With no full-name path configured, every row gets an
                                        // empty full-name slot.
                                        if (theRelativeFullName.Length > 0)
                                        {
                                            XmlNode theFullNameNode = SVCoreUtility.FindNode(theSwimlaneNode, theFormNamespaceManager, theRelativeFullName);

                                            if ((theFullNameNode != null) && (theFullNameNode.InnerText.Length > 0))
                                            {
                                                _logger.LogInformation("BRANCH: Full name node was found.");
                                                _logger.LogDebug("Full name: {0}", theFullNameNode.InnerText);

                                                l2.Add(theFullNameNode.InnerText);

                                                added = true;
                                            }
                                        }

                                        if (!added)
                                        {
                                            l2.Add(string.Empty);
                                        }
                                    }
                                }
                                // This second pass runs only after every lane node has been
                                // grouped, and it resolves each lane's rows against the user
                                // store.
                                foreach (string theSwimlaneKey in theSwimlaneHashtable.Keys)
                                {
                                    ArrayList l3 = (ArrayList)theSwimlaneHashtable[theSwimlaneKey];
                                    // The ArrayLists are replaced in place by string arrays. The
                                    // later loop over the table casts each slot straight to
                                    // string[], so this conversion must run first.
                                    for (int i = 0; i < 3; i++)
                                    {
                                        ArrayList l0 = (ArrayList)l3[i];
                                        // ToArray with typeof(string) returns a string[] under its
                                        // Array type, which is why the casts to string[] below and
                                        // in the later loop succeed.
                                        l3[i] = (l0.ToArray(typeof(string)));
                                    }
                                    // These locals now point at the same arrays stored in the
                                    // table. Writing a resolved user into them therefore updates
                                    // the table entry that the performer loop reads later.
                                    theLoginNames = (string[])l3[0];
                                    theEmails = (string[])l3[1];
                                    theFullNames = (string[])l3[2];

                                    // This variable is assigned again at the start of each row.
                                    // Setting it to null here does not carry state between rows.
                                    UserModel userFound = null;

                                    // Each row is resolved by login name first, then email, then
                                    // display name. The first user who is also a valid team-space
                                    // user wins, and that user's stored name, email and display
                                    // name overwrite the row's form values.
                                    for (int idx = 0; idx < theLoginNames.Length; idx++)
                                    {
                                        // From here on theLoginName, theEmail and theFullName hold
                                        // row values, not the configured XPath expressions.
                                        theLoginName = theLoginNames[idx];
                                        // This cache match is case-sensitive. The later lookup
                                        // before storing a performer compares lower-cased names.
                                        userFound = alreadyFoundUsers.FirstOrDefault(u => u.UserName == theLoginName);


                                        // An empty slot or a cache hit skips the service call. For
                                        // example, a login already resolved in an earlier lane of
                                        // this control is reused without another GetByName.
                                        if ((theLoginName != null) && (theLoginName.Length > 0) && userFound == null)
                                        {
                                            // GetByName is awaited and its Result taken. A null
                                            // Result means there is no user of that name, and the
                                            // email lookup gets its turn.
                                            userFound = (await _userService.GetByName(theLoginName)).Result;
                                            // A user outside the team space is dropped here, so
                                            // the email and then the full name are still tried for
                                            // the row.
                                            if (userFound != null && !await _userService.IsValidTeamspaceUser(userFound.UserId, teamspaceSsid))
                                            {
                                                userFound = null;
                                            }
                                        }

                                        // The email slot is read even when a user is already
                                        // found; it only matters for the lookup when userFound is
                                        // still null.
                                        theEmail = theEmails[idx];

                                        if ((theEmail != null) && (theEmail.Length > 0) && userFound == null)
                                        {
                                            userFound = await GetUserByEmail(theEmail, teamspaceSsid);                                          
                                        }

                                        // The full name is the last resort for the row, tried only
                                        // after the login and the email both failed.
                                        theFullName = theFullNames[idx];

                                        if ((theFullName != null) && (theFullName.Length > 0) && userFound == null)
                                        {
                                            userFound = await GetUserByDisplayName(theFullName, teamspaceSsid);
                                        }

                                        // Overwriting all three slots fills gaps in the row. For
                                        // example, a row with only an email gains the stored login
                                        // and display name, so it can pass the all-three-non-empty
                                        // test when performers are written.
                                        if (userFound != null)
                                        {
                                            theLoginNames[idx] = userFound.UserName;
                                            theEmails[idx] = userFound.Email;
                                            theFullNames[idx] = userFound.DisplayName;

                                            // The same user can be added more than once.
                                            // FirstOrDefault returns the first copy, so the
                                            // duplicates change no match.
                                            alreadyFoundUsers.Add(userFound);
                                        }

                                    
                                    }
                                    // The reset has no effect on the next lane, because the row
                                    // loop assigns userFound before it reads it.
                                    userFound = null;
                                }


                            }
                            else
                            {
                                // Null, not an empty table, is what sends processing to the
                                // fallback path.
                                theSwimlaneHashtable = null;
                            }

                            // Only the local reference is cleared; the grouped rows stay in
                            // theSwimlaneHashtable.
                            theSwimlaneNodeList = null;
                        }
                        catch (Exception ex)
                        {
                            // Any failure while reading lanes from the form is logged at Debug
                            // only. Processing then falls back to reading the configured paths
                            // directly from the whole document.
                            _logger.LogDebug("Exception thrown (continuing): {0}", ex.ToString());
                            // Discarding the table here also drops any lanes grouped before the
                            // failure, so the fallback rebuilds everything from the configured
                            // paths.
                            theSwimlaneHashtable = null;
                        }

                        // The fallback runs only when the lane-node path found no nodes or failed.
                        if (theSwimlaneHashtable == null)
                        {
                            // The fallback always builds a new table, even when it gets an empty
                            // one back from the lane-node path's else branch.
                            theSwimlaneHashtable = new Hashtable();

                            // One table is shared by logins, emails and full names, so any text
                            // already seen under this lane (in any of the three fields) is dropped
                            // when it appears again.
                            Hashtable theLoginNamesSeen = new Hashtable();

                            // The fallback path runs when at least one of the three paths is
                            // empty. Each non-empty path is selected with its own deduplication,
                            // and the rows are then resolved against the user store.
                            if ((theLoginName.Length == 0) ||
                                (theEmail.Length == 0) ||
                                (theFullName.Length == 0))
                            {
                                // Each non-empty path is run as an absolute XPath against the
                                // whole document, not relative to a lane node.
                                if (theLoginName.Length > 0)
                                {
                                    // This selection is outside the try above, so an invalid
                                    // expression here throws out of ProcessPerformers.
                                    theFormNodeList = theFormDocument.SelectNodes(theLoginName, theFormNamespaceManager);

                                    if (theFormNodeList != null)
                                    {
                                        // Splitting applies only when a single node matched, its
                                        // text contains ';', and CommaSeparated is "-1". For
                                        // example, "a; b;;a" splits to ["a"," b","","a"], and the
                                        // array holds "a","b",null,null.
                                        if ((theFormNodeList.Count == 1) &&
                                            (theFormNodeList[0].InnerText.IndexOf(";") != -1) &&
                                            theCommaSeparated)
                                        {
                                            // Split keeps empty entries, so "a;;b" gives three
                                            // parts. The empty middle part is then rejected by the
                                            // length check below.
                                            string[] logins = theFormNodeList[0].InnerText.Split(new char[] { ';' });

                                            // The array is sized to the raw split count. Empty and
                                            // duplicate entries leave null slots at the end, which
                                            // later checks skip as empty.
                                            theLoginNames = new string[logins.Length];

                                            // i counts kept logins and idx walks the raw parts.
                                            // The two differ once a part is empty or repeated.
                                            for (int i = 0, idx = 0; idx < logins.Length; idx++)
                                            {
                                                // The trim is written back into the parts array, so
                                                // the duplicate key and the stored value both use
                                                // the trimmed text.
                                                logins[idx] = logins[idx].Trim();

                                                // The key is the configured lane text, lower-cased,
                                                // plus the login, lower-cased. "JDoe" and "jdoe"
                                                // under the same lane therefore count as one.
                                                if ((logins[idx].Length > 0) &&
                                                    (theLoginNamesSeen[theSwimLane.ToLower() + logins[idx].ToLower()] == null))
                                                {
                                                    // The post-increment fills slots from the front, so
                                                    // any null slots gather at the end of the array.
                                                    theLoginNames[i++] = logins[idx];

                                                    theLoginNamesSeen[theSwimLane.ToLower() + logins[idx].ToLower()] = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The array is sized to the node count. Empty or
                                            // duplicate nodes leave trailing null slots.
                                            theLoginNames = new string[theFormNodeList.Count];

                                            // idx counts kept nodes and advances only when a login
                                            // is accepted.
                                            int idx = 0;
                                            foreach (XmlNode theFormNode in theFormNodeList)
                                            {
                                                // The node text is used untrimmed on this path,
                                                // unlike the split path.
                                                string theNodesLoginName = SVUtility.SafeToString(theFormNode.InnerText);

                                                if ((theNodesLoginName.Length > 0) &&
                                                    (theLoginNamesSeen[theSwimLane.ToLower() + theNodesLoginName.ToLower()] == null))
                                                {
                                                    // The same text is read again through SafeToString
                                                    // before it is stored.
                                                    theLoginNames[idx++] = SVUtility.SafeToString(theFormNode.InnerText);

                                                    theLoginNamesSeen[theSwimLane.ToLower() + theNodesLoginName.ToLower()] = true;
                                                }
                                            }
                                        }
                                    }
                                }


                                // Emails follow the same select, split and deduplicate steps as
                                // logins, into their own array.
                                if (theEmail.Length > 0)
                                {
                                    // Like the login path, this selection is not inside a try
                                    // block.
                                    theFormNodeList = theFormDocument.SelectNodes(theEmail, theFormNamespaceManager);

                                    if (theFormNodeList != null)
                                    {
                                        if ((theFormNodeList.Count == 1) &&
                                            (theFormNodeList[0].InnerText.IndexOf(";") != -1) &&
                                            theCommaSeparated)
                                        {
                                            string[] emails = theFormNodeList[0].InnerText.Split(new char[] { ';' });

                                            theEmails = new string[emails.Length];

                                            for (int i = 0, idx = 0; idx < emails.Length; idx++)
                                            {
                                                // Trimming is written back before the duplicate test
                                                // and before storing.
                                                emails[idx] = emails[idx].Trim();

                                                // Emails are tested against the shared seen table
                                                // with the same lane-plus-value key as logins.
                                                if ((emails[idx].Length > 0) &&
                                                    (theLoginNamesSeen[theSwimLane.ToLower() + emails[idx].ToLower()] == null))
                                                {
                                                    theEmails[i++] = emails[idx];

                                                    theLoginNamesSeen[theSwimLane.ToLower() + emails[idx].ToLower()] = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // One slot per node. Rejected nodes leave trailing
                                            // nulls, which the resolution loop skips as empty.
                                            theEmails = new string[theFormNodeList.Count];

                                            int idx = 0;
                                            foreach (XmlNode theFormNode in theFormNodeList)
                                            {
                                                string theNodesEmail = SVUtility.SafeToString(theFormNode.InnerText);

                                                if ((theNodesEmail.Length > 0) &&
                                                    (theLoginNamesSeen[theSwimLane.ToLower() + theNodesEmail.ToLower()] == null))
                                                {
                                                    theEmails[idx++] = SVUtility.SafeToString(theFormNode.InnerText);

                                                    theLoginNamesSeen[theSwimLane.ToLower() + theNodesEmail.ToLower()] = true;
                                                }
                                            }
                                        }
                                    }
                                }


                                // Full names go through the same three steps, into their own
                                // array.
                                if (theFullName.Length > 0)
                                {
                                    // As with the other two paths, this selection is not inside a
                                    // try block.
                                    theFormNodeList = theFormDocument.SelectNodes(theFullName, theFormNamespaceManager);

                                    if (theFormNodeList != null)
                                    {
                                        if ((theFormNodeList.Count == 1) &&
                                            (theFormNodeList[0].InnerText.IndexOf(";") != -1) &&
                                            theCommaSeparated)
                                        {
                                            string[] fulls = theFormNodeList[0].InnerText.Split(new char[] { ';' });

                                            // Sized to the raw split count; empty and duplicate
                                            // parts leave trailing nulls.
                                            theFullNames = new string[fulls.Length];

                                            for (int i = 0, idx = 0; idx < fulls.Length; idx++)
                                            {
                                                // The trimmed name is written back before it is
                                                // tested and stored.
                                                fulls[idx] = fulls[idx].Trim();

                                                if ((fulls[idx].Length > 0) &&
                                                    (theLoginNamesSeen[theSwimLane.ToLower() + fulls[idx].ToLower()] == null))
                                                {
                                                    theFullNames[i++] = fulls[idx];

                                                    theLoginNamesSeen[theSwimLane.ToLower() + fulls[idx].ToLower()] = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Sized to the node count, with the same trailing-null
                                            // rule as logins and emails.
                                            theFullNames = new string[theFormNodeList.Count];

                                            int idx = 0;
                                            foreach (XmlNode theFormNode in theFormNodeList)
                                            {
                                                string theNodesFullName = SVUtility.SafeToString(theFormNode.InnerText);

                                                if ((theNodesFullName.Length > 0) &&
                                                    (theLoginNamesSeen[theSwimLane.ToLower() + theNodesFullName.ToLower()] == null))
                                                {
                                                    // Each kept full name is read through SafeToString
                                                    // before it is stored.
                                                    theFullNames[idx++] = SVUtility.SafeToString(theFormNode.InnerText);

                                                    theLoginNamesSeen[theSwimLane.ToLower() + theNodesFullName.ToLower()] = true;
                                                }
                                            }
                                        }
                                    }
                                }

                                // c is the longest of the three lists. Any list that came back
                                // empty is replaced by c null slots so the row loop below can
                                // index all three. For example, 3 logins and no emails give an
                                // emails array of 3 nulls.
                                int c = Math.Max(theFullNames.Length, theEmails.Length);
                                // For example, 2 logins, 0 emails and 2 full names give c = 2.
                                c = Math.Max(theLoginNames.Length, c);

                                // When all three lists are empty, c is 0. The arrays stay empty,
                                // and the lane is later stored with nothing to write.
                                if (c > 0)
                                {
                                    // The null-filled replacements let the loop index every list
                                    // up to c without a bounds check.
                                    if (theFullNames.Length == 0)
                                    {
                                        theFullNames = new string[c];
                                    }

                                    if (theEmails.Length == 0)
                                    {
                                        theEmails = new string[c];
                                    }


                                    if (theLoginNames.Length == 0)
                                    {
                                        theLoginNames = new string[c];
                                    }

                                    // Each non-empty list must already hold c entries. A shorter
                                    // list makes the indexing below throw IndexOutOfRangeException
                                    // before the consistency check further down is reached.
                                    for (int idx = 0; idx < c; idx++)
                                    {
                                        // Declared inside the loop, so every row starts with no
                                        // match.
                                        UserModel userFound = null;

                                        theLoginName = theLoginNames[idx];
                                        // Null slots left by deduplication fail this test and are
                                        // skipped.
                                        if ((theLoginName != null) && (theLoginName.Length > 0))
                                        {
                                            _logger.LogDebug("LoginName is not null" + theLoginName);

                                            // This cache test is case-sensitive, like the one in
                                            // the lane-node path.
                                            userFound = alreadyFoundUsers.FirstOrDefault(u => u.UserName == theLoginName);
                                            if (userFound == null)
                                            {
                                                // The service is called only when the cache misses.
                                                // The result must still pass the membership check
                                                // below.
                                                userFound = (await _userService.GetByName(theLoginName)).Result;
                                                if (userFound != null && !await _userService.IsValidTeamspaceUser(userFound.UserId, teamspaceSsid))
                                                {
                                                    userFound = null;
                                                }
                                                // This block only logs; it does not change the
                                                // match.
                                                if (userFound != null)
                                                {
                                                    _logger.LogDebug("User is not null");
                                                    _logger.LogDebug("Loginname after EsnureUser" + userFound.UserName);

                                                    _logger.LogDebug("About to check if the user has Open permission on sharepoint site");

                                                }
                                            }
                                        }

                                        // The email is tried only when no login match survived.
                                        theEmail = theEmails[idx];

                                        // A null email slot, from padding or deduplication, skips
                                        // the email lookup.
                                        if ((theEmail != null) && (theEmail.Length > 0) && userFound == null)
                                        {
                                            _logger.LogDebug("Email is not null" + theEmail);

                                            userFound = await GetUserByEmail(theEmail, teamspaceSsid);
                                        }

                                        // The full name is tried last, after the login and the
                                        // email have both failed.
                                        theFullName = theFullNames[idx];

                                        // A null full-name slot skips the display-name lookup as
                                        // well.
                                        if ((theFullName != null) && (theFullName.Length > 0) && userFound == null)
                                        {
                                            userFound = await GetUserByDisplayName(theFullName, teamspaceSsid);
                                        }

                                        // As in the lane-node path, a match overwrites all three
                                        // slots with the stored values.
                                        if (userFound != null)
                                        {
                                            _logger.LogDebug("LoginName " + userFound.UserName + " Email " + userFound.Email + " FullName " + userFound.DisplayName);

                                            // Writing into the arrays fills padded null slots. For
                                            // example, a login-only row gains the stored email and
                                            // display name.
                                            theLoginNames[idx] = userFound.UserName;
                                            theEmails[idx] = userFound.Email;
                                            theFullNames[idx] = userFound.DisplayName;

                                            // Later rows of this control can reuse this match from
                                            // the cache.
                                            alreadyFoundUsers.Add(userFound);
                                        }

                                        // This reset has no effect on the next row, because the
                                        // variable is declared again at the top of the loop.
                                        userFound = null;
                                    }

                                }
                            }
                            else
                            {
                                // All three paths are set, so each node list is copied as is.
                                // There is no splitting, deduplication or user lookup on this
                                // path.
                                theFormNodeList = theFormDocument.SelectNodes(theLoginName, theFormNamespaceManager);

                                // Each array is sized to its own node count. Lists of different
                                // lengths therefore reach the consistency check below and throw
                                // there.
                                if (theFormNodeList != null)
                                {
                                    // Empty nodes are kept as empty entries here, so rows stay
                                    // aligned by position.
                                    theLoginNames = new string[theFormNodeList.Count];

                                    int idx = 0;
                                    foreach (XmlNode theFormNode in theFormNodeList)
                                    {
                                        // Each node's text is stored as read, without trimming.
                                        theLoginNames[idx++] = SVUtility.SafeToString(theFormNode.InnerText);
                                    }
                                }

                                // The email path is selected on its own, so its node count may
                                // differ from the login count.
                                theFormNodeList = theFormDocument.SelectNodes(theEmail, theFormNamespaceManager);

                                // Emails are copied one per node, empty text included.
                                if (theFormNodeList != null)
                                {
                                    theEmails = new string[theFormNodeList.Count];

                                    int idx = 0;
                                    foreach (XmlNode theFormNode in theFormNodeList)
                                    {
                                        theEmails[idx++] = SVUtility.SafeToString(theFormNode.InnerText);
                                    }
                                }

                                // The full-name path is selected last, with the same no-filter
                                // rule.
                                theFormNodeList = theFormDocument.SelectNodes(theFullName, theFormNamespaceManager);

                                // Full names are copied one per node, empty text included.
                                if (theFormNodeList != null)
                                {
                                    theFullNames = new string[theFormNodeList.Count];

                                    int idx = 0;
                                    foreach (XmlNode theFormNode in theFormNodeList)
                                    {
                                        theFullNames[idx++] = SVUtility.SafeToString(theFormNode.InnerText);
                                    }
                                }
                            }

                            // The lists are packed in the order login, email, full name, the same
                            // order the lane-node path uses.
                            ArrayList l3 = new ArrayList();

                            l3.Add(theLoginNames);
                            l3.Add(theEmails);
                            l3.Add(theFullNames);

                            // The table key is the current value of theSwimLane, which is the lane
                            // name used when performers are matched below.
                            theSwimlaneHashtable[theSwimLane] = l3;
                        }

                        // Both paths meet here. A table from the lane-node path can hold several
                        // lanes; one from the fallback holds exactly one.
                        if ((theSwimlaneHashtable != null) && (theSwimlaneHashtable.Count > 0))
                        {
                            _logger.LogInformation("Swimlane hashtable is non-null and length is greater than 0.");

                            // Each lane is checked, matched to a performer definition and written
                            // on its own.
                            foreach (string theSwimlaneKey in theSwimlaneHashtable.Keys)
                            {
                                _logger.LogDebug("Swimlane key: {0}", theSwimlaneKey);

                                // Every step below, from the definition match to the performer
                                // writes, uses this key as the lane name.
                                theSwimLane = theSwimlaneKey;
                                ArrayList l3 = (ArrayList)theSwimlaneHashtable[theSwimlaneKey];

                                // These casts succeed because both paths store string[] in each
                                // slot.
                                theLoginNames = (string[])l3[0];
                                theEmails = (string[])l3[1];
                                theFullNames = (string[])l3[2];

                                // For example, 0 logins, 2 emails and 2 full names give theCount =
                                // 2.
                                int theCount = Math.Max(theFullNames.Length, theEmails.Length);
                                theCount = Math.Max(theLoginNames.Length, theCount);

                                // Every non-empty list must match the longest one. For example, 3
                                // logins with 2 emails throws. Empty lists pass this check but
                                // then fail the all-non-empty test below, so nothing is written
                                // for the lane.
                                if ((theFullNames.Length > 0) && (theFullNames.Length < theCount) ||
                                    (theEmails.Length > 0) && (theEmails.Length < theCount) ||
                                    (theLoginNames.Length > 0) && (theLoginNames.Length < theCount))
                                {
                                    throw new FinxException("InconsistentRepeatingSections", "A Workflow Participant Control must point to the same repeating group.");
                                }

                                // theCount is also the number of rows the write and assignment
                                // loops walk.
                                _logger.LogDebug("Count: {0}", theCount);

                                // A lane with any empty list skips both the performer writes and
                                // the display-type changes.
                                if ((theLoginNames.Length > 0) && (theFullNames.Length > 0) && (theEmails.Length > 0))
                                {
                                    _logger.LogInformation("Item lengths are greater than 0.");

                                    WFPerformerDefModel thePerformerDef = null;

                                    // ToList copies the definitions. The non-generic IList makes
                                    // the foreach cast each item to WFPerformerDefModel.
                                    IList thePerformerDefs = wFProcDefModel.WFPerformerDef.ToList();

                                    // The break below keeps the first definition whose name
                                    // matches exactly.
                                    foreach (WFPerformerDefModel thePerformer in thePerformerDefs)
                                    {
                                        _logger.LogDebug("Performer: {0}", thePerformer.Name);

                                        // The performer-definition match here is exact and
                                        // case-sensitive. The display path further down matches
                                        // names ignoring case.
                                        if (thePerformer.Name == theSwimLane)
                                        {
                                            _logger.LogInformation("Found the swimlane definition.");

                                            thePerformerDef = thePerformer;

                                            break;
                                        }
                                    }

                                    // This throw ends the whole call, including the controls still
                                    // to come. Store calls made earlier in this call are not
                                    // undone here.
                                    if (thePerformerDef == null)
                                    {
                                        throw new FinxException("InconsistentRepeatingSections"
                                            , $"The swimlane '{theSwimLane}' referenced from a Workflow Participant Control could not be found.");
                                    }

                                    // Swimlane behavior 0 does nothing here. Behavior 1 first
                                    // removes every existing performer of this lane and then adds
                                    // the new ones. Any other non-zero value only adds.
                                    if (theSwimlaneBehavior != 0)
                                    {
                                        _logger.LogInformation("The swimlane behavior is not Nothing.  Processing swimlane.");

                                        // Without a process there is nothing stored to remove, so
                                        // behavior 1 then only adds, like any other non-zero
                                        // value.
                                        if (theSwimlaneBehavior == 1 && wFProcessModel != null)
                                        {
                                            _logger.LogInformation("The swimlane behavior is set to replace participants.  About to disable existing participants.");

                                            // All performers of the process are fetched and
                                            // filtered to this lane in memory. The whole set is
                                            // removed in one bulk call before any new performer is
                                            // stored.
                                            IEnumerable<WFPerformerModel> allPerformers = _performerService.GetPerformersByProcessId(wFProcessModel.ID);

                                            // Only deleteUsers is set on the bulk object.
                                            InsertUpdatePerformerData bulkPerformerUpdate = new InsertUpdatePerformerData();

                                            bulkPerformerUpdate.deleteUsers = new List<WFPerformerModel>();

                                            // The lane match below is exact and case-sensitive,
                                            // the same as the definition lookup above.
                                            foreach (WFPerformerModel existingPerformer in allPerformers)
                                            {
                                                if (existingPerformer.PerformerDefName == theSwimLane)
                                                {
                                                    bulkPerformerUpdate.deleteUsers.Add(existingPerformer);
                                                }
                                            }
                                            // The bulk call runs once per lane, even when no
                                            // existing performer matched.
                                            _performerService.BulkInsertOrUpdate(bulkPerformerUpdate);                                           
                                        }

                                        // Every row up to theCount is visited. Trailing null slots
                                        // from deduplication fail the emptiness checks and write
                                        // nothing.
                                        for (int idx = 0; idx < theCount; idx++)
                                        {
                                            _logger.LogInformation("About to iterate through the items.");

                                            // Row values here may already be the stored values
                                            // written in by the resolution step above.
                                            theLoginName = theLoginNames[idx];
                                            theEmail = theEmails[idx];
                                            theFullName = theFullNames[idx];

                                            if (_logger.IsEnabled(LogLevel.Debug))
                                            {
                                                _logger.LogDebug("Login Name: {0}", theLoginName);
                                                _logger.LogDebug("Email: {0}", theEmail);
                                                _logger.LogDebug("Full Name: {0}", theFullName);
                                            }
                                            // Without a running process every complete row is
                                            // written. With a process, a row is written only when
                                            // its login is not already a performer of this lane in
                                            // that process.
                                            bool shouldWrite = false;

                                            // Without a process every row is a candidate, because
                                            // there is no stored lane to check against.
                                            if (wFProcessModel == null)
                                            {
                                                shouldWrite = true;
                                            }

                                            _logger.LogInformation("About to check if the user is already in the swimlane.");

                                            // With a process, a row whose login is empty leaves
                                            // shouldWrite false, so it is never written.
                                            if ((theLoginName != null) && (theLoginName.Length > 0) && (wFProcessModel != null))
                                            {
                                                _logger.LogInformation("Login name is non-null.");

                                                // With behavior 1 the lane was just cleared, so this
                                                // query normally finds nothing and every complete
                                                // row is written.
                                                IEnumerable<WFPerformerModel> theExistingPerformers = _performerService.QueryByPerformerNameAndKey(theSwimLane, theLoginName, wFProcessModel.ID);

                                                // A null result and an empty result both count as
                                                // not yet in the lane.
                                                if ((theExistingPerformers == null) || (theExistingPerformers.Count() == 0))
                                                {
                                                    _logger.LogInformation("User is not in the swimlane.");

                                                    shouldWrite = true;
                                                }
                                            }

                                            _logger.LogInformation("Checked if the user is already in the swimlane.");

                                            // A row already in the lane is skipped without any
                                            // user lookup.
                                            if (shouldWrite)
                                            {
                                                _logger.LogInformation("Should write is true.");

                                                // A performer is created only when login, email and
                                                // full name are all non-empty for the row.
                                                if ((theLoginName != null) && (theLoginName.Length > 0) &&
                                                    (theEmail != null) && (theEmail.Length > 0) &&
                                                    (theFullName != null) && (theFullName.Length > 0))
                                                {
                                                    // The debug block below logs the definition ID,
                                                    // wFProcDefModel.ID, under the label Process ID.
                                                    _logger.LogInformation("Storing a new workflow participant from the form in the swimlane.");

                                                    if (_logger.IsEnabled(LogLevel.Debug))
                                                    {
                                                        _logger.LogDebug("Process ID: {0}", wFProcDefModel.ID);
                                                        _logger.LogDebug("Swimlane: {0}", theSwimLane);
                                                        _logger.LogDebug("Login Name: {0}", theLoginName);
                                                        _logger.LogDebug("Email: {0}", theEmail);
                                                        _logger.LogDebug("Full Name: {0}", theFullName);
                                                    }
                                                    // The row is matched against users already resolved
                                                    // (ignoring case) before any service call. The order
                                                    // is login, then email, then display name,
                                                    // alternating the cache and the user service at each
                                                    // step.
                                                    UserModel userFound = alreadyFoundUsers.FirstOrDefault(u => u.UserName.ToLower() == theLoginName.ToLower());

                                                    // The service is called only on a cache miss. Each
                                                    // later step likewise checks the cache before it
                                                    // calls the service.
                                                    if(userFound == null)
                                                    {
                                                        // A login found by name still has to pass the
                                                        // team-space check below.
                                                        userFound = (await _userService.GetByName(theLoginName)).Result;
                                                        if (userFound != null && !await _userService.IsValidTeamspaceUser(userFound.UserId, teamspaceSsid))
                                                        {
                                                            userFound = null;
                                                        }
                                                        // The email steps run only when the login gave no
                                                        // valid user.
                                                        if (userFound == null)
                                                        {
                                                            // The email comparison with the cache ignores case.
                                                            userFound = alreadyFoundUsers.FirstOrDefault(u => u.Email.ToLower() == theEmail.ToLower());
                                                            if (userFound == null)
                                                            {
                                                                // The email lookup does its own team-space check
                                                                // before it returns a user.
                                                                userFound = await GetUserByEmail(theEmail, teamspaceSsid);
                                                                if (userFound == null)
                                                                {
                                                                    // The display-name comparison with the cache also
                                                                    // ignores case.
                                                                    userFound = alreadyFoundUsers.FirstOrDefault(u => u.DisplayName.ToLower() == theFullName.ToLower());

                                                                    if (userFound == null)
                                                                    {
                                                                        // The display-name lookup is the final fallback for
                                                                        // the row.
                                                                        userFound = await GetUserByDisplayName(theFullName, teamspaceSsid);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // A row that resolves to no user writes nothing and
                                                    // logs nothing more.
                                                    if (userFound != null)
                                                    {
                                                        // Guid.Empty stays as the process id for performers
                                                        // built with no process. These are the only
                                                        // performers returned to the caller.
                                                        Guid processId = Guid.Empty;

                                                        if (wFProcessModel != null)
                                                        {
                                                            // With a process, the new performer is tied to it.
                                                            processId = wFProcessModel.ID;
                                                        }

                                                        // The performer keeps the full name as entered on
                                                        // the form, while the login, id and email come from
                                                        // the resolved user.
                                                        WFPerformerModel thePerformer = new WFPerformerModel(processId, theSwimLane, userFound.UserName, userFound.UserId, userFound.Email, theFullName, userFound.UserName);

                                                        // With no running process, nothing is persisted. The
                                                        // performers are collected and returned to the
                                                        // caller instead.
                                                        if (wFProcessModel != null)
                                                        {
                                                            // With a process, the performer is stored straight
                                                            // away and is not added to the returned list.
                                                            _performerService.Store(thePerformer);
                                                        }
                                                        else
                                                        {

                                                            // These performers carry Guid.Empty as their process
                                                            // id.
                                                            returnPerformers.Add(thePerformer);
                                                        }

                                                        // Adding the user here lets later rows and later
                                                        // controls in this call reuse the match without
                                                        // another lookup.
                                                        alreadyFoundUsers.Add(userFound);
                                                    }
                                                }


                                            }

                                            _logger.LogInformation("Iterated through the items.");
                                        }
                                    }

                                    // Display type 2 reassigns the current task and 3 adds a team
                                    // member to it. Both act only when the lane is the current
                                    // activity's performer and the row's login differs from the
                                    // current actor, ignoring case.
                                    if (theDisplayType != 0)
                                    {
                                        // Display-type changes run after the performer writes for
                                        // this lane. They need all three lists non-empty, which
                                        // the enclosing check already ensures.
                                        _logger.LogInformation("Display Type is not Nothing.");

                                        // The loop walks the same rows as the write loop, and the
                                        // values may have been resolved and rewritten above.
                                        for (int idx = 0; idx < theCount; idx++)
                                        {
                                            _logger.LogInformation("About to iterate through the items for assignment changes.");

                                            // These values are the row's current values, possibly
                                            // replaced by the stored user's values.
                                            theLoginName = theLoginNames[idx];
                                            theEmail = theEmails[idx];
                                            theFullName = theFullNames[idx];

                                            if (_logger.IsEnabled(LogLevel.Debug))
                                            {
                                                _logger.LogDebug("Login Name: {0}", theLoginName);
                                                _logger.LogDebug("Email: {0}", theEmail);
                                                _logger.LogDebug("Full Name: {0}", theFullName);
                                            }
                                            // Rows with any empty field cause no reassignment or
                                            // team addition.
                                            if ((theLoginName != null) && (theLoginName.Length > 0) &&
                                                (theEmail != null) && (theEmail.Length > 0) &&
                                                (theFullName != null) && (theFullName.Length > 0))
                                            {
                                                // The lane must be named exactly as the activity's
                                                // Performer; this comparison is case-sensitive.
                                                if ((currentAssignment != null) &&
                                                    (currentActivity != null) &&
                                                    (theSwimLane == currentActivity.Performer))
                                                {
                                                    // Reassigning to, or adding, the current actor is
                                                    // skipped.
                                                    if (theLoginName.ToLower() != currentAssignment.Actor.ToLower())
                                                    {
                                                        // Reassignment looks the user up by login only; the
                                                        // email and full name are not tried.
                                                        if (theDisplayType == 2)
                                                        {
                                                            _logger.LogInformation("Formulating a return for a reassignment.");

                                                            // The user is fetched by name again here instead of
                                                            // being taken from the cache.
                                                            UserModel userFound = (await _userService.GetByName(theLoginName)).Result;
                                                            if (userFound != null && !await _userService.IsValidTeamspaceUser(userFound.UserId, teamspaceSsid))
                                                            {
                                                                userFound = null;
                                                            }

                                                            if (userFound == null)
                                                            {
                                                                // Both breaks end the row loop, so at most one
                                                                // reassignment is attempted per lane. Later rows are
                                                                // ignored even when the first user cannot be
                                                                // resolved.
                                                                break;
                                                            }

                                                            // ReAssignment takes the assignment id, the new
                                                            // user's id and an empty string. The assignment's ID
                                                            // must have a value, because .Value throws on an
                                                            // empty nullable.
                                                            await _taskService.ReAssignment(currentAssignment.ID.Value, userFound.UserId, string.Empty);

                                                            // Returning right after a successful reassignment
                                                            // leaves later rows of this lane untouched.
                                                            break;
                                                        }

                                                        // Display type 3 has no break, so every qualifying
                                                        // row adds its own team member.
                                                        if (theDisplayType == 3)
                                                        {
                                                            _logger.LogInformation("Formulating a return for an add to team.");

                                                            // As with reassignment, the user is found only by
                                                            // login.
                                                            ServiceResponse<UserModel> existingUser = await _userService.GetByName(theLoginName);
                                                            if (existingUser.Result != null && !await _userService.IsValidTeamspaceUser(existingUser.Result.UserId, teamspaceSsid))
                                                            {
                                                                // A user outside the team space is cleared on the
                                                                // response object, so the check below skips the row.
                                                                existingUser.Result = null;
                                                            }

                                                            if (existingUser.Result != null)
                                                            {
                                                                // wFProcessModel.ID is read without a null check, so
                                                                // display type 3 needs a running process. The full
                                                                // name here is the stored display name, not the form
                                                                // value used on the write path.
                                                                WFPerformerModel theActor = new WFPerformerModel(wFProcessModel.ID, theSwimLane, existingUser.Result.UserName,
                                                                    existingUser.Result.UserId, existingUser.Result.Email, existingUser.Result.DisplayName, existingUser.Result.UserName);

                                                                // The performer record's ID is set to the user's id
                                                                // before storing.
                                                                theActor.ID = existingUser.Result.UserId;

                                                                // The performer is stored whether or not it is
                                                                // already in the lane; there is no
                                                                // existing-performer check on this path.
                                                                _performerService.Store(theActor);

                                                                // A new assignment is opened on the current activity
                                                                // for the added user, after the performer record is
                                                                // stored.
                                                                await _processService.InsertAssignment(_wfContextHelper.GetOpenContext(_finxContext), wFProcessModel, currentActivity.InternalTag, existingUser.Result);
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            _logger.LogInformation("Iterated through the items for assignment changes.");
                                        }
                                    }

                                    // This clears only the local reference; the next lane looks up
                                    // its own definition.
                                    thePerformerDef = null;
                                }
                            }
                        }

                        // This clears only the local reference left over from the fallback
                        // selections.
                        theFormNodeList = null;
                    }
                }
                else
                {
                    // The warning shows the raw SwimLane value, which is null when the key is
                    // missing.
                    _logger.LogWarning("UseAt was false, indicating a system control is used, so no action was taken in assigning the swimlane '{0}'.", (string)theWorkflowParticipantControl["SwimLane"]);
                }

            }

            // The list holds only performers built when no process was supplied. Performers for a
            // running process are stored directly and are not returned.
            return returnPerformers;
        }
    

        /// <summary>
        /// Builds one description per control, in form order. Controls that name no swimlane return
        /// null and are left out, so the result can be shorter than the control list.
        /// </summary>
        public async Task<List<WorkflowParticipantInfo>> GetParticipantControlInfo(FormZombie fz, WFProcDefModel wFProcDefModel , WFProcessModel currentProcess, Guid dataItemId, UserModel currentUser, WFActivityDefModel currentActivity
            , WFAssignmentModel currentAssignment, string formXml)
        {
            // An empty control list gives an empty list, not null.
            List<WorkflowParticipantInfo> participantControls = new List<WorkflowParticipantInfo>();
            foreach (Hashtable wpcHashtable in fz.WorkflowParticipantControls)
            {
                // respectDefer is true here, so controls marked DeferLoading are described without
                // resolving their users.
                WorkflowParticipantInfo controlInfo = await GetWorkflowParticipantInfoInternal(wpcHashtable, fz, wFProcDefModel, currentProcess, dataItemId, currentUser, currentActivity, currentAssignment, formXml, true);
                // Null comes back only for controls whose SwimLane is empty or missing.
                if (controlInfo != null)
                {
                    participantControls.Add(controlInfo);
                }
            }
            return participantControls;
        }

        /// <summary>
        /// Returns the first control whose binding matches, or null when none does.
        /// </summary>
        public async Task<WorkflowParticipantInfo> GetParticipantControlInfoFromBinding(string binding, FormZombie fz, WFProcDefModel wFProcDefModel, WFProcessModel currentProcess, Guid dataItemId, UserModel currentUser, WFActivityDefModel currentActivity
            , WFAssignmentModel currentAssignment, string formXml)
        {
            WorkflowParticipantInfo returnControl = null;
            foreach (Hashtable wpcHashtable in fz.WorkflowParticipantControls)
            {
                // Every control checked before the match must have an xd:binding value, because
                // Equals is called on it.
                string theBinding = (string)wpcHashtable["xd:binding"];
                // The binding is compared ignoring case, and the first matching control wins.
                // Deferred loading is ignored here because this call asks for one control's data
                // explicitly.
                if (theBinding.Equals(binding, StringComparison.InvariantCultureIgnoreCase))
                {
                    returnControl = await GetWorkflowParticipantInfoInternal(wpcHashtable, fz, wFProcDefModel, currentProcess, dataItemId, currentUser, currentActivity, currentAssignment, formXml, false);
                    break;
                }
            }
            return returnControl;
        }

        /// <summary>
        /// Builds the display description of one control. It returns null when the control names no
        /// swimlane.
        /// </summary>
        private async Task<WorkflowParticipantInfo> GetWorkflowParticipantInfoInternal(Hashtable wpcHashtable, FormZombie fz, WFProcDefModel wFProcDefModel, WFProcessModel currentProcess, Guid dataItemId, UserModel currentUser, WFActivityDefModel currentActivity    
            , WFAssignmentModel currentAssignment, string formXml, bool respectDefer)
        {
            // Only a non-empty lane name leads to a description; otherwise null is returned.
            string theSwimLane = (string)wpcHashtable["SwimLane"];
            WorkflowParticipantInfo returnControl = null;
            if (!string.IsNullOrEmpty(theSwimLane))
            {
                // This list stays empty unless the pool branch below reads a "Pool" entry.
                List<string> poolFields = new List<string>();
                
                // The raw UseAt string is kept and returned unchanged in the description.
                string useAtString = (string)wpcHashtable["UseAt"];

                // AllowNone is on unless the value is exactly "0", so a missing key counts as
                // allowed.
                bool theAllowNone = ((string)wpcHashtable["AllowNone"] != "0");
                // Both flags are on only for the exact string "-1"; any other value or a missing
                // key leaves them off.
                bool theDeferLoading = ((string)wpcHashtable["DeferLoading"] == "-1");
                bool theReassignSwimLane = ((string)wpcHashtable["ReassignSwimLane"] == "-1");
                string theBinding = (string)wpcHashtable["xd:binding"];
                string theDisplayTypeString = (string)wpcHashtable["DisplayType"];
                string theCommaSeparatedString = (string)wpcHashtable["CommaSeparated"];
                // These defaults turn a missing key into an empty string instead of null in the
                // returned description.
                string theEmail = string.Empty;
                string theLoginName = string.Empty;
                string theFullName = string.Empty;
                // The Hashtable indexer returns null for a missing key, so the ContainsKey guard
                // only swaps that null for the empty default.
                if (wpcHashtable.ContainsKey("Email"))
                {
                    theEmail = (string)wpcHashtable["Email"];
                }
                if (wpcHashtable.ContainsKey("FullName"))
                {
                    theFullName = (string)wpcHashtable["FullName"];
                }
                if (wpcHashtable.ContainsKey("LoginName"))
                {
                    theLoginName = (string)wpcHashtable["LoginName"];
                }

                // The IsNullOrEmpty guard matters because Convert.ToInt32 throws FormatException
                // on an empty string. Here both null and "" become 0.
                int theDisplayType = 0;
                if (!string.IsNullOrEmpty(theDisplayTypeString))
                {
                    theDisplayType = Convert.ToInt32(theDisplayTypeString);
                }

                string theSwimlaneBehaviorString = (string)wpcHashtable["SwimlaneBehavior"];
                // Missing or empty behavior values become 0, the same as in ProcessPerformers.
                int theSwimlaneBehavior = 0;
                if (!string.IsNullOrEmpty(theSwimlaneBehaviorString))
                {
                    theSwimlaneBehavior = Convert.ToInt32(theSwimlaneBehaviorString);
                }

                // CommaSeparated is reported as its number here, while ProcessPerformers only
                // tests it against the string "-1".
                int theCommaSeparated = 0;
                if (!string.IsNullOrEmpty(theCommaSeparatedString))
                {
                    theCommaSeparated = Convert.ToInt32(theCommaSeparatedString);
                }

                // The swimlane definition is found by name ignoring case, and the first match is
                // used.
                WFPerformerDefModel wFPerformerDefModel = wFProcDefModel.WFPerformerDef.FirstOrDefault(p => p.Name.Equals(theSwimLane, StringComparison.InvariantCultureIgnoreCase));

                _logger.LogInformation("Swimlane was non-null.  About to process.");
                _logger.LogDebug("Swimlane: {0}", theSwimLane);

                // FirstOrDefault gives null when no definition has the lane's name. Reading its
                // properties then throws NullReferenceException, so the lane must exist in the
                // process definition.
                string resolutionArguments = wFPerformerDefModel.RoleResolutionArguments;
                string resolutionType = wFPerformerDefModel.RoleResolution;
                if (string.IsNullOrEmpty(resolutionType))
                {
                    // A definition with no resolution type is treated as "SelectFromGroup".
                    resolutionType = "SelectFromGroup";
                }

                // IsSystemSwimlane compares the names exactly and case-sensitively, unlike the
                // case-insensitive lookup above.
                SwimlaneInfo currentSwimlaneInfo = new SwimlaneInfo()
                {
                    Description = wFPerformerDefModel.Description,
                    IsSystemSwimlane = (wFPerformerDefModel.Name.Equals("Originator") || wFPerformerDefModel.Name.Equals("ProcessOwner")),
                    Name = wFPerformerDefModel.Name,
                    ResolutionType = resolutionType,
                    SwimlaneId = wFPerformerDefModel.ID,
                    SwimlaneType = wFPerformerDefModel.Type
                };


                // This list stays empty when there is no process or the process has no performers
                // for the lane.
                List<WFPerformerModel> existingPerformers = new List<WFPerformerModel>();
                // Deferral applies only when respectDefer is true; otherwise users always load.
                bool loadUsers = true;
                if (respectDefer)
                {
                    loadUsers = !theDeferLoading;
                }
                // Users are resolved only when UseAt is not "-1" and loading is not deferred. Both
                // operands are plain bools, so the non-short-circuit & gives the same result as
                // &&.
                if (useAtString != "-1" & loadUsers)
                {
                    _logger.LogInformation("BRANCH: UseAt is true, so form values will be used.");
                    // One configuration context is shared by the configuration lookup and the
                    // resolution manager.
                    SVConfigurationContext svConfigurationContext = new SVConfigurationContext(_finxContext, _loggerFactory);
                    IConfiguration configuration = _configurationFactoryDefaultImpl.GetConfiguration(svConfigurationContext);
                    // The manager is picked by the lane's resolution type, with "SelectFromGroup"
                    // used when none is set, plus its resolution arguments.
                    IPerformerResolutionManager performerResolutionManager = _performerResolutionManagerFactory.GetPerformerResolutionManager(resolutionType, resolutionArguments, _loggerFactory, svConfigurationContext, _globalConfigurationFactory);
                    // Building the context reads currentUser.UserName and both context ids with
                    // .Value, so all three must be present on this path.
                    PerformerResolutionManagerGetMarkupContext prContext = new PerformerResolutionManagerGetMarkupContext(wFPerformerDefModel, wFProcDefModel, new Hashtable(), new Hashtable(), currentUser.UserName
                    , _finxContext.TeamspaceId.Value, _finxContext.TenantId.Value, string.Empty, string.Empty, Guid.Empty, dataItemId, wFProcDefModel.SolutionId, currentProcess, new Hashtable());

                    // A lane counts as incomplete when the running process has no stored
                    // performers for it. In that case candidates come from the resolution manager.
                    // Otherwise only display type 1 lists the stored performers.
                    bool isIncomplete = false;
                    // Without a process the stored performers are not queried, and candidates come
                    // from the resolution manager.
                    if (currentProcess != null)
                    {
                        // The query is by lane name and process id only.
                        IEnumerable<WFPerformerModel> thePerformers = _performerService.QueryByPerformerName(wFPerformerDefModel.Name, currentProcess.ID);
                        if (thePerformers == null)
                        {
                            isIncomplete = true;
                        }
                        else
                        {
                            existingPerformers = thePerformers.ToList();
                            if (existingPerformers.Count == 0)
                            {
                                isIncomplete = true;
                            }
                        }

                    }

                    // This is the only branch that sets Users and ResolverResultType.
                    if (isIncomplete || (currentProcess == null))
                    {
                        // The manager's result type and user list are copied onto the lane info as
                        // they are.
                        ParticipantResolverResult usersResult = await performerResolutionManager.GetUsers(prContext);
                        currentSwimlaneInfo.ResolverResultType = usersResult.ResultType;
                        currentSwimlaneInfo.Users = usersResult.Users;
                    }
                    else
                    {
                        // With stored performers and a display type other than 1, neither Users
                        // nor ExistingPerformers is set.
                        if (theDisplayType == 1)
                        {
                            // Only the id, display name and email are copied from each stored
                            // performer.
                            currentSwimlaneInfo.ExistingPerformers = existingPerformers.Select(p => new UserModel() { UserId = p.UserId, DisplayName = p.FullName, Email = p.Email }).ToList();                         
                        }
                    }

                    // Pool users are loaded only for reassign (2) or add-to-team (3) controls, and
                    // only while their lane is the current activity's performer.
                    if ((currentAssignment != null) && (currentActivity != null) && (currentActivity.Performer == wFPerformerDefModel.Name))
                    {
                        // Display types 0 and 1 never load pool users.
                        if (theDisplayType == 2 || theDisplayType == 3)
                        {
                            // The pool context carries a one-item lane list, the raw form XML and
                            // the lane's SelfIncluded setting.
                            PerformerResolutionManagerGetPoolContext poolContext = new PerformerResolutionManagerGetPoolContext(currentProcess, currentAssignment,
                                new List<WFPerformerDefModel>() { wFPerformerDefModel }, Guid.Empty, formXml, _finxContext.TeamspaceId.Value,
                                _finxContext.TenantId.Value, currentUser.UserName, wFPerformerDefModel.SelfIncluded, wFPerformerDefModel, currentActivity);

                            // GetPool is called without await, and its result is assigned as it
                            // is.
                            currentSwimlaneInfo.PoolUsers = performerResolutionManager.GetPool(poolContext);

                            if (wpcHashtable.ContainsKey("Pool"))
                            {
                                // The "Pool" entry must hold a string[]; any other type fails the
                                // cast.
                                poolFields.AddRange((string[])wpcHashtable["Pool"]);
                            }
                        }
                    }
                }

                // When users are not loaded, the description still carries the raw settings and
                // the definition fields of SwimlaneInfo.
                returnControl = new WorkflowParticipantInfo() { AllowNone = theAllowNone, DeferLoading = theDeferLoading, ReassignSwimlane = theReassignSwimLane, Swimlane = currentSwimlaneInfo
                    , SwimlaneBehavior = theSwimlaneBehavior, DisplayType = theDisplayType,CommaSeparated = theCommaSeparated, UseAt = useAtString, Email = theEmail, 
                    FullName = theFullName, LoginName = theLoginName, Binding = theBinding, PoolFields = poolFields };
            }

            // Null here means the control named no swimlane.
            return returnControl;
        }

        /// <summary>
        /// Scans every user for an email match ignoring case, then rejects the match unless it
        /// belongs to the given team space. The result is a new model carrying six copied fields.
        /// </summary>
        private async Task<UserModel> GetUserByEmail(string email, Guid teamSpaceSsid)
        {
            // Stays null when no user matches or the match is outside the team space.
            UserModel returnUser = null;
            // Each call scans the full user list in memory. The first email that matches ignoring
            // case is taken, even when a later user with the same email is in the team space.
            var userFound = _userService.GetUsers().Result.FirstOrDefault(u => u.Email.ToLower() == email.ToLower());
            // Membership is checked only for the first match.
            if (userFound != null && !await _userService.IsValidTeamspaceUser(userFound.UserId, teamSpaceSsid))
            {
                userFound = null;
            }
            // Only these six fields are copied; every other UserModel property keeps its default.
            if (userFound != null)
                returnUser = new UserModel() { FirstName = userFound.FirstName, LastName = userFound.LastName, Email = userFound.Email, DisplayName = userFound.DisplayName, UserId = userFound.UserId, UserName = userFound.UserName };                      

            // Returning a new model means later changes to it do not touch the object from the
            // user list.
            return returnUser;
        }

        /// <summary>
        /// Works like the email lookup, but matches the display name ignoring case. When several
        /// users share a display name, the first one returned wins.
        /// </summary>
        private async Task<UserModel> GetUserByDisplayName(string displayName, Guid teamSpaceSsid)
        {
            // Null is returned when there is no valid match.
            UserModel returnUser = null;
            // The first display name equal ignoring case wins; for example, "Ann Lee" matches "ann
            // lee".
            var userFound = _userService.GetUsers().Result.FirstOrDefault(u => u.DisplayName.ToLower() == displayName.ToLower());

            // As with the email lookup, only the first match is checked against the team space.
            if (userFound != null && ! await _userService.IsValidTeamspaceUser(userFound.UserId, teamSpaceSsid))
            {
                userFound = null;
            }
            // The same six fields are copied as in the email lookup.
            if (userFound != null)
                returnUser = new UserModel() { FirstName = userFound.FirstName, LastName = userFound.LastName, Email = userFound.Email, DisplayName = userFound.DisplayName, UserId = userFound.UserId, UserName = userFound.UserName };

            // Callers treat null as no match and go on to their next fallback.
            return returnUser;
        }

    }
}
