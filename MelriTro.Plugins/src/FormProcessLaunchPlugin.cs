/*
 * Launches child form processes from a workflow step by queuing background jobs. OnWorkFlowEvent
 * parses the step's arguments into instance fields and then calls InsertListItems, which reads
 * them back through the plugin instance it is given. InsertListItems first gathers participants
 * from one source, checked in this order: rows of a repeating section in the form XML matched to
 * reference data by per-row queries, members of a named group, or users listed in a reference-data
 * column. It then queues one job per group-column value, per repeating-section row, per user, or a
 * single job for everyone. Each job carries the same base parameters plus its participants and
 * field mappings. Service calls are awaited by blocking, and most failures are logged and
 * rethrown, while a few per-field and per-user steps log and carry on.
 */
#region
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using MelriTro.FR.Constant;
using MelriTro.Plugins.PluginHelper;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Models.FR;
using MelriTro.SharedInfra.Scheduler;
using MelriTro.UG;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using Task = System.Threading.Tasks.Task;
#endregion

namespace MelriTro.Plugins
{
    /// <summary>
    /// Keeps the parsed step configuration in instance fields between the two stages:
    /// OnWorkFlowEvent writes them and InsertListItems reads them. Most fields are rewritten on
    /// each call. repeatingGroup, app, library, the resolve-swimlanes flag and the source and
    /// destination arrays change only when their arguments are present. Context values such as
    /// TenantId, processId and hostName, and the services used for lookups and queuing, are
    /// inherited members this class uses without declaring them.
    /// </summary>
    public class FormProcessLaunchPlugin : PluginCommon, IWFPluginAction
    {
        ILogger logger;
        /// <summary>
        /// Set from the "resolveswimlanes" argument and sent in every job under ResolveSwimlanes as
        /// the lower-cased text "true" or "false". It keeps its earlier value when the argument is
        /// absent.
        /// </summary>
        private bool bRunChildParticipantResolvers = false;

        /// <summary>
        /// The process name with the local date and time appended, sent as ProcessName.
        /// processDefinitionName keeps the bare argument value and goes out as
        /// ProcessDefinitionName.
        /// </summary>
        string processName;
        string processDefinitionName;
        /// <summary>
        /// Name of the main swimlane. Every job sends it as SwimLane, together with the
        /// ParticipantLoginName, ParticipantId, ParticipantName and ParticipantEmail values
        /// collected for it.
        /// </summary>
        string swimLane;
        /// <summary>
        /// From the "app" argument. It is sent as "app" in every job, and in the group path it is
        /// passed with siteGroup to the group-membership lookup.
        /// </summary>
        string app;
        /// <summary>
        /// From the "library" argument. InsertListItems copies it to capLibrary and sends it as
        /// "library".
        /// </summary>
        string library;
        /// <summary>
        /// Group name from the "appgroup" argument. A non-empty value selects the group-membership
        /// path unless a repeating group is configured, because that is checked first.
        /// </summary>
        string siteGroup;
        /// <summary>
        /// From the "form" argument and sent as FormName in every job.
        /// </summary>
        string formName;
        /// <summary>
        /// userSite, userLibrary and userSolution give the AppName, LibraryName and SolutionName of
        /// every reference-data request. The plain reference-data path needs userSite and
        /// userLibrary to be non-empty but does not check userSolution.
        /// </summary>
        string userSite;
        string userLibrary;
        string userSolution;
        /// <summary>
        /// Reference column whose values are resolved to users for the main swimlane. It is always
        /// first in the requested column list, and each returned row is read by this name.
        /// </summary>
        string userColumn;
        /// <summary>
        /// Filter text for the reference-data query. InsertListItems overwrites this field with its
        /// "&amp;quot;"-replaced form, so the replaced text stays on the instance until
        /// OnWorkFlowEvent sets the field again.
        /// </summary>
        string query;
        /// <summary>
        /// Sent as SourceReferenceId only when non-null. Otherwise no job includes that key.
        /// </summary>
        string originalReferenceId;

        /// <summary>
        /// Reference column used to bucket users. When it is non-empty it decides the launch phase:
        /// jobs are queued only per bucket, and the row, per-user and single-process branches are
        /// not reached.
        /// </summary>
        string groupColumn;
        /// <summary>
        /// XPath selecting the repeating-section rows of the form. When it is non-empty,
        /// participants come from the repeating-section path ahead of the group and reference
        /// paths. With no group column and no single process, the launch phase then queues one job
        /// per row that has primary users.
        /// </summary>
        string repeatingGroup;
        /// <summary>
        /// When true and no group column is set, one job carries every user in userInGroup as
        /// comma-joined participant lists.
        /// </summary>
        bool singleProcess;
        /// <summary>
        /// From "autosyncfields" and sent as the lower-cased text "true" or "false" under AutoSync.
        /// </summary>
        bool autoSync;
        /// <summary>
        /// Parallel arrays of form field mappings. Entry n of sourceFields is sent with entry n of
        /// destinationFields under the same "string"+n key. destinationFields holds null where a
        /// source had no matching destination argument.
        /// </summary>
        string[] sourceFields;
        string[] destinationFields;
        /// <summary>
        /// Additional swimlane names, parallel to userColumns: swimlane n takes its users from
        /// reference column n. OnWorkFlowEvent always adds to both lists together, so their counts
        /// are equal, and the per-row launch relies on this when it indexes userList[j] for each
        /// swimlane j.
        /// </summary>
        ArrayList swimLanes;
        /// <summary>
        /// Repeating-section XPaths: source n is read for each row and copied to destination n.
        /// Numbered keys are added in pairs, while the unnumbered keys are added one at a time in
        /// the argument switch.
        /// </summary>
        ArrayList repeatingSectionSourceFields;
        ArrayList repeatingsectionDestinationFields;
        /// <summary>
        /// Extra reference columns requested after userColumn. See swimLanes for the pairing.
        /// </summary>
        List<string> userColumns;

        /// <summary>
        /// Passes the logger factory and context to the base class and creates this class's logger.
        /// Parsing and launching happen only when OnWorkFlowEvent is called.
        /// </summary>
        public FormProcessLaunchPlugin(ILoggerFactory loggerFactory, FinxContext finxContext) : base(loggerFactory, finxContext)
        {
            filePropertiesService = filePropertiesService;
            logger = new Logger<SendEmailPlugin>(loggerFactory);
        }


        /// <summary>
        /// Runs in two phases on the plugin passed in. The first gathers participants into locals
        /// from one source: the repeating-section path when a repeating group is set, else the
        /// group path when a group name is set, else the reference-data path when user app, library
        /// and column are set. The second queues jobs from those locals, chosen by group column
        /// first, then by the singleProcess flag, then by whether a repeating group is set.
        /// Exceptions from either phase are logged and rethrown, so a failure stops later jobs
        /// while jobs already queued stay queued.
        /// </summary>
        void InsertListItems(object o)
        {
            // The argument must be a FormProcessLaunchPlugin, or the cast throws. The only caller
            // passes this, so plugin.x and the unqualified fields read elsewhere in this method,
            // such as query and userSite, come from the same instance.
            FormProcessLaunchPlugin plugin = (FormProcessLaunchPlugin)o;
            // Local copies of configuration fields, read once at entry. Later code uses these
            // copies in some places and reads plugin.x directly in others, which gives the same
            // values.
            string capProcessName = plugin.processName;
            string capSiteGroup = plugin.siteGroup;
            string capSwimLane = plugin.swimLane;
            string capApp = plugin.app;
            string capLibrary = plugin.library;
            string capGroupColumn = plugin.groupColumn;
            bool capSingleProcess = plugin.singleProcess;
            List<string> capUserColumns = plugin.userColumns;
            // Participants for the per-user and single-process launches. It stays null unless the
            // group path or the reference-data path fills it.
            List<UsersForRoleModel> userInGroup = null;
            // Its shape depends on the path. The reference-data path appends extra-column users to
            // this flat list, while the repeating-section path replaces it for each row with one
            // ArrayList per extra user column.
            IList userList = new ArrayList();
            // Maps each group-column value to an ArrayList of the UserModel objects that share it.
            // Only the reference-data path fills it.
            Hashtable groupHash = new Hashtable();
            // One ArrayList per repeating-section row, holding that row's source-field values,
            // indexed by row position.
            List<ArrayList> sourceSectionValues = new List<ArrayList>();
            String capRepeatingGroup = plugin.repeatingGroup;
            // Primary-column users for each repeating-section row, keyed by the integer row index
            // counted from 0.
            Hashtable userLists = new Hashtable();
            // The repeating-section rows. The launch phase iterates this list again to queue one
            // job per row.
            XmlNodeList xNodeList = null;
            // One entry per row, each the per-column userList built for that row.
            IList repeatUsers = null;

            XmlDocument doc = new XmlDocument();
            // Deserialized reference-data results. It holds one list per row when a query is
            // given, otherwise one shared list. The reference-data path also adds its single
            // result here.
            ArrayList repeatUserLists = new ArrayList();
            // Reference rows returned in the plain reference-data path.
            List<Object> users = null;
            try
            {
                // The repeating-section path is tested first, so a repeating group takes
                // precedence over any group name or reference settings.
                if (!string.IsNullOrEmpty(capRepeatingGroup))
                {
                    logger.LogDebug("This is the repeating group case.");
                    XmlNamespaceManager manager = null;
                    repeatUsers = new ArrayList();

                    if (query != null && query.Length > 0)
                    {
                        // The current form's XML is loaded into doc once, and every XPath below is
                        // evaluated against this document.
                        string xmldata = FormXml;
                        doc.LoadXml(xmldata);
                        // The manager returned here is passed to every SelectNodes call. Prefixed
                        // XPaths such as "my:..." need a namespace manager to resolve.
                        manager = LoadXmlNamespace(doc);
                        // The number of rows found here sets how many query copies are made and
                        // how many row jobs can later be queued.
                        xNodeList = doc.SelectNodes(plugin.repeatingGroup, manager);
                        // Holds one query text per row and is filled by the loop below.
                        ArrayList queryList = new ArrayList();


                        // In this branch the escaped quote becomes a double quote. The plain
                        // reference-data branch below turns it into a single quote instead.
                        query = query.Replace("&quot;", @"""");
                        // One copy of the query is made for each repeating-section row, so
                        // queryList.Count equals xNodeList.Count. The per-row substitution below
                        // relies on this.
                        foreach (XmlNode repeatingSectionNodeList in xNodeList)
                        {
                            queryList.Add(query);
                        }

                        // Non-greedy match, so each "[...]" is captured on its own. The captured
                        // group keeps its brackets, and the placeholder replaced later is "@"
                        // followed by that bracketed text, such as "@[my:field]".
                        Regex rex = new Regex(@"\[(.*?)\]");
                        // Matches are taken from the query after the quote replacement, so each
                        // matched placeholder text is the same text later replaced in each copy.
                        MatchCollection arr = rex.Matches(query);

                        ArrayList ids = new ArrayList();

                        foreach (Match arrMatch in arr)
                        {
                            // Groups[0] is the whole match, brackets included. For example,
                            // "[my:amount]" is matched, and the next line strips every bracket to
                            // give the XPath "my:amount".
                            string matched = arrMatch.Groups[0].Value;
                            string matchedValue = matched.Replace("[", "").Replace("]", "");
                            // Only bracketed parts holding "my:" are read as form XPaths. Any
                            // other bracketed text is left in the query as written.
                            if (matchedValue.Contains("my:"))
                            {
                                var queryValueXpath = matchedValue;

                                // The XPath runs against the whole document, not inside a single
                                // row, so a field inside the repeating section returns one node
                                // per row in document order.
                                XmlNodeList queryValueXml = doc.SelectNodes(queryValueXpath, manager);
                                logger.LogInformation("About to create the CAML.");

                                query = query.Replace("&quot;", @"""");
                                // Index of the query copy that receives the next matched node,
                                // restarting at 0 for each placeholder.
                                int counter = 0;
                                foreach (XmlNode node in queryValueXml)
                                {
                                    if (queryValueXml.Count > 1)
                                    {
                                        // When the XPath matches several nodes, the k-th matched
                                        // node fills the k-th query copy, so each
                                        // repeating-section row gets its own value. For example,
                                        // three rows whose field holds A, B and C give three
                                        // queries with 'A', 'B' and 'C' in place of the
                                        // placeholder. Only as many copies are filled as there are
                                        // matched nodes.
                                        queryList[counter] = queryList[counter].ToString().Replace("@" + matched, QuoteQueryLiteral(node.InnerText));
                                        counter = counter + 1;
                                    }
                                    else if (queryValueXml.Count == 1)
                                    {
                                        // A single matched node is treated as a form-level value,
                                        // so the same literal goes into every query copy. When
                                        // nothing matches, the "@[...]" placeholder stays in the
                                        // text unchanged.
                                        for (int samecount = 0; samecount < queryList.Count; samecount++)
                                        {
                                            queryList[samecount] = queryList[samecount].ToString().Replace("@" + matched, QuoteQueryLiteral(node.InnerText));
                                        }
                                    }
                                }
                                
                            }
                        }

                        // Reference data is queried once per row. An empty list is kept when the
                        // call returns null, so repeatUserLists stays index-aligned with the rows.
                        foreach(string query in queryList)
                        {
                            // One request per query copy, all against the same reference location
                            // and columns. Only Query differs between them.
                            ReferenceSchemaQueryModel queryReferenceSchemaRequest = new ReferenceSchemaQueryModel();
                            queryReferenceSchemaRequest.AppName = userSite;
                            queryReferenceSchemaRequest.LibraryName = userLibrary;
                            queryReferenceSchemaRequest.SolutionName = userSolution;
                            queryReferenceSchemaRequest.Query = query;
                            // The column list is userColumn first, then each extra user column in
                            // configuration order. Unlike the plain reference-data path, the group
                            // column is not requested here.
                            var userColumnName = new List<string>();
                            userColumnName.Add(userColumn);

                            for (int i = 0; i < capUserColumns.Count; i++)
                            {
                                userColumnName.Add(capUserColumns[i]);
                            }
                            // Rows come back with only these columns, and the row loop below reads
                            // them by name.
                            queryReferenceSchemaRequest.ColumnName = userColumnName;
                            // This blocks on the async service call. The first Result is the
                            // task's value, and the second is the service response's own Result
                            // payload.
                            var queryResult = Task.Run(async () => await dataStoreService.GetReferenceDataByFilterQuery(queryReferenceSchemaRequest)).Result.Result;

                            if (queryResult != null)
                            {
                                // The "Value" element is parsed as a list of JSON objects. Each
                                // item is later read as a JObject and indexed by column name.
                                List<object> userResults = JsonConvert.DeserializeObject<List<object>>(queryResult["Value"].ToString());
                                repeatUserLists.Add(userResults);
                            }
                            else
                            {
                                repeatUserLists.Add(new List<object>());
                            }
                        }
                        
                    }
                    else
                    {
                        logger.LogInformation("Query is not provided. adding all the rows to the user account.");
                        // The document and row list are loaded here as well, since the
                        // row-building code and the launch phase read rows from xNodeList and doc.
                        string xmldata = FormXml;
                        doc.LoadXml(xmldata);
                        manager = LoadXmlNamespace(doc);
                        xNodeList = doc.SelectNodes(plugin.repeatingGroup, manager);
                        // With no query, every row of the reference list is fetched in a single
                        // call. repeatUserLists then holds one entry, whatever the number of
                        // repeating-section rows.
                        ReferenceSchemaQueryModel queryReferenceSchemaRequest = new ReferenceSchemaQueryModel();
                        queryReferenceSchemaRequest.AppName = userSite;
                        queryReferenceSchemaRequest.LibraryName = userLibrary;
                        queryReferenceSchemaRequest.SolutionName = userSolution;
                        queryReferenceSchemaRequest.Query = null;
                        var userColumnName = new List<string>();
                        userColumnName.Add(userColumn);

                        for (int i = 0; i < capUserColumns.Count; i++)
                        {
                            userColumnName.Add(capUserColumns[i]);
                        }
                        queryReferenceSchemaRequest.ColumnName = userColumnName;
                        var queryResult = Task.Run(async () => await dataStoreService.GetReferenceDataByFilterQuery(queryReferenceSchemaRequest)).Result.Result;

                        // When the call returns null, nothing is added, repeatUserLists stays
                        // empty and the per-row building below is skipped.
                        if (queryResult != null)
                        {
                            List<object> userResults = JsonConvert.DeserializeObject<List<object>>(queryResult["Value"].ToString());
                            repeatUserLists.Add(userResults);
                        }
                    }
                        // Sequential integer key for userLists. It matches the row index i in the
                        // loop below.
                        int h = 0;

                    // Runs when at least one reference result was stored. Each row then takes its
                    // own list or, when there is only one, the shared list.
                    if (repeatUserLists != null && repeatUserLists.Count > 0)
                    {
                        // The repeating group XPath is evaluated again against the same document.
                        // This gives the same node count that was used to build queryList.
                        XmlNodeList node = doc.SelectNodes(plugin.repeatingGroup, manager);

                        if (node != null)
                        {
                            logger.LogInformation("About to add the repeating section value that is to be copied in the destination form.");
                            // fieldIndex is the row position. It picks the fieldIndex-th match of
                            // each source-field XPath.
                            for (int fieldIndex = 0; fieldIndex < node.Count; fieldIndex++)
                            {
                                // Builds one list per row with one entry per configured
                                // repeating-section source field, in configuration order. Position
                                // n lines up with destination XPath n, which is sent alongside.
                                ArrayList fieldValue = new ArrayList();
                                string finalValue = string.Empty;
                                foreach (var field in repeatingSectionSourceFields)
                                {
                                    finalValue = string.Empty;
                                    try
                                    {
                                        // Each source field XPath selects across all rows, and the
                                        // row's value is taken by position fieldIndex. For
                                        // example, with three rows, row 2 reads the third node the
                                        // field XPath matches.
                                        var tempNodeList = doc.SelectNodes(field.ToString(), manager);
                                        // When the field has fewer matches than there are rows,
                                        // the indexer yields null and InnerText throws. The
                                        // exception is caught below and the value stays empty.
                                        finalValue = tempNodeList != null ? tempNodeList[fieldIndex].InnerText : string.Empty;
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.LogError("Exception occurred while getting data for form field.", ex);
                                    }
                                    finally
                                    {
                                        // Added in finally, so every row always gets exactly one
                                        // entry per source field, even when reading the field
                                        // fails. This keeps positions aligned with the destination
                                        // XPaths.
                                        fieldValue.Add(finalValue);
                                    }
                                }
                                // Exactly one entry is added per row, so sourceSectionValues[k]
                                // belongs to row k.
                                sourceSectionValues.Add(fieldValue);
                            }
                            logger.LogInformation("Source form repeating section values added. About to get the users for resolving swimlanes.");
                            // Second pass over the rows, building each row's users. When there is
                            // one shared list, every row gets the same users.
                            for (int i = 0; i < node.Count; i++)
                            {
                                ArrayList repeatUser = new ArrayList();
                                // Each row gets a fresh list holding one empty ArrayList per extra
                                // user column, so userList[m] exists for every column even when no
                                // user resolves.
                                userList = new ArrayList();
                                for (int m = 0; m < capUserColumns.Count; m++)
                                {
                                    userList.Add(new ArrayList());
                                }
                                // The reference-data result list for row i, or the single list
                                // shared by every row when only one exists. It holds the users for
                                // the main swimlane column and for each additional user column.
                                List<object> usr = (List<object>)repeatUserLists[repeatUserLists.Count > i ? i : 0];
                                // Newtonsoft deserializes each JSON object inside a List<object>
                                // as a JObject, which is why the items can be cast here and
                                // indexed by column name.
                                foreach (JObject userResult in usr)
                                {
                                    // The value in the main user column is resolved to a user.
                                    // Users that don't resolve are skipped, so this row's primary
                                    // list may end up empty.
                                    UserModel userModelObject = this.ResolveUser(userResult[userColumn].ToString());
                                    if (userModelObject != null)
                                    {
                                        try
                                        {
                                            logger.LogInformation("About to add the user.");
                                            // Primary users are appended in reference-row order,
                                            // so the row's joined participant strings follow that
                                            // order.
                                            repeatUser.Add(userModelObject);
                                        }
                                        catch (Exception e)
                                        {
                                            logger.LogError("Exception thrown (continuing): {0}", e.ToString());
                                        }
                                    }


                                    // Additional swimlane columns are resolved per reference row
                                    // and collected in userList, one list per column. userList is
                                    // reset for each repeating-section row above.
                                    if (capUserColumns != null)
                                    {


                                        logger.LogInformation("About to process the other users.");
                                        for (int m = 0; m < capUserColumns.Count; m++)
                                        {
                                            // Each extra column value is read by name from the
                                            // same reference row, so one reference row can add one
                                            // user to each extra swimlane.
                                            var userValue = userResult[capUserColumns[m]].ToString();
                                            userModelObject = this.ResolveUser(userValue);
                                            if (userModelObject != null)
                                            {
                                                try
                                                {
                                                    logger.LogInformation("About to add the user info.");
                                                    ((ArrayList)userList[m]).Add(userModelObject);
                                                    logger.LogInformation("Added the user info.");
                                                }
                                                catch (Exception e)
                                                {
                                                    logger.LogWarning("Exception thrown (continuing): {0}", e.ToString());
                                                    // A null placeholder is added when the add fails.
                                                    // Null entries are skipped when participant strings
                                                    // are built.
                                                    ((ArrayList)userList[m]).Add(null);
                                                }
                                            }
                                        }
                                    }
                                }
                                // repeatUsers holds the additional-column users, and userLists
                                // holds the primary-column users keyed by row index. Both are read
                                // back by row position when jobs are queued.
                                repeatUsers.Add(userList);
                                // h equals i at this point. Hashtable.Add throws on a duplicate
                                // key, but h advances once per row, so each key is new.
                                userLists.Add(h, repeatUser);
                                h++;
                            }
                        }
                    }
                }
                else if (capSiteGroup != null && capSiteGroup.Length > 0)
                {
                    logger.LogInformation("The site group is non-null.");
                    // Group members are fetched by group name within the configured app. This path
                    // sets only userInGroup. userList and groupHash stay empty.
                    var loadResult = Task.Run(async () =>
                    {
                        // Reads the siteGroup and app fields directly, with app passed as the
                        // teamspace name in the lookup.
                        return await groupService.GetUserInGroupByNameAndTeamspaceName(siteGroup, app);
                    });
                    // The first Result waits for the task, and the second is the service
                    // response's payload, the list of group members.
                    userInGroup = loadResult.Result.Result;

                    if (logger.IsEnabled(LogLevel.Debug))
                    {
                        logger.LogDebug("Retrieved {0} users.", userInGroup.Count);
                    }



                }
                else if (userSite != null && userSite.Length > 0 && userLibrary != null && userLibrary.Length > 0 && userColumn != null && userColumn.Length > 0)
                {
                    {
                        ArrayList queryList = new ArrayList();
                        // The escaped quote becomes a single quote here, unlike the
                        // repeating-section branch.
                        if (query != null && query.Length > 0)
                            query = query.Replace("&quot;", @"'");

                        ReferenceSchemaQueryModel queryReferenceSchemaRequest = new ReferenceSchemaQueryModel();
                        queryReferenceSchemaRequest.AppName = userSite;
                        queryReferenceSchemaRequest.LibraryName = userLibrary;
                        queryReferenceSchemaRequest.SolutionName = userSolution;
                        // An empty query is sent as null, so no filter is applied and every
                        // reference row is returned.
                        queryReferenceSchemaRequest.Query = string.IsNullOrEmpty(query) ? null : query;
                        var userColumnName = new List<string>();
                        userColumnName.Add(userColumn);

                        // The group column is fetched as well, so results can be bucketed by its
                        // value.
                        if (groupColumn != null && groupColumn.Length > 0)
                        {
                            // The group column is requested right after userColumn, so each
                            // returned row carries the value used as its bucket key.
                            userColumnName.Add(groupColumn);
                        }
                        // Extra user columns are requested after the user column and group column.
                        // Each row is later indexed by name, so the order here does not matter to
                        // readers.
                        for (int i = 0; i < capUserColumns.Count; i++)
                        {
                            userColumnName.Add(capUserColumns[i]);
                        }
                        queryReferenceSchemaRequest.ColumnName = userColumnName;
                        // Blocks until the reference data arrives. The second Result is the
                        // response payload, whose "Value" element holds the rows.
                        var queryResult = Task.Run(async () => await dataStoreService.GetReferenceDataByFilterQuery(queryReferenceSchemaRequest)).Result.Result;

                        // When the result is null, users stays null and this path adds no
                        // participants.
                        if (queryResult != null)
                        {
                            users = JsonConvert.DeserializeObject<List<object>>(queryResult["Value"].ToString());
                            repeatUserLists.Add(users);
                        }
                    }
                    if (users != null && users.Count > 0)
                    {
                        var usersList = users;
                        // Each returned row is handled in order: resolve its user column, record
                        // the user, bucket it by group value, then resolve the extra columns.
                        foreach (JObject usr in usersList)
                        {
                            var userVal = usr[userColumn].ToString();
                            UserModel userModelObject = this.ResolveUser(userVal);
                            // A row whose main user does not resolve is left out of userInGroup
                            // and of its group bucket, though its extra columns are still read
                            // below.
                            if (userModelObject != null)
                            {
                                try
                                {
                                    if (userInGroup == null)
                                    {
                                        userInGroup = new List<UsersForRoleModel>();
                                    }
                                    // Every resolved user from the main column becomes one
                                    // participant. They are mapped into the same model the
                                    // site-group path produces, so later code handles both sources
                                    // the same way.
                                    userInGroup.Add(UGMap.mapper.Map<UserModel, UsersForRoleModel>(userModelObject));

                                    if (groupColumn != null && groupColumn.Length > 0)
                                    {
                                        // Rows with equal group-column values share one bucket.
                                        // Each bucket later becomes one launched process whose
                                        // participants are that bucket's users.
                                        var groupColkey = usr[groupColumn].ToString();

                                        logger.LogInformation("Group column is non-null.");

                                        // A Hashtable indexer returns null for a missing key, so
                                        // the first row with a given group value creates the
                                        // bucket.
                                        ArrayList swimList = (ArrayList)groupHash[groupColkey];
                                        if (swimList == null)
                                        {
                                            swimList = new ArrayList();
                                            groupHash[groupColkey] = swimList;
                                        }
                                        // Users are appended in row order, so each bucket's joined
                                        // strings follow the order of the reference rows.
                                        swimList.Add(userModelObject);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An error while mapping or bucketing one user is logged, and
                                    // the loop moves on to the next row.
                                    logger.LogError("Exception thrown (continuing): {0}", ex.ToString());
                                }
                            }

                            // Users from additional columns are appended in row order to one flat
                            // list. In the per-user launch below, the list is matched to
                            // userInGroup by position.
                            for (int i = 0; i < capUserColumns.Count; i++)
                            {
                                // Each extra column of the row is resolved in column order.
                                // Unresolved values add nothing, so userList holds only users that
                                // resolved.
                                userVal = usr[capUserColumns[i]].ToString();
                                userModelObject = this.ResolveUser(userVal);
                                if (userModelObject != null)
                                {
                                    userList.Add(userModelObject);
                                }
                            }                            
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The bare throw rethrows the same exception with its stack trace after logging,
                // and no job is queued when collection fails.
                logger.LogError("Exception thrown: {0}", e.ToString());
                throw;
            }

            /* 
             * The following code creates a process in all cases.
             * The user for the process will be resolved according to the
             * method for which the process will be routed.
             */
            try
            {
                // Grouped launch: one job for each distinct group-column value. groupHash is
                // filled only by the reference-data path, so with other sources this loop has no
                // keys.
                if (capGroupColumn != null && capGroupColumn.Length > 0)
                {
                    logger.LogInformation("BRANCH: Group column is non-null.");
                    logger.LogInformation("About to iterate through the groups.");
                    // Hashtable key order is not defined, so the groups' jobs are queued in no
                    // particular order.
                    foreach (string id in groupHash.Keys)
                    {
                        ArrayList swimList = (ArrayList)groupHash[id];
                        String loginNames = "";
                        String emails = "";
                        String displayNames = "";
                        String userIds = "";
                        bool addSeparator = false;
                        // The bucket's users are joined into comma-separated lists, with addSeparator adding
                        // the separator from the second user on. For example, users a and b give
                        // "a,b" for names, and likewise for the other three fields.
                        foreach (UserModel u in swimList)
                        {
                            if (addSeparator)
                                loginNames = loginNames + ",";
                            loginNames = loginNames + u.UserName;
                            if (addSeparator)
                                emails = emails + ",";
                            emails = emails + u.Email;
                            if (addSeparator)
                                displayNames = displayNames + ",";
                            displayNames = displayNames + u.DisplayName;
                            if (addSeparator)
                                userIds = userIds + ",";
                            // Ids are joined as text, so a bucket with users 7 and 9 gives "7,9"
                            // for ParticipantId.
                            userIds = userIds + u.UserId.ToString();
                            addSeparator = true;
                        }




                        try
                        {
                            logger.LogInformation("About to create a new list item.");
                            // Taken in UTC and used as the job's StartDate.
                            DateTime startTime = DateTime.UtcNow;

                            // jobParams is the flat parameter set for the executor, and the other
                            // dictionaries are nested under its keys.
                            Dictionary<object, object> jobParams = new Dictionary<object, object>();
                            Dictionary<object, object> jobParameters = new Dictionary<object, object>();
                            Dictionary<object, object> jobDataParams = new Dictionary<object, object>();
                            Dictionary<object, object> sourcevalue = new Dictionary<object, object>();
                            Dictionary<object, object> destinationvalue = new Dictionary<object, object>();

                            // The executor name goes both into the parameters and into the job's
                            // ClassName.
                            jobParams.Add("Executor", Constants.FormProcessLaunchExecutor);

                            // Ids are converted with Convert.ToString, so these values travel as
                            // text.
                            jobParams.Add("TenantId", Convert.ToString(TenantId));
                            jobParams.Add("TeamspaceId", Convert.ToString(TeamSpaceId));
                            jobParams.Add("HostName", hostName);
                            jobParams.Add("ListId", Convert.ToString(listId));
                            jobParams.Add("WebId", webId);
                            jobParams.Add("ListName", listName);
                            jobParams.Add("ProcessId", Convert.ToString(processId));
                            jobParams.Add("ProcessDefId", Convert.ToString(processDefId));
                            jobParams.Add("AssignmentId", Convert.ToString(assignmentId));
                            jobParams.Add("Tag", Convert.ToString(internalTag));
                            jobParams.Add("PluginSync", Convert.ToString(pluginSync));
                            jobParams.Add("ItemId", Convert.ToString(ItemId));
                            // The step's raw argument string is passed on unchanged.
                            jobParams.Add("Arguments", arguments);

                            jobParams.Add("NodeName", nodeName);
                            jobParams.Add("ProcessDataItemType", librarytype);
                            jobParams.Add("RelativeURL", relativeURL);
                            jobParams.Add("app", app);
                            jobParams.Add("library", capLibrary);
                            // The id of the user who triggered the step, as text. The job's
                            // CreatedBy holds the same id.
                            jobParams.Add("UserId", finxContext.LoggedInUserId.ToString());
                            jobParams.Add("ProcessName", capProcessName);
                            // The bare argument value, while ProcessName above carries the
                            // timestamped one.
                            jobParams.Add("ProcessDefinitionName", plugin.processDefinitionName);
                            if (plugin.originalReferenceId != null)
                            {
                                jobParams.Add("SourceReferenceId", plugin.originalReferenceId);
                            }

                            jobParams.Add("FormName", plugin.formName);
                            jobParams.Add("SwimLane", capSwimLane);
                            // The bucket's participants for the main swimlane, as the comma-joined
                            // strings built above.
                            jobParams.Add("ParticipantLoginName", loginNames);
                            jobParams.Add("ParticipantId", userIds);
                            jobParams.Add("ParticipantName", displayNames);
                            jobParams.Add("ParticipantEmail", emails);
                            // The current process id is sent as ParentProcessId, the same value
                            // already sent as ProcessId.
                            jobParams.Add("ParentProcessId", plugin.processId.ToString());
                            // bool.ToString gives "True" or "False", and ToLower turns these into
                            // "true" or "false".
                            jobParams.Add("AutoSync", plugin.autoSync.ToString().ToLower());
                            jobParams.Add("ResolveSwimlanes", plugin.bRunChildParticipantResolvers.ToString().ToLower());
                            // In this path the plural participant keys are present but empty. Only
                            // the single SwimLane receives participants.
                            jobParams.Add("SwimLanes", "");
                            jobParams.Add("ParticipantLoginNames", ""); ;
                            jobParams.Add("ParticipantEmails", ""); ;
                            jobParams.Add("ParticipantNames", ""); ;

                            // Source and destination field lists are keyed "string0", "string1",
                            // and so on by position. Entry n of the source list is copied to entry
                            // n of the destination list, so both arrays must line up.
                            if (plugin.sourceFields != null && plugin.sourceFields.Length > 0)
                            {
                                for (int index = 0; index < plugin.sourceFields.Length; index++)
                                {
                                    // For example, with two source fields the keys are "string0"
                                    // and "string1", holding the first and second source field.
                                    sourcevalue.Add("string" + index.ToString(), plugin.sourceFields[index]);
                                }

                                jobParams.Add("SourceFields", sourcevalue);

                                // Assumes destinationFields was built together with sourceFields.
                                // Both are filled in the same pass over sourceFieldHash.
                                for (int index = 0; index < plugin.destinationFields.Length; index++)
                                {
                                    destinationvalue.Add("string" + index.ToString(), plugin.destinationFields[index]);
                                }

                                jobParams.Add("DestinationFields", destinationvalue);
                            }

                            // The whole parameter set sits under one data key, which the executor
                            // named in ClassName reads back.
                            jobDataParams.Add(Constants.WFFormProcessLaunchData, jobParams);

                            // A new GUID for each job, so jobs queued in one call never share a
                            // JobId.
                            var jobID = Guid.NewGuid();


                            // The job record mirrors the parameters: FileId is ItemId, FileStoreId
                            // is listId, and CronExpression and RunnerUserName are empty.
                            var job = new JobModel
                            {
                                JobData = jobDataParams,
                                MoreInfo = "",
                                StartDate = startTime,
                                JobId = jobID,
                                Type = Constants.FormProcessLaunch,
                                CreatedBy = finxContext.LoggedInUserId,
                                ClassName = Constants.FormProcessLaunchExecutor,
                                AssignmentId = assignmentId,
                                TenantId = TenantId,
                                TeamspaceId = TeamSpaceId,
                                RunnerUserName = "",
                                Comments = "",
                                CronExpression = "",
                                ProcessId = processId,
                                ProductType = ProductType.FormDesigner,
                                FileId = ItemId,
                                FileStoreId = listId,
                                JobName = "Form ProcessLaunch"
                            };

                            // The job is queued synchronously, so a failure surfaces here and is
                            // rethrown. Jobs queued for earlier groups stay queued.
                            Task<bool> task = Task.Run(async () => await jobManager.AddJob(job, false, 3));
                            // Wait blocks this thread until the job manager finishes, and
                            // task.Result then holds its bool outcome.
                            task.Wait();
                            var addResult = task.Result;

                        }
                        catch (Exception ex)
                        {
                            // A rethrow here also ends the group loop, so any later groups are not
                            // queued.
                            logger.LogError("Exception thrown: {0}", ex.ToString());
                            throw;
                        }
                    }
                }
                else
                {
                    // No group column. The launch is one job per row, one job per user, or one job
                    // for everyone.
                    logger.LogInformation("BRANCH: Group column is null.");
                    // Not a single process: either one job per repeating-section row or one job
                    // per user.
                    if (!plugin.singleProcess)
                    {
                        logger.LogInformation("BRANCH: Single Process is false.");
                        logger.LogInformation("About to iterate through the repeating group.");
                        if (!string.IsNullOrEmpty(plugin.repeatingGroup))
                        {
                            int currentUsrListIndex = 0;
                            int currentGrpListIndex = 0;
                            int currentValueIndex = 0;
                            // Each repeating-section row is one candidate process. The three
                            // counters move together, so row k uses entry k of userLists,
                            // repeatUsers and sourceSectionValues.
                            foreach (XmlNode ln in xNodeList)
                            {
                                try
                                {

                                    // Join strings are created fresh for each row, so one row's
                                    // users never carry into the next row's job.
                                    String loginNames = "";
                                    String emails = "";
                                    String displayNames = "";
                                    String userIds = "";
                                    bool addSeparator = false;

                                    // Primary-column users for this row. When the row resolved no
                                    // users, no job is queued for it, but the counters still
                                    // advance, so later rows keep their alignment.
                                    ArrayList repeatswimList = (ArrayList)userLists[currentGrpListIndex];
                                    logger.LogInformation("About to add the users to be used for resolving swimlane.");
                                    if (userLists != null && repeatswimList.Count > 0)
                                    {
                                        logger.LogDebug("User list contains users.");

                                        foreach (UserModel user in repeatswimList)
                                        {
                                            if (addSeparator)
                                                loginNames = loginNames + ",";
                                            loginNames = loginNames + user.UserName;
                                            if (addSeparator)
                                                emails = emails + ",";
                                            emails = emails + user.Email;
                                            if (addSeparator)
                                                displayNames = displayNames + ",";
                                            displayNames = displayNames + user.DisplayName;
                                            if (addSeparator)
                                                userIds = userIds + ",";
                                            userIds = userIds + user.UserId.ToString();
                                            addSeparator = true;
                                        }

                                        logger.LogInformation("About to create a new list item.");

                                        // The row's job has the same base parameters as the group
                                        // path, plus SwimLanes, the repeating-section values and
                                        // the per-swimlane participants.
                                        DateTime startTime = DateTime.UtcNow;

                                        Dictionary<object, object> jobParams = new Dictionary<object, object>();
                                        Dictionary<object, object> jobParameters = new Dictionary<object, object>();
                                        Dictionary<object, object> jobDataParams = new Dictionary<object, object>();
                                        Dictionary<object, object> sourcevalue = new Dictionary<object, object>();
                                        Dictionary<object, object> destinationvalue = new Dictionary<object, object>();
                                        Dictionary<object, object> swimlanevalue = new Dictionary<object, object>();

                                        jobParams.Add("Executor", Constants.FormProcessLaunchExecutor);

                                        jobParams.Add("TenantId", Convert.ToString(TenantId));
                                        jobParams.Add("TeamspaceId", Convert.ToString(TeamSpaceId));
                                        jobParams.Add("HostName", hostName);
                                        jobParams.Add("ListId", Convert.ToString(listId));
                                        jobParams.Add("WebId", webId);
                                        jobParams.Add("ListName", listName);
                                        jobParams.Add("ProcessId", Convert.ToString(processId));
                                        jobParams.Add("ProcessDefId", Convert.ToString(processDefId));
                                        jobParams.Add("AssignmentId", Convert.ToString(assignmentId));
                                        jobParams.Add("Tag", Convert.ToString(internalTag));
                                        jobParams.Add("PluginSync", Convert.ToString(pluginSync));
                                        jobParams.Add("ItemId", Convert.ToString(ItemId));
                                        jobParams.Add("Arguments", arguments);

                                        jobParams.Add("NodeName", nodeName);
                                        jobParams.Add("ProcessDataItemType", librarytype);
                                        jobParams.Add("RelativeURL", relativeURL);
                                        jobParams.Add("app", app);
                                        jobParams.Add("library", capLibrary);
                                        jobParams.Add("UserId", finxContext.LoggedInUserId.ToString());
                                        jobParams.Add("ProcessName", capProcessName);
                                        jobParams.Add("ProcessDefinitionName", plugin.processDefinitionName);
                                        if (plugin.originalReferenceId != null)
                                        {
                                            jobParams.Add("SourceReferenceId", plugin.originalReferenceId);
                                        }

                                        jobParams.Add("FormName", plugin.formName);
                                        jobParams.Add("SwimLane", capSwimLane);
                                        jobParams.Add("ParticipantLoginName", loginNames);
                                        jobParams.Add("ParticipantId", userIds);
                                        jobParams.Add("ParticipantName", displayNames);
                                        jobParams.Add("ParticipantEmail", emails);
                                        jobParams.Add("ParentProcessId", plugin.processId.ToString());
                                        jobParams.Add("AutoSync", plugin.autoSync.ToString().ToLower());
                                        jobParams.Add("ResolveSwimlanes", plugin.bRunChildParticipantResolvers.ToString().ToLower());

                                        // Each additional swimlane is listed by position, matching
                                        // the order of the user columns it was configured with.
                                        for (int index = 0; index < plugin.swimLanes.Count; index++)
                                        {
                                            // The cast to String is needed because swimLanes is an
                                            // ArrayList. Entry 0 holds the raw argument value.
                                            swimlanevalue.Add("string" + index.ToString(), (String)plugin.swimLanes[index]);
                                        }
                                        jobParams.Add("SwimLanes", swimlanevalue);


                                        // Destination XPaths are the same for every row, and only
                                        // the source values below change from row to row.
                                        logger.LogInformation("About to add the repeating section field value.");
                                        // Destination XPaths for repeating-section values. Null
                                        // entries become "", which keeps index n aligned with
                                        // source value n.
                                        if (plugin.repeatingsectionDestinationFields != null)
                                        {
                                            var destRepeatValue = new Dictionary<object, object>();
                                            for (int index = 0; index < plugin.repeatingsectionDestinationFields.Count; index++)
                                            {
                                                if (plugin.repeatingsectionDestinationFields[index] != null)
                                                {
                                                    destRepeatValue.Add("string" + index.ToString(), (String)plugin.repeatingsectionDestinationFields[index]);
                                                }
                                                else
                                                {
                                                    destRepeatValue.Add("string" + index.ToString(), "");
                                                }
                                            }
                                            jobParams.Add("RepeatingSectionValueDestinationXpath", destRepeatValue);
                                        }

                                        // This row's copied values, in source-field order. They
                                        // are paired by index with
                                        // RepeatingSectionValueDestinationXpath.
                                        ArrayList sourceSectionlist = sourceSectionValues[currentGrpListIndex];
                                        if (sourceSectionlist != null)
                                        {
                                            var sectionValue = new Dictionary<object, object>();
                                            for (int index = 0; index < sourceSectionlist.Count; index++)
                                            {
                                                if (sourceSectionlist[index] != null)
                                                {
                                                    // The row's value for source field index, already
                                                    // read by row position when the rows were first
                                                    // processed.
                                                    sectionValue.Add("string" + index.ToString(), ((string)sourceSectionlist[index]));
                                                }
                                                else
                                                {
                                                    sectionValue.Add("string" + index.ToString(), (""));
                                                }
                                            }
                                            jobParams.Add("SourceRepeatingSectionFieldValue", sectionValue);
                                        }
                                        // Per-swimlane accumulators. Entry j will hold the
                                        // comma-joined users of extra swimlane j for this row.
                                        String[] repeatloginNames = null;
                                        String[] repeatEmailIds = null;
                                        String[] repeatDisplayNames = null;
                                        String[] repeatUserIds = null;
                                        // Equals the number of extra user columns, so each
                                        // swimlane j has a matching userList[j].
                                        int swimLaneLength = plugin.swimLanes.Count;
                                        // With no additional swimlanes the arrays stay null, and
                                        // the plural participant keys below are sent as empty
                                        // dictionaries.
                                        if (swimLaneLength > 0)
                                        {
                                            repeatloginNames = new String[swimLaneLength];
                                            repeatDisplayNames = new String[swimLaneLength];
                                            repeatEmailIds = new String[swimLaneLength];
                                            repeatUserIds = new String[swimLaneLength];

                                            // Each entry starts as "", so the appends below build
                                            // from an empty string rather than from null.
                                            for (int initLength = 0; initLength < swimLaneLength; initLength++)
                                            {
                                                repeatloginNames[initLength] = "";
                                                repeatDisplayNames[initLength] = "";
                                                repeatEmailIds[initLength] = "";
                                                repeatUserIds[initLength] = "";

                                            }
                                            // userList is switched to this row's per-column lists.
                                            // currentUsrListIndex matches the row position.
                                            userList = (ArrayList)repeatUsers[currentUsrListIndex];
                                            // Each additional swimlane gets this row's users from
                                            // its own user column. Each user is appended with a
                                            // trailing comma. For example, users x and y in one
                                            // column give "x,y," for that swimlane before trimming.
                                            for (int j = 0; j < swimLaneLength; j++)
                                            {
                                                // userList has one entry per extra user column, and
                                                // swimLanes has the same count, so index j always
                                                // exists here.
                                                ArrayList laneUsers = (ArrayList)userList[j];
                                                for (int i = 0; i < laneUsers.Count; i++)
                                                {

                                                    UserModel user = (UserModel)laneUsers[i];
                                                    if (user != null)
                                                    {
                                                        // Null entries, added when a user could not be
                                                        // appended, are skipped by the check above.
                                                        repeatloginNames[j] = repeatloginNames[j] + user.UserName + ",";
                                                        repeatEmailIds[j] = repeatEmailIds[j] + user.Email + ",";
                                                        repeatDisplayNames[j] = repeatDisplayNames[j] + user.DisplayName + ",";
                                                        repeatUserIds[j] = repeatUserIds[j] + user.UserId.ToString() + ",";
                                                    }
                                                }
                                            }
                                        }
                                        // Turns each accumulator into a "string"+index entry.
                                        // Every index gets an entry, so these keys match the
                                        // SwimLanes keys one for one.
                                        var LoginNames = new Dictionary<object, object>();
                                        if (repeatloginNames != null)
                                        {
                                            for (int index = 0; index < repeatloginNames.Length; index++)
                                            {
                                                if (!string.IsNullOrEmpty(repeatloginNames[index]))
                                                {
                                                    // Only the single trailing comma is trimmed, so
                                                    // "x,y," becomes "x,y". Swimlanes without users are
                                                    // sent as "".
                                                    if (repeatloginNames[index].EndsWith(","))
                                                    {
                                                        repeatloginNames[index] = repeatloginNames[index].Substring(0, repeatloginNames[index].Length - 1);
                                                    }
                                                    LoginNames.Add("string" + index.ToString(), repeatloginNames[index]);
                                                }
                                                else
                                                {
                                                    LoginNames.Add("string" + index.ToString(), "");
                                                }
                                            }
                                        }
                                        // Sent as an empty dictionary when no extra swimlanes are
                                        // configured.
                                        jobParams.Add("ParticipantLoginNames", LoginNames);

                                        // The same trimming and keying is repeated for emails,
                                        // display names and user ids.
                                        var EmailIds = new Dictionary<object, object>();
                                        if (repeatEmailIds != null)
                                        {
                                            for (int index = 0; index < repeatEmailIds.Length; index++)
                                            {
                                                if (!string.IsNullOrEmpty(repeatEmailIds[index]))
                                                {
                                                    if (repeatEmailIds[index].EndsWith(","))
                                                    {
                                                        repeatEmailIds[index] = repeatEmailIds[index].Substring(0, repeatEmailIds[index].Length - 1);
                                                    }
                                                    EmailIds.Add("string" + index.ToString(), repeatEmailIds[index]);
                                                }
                                                else
                                                {
                                                    EmailIds.Add("string" + index.ToString(), "");
                                                }
                                            }
                                        }
                                        jobParams.Add("ParticipantEmails", EmailIds);

                                        var DisplayNames = new Dictionary<object, object>();
                                        if (repeatDisplayNames != null)
                                        {
                                            for (int index = 0; index < repeatDisplayNames.Length; index++)
                                            {
                                                if (!string.IsNullOrEmpty(repeatDisplayNames[index]))
                                                {
                                                    if (repeatDisplayNames[index].EndsWith(","))
                                                    {
                                                        repeatDisplayNames[index] = repeatDisplayNames[index].Substring(0, repeatDisplayNames[index].Length - 1);
                                                    }
                                                    DisplayNames.Add("string" + index.ToString(), repeatDisplayNames[index]);
                                                }
                                                else
                                                {
                                                    DisplayNames.Add("string" + index.ToString(), "");
                                                }
                                            }
                                        }
                                        jobParams.Add("ParticipantNames", DisplayNames);

                                        var UserIds = new Dictionary<object, object>();
                                        if (repeatUserIds != null)
                                        {
                                            for (int index = 0; index < repeatUserIds.Length; index++)
                                            {
                                                if (!string.IsNullOrEmpty(repeatUserIds[index]))
                                                {
                                                    if (repeatUserIds[index].EndsWith(","))
                                                    {
                                                        repeatUserIds[index] = repeatUserIds[index].Substring(0, repeatUserIds[index].Length - 1);
                                                    }
                                                    UserIds.Add("string" + index.ToString(), repeatUserIds[index]);
                                                }
                                                else
                                                {
                                                    UserIds.Add("string" + index.ToString(), "");
                                                }
                                            }
                                        }
                                        // ParticipantIds is sent only in this path and the
                                        // per-user path. The group and single-process jobs have no
                                        // ParticipantIds key.
                                        jobParams.Add("ParticipantIds", UserIds);

                                        // The form field mappings are the same for every row. Only
                                        // the repeating-section values differ between the rows'
                                        // jobs.
                                        if (plugin.sourceFields != null && plugin.sourceFields.Length > 0)
                                        {
                                            for (int index = 0; index < plugin.sourceFields.Length; index++)
                                            {
                                                sourcevalue.Add("string" + index.ToString(), plugin.sourceFields[index]);
                                            }

                                            jobParams.Add("SourceFields", sourcevalue);

                                            for (int index = 0; index < plugin.destinationFields.Length; index++)
                                            {
                                                destinationvalue.Add("string" + index.ToString(), plugin.destinationFields[index]);
                                            }

                                            jobParams.Add("DestinationFields", destinationvalue);
                                        }

                                        jobDataParams.Add(Constants.WFFormProcessLaunchData, jobParams);

                                        var jobID = Guid.NewGuid();


                                        var job = new JobModel
                                        {
                                            JobData = jobDataParams,
                                            MoreInfo = "",
                                            StartDate = startTime,
                                            JobId = jobID,
                                            Type = Constants.FormProcessLaunch,
                                            CreatedBy = finxContext.LoggedInUserId,
                                            ClassName = Constants.FormProcessLaunchExecutor,
                                            AssignmentId = assignmentId,
                                            TenantId = TenantId,
                                            TeamspaceId = TeamSpaceId,
                                            RunnerUserName = "",
                                            Comments = "",
                                            CronExpression = "",
                                            ProcessId = processId,
                                            ProductType = ProductType.FormDesigner,
                                            FileId = ItemId,
                                            FileStoreId = listId,
                                            JobName = "Form ProcessLaunch"
                                        };

                                        // Queued inside the row loop, so each row's job is stored
                                        // before the next row is built.
                                        Task<bool> task = Task.Run(async () => await jobManager.AddJob(job, false, 3));
                                        task.Wait();
                                        var addResult = task.Result;
                                    }
                                    // The counters advance only after a row completes without an
                                    // exception. A failure rethrows and ends the loop.
                                    currentGrpListIndex++;
                                    currentValueIndex++;
                                    currentUsrListIndex++;
                                }
                                catch (Exception ex)
                                {
                                    logger.LogError("Exception thrown: {0}", ex.ToString());
                                    throw;
                                }
                            }
                        }
                        else
                        {
                            // One job per group member or per resolved reference user. Each job
                            // carries that user as the participant for the main swimlane.
                            int userInGroupIndex = 0;
                            // Iterates userInGroup, filled by either the group path or the plain
                            // reference-data path, and queues one job per entry.
                            foreach (UsersForRoleModel user in userInGroup)
                            {
                                try
                                {
                                    // The extra-column user at the same position, or null when
                                    // userList has fewer entries.
                                    UserModel userObject = null;
                                    // userList is matched to userInGroup by position. When it has
                                    // fewer entries, the later jobs carry no plural participant
                                    // keys at all.
                                    if (userList.Count > userInGroupIndex)
                                        userObject = (UserModel)userList[userInGroupIndex];
                                    // The index advances for every user, whether or not a matching
                                    // entry existed.
                                    userInGroupIndex++;


                                    logger.LogInformation("About to create a new list item.");
                                    // Each user's job gets its own start time, taken just before
                                    // its parameters are built.
                                    DateTime startTime = DateTime.UtcNow;

                                    Dictionary<object, object> jobParams = new Dictionary<object, object>();
                                    Dictionary<object, object> jobParameters = new Dictionary<object, object>();
                                    Dictionary<object, object> jobDataParams = new Dictionary<object, object>();
                                    Dictionary<object, object> sourcevalue = new Dictionary<object, object>();
                                    Dictionary<object, object> destinationvalue = new Dictionary<object, object>();
                                    Dictionary<object, object> swimlanevalue = new Dictionary<object, object>();

                                    jobParams.Add("Executor", Constants.FormProcessLaunchExecutor);

                                    jobParams.Add("TenantId", Convert.ToString(TenantId));
                                    jobParams.Add("TeamspaceId", Convert.ToString(TeamSpaceId));
                                    jobParams.Add("HostName", hostName);
                                    jobParams.Add("ListId", Convert.ToString(listId));
                                    jobParams.Add("WebId", webId);
                                    jobParams.Add("ListName", listName);
                                    jobParams.Add("ProcessId", Convert.ToString(processId));
                                    jobParams.Add("ProcessDefId", Convert.ToString(processDefId));
                                    jobParams.Add("AssignmentId", Convert.ToString(assignmentId));
                                    jobParams.Add("Tag", Convert.ToString(internalTag));
                                    jobParams.Add("PluginSync", Convert.ToString(pluginSync));
                                    jobParams.Add("ItemId", Convert.ToString(ItemId));
                                    jobParams.Add("Arguments", arguments);

                                    jobParams.Add("NodeName", nodeName);
                                    jobParams.Add("ProcessDataItemType", librarytype);
                                    jobParams.Add("RelativeURL", relativeURL);
                                    jobParams.Add("app", app);
                                    jobParams.Add("library", capLibrary);
                                    jobParams.Add("UserId", finxContext.LoggedInUserId.ToString());
                                    jobParams.Add("ProcessName", capProcessName);
                                    jobParams.Add("ProcessDefinitionName", plugin.processDefinitionName);
                                    if (plugin.originalReferenceId != null)
                                    {
                                        jobParams.Add("SourceReferenceId", plugin.originalReferenceId);
                                    }

                                    jobParams.Add("FormName", plugin.formName);
                                    jobParams.Add("SwimLane", capSwimLane);
                                    // The participant is one user here, so the value is sent as it
                                    // is, with no joining.
                                    jobParams.Add("ParticipantLoginName", user.UserName);
                                    // Here the id is added as its own value, not a string, unlike
                                    // the comma-joined string used in the other paths.
                                    jobParams.Add("ParticipantId", user.UserId);
                                    jobParams.Add("ParticipantName", user.DisplayName);
                                    jobParams.Add("ParticipantEmail", user.Email);
                                    jobParams.Add("ParentProcessId", plugin.processId.ToString());
                                    jobParams.Add("AutoSync", plugin.autoSync.ToString().ToLower());
                                    jobParams.Add("ResolveSwimlanes", plugin.bRunChildParticipantResolvers.ToString().ToLower());

                                    // SwimLanes lists every extra swimlane name, while at most one
                                    // user is sent for them below.
                                    for (int index = 0; index < plugin.swimLanes.Count; index++)
                                    {
                                        swimlanevalue.Add("string" + index.ToString(), (String)plugin.swimLanes[index]);
                                    }
                                    jobParams.Add("SwimLanes", swimlanevalue);

                                    var contentapprovalShell = new Dictionary<object, object>();
                                    // Only one user is sent per job for the additional swimlanes,
                                    // even when several swimlanes are configured.
                                    if (userObject != null)
                                    {
                                        // These keys carry plain values here, not the "string"+n
                                        // dictionaries used in the per-row path.
                                        jobParams.Add("ParticipantLoginNames", userObject.UserName);
                                        jobParams.Add("ParticipantEmails", userObject.Email);
                                        jobParams.Add("ParticipantNames", userObject.DisplayName);
                                        jobParams.Add("ParticipantIds", userObject.UserId);
                                    }

                                    if (plugin.sourceFields != null && plugin.sourceFields.Length > 0)
                                    {
                                        for (int index = 0; index < plugin.sourceFields.Length; index++)
                                        {
                                            sourcevalue.Add("string" + index.ToString(), plugin.sourceFields[index]);
                                        }

                                        jobParams.Add("SourceFields", sourcevalue);

                                        for (int index = 0; index < plugin.destinationFields.Length; index++)
                                        {
                                            destinationvalue.Add("string" + index.ToString(), plugin.destinationFields[index]);
                                        }

                                        jobParams.Add("DestinationFields", destinationvalue);
                                    }



                                    // The parameters are nested under the same data key as in the
                                    // other paths.
                                    jobDataParams.Add(Constants.WFFormProcessLaunchData, jobParams);

                                    var jobID = Guid.NewGuid();


                                    var job = new JobModel
                                    {
                                        JobData = jobDataParams,
                                        MoreInfo = "",
                                        StartDate = startTime,
                                        JobId = jobID,
                                        Type = Constants.FormProcessLaunch,
                                        CreatedBy = finxContext.LoggedInUserId,
                                        ClassName = Constants.FormProcessLaunchExecutor,
                                        AssignmentId = assignmentId,
                                        TenantId = TenantId,
                                        TeamspaceId = TeamSpaceId,
                                        RunnerUserName = "",
                                        Comments = "",
                                        CronExpression = "",
                                        ProcessId = processId,
                                        ProductType = ProductType.FormDesigner,
                                        FileId = ItemId,
                                        FileStoreId = listId,
                                        JobName = "Form ProcessLaunch"
                                    };

                                    // Each user's job is queued before the next user's job is
                                    // built, and a failure rethrows and stops the rest.
                                    Task<bool> task = Task.Run(async () => await jobManager.AddJob(job, false, 3));
                                    task.Wait();
                                    var addResult = task.Result;



                                }
                                catch (Exception ex)
                                {
                                    logger.LogError("Exception thrown: {0}", ex.ToString());
                                    throw;

                                }
                            }
                        }
                    }
                    else
                    {
                        // Single process: one job carries every collected user, comma-joined, as
                        // the participants of the main swimlane.
                        logger.LogInformation("BRANCH: Single Process is true.");
                        logger.LogInformation("About to create list of users.");

                        // Joined strings for all collected users, built once for the single job.
                        String loginNames = "";
                        String emails = "";
                        String displayNames = "";
                        String userIds = "";
                        bool addSeparator = false;
                        // userInGroup is filled by the site-group path or by the reference-data
                        // path. The joined strings follow the same order as that list.
                        foreach (UsersForRoleModel user in userInGroup)
                        {
                            if (addSeparator)
                                loginNames = loginNames + ",";
                            loginNames = loginNames + user.UserName;
                            if (addSeparator)
                                emails = emails + ",";
                            emails = emails + user.Email;
                            if (addSeparator)
                                displayNames = displayNames + ",";
                            displayNames = displayNames + user.DisplayName;
                            if (addSeparator)
                                userIds = userIds + ",";
                            userIds = userIds + user.UserId.ToString();
                            addSeparator = true;
                        }

                        try
                        {
                            logger.LogInformation("About to create a new list item.");
                            DateTime startTime = DateTime.UtcNow;

                            Dictionary<object, object> jobParams = new Dictionary<object, object>();
                            Dictionary<object, object> jobParameters = new Dictionary<object, object>();
                            Dictionary<object, object> jobDataParams = new Dictionary<object, object>();
                            Dictionary<object, object> sourcevalue = new Dictionary<object, object>();
                            Dictionary<object, object> destinationvalue = new Dictionary<object, object>();


                            // The single job carries the same base parameters as the other paths,
                            // apart from the keys noted below.
                            jobParams.Add("Executor", Constants.FormProcessLaunchExecutor);

                            jobParams.Add("TenantId", Convert.ToString(TenantId));
                            jobParams.Add("TeamspaceId", Convert.ToString(TeamSpaceId));
                            jobParams.Add("HostName", hostName);
                            jobParams.Add("ListId", Convert.ToString(listId));
                            jobParams.Add("WebId", webId);
                            jobParams.Add("ListName", listName);
                            jobParams.Add("ProcessId", Convert.ToString(processId));
                            jobParams.Add("ProcessDefId", Convert.ToString(processDefId));
                            jobParams.Add("AssignmentId", Convert.ToString(assignmentId));
                            jobParams.Add("Tag", Convert.ToString(internalTag));
                            jobParams.Add("PluginSync", Convert.ToString(pluginSync));
                            // Unlike the other paths, this job does not include Arguments,
                            // SwimLanes or any plural participant keys.
                            jobParams.Add("ItemId", Convert.ToString(ItemId));

                            jobParams.Add("NodeName", nodeName);
                            jobParams.Add("ProcessDataItemType", librarytype);
                            jobParams.Add("RelativeURL", relativeURL);
                            jobParams.Add("app", app);
                            jobParams.Add("library", capLibrary);
                            jobParams.Add("UserId", finxContext.LoggedInUserId.ToString());
                            jobParams.Add("ProcessName", capProcessName);
                            jobParams.Add("ProcessDefinitionName", plugin.processDefinitionName);
                            if (plugin.originalReferenceId != null)
                            {
                                jobParams.Add("SourceReferenceId", plugin.originalReferenceId);
                            }

                            jobParams.Add("FormName", plugin.formName);
                            jobParams.Add("SwimLane", capSwimLane);
                            // All collected users become participants of the main swimlane in one
                            // process.
                            jobParams.Add("ParticipantLoginName", loginNames);
                            jobParams.Add("ParticipantId", userIds);
                            jobParams.Add("ParticipantName", displayNames);
                            jobParams.Add("ParticipantEmail", emails);
                            jobParams.Add("ParentProcessId", plugin.processId.ToString());
                            jobParams.Add("AutoSync", plugin.autoSync.ToString().ToLower());
                            jobParams.Add("ResolveSwimlanes", plugin.bRunChildParticipantResolvers.ToString().ToLower());

                            if (plugin.sourceFields != null && plugin.sourceFields.Length > 0)
                            {
                                for (int index = 0; index < plugin.sourceFields.Length; index++)
                                {
                                    sourcevalue.Add("string" + index.ToString(), plugin.sourceFields[index]);
                                }

                                jobParams.Add("SourceFields", sourcevalue);

                                for (int index = 0; index < plugin.destinationFields.Length; index++)
                                {
                                    destinationvalue.Add("string" + index.ToString(), plugin.destinationFields[index]);
                                }

                                jobParams.Add("DestinationFields", destinationvalue);
                            }

                            jobDataParams.Add(Constants.WFFormProcessLaunchData, jobParams);

                            var jobID = Guid.NewGuid();


                            var job = new JobModel
                            {
                                JobData = jobDataParams,
                                MoreInfo = "",
                                StartDate = startTime,
                                JobId = jobID,
                                Type = Constants.FormProcessLaunch,
                                CreatedBy = finxContext.LoggedInUserId,
                                ClassName = Constants.FormProcessLaunchExecutor,
                                AssignmentId = assignmentId,
                                TenantId = TenantId,
                                TeamspaceId = TeamSpaceId,
                                RunnerUserName = "",
                                Comments = "",
                                CronExpression = "",
                                ProcessId = processId,
                                ProductType = ProductType.FormDesigner,
                                FileId = ItemId,
                                FileStoreId = listId,
                                JobName = "Form ProcessLaunch"
                            };

                            // Only this one job is queued on this path.
                            Task<bool> task = Task.Run(async () => await jobManager.AddJob(job, false, 3));
                            task.Wait();
                            var addResult = task.Result;

                        }
                        catch (Exception ex)
                        {
                            logger.LogError("Exception thrown: {0}", ex.ToString());
                            throw;
                        }                        
                    }
                    }
                }
            catch (Exception e)
            {
                logger.LogError("Exception thrown: {0}", e.ToString());
                throw;
            } 
            // Logged only when the launch phase completes without an exception.
            logger.LogDebug("Exiting");
        }

        /*
         * This method kicks off the plugin based on the parameter configuration.
         */
        public bool OnWorkFlowEvent()
        {
            logger.LogDebug("Entering");
            logger.LogInformation("About to process action parameters.");

            // Later lookups use lower-case literal keys such as "singleprocess". Keys are also
            // lower-cased for the switch below.
            Hashtable h = ParseArguments(arguments, false);
            string capSite = null;
            // Locals filled by the switch below and copied to fields only at the end, after all
            // parsing is done.
            string capProcessName = null;
            string capForm = null;
            string capSiteGroup = null;
            string capSwimLane = null;
            // Additional swimlanes and their user columns, built in pairs after the switch.
            var capSwimLanes = new ArrayList();
            bool capNewThread = false;
            string capUserSite = null;
            string capUserLibrary = null;
            string capUserSolution = null;
            string capUserColumn = null;
            string capQuery = null;
            string capGroupColumn = null;

            List<string> capUserColumns = new List<string>();

            // Keyed by the numeric suffix of "sourcefieldN" and "destinationfieldN", so a source
            // and destination with the same suffix pair up.
            Hashtable sourceFieldHash = new Hashtable();
            Hashtable destinationFieldHash = new Hashtable();
            // Created fresh before the switch adds to them, so entries from an earlier call do not
            // carry over.
            this.repeatingSectionSourceFields = new ArrayList();
            this.repeatingsectionDestinationFields = new ArrayList();
            bool capSingleProcess = false;
            // An absent key reads as null from the Hashtable, which leaves the default of false.
            if (h["singleprocess"] != null)
            {
                // Argument substitutions are applied before the flag is tested, so the value can
                // come from process data.
                capSingleProcess = SVUtility.IsAffirmative(this.ProcessArgumentSubstitutions(((string)h["singleprocess"])));
            }
            bool capAutoSync = false;
            if (h["autosyncfields"] != null)
            {
                capAutoSync = SVUtility.IsAffirmative(this.ProcessArgumentSubstitutions((string)h["autosyncfields"]));
            }


            // Every argument key is visited. Keys not named in a case fall to the default, where
            // only source and destination field keys are kept.
            foreach (string key in h.Keys)
            {
                // h[key] uses the key as stored, so the lookup finds the entry whatever its case.
                switch (key.ToLower())
                {
                    case "app":
                        // Substitution lets the value come from process data. The query,
                        // groupcolumn, repeatinggroup and XPath keys skip this step.
                        app = this.ProcessArgumentSubstitutions(((string)h[key]));
                        break;
                    case "library":
                        library = this.ProcessArgumentSubstitutions(((string)h[key]));
                        break;
                    case "processname":
                        capProcessName = this.ProcessArgumentSubstitutions((String)h[key]);
                        break;
                    case "form":
                        capForm = this.ProcessArgumentSubstitutions((String)h[key]);
                        break;
                    case "appgroup":
                        capSiteGroup = this.ProcessArgumentSubstitutions((String)h[key]);
                        break;
                    case "swimlane":
                        capSwimLane = this.ProcessArgumentSubstitutions((String)h[key]);
                        break;                    
                    case "newthread":
                        capNewThread = SVUtility.IsAffirmative((string)h[key]);
                        break;
                    case "userapp":
                        capUserSite = this.ProcessArgumentSubstitutions((String)h[key]);
                        break;
                    case "userlibrary":
                        capUserLibrary = this.ProcessArgumentSubstitutions((String)h[key]);
                        break;
                    case "usersolution":
                        capUserSolution = this.ProcessArgumentSubstitutions((String)h[key]);
                        break;
                    case "usercolumn":
                        capUserColumn = this.ProcessArgumentSubstitutions((String)h[key]);
                        break;
                    case "query":
                        // The query is stored without substitution. Form values are put in later
                        // through the "@[my:...]" placeholders.
                        capQuery = (String)h[key];
                        break;
                    case "groupcolumn":
                        // Taken as written, without substitution.
                        capGroupColumn = (String)h[key];
                        break;
                    case "repeatinggroupfieldxpath":
                        // An unnumbered key is added first. Numbered keys from 0 upward are
                        // appended after the loop, so the unnumbered entry takes position 0 when
                        // present.
                        repeatingSectionSourceFields.Add((string)h[key]);
                        break;
                    case "fielddestinationxpath":
                        // The unnumbered destination XPath is added on its own and lines up with
                        // the unnumbered source XPath only when both keys are present.
                        repeatingsectionDestinationFields.Add((string)h[key]);
                        break;
                    case "repeatinggroup":
                        // Written straight to the field without substitution. It keeps its earlier
                        // value when the key is absent.
                        repeatingGroup = (String)h[key];
                        break;
                    case "resolveswimlanes":
                        // TryParse sets the flag to false when the value does not parse.
                        bool.TryParse((string)h[key], out this.bRunChildParticipantResolvers);
                        break;
                    default:
                        // A key such as "sourcefield2" is stored under the suffix "2" and paired
                        // with "destinationfield2" through that suffix.
                        if (key.StartsWith("sourcefield"))
                        {
                            logger.LogDebug("Found a source field.");
                            // For example, "sourcefield2" gives the suffix "2".
                            string sourceFieldName = key.Substring("sourcefield".Length);
                            sourceFieldHash[sourceFieldName] = (string)h[key];
                        }
                        else if (key.StartsWith("destinationfield"))
                        {
                            logger.LogDebug("Found a destination field.");
                            string destinationFieldName = key.Substring("destinationfield".Length);
                            destinationFieldHash[destinationFieldName] = (string)h[key];
                        }
                        break;
                }
            }

            // Index 0 is taken when both parts are non-null. The numbered loop below also requires
            // both to be non-empty.
            if (((string)h["swimlane0"]) != null && ((string)h["usercolumn0"]) != null)
            {
                // The raw Hashtable value is added, so this entry is an object that later code
                // casts to String.
                capSwimLanes.Add(h["swimlane0"]);
                capUserColumns.Add(h["usercolumn0"].ToString());
            }

            // Collection stops at the first index missing either part. For example, swimlane1,
            // swimlane2 and swimlane4 yield only 1 and 2. The lists stay parallel: swimlane n goes
            // with user column n.
            for (int swimLaneIndex = 1; ; swimLaneIndex++)
            {
                // A missing key reads as null, which ends the loop at the first gap.
                string additionalSwimLane = (string)h["swimlane" + swimLaneIndex.ToString()];
                string additionalUserColumn = (string)h["usercolumn" + swimLaneIndex.ToString()];

                if (additionalSwimLane != null && additionalSwimLane.Length > 0 && additionalUserColumn != null && additionalUserColumn.Length > 0)
                {
                    capSwimLanes.Add(additionalSwimLane);
                    capUserColumns.Add(additionalUserColumn);
                }
                else
                {
                    break;
                }
            }


            // As with swimlane0, index 0 needs only non-null values and accepts empty strings.
            if (((string)h["repeatinggroupfieldxpath0"]) != null && ((string)h["fielddestinationxpath0"]) != null)
            {
                this.repeatingSectionSourceFields.Add((string)h["repeatinggroupfieldxpath0"]);
                this.repeatingsectionDestinationFields.Add((string)h["fielddestinationxpath0"]);
            }

            // Same rule for repeating-section field pairs: collection stops at the first gap, and
            // source n pairs with destination n.
            for (int swimLaneIndex = 1; ; swimLaneIndex++)
            {
                string sourceField = (string)h["repeatinggroupfieldxpath" + swimLaneIndex.ToString()];
                string destinationField = (string)h["fielddestinationxpath" + swimLaneIndex.ToString()];
                if (sourceField != null && sourceField.Length > 0 &&
                  destinationField != null && destinationField.Length > 0)
                {
                    this.repeatingSectionSourceFields.Add(sourceField);
                    this.repeatingsectionDestinationFields.Add(destinationField);
                }
                else
                {
                    break;
                }
            }




            // Without any sourcefield keys, sourceFields and destinationFields keep whatever they
            // held before.
            if (sourceFieldHash.Count > 0)
            {
                logger.LogInformation("Source fields are present.");
                ArrayList sourcelArrayList = new ArrayList();
                ArrayList destinationArrayList = new ArrayList();
                // Both arrays are built in one pass over the same keys, so they stay paired even
                // though Hashtable order is arbitrary. A source without a matching destination
                // gives a null destination entry.
                foreach (string key in sourceFieldHash.Keys)
                {
                    sourcelArrayList.Add(sourceFieldHash[key]);
                    // A source suffix with no destination gives null here, because the Hashtable
                    // indexer returns null for a missing key.
                    destinationArrayList.Add(destinationFieldHash[key]);
                }

                // ToArray(typeof(string)) returns an Array of strings, which is cast to String[].
                sourceFields = (String[])sourcelArrayList.ToArray(typeof(string));
                destinationFields = (String[])destinationArrayList.ToArray(typeof(string));
            }

            logger.LogInformation("Processed action parameters.");
            // Logged when there is no main swimlane and the reference location is incomplete.
            // Processing continues after the log entry.
            if ((capSwimLane == null || capSwimLane.Length == 0) && ((capUserSite == null || capUserSite.Length == 0) || (capUserSolution == null || capUserSolution.Length == 0) || (capUserColumn == null || capUserColumn.Length == 0)))
            {
                logger.LogError("Missing arguments.  Throwing an exception.");
            }


            if ((capSite == null || capSite.Length == 0) || (capProcessName == null || capProcessName.Length == 0) || (capForm == null || capForm.Length == 0) || (capSwimLane == null || capSwimLane.Length == 0))
            {
                logger.LogInformation("Missing arguments.  Throwing an exception.");
            }

            // The guard skips building the debug lines when debug logging is off.
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Site: {0}", capSite);
                logger.LogDebug("Process Definition Name: {0}", capProcessName);
                logger.LogDebug("Form: {0}", capForm);
                logger.LogDebug("Site Group: {0}", capSiteGroup);
                logger.LogDebug("Swimlane: {0}", capSwimLane);
                logger.LogDebug("Host Name: {0}", hostName);
                logger.LogDebug("List Id: {0}", listId);
                logger.LogDebug("List Name: {0}", listName);
                logger.LogDebug("Web Id: {0}", webId);
                logger.LogDebug("Relative Url: {0}", relativeURL);
                logger.LogDebug("Process Id: {0}", processId);
                logger.LogDebug("Assignment Id: {0}", assignmentId);
                logger.LogDebug("Single Process: {0}", capSingleProcess);
                logger.LogDebug("User Site: {0}", capUserSite);
                logger.LogDebug("User List: {0}", capUserSolution);
                logger.LogDebug("User Column: {0}", capUserColumn);
                logger.LogDebug("Group Column: {0}", capGroupColumn);
                logger.LogDebug("Additional Swimlanes Count: {0}", capSwimLanes.Count);
                logger.LogDebug("Additional User Column Count: {0}", capUserColumns.Count);

                for (int index = 0; index < capSwimLanes.Count; index++)
                {
                    logger.LogDebug("Addition Swimlane {0}: {1}", (index + 1).ToString(), capSwimLanes[index]);
                }

                for (int index = 0; index < capUserColumns.Count; index++)
                {
                    logger.LogDebug("Addition User Column {0}: {1}", (index + 1).ToString(), capUserColumns[index]);
                }

            }

            // The process name gets the local time appended in the current culture's default
            // format. For example, "Leave" becomes "Leave - " followed by that date and time.
            var appName = capProcessName + " - " + DateTime.Now;
            // Copies the parsed values into the fields that InsertListItems reads.
            processDefinitionName = capProcessName;
            processName = appName;
            siteGroup = capSiteGroup;
            swimLane = capSwimLane;
            formName = capForm;
            userSite = capUserSite;
            userLibrary = capUserLibrary;
            userSolution = capUserSolution;
            userColumn = capUserColumn;
            swimLanes = capSwimLanes;
            userColumns = capUserColumns;
            // Stored raw. InsertListItems replaces "&quot;" in it and fills in the placeholders.
            query = capQuery;
            groupColumn = capGroupColumn;
            singleProcess = capSingleProcess;
            autoSync = capAutoSync;

            // Fields must be set before this call. InsertListItems reads them through the plugin
            // instance it is given.
            this.InsertListItems(this);

            logger.LogDebug("Exiting");
            return true;
        }

        /// <summary>
        /// Called only during placeholder substitution in the repeating-section branch. The plain
        /// reference branch sends its query with no form values filled in.
        /// </summary>
        private static string QuoteQueryLiteral(string value)
        {
            // Wraps a form value as a single-quoted query literal and doubles any embedded quote.
            // For example, O'Brien becomes 'O''Brien'. A null value becomes the empty literal ''.
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Called once per user value, so a reference row with two extra columns costs three
        /// blocking lookups: one for the main column and one for each extra column.
        /// </summary>
        private UserModel ResolveUser(String theUser)
        {
            // Blocks on the lookup. It returns the service response's payload, which callers treat
            // as unresolved when null.
            return (Task.Run(async () => await userService.GetByName(theUser))).Result.Result;
        }
    }


}
