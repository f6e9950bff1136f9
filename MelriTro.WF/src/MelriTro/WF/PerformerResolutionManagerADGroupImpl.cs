/*
 * Resolves workflow performers from the user members of a directory group, which it reaches
 * through System.DirectoryServices.AccountManagement. The constructor parses a keyed argument
 * string. It swaps the domain, username and password for global-configuration values when a lookup
 * yields one, and it rejects a missing domain or group name. Each lookup of users, pool, markup
 * (when displayed) or performers runs one directory query through FindGroupMembers. It turns each
 * member into a domain-qualified login through GetLoginName and resolves those logins to user
 * models through the base class. When the group yields nobody, GetUsers falls back to the site
 * group users, and GetMarkup and Process can hand the work to a select-from-role manager built
 * from the same raw arguments.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MelriTro.Workflow.Shared.Models.Forms;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using Microsoft.Extensions.Logging;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.IServices;

using System.Linq;
using MelriTro.Workflow.Shared.Models;

namespace MelriTro.WF
{
    /// <summary>
    /// Resolves workflow performers from the members of an Active Directory group.
    /// </summary>
    public class PerformerResolutionManagerADGroupImpl :
        PerformerResolutionManagerListCommon,
        IPerformerResolutionManager
    {
        private readonly IUserService userService = null;
        private readonly IGroupService groupService = null;
        private readonly ILogger<PerformerResolutionManagerADGroupImpl> logger = null;
        private readonly ILoggerFactory loggerFactory = null;
        private readonly IPerformerService performerService = null;
        /// <summary>
        /// Holds the domain argument, or the configuration value it names. It names the directory
        /// context and prefixes every login that GetLoginName and CheckCurrentUser build.
        /// </summary>
        private string domain;
        private string groupName;
        /// <summary>
        /// Kept as text and read through SVUtility.IsAffirmative when members are fetched. The
        /// constructor sets it to "no" when it is absent or empty.
        /// </summary>
        private string recursive;
        /// <summary>
        /// Username and password are used for the directory bind only when both are non-empty. Each
        /// may arrive as a configuration key and be replaced by the looked-up value.
        /// </summary>
        private string username;
        private string password;
        /// <summary>
        /// Both flags default to true. display changes only when a display argument is given, and
        /// allowSelect turns off only when allowselect is false, off or no.
        /// </summary>
        private bool display = true;
        private bool allowSelect = true;
        private IPerformerResolutionManagerFactory performerResolutionManagerFactory;
        /// <summary>
        /// The raw argument string is kept so the select-from-role manager can be built from
        /// exactly the same arguments.
        /// </summary>
        private string arguments;
        private readonly GlobalConfigurationFactory globalConfigurationFactory = null;
        private readonly ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl = null;
        private readonly FinxContext finxContext = null;
        /// <summary>
        /// Creates the manager from the given arguments.
        /// </summary>
        /// <param name="theArguments">the arguments</param>
        public PerformerResolutionManagerADGroupImpl(
            string theArguments,
            IPerformerService performerService,
            IUserService userService,
            IGroupService groupService,
            ILoggerFactory loggerFactory,
            FinxContext finxContext,
            ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl,
            GlobalConfigurationFactory globalConfigurationFactory)
            : base(performerService, groupService, userService, configurationFactoryDefaultImpl, loggerFactory)
        {
            this.userService = userService;
            this.groupService = groupService;
            this.logger = new Logger<PerformerResolutionManagerADGroupImpl>(loggerFactory);
            this.loggerFactory = loggerFactory;
            this.performerService = performerService;
            this.globalConfigurationFactory = globalConfigurationFactory;
            this.finxContext = finxContext;
            arguments = theArguments;
            this.configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Arguments: {0}", theArguments);
            }

            // Keys are read in lower case. A key missing from the parsed table leaves its field
            // null, and the checks below treat null the same as empty.
            Hashtable hash = Utils.ParseArguments(theArguments);
            groupName = (string)hash["groupname"];
            recursive = (string)hash["recursive"];
            domain = (string)hash["domain"];
            username = (string)hash["username"];
            password = (string)hash["password"];
            // Needs a tenant id on the context. Reading Value of an empty nullable Guid throws
            // InvalidOperationException before any argument is validated.
            var gConfig = globalConfigurationFactory.GetGlobalConfiguration(finxContext.TenantId.Value);
            string secureStoreString = null;

            if (username != null && username.Length > 0)
            {
                logger.LogInformation("Username is non-null.");
                logger.LogInformation("About to attempt to get the username from the config.");
                // The argument value is used as a key into the global configuration. It is
                // replaced only when the lookup returns a non-empty string, so a literal username
                // passes through unchanged when the lookup gives nothing.
                secureStoreString = gConfig.GetPValue(username);

                if (secureStoreString != null && secureStoreString.Length > 0)
                {
                    logger.LogInformation("Got the username from the config.");
                    username = secureStoreString;

                    if (logger.IsEnabled(LogLevel.Debug))
                    {
                        logger.LogDebug("Username from config: {0}", username);
                    }
                }
            }

            if (password != null && password.Length > 0)
            {
                logger.LogInformation("Password is non-null.");
                logger.LogInformation("About to attempt to get the password from the config.");
                // Reuses secureStoreString, so each lookup overwrites the previous result before
                // it is tested.
                secureStoreString = gConfig.GetPValue(password);

                if (secureStoreString != null && secureStoreString.Length > 0)
                {
                    logger.LogInformation("Got the password from the config.");
                    password = secureStoreString;
                }
            }

            if (domain != null && domain.Length > 0)
            {
                logger.LogInformation("Domain is non-null.");
                logger.LogInformation("About to attempt to get the domain from the config.");
                // The domain is resolved before it is validated. An argument naming a key whose
                // configured value is empty still passes the check below, because the key text
                // itself is non-empty.
                secureStoreString = gConfig.GetPValue(domain);

                if (secureStoreString != null && secureStoreString.Length > 0)
                {
                    logger.LogInformation("Got the domain from the config.");
                    domain = secureStoreString;

                    if (logger.IsEnabled(LogLevel.Debug))
                    {
                        logger.LogDebug("Domain from config: {0}", domain);
                    }
                }
            }

            if (hash["display"] != null)
            {
                display = SVUtility.IsAffirmative((string)hash["display"]);
            }

            // Ensures recursive is never null when FindGroupMembers passes it to
            // SVUtility.IsAffirmative.
            if (recursive == null || recursive.Length == 0)
            {
                logger.LogInformation("recursive was null.  Setting to the default value of 'no'.");
                recursive = "no";
            }

            // Domain and group name are the only mandatory arguments, and both checks run after
            // the configuration lookups.
            if (domain == null || domain.Length == 0)
            {
                throw new Exception("Finix.Impl.PerformerResolutionManagerADGroupImpl.DomainError");
            }

            if (groupName == null || groupName.Length == 0)
            {
                throw new Exception("The required parameter 'groupname' is missing");
            }

            // The comparison is case-insensitive. Any value other than false, off or no leaves
            // allowSelect true.
            string allowSelectStr =
                SVUtility.SafeToString(
                    (string)hash["allowselect"]).ToLower();

            if ((allowSelectStr == "false") || (allowSelectStr == "off") || allowSelectStr == "no")
            {
                allowSelect = false;
            }

            logger.LogDebug("Existing PerformerResolutionManagerADGroupImpl");
        }


        /// <summary>
        /// Gets the participants, falling back to the site group users when the group yields none.
        /// </summary>
        /// <param name="theContext">the markup context</param>
        /// <returns>user list</returns>
        public async override Task<ParticipantResolverResult> GetUsers(PerformerResolutionManagerGetMarkupContext theContext)
        {
            // Example: a group with two resolvable members returns those users tagged
            // PersonFromGroup. For an empty group, GetUserList returns null, and the site group
            // users come back tagged GroupDefaultParticipant.
            var relatedResultType = ParticipantResolverResultType.PersonFromGroup;
            var userList = GetUserList(theContext);
            if (userList == null || userList.Count == 0)
            {
                relatedResultType = ParticipantResolverResultType.GroupDefaultParticipant;
                // GetSiteGroupUsers is awaited only on the fallback path, so a group with members
                // costs no extra lookup.
                userList = (await GetSiteGroupUsers(theContext)).Users;
            }
            return new ParticipantResolverResult { Users = userList, ResultType = relatedResultType };
        }

        /// <summary>
        /// Gets the users that are members of the group.
        /// </summary>
        /// <param name="theContext">the markup context</param>
        /// <returns>user list</returns>
        public override List<UserModel> GetUserList(PerformerResolutionManagerGetMarkupContext theContext)
        {
            Hashtable options = theContext.Options;
            string userName;
            // IncludeSelf defaults to true when the option is missing. When it is false,
            // FindGroupMembers filters out the current user.
            string includeSelfStr = options["IncludeSelf"] != null ? options["IncludeSelf"].ToString() : "true";
            bool includeSelf = SVUtility.IsAffirmative(includeSelfStr);
            bool claimsAuth = this.CheckClaimsAuth(this.finxContext.TeamspaceId.Value, this.finxContext.TenantId.Value);

            logger.LogDebug("Entering GetPool Implementation");
            List<String> loginList = new List<String>();

            // Throws when the group cannot be found, so callers see the directory error rather
            // than an empty list.
            List<UserPrincipal> users = FindGroupMembers(includeSelf, theContext.CurrentUserName, claimsAuth);
            List<UserModel> theUser = null;

            if (users.Count > 0)
            {
                foreach (UserPrincipal user in users)
                {
                    // Each member becomes a domain-qualified login so the base GetUsers can
                    // resolve it for the tenant.
                    userName = GetLoginName(claimsAuth, user.SamAccountName);
                    loginList.Add(userName);
                }

                // The base GetUsers is called once for the whole login list, not once per member.
                theUser = GetUsers(loginList, this.finxContext.TenantId.Value);

                if (theUser == null)
                {
                    logger.LogDebug("The theUser returned null");
                }
            }

            logger.LogDebug("Existing");
            // Stays null when the group has no eligible members, which GetUsers treats as the cue
            // for its fallback.
            return theUser;
        }

        /// <summary>
        /// Builds the markup for the performer.
        /// </summary>
        /// <param name="theContext">the markup context</param>
        /// <returns>markup</returns>
        public override string GetMarkup(PerformerResolutionManagerGetMarkupContext theContext)
        {
            Hashtable options = theContext.Options;

            string includeSelfStr = options["IncludeSelf"] != null ? options["IncludeSelf"].ToString() : "true";
            bool includeSelf = SVUtility.IsAffirmative(includeSelfStr);

            string results;

            var claimsAuth = this.CheckClaimsAuth(
                this.finxContext.TeamspaceId.Value,
                this.finxContext.TenantId.Value
                );

            // With display off, no directory query is made and the performer gets no markup.
            if (display)
            {
                List<UserPrincipal> users = FindGroupMembers(includeSelf, theContext.CurrentUserName, claimsAuth);

                if (users.Count > 0)
                {
                    // Members exist, so the list markup from the base class is used.
                    results = base.GetMarkup(theContext);
                }
                else if (allowSelect)
                {
                    // With no members and selection allowed, a select-from-role manager built from
                    // the same raw arguments renders the markup instead.
                    PerformerResolutionManagerSelectFromRoleImpl performerResolutionManagerSelectFromRole = new PerformerResolutionManagerSelectFromRoleImpl(
                        arguments,
                        performerService,
                        userService,
                        groupService,
                        loggerFactory,
                        configurationFactoryDefaultImpl);
                    results = performerResolutionManagerSelectFromRole.GetMarkup(theContext);
                }
                else
                {
                    // With neither members nor selection, emits a script fragment that appends a
                    // table row. The row holds the performer name in a right-aligned 20% cell and
                    // an empty 80% cell.
                    StringWriter sw = new StringWriter();
                    WFPerformerDefModel def = theContext.PerformerDefModel;
                    sw.WriteLine("\r\n" +
                    "                    html += \"<tr>\";\r\n" +
                    "                    html += \"<td style=\\\"width: 20%\\\" align=\\\"right\\\" class=\\\"sv-swimlane-name\\\">\";");
                    // The name goes through EncodeHtmlForScript before it is placed inside the
                    // double-quoted script string.
                    sw.WriteLine(@"html += """ + EncodeHtmlForScript(def.Name) + @""";");
                    sw.WriteLine("\r\n" +
                    "                    html += \"</td>\";\r\n" +
                    "                    html += \"<td style=\\\"width: 80%\\\">&nbsp;</td></tr>\";");

                    sw.Close();

                    results = sw.ToString();
                }
            }
            else
            {
                results = "";
            }


            return results;
        }
        /// <summary>
        /// Uses the same member-to-user resolution as GetUserList, but IncludeSelf comes from the
        /// pool context flag instead of the options table. Returns null when the group has no
        /// eligible members.
        /// </summary>
        public override List<UserModel> GetPool(PerformerResolutionManagerGetPoolContext thePoolContext)
        {
            logger.LogDebug("Entering GetPool Implementation");
            string userName;
            List<String> loginList = new List<String>();
            bool includeSelf = thePoolContext.IncludeSelf;

            bool claimsAuth = this.CheckClaimsAuth(
                this.finxContext.TeamspaceId.Value,
                this.finxContext.TenantId.Value);


            List<UserPrincipal> users = FindGroupMembers(includeSelf, thePoolContext.CurrentUserName, claimsAuth);
            List<UserModel> theUser = null;

            if (users.Count > 0)
            {
                foreach (UserPrincipal user in users)
                {
                    userName = GetLoginName(claimsAuth, user.SamAccountName);
                    loginList.Add(userName);
                }

                theUser = GetUsers(loginList, this.finxContext.TenantId.Value);

                if (theUser == null)
                {
                    logger.LogDebug("The theUser returned null");
                }
            }

            logger.LogDebug("Existing");
            return theUser;
        }



        /// <summary>
        /// Assigns the performers for the process.
        /// </summary>
        /// <param name="theContext">process context</param>
        public override bool Process(PerformerResolutionManagerProcessContext theContext)
        {
            // GetPerformersInternal runs first in every case, so the directory is queried even
            // when the work is later handed to base.Process or to the select-from-role manager.
            bool retVal = false;
            List<WFPerformerModel> performers = GetPerformersInternal(theContext);

            // Branch order matters. An empty result with allowSelect delegates before display is
            // checked, so display only decides when members were found or selection is disallowed.
            if ((performers.Count == 0) && allowSelect)
            {
                logger.LogInformation("GetPerson returned an empty list, so delegating to the select from role implementation.");
                PerformerResolutionManagerSelectFromRoleImpl selectFromRoleImpl =
                    new PerformerResolutionManagerSelectFromRoleImpl(arguments,
                    performerService,
                    userService,
                    groupService,
                    loggerFactory,
                    configurationFactoryDefaultImpl);
                retVal = selectFromRoleImpl.Process(theContext);
            }
            else if (display)
            {
                logger.LogInformation("BRANCH: 'display' is TRUE. Processing assignments the standard way.");
                retVal = base.Process(theContext);
            }
            else if (performers.Count > 0)
            {
                logger.LogInformation("BRANCH: 'display' is FALSE. Processing assignments based on performer type.");
                foreach (WFPerformerModel performer in performers)
                {
                    // Both the original and the current process ids are set to the running process
                    // before each performer is stored.
                    performer.OriginalProcId = theContext.Process.ID;
                    performer.ProcId = theContext.Process.ID;

                    performerService.Store(performer);
                }
            }
            else
            {
                retVal = false;
            }

            logger.LogDebug("Exiting PerformerResolutionManagerADGroupImpl: Process() ");
            return retVal;
        }

        /// <summary>
        /// Builds the performer models for the group members.
        /// </summary>
        public List<WFPerformerModel> GetPerformersInternal(PerformerResolutionManagerProcessContext theContext)
        {
            List<WFPerformerModel> performers = new List<WFPerformerModel>();

            Hashtable options = theContext.Options;

            var claimsAuth = this.CheckClaimsAuth(
                this.finxContext.TeamspaceId.Value,
                this.finxContext.TenantId.Value
                );

            string includeSelfStr = options["IncludeSelf"] != null ? options["IncludeSelf"].ToString() : "true";
            bool includeSelf = SVUtility.IsAffirmative(includeSelfStr);

            List<UserPrincipal> users = FindGroupMembers(includeSelf, theContext.CurrentUserName, claimsAuth);

            if (users.Count > 0)
            {
                logger.LogInformation("BRANCH: 'display' is FALSE. Processing assignments based on performer type.");

                WFProcessModel def = theContext.Process;
                // Without a process on the context, the performers keep Guid.Empty as their
                // process id.
                Guid procId = Guid.Empty;

                if (def != null)
                {
                    procId = def.ID;
                }

                WFPerformerDefModel performer = theContext.PerformerDefModel;

                if (logger.IsEnabled(LogLevel.Debug))
                {
                    logger.LogDebug("Performer Name: {0}", performer.Name);
                    logger.LogDebug("Performer Role: {0}", performer.RoleID);
                }

                String performerName = performer.Name;

                List<string> loginList = new List<string>();

                // Only TeamFromRole and PersonFromRole build performers. Any other performer type
                // leaves the list empty, which Process treats as no members.
                if (performer.Type == WFPerformerType.TeamFromRole)
                {
                    logger.LogInformation("TeamFromRole - assigning to all group members");

                    foreach (UserPrincipal user in users)
                    {
                        string userName = GetLoginName(claimsAuth, user.SamAccountName);

                        if (logger.IsEnabled(LogLevel.Debug))
                        {
                            logger.LogDebug("Login Name: {0}", userName);
                        }

                        logger.LogInformation("About to store the actor.");
                        loginList.Add(userName);
                    }

                    // Logins are resolved in one batch. Each returned user model becomes a
                    // performer named after the performer definition, with a fresh id.
                    var listOfUsers = this.GetUsers(loginList, finxContext.TenantId.Value);
                    if (listOfUsers.Any())
                    {
                        foreach (UserModel userModel in listOfUsers)
                        {
                            WFPerformerModel target = new MelriTro.Workflow.Shared.WFPerformerModel(procId, performerName, userModel.UserName, userModel.UserId, userModel.Email, userModel.DisplayName, userModel.UserName);
                            target.ID = Guid.NewGuid();
                            performers.Add(target);
                            logger.LogInformation("Stored the actor.");
                        }
                    }
                }
                else if (performer.Type == WFPerformerType.PersonFromRole)
                {
                    logger.LogInformation("PersonFromRole - assigning to first group member");

                    foreach (UserPrincipal user in users)
                    {
                        string userName = GetLoginName(claimsAuth, user.SamAccountName);

                        if (logger.IsEnabled(LogLevel.Debug))
                        {
                            logger.LogDebug("Login Name: {0}", userName);
                        }

                        loginList.Add(userName);
                    }

                    // Every user the batch resolves is turned into a performer, as in the
                    // TeamFromRole branch.
                    var listOfUsers = this.GetUsers(loginList, finxContext.TenantId.Value);

                    if (listOfUsers.Any())
                    {
                        foreach (UserModel userModel in listOfUsers)
                        {
                            WFPerformerModel target = new MelriTro.Workflow.Shared.WFPerformerModel(procId, performerName, userModel.UserName, userModel.UserId, userModel.Email, userModel.DisplayName, userModel.UserName);
                            target.ID = Guid.NewGuid();
                            performers.Add(target);
                            logger.LogInformation("Stored the actor.");
                        }
                    }
                }
            }

            logger.LogDebug("Exiting PerformerResolutionManagerADGroupImpl: Process() ");
            return performers;
        }
        private string GetLoginName(bool useClaimsAuth, string samAccountName)
        {

            string retVal = domain + "\\" + samAccountName;
            if (useClaimsAuth)
                return "i:0#.w|" + retVal;
            else
                return retVal;
        }

        private bool CheckClaimsAuth(Guid siteId, Guid webId)
        {
            bool retVal = false;

            try
            {

            }
            catch (Exception)
            {
                // ignore any errors - default to current behavior
            }

            return retVal;
        }

        /// <summary>
        /// findGroupMembers: look up AD group, find its members recursively
        /// </summary>
        /// <returns>the group members</returns>
        private List<UserPrincipal> FindGroupMembers(bool includeSelf, string currentUserName, bool claimsAuth)
        {
            logger.LogDebug("Exiting PerformerResolutionManagerADGroupImpl: findGroupMembers() ");

            try
            {
                List<UserPrincipal> users = new List<UserPrincipal>();
                PrincipalContext pc;

                // create context
                if ((username != null && username.Length > 0) &&
                     (password != null && password.Length > 0))
                {
                    // Explicit credentials are used only when both username and password are
                    // non-empty. Otherwise the context binds with the identity the process runs
                    // as.
                    pc = new PrincipalContext(ContextType.Domain, domain, username, password);
                }
                else
                {
                    pc = new PrincipalContext(ContextType.Domain, domain);
                }

                // find group
                GroupPrincipal qbeGroup = new GroupPrincipal(pc);
                // Query by example: the searcher matches groups whose Name equals groupName, and
                // FindOne returns the first match or null.
                qbeGroup.Name = groupName;

                PrincipalSearcher pS = new PrincipalSearcher(qbeGroup);
                GroupPrincipal group = pS.FindOne() as GroupPrincipal;

                if (group != null)
                {
                    // get group members: recursive/nonrecursive can be set in workflow WebPart
                    var pollUsers = group.GetMembers(SVUtility.IsAffirmative(recursive));


                    // Only UserPrincipal members are kept, so nested groups, computers and other
                    // principal types are skipped. When recursive is affirmative, GetMembers
                    // already expands nested groups into their users.
                    foreach (var tempUserNew in pollUsers)
                    {
                        if (tempUserNew is UserPrincipal)
                        {
                            // The current user is compared only when includeSelf is false. In that
                            // case currentUserName must be non-null, since CheckCurrentUser
                            // lower-cases it.
                            if (includeSelf || !CheckCurrentUser(tempUserNew as UserPrincipal, currentUserName, claimsAuth))
                            {
                                users.Add(tempUserNew as UserPrincipal);
                            }
                        }
                    }
                }
                else
                {
                    // A missing group is an error, not an empty result. The catch below logs it
                    // and rethrows.
                    throw new Exception("AD Group not found! " + groupName);
                }

                logger.LogDebug("Entering PerformerResolutionManagerADGroupImpl: findGroupMembers() ");
                return users;
            }
            catch (Exception ex)
            {
                // The process identity is logged because the directory bind uses it when no
                // credentials were configured.
                string userName = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
                logger.LogError("Caught exception  {0} in findGroupMembers: current user is: {1}", ex, userName);
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }


        /// <summary>
        /// Checks whether the given user is the current user
        /// </summary>
        /// <param name="up">the user to check</param>
        /// <param name="currentUserName"> the current user</param>
        private bool CheckCurrentUser(UserPrincipal up, string currentUserName, bool claimsAuth)
        {
            string adName = domain + "\\" + up.SamAccountName;
            string compareThis = currentUserName.ToLower();
            return compareThis.Equals((claimsAuth ? "i:0#.w|" + adName : adName).ToLower());
        }
    }
}
