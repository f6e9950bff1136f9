/*
 * Fills repeating form sections with user rows when a form is first processed. For each users
 * control on the form, it either lists every user of a teamspace or lists the members of one or
 * more named groups. Each user becomes a row of XPath/value pairs. Each control's rows go to
 * SVUtility.InsertFormValues along with the form's repeating sections. The teamspace comes from
 * the control's Site name, or falls back to the current teamspace in FinxContext.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Interfaces;
using MelriTro.WF.Interfaces;

namespace MelriTro.WF.Services.FormControlsRendering
{
    public class AppUsersControlService:IAppUsersControlService
    {
        private readonly ILogger<AppUsersControlService> _logger;
        private readonly ITeamSpaceService _teamspaceService;
        private readonly IUserService _userService;
        private readonly IGroupService _groupService;
        /// <summary>
        /// Supplies the tenant id and the current teamspace id. Both are read through .Value, so
        /// each must hold a value whenever a branch that reads it runs, or Nullable.Value throws.
        /// </summary>
        private readonly FinxContext _finxContext;
        private readonly IArgumentProcessor _argumentProcessor;
        public AppUsersControlService(FinxContext finxContext, ILogger<AppUsersControlService> logger, ITeamSpaceService teamspaceService, IUserService userService, IGroupService groupService,IArgumentProcessor argumentProcessor) {
            _logger = logger;
            _teamspaceService = teamspaceService;
            _userService = userService;
            _groupService = groupService;
            _finxContext = finxContext;
            _argumentProcessor = argumentProcessor;
        }
        public async Task UpdateXml(FormZombie fz, string dataItemId, UserModel currentUser, XmlDocument formXmlDoc, XmlNamespaceManager xmlNamespaceManager, string siteUrl, string siteRelativeUrl, JObject promotedJson, bool isBeginning)
        {
            // The whole body, including the closing log line, runs only when isBeginning is true;
            // otherwise the method returns without touching formXmlDoc.
            if (isBeginning) { 
                _logger.LogInformation("About to process SharePoint Users Controls.");
            var theSharePointUsersControls = fz.SharePointUsersControls;
            foreach (Hashtable h in theSharePointUsersControls)
            {
                // Each element is one row: an ArrayList of two-element string arrays {targetXPath,
                // value}, one row per user.
                ArrayList theNewRows = new ArrayList();
                string appName = (string)h["Site"];
                string theSiteGroups = (string)h["SiteGroups"];
                string theLoginNameXPath = (string)h["LoginName"];
                string theFullNameXPath = (string)h["FullName"];
                string theEmailXPath = (string)h["Email"];
                string theGroupNameXPath = (string)h["GroupName"];
                // A blank SiteGroups setting means every user of the teamspace is listed; the
                // GroupName XPath is not used in this branch.
                if (string.IsNullOrEmpty(theSiteGroups))
                {
                    _logger.LogInformation("BRANCH: Site groups parameter is null or empty.");

                    Guid teamSpaceId = Guid.Empty;

                    // With no Site name the current teamspace is used. Otherwise the name is
                    // matched case-insensitively, and if no teamspace matches, teamSpaceId stays
                    // Guid.Empty and is passed on unchanged.
                    if (string.IsNullOrWhiteSpace(appName))
                        teamSpaceId = _finxContext.TeamspaceId.Value;
                    else
                    {
                        var foundTeamspace = _teamspaceService.GetTeamspaces().Result.FirstOrDefault(t => t.Name.ToLower() == appName.ToLower());
                        if (foundTeamspace != null)
                        {
                            teamSpaceId = foundTeamspace.TeamspaceId;
                        }
                    }
                    var allUsers = (await _userService.GetUsersOfTeamSpace(_finxContext.TenantId.Value, teamSpaceId)).Result;
                    // Sorts ascending by DisplayName with string.CompareTo, which is
                    // culture-sensitive, so rows are inserted in alphabetical display-name order.
                    allUsers.Sort(delegate (UsersForPermission user1, UsersForPermission user2) { return user1.DisplayName.CompareTo(user2.DisplayName); });
                    foreach (var theUser in allUsers)
                    {
                        ArrayList theNewRow = new ArrayList();
                        // Only XPaths configured on the control add a pair. A control with only
                        // FullName set gives rows that each hold a single pair.
                        if (!string.IsNullOrEmpty(theLoginNameXPath))
                        {
                            theNewRow.Add(new string[] { theLoginNameXPath, theUser.UserName });
                        }
                        if (!string.IsNullOrEmpty(theFullNameXPath))
                        {
                            theNewRow.Add(new string[] { theFullNameXPath, theUser.DisplayName });
                        }
                        if (!string.IsNullOrEmpty(theEmailXPath))
                        {
                            theNewRow.Add(new string[] { theEmailXPath, theUser.Email });
                        }
                        theNewRows.Add(theNewRow);
                    }
                }
                else
                {
                    _logger.LogInformation("BRANCH: Site groups parameter is NOT null or empty.");

                    // A leading "[" marks the setting as an argument expression to substitute
                    // against the form. If formXmlDoc is null, the raw text is split as it stands.
                    if (theSiteGroups.StartsWith("["))
                    {
                        if (formXmlDoc != null)
                        {
                            theSiteGroups = _argumentProcessor.ProcessArgumentSubstitutions(theSiteGroups, currentUser, formXmlDoc, xmlNamespaceManager, false, siteUrl, siteRelativeUrl, string.Empty, promotedJson);
                        }
                    }
                    // Example: "Approvers, Reviewers" yields "Approvers" and "Reviewers". Rows for
                    // Approvers come first, each group sorted separately, so a user in both groups
                    // appears twice.
                    string[] theSiteGroupArray = theSiteGroups.Split(new char[] { ',' });
                    theSiteGroupArray = SVCoreUtility.TrimStrings(theSiteGroupArray);

                    foreach (string theSiteGroup in theSiteGroupArray)
                    {
                        string sg = theSiteGroup.Trim();
                        // appName is overwritten with the current teamspace's name on the first
                        // group, so later groups skip this lookup. If no teamspace matches,
                        // appName stays blank and is passed as is.
                        if (string.IsNullOrWhiteSpace(appName))
                        {
                            var foundTeamspace = _teamspaceService.GetTeamspaces().Result.FirstOrDefault(t => t.TeamspaceId == _finxContext.TeamspaceId.Value);
                            if(foundTeamspace != null)
                            {
                                appName = foundTeamspace.Name;
                            }
                        }
                        var users = (await _groupService.GetUserInGroupByNameAndTeamspaceName(sg, appName)).Result;
                        // A group that returns null or no users adds no rows.
                        if (users != null && users.Count > 0)
                        {
                            users.Sort(delegate (UsersForRoleModel user1, UsersForRoleModel user2) { return user1.DisplayName.CompareTo(user2.DisplayName); });
                            _logger.LogDebug("Retrieved {0} users from site group {1}.", users.Count, sg);
                            foreach (var theSPUser in users)
                            {
                                ArrayList theNewRow = new ArrayList();
                                if (!string.IsNullOrEmpty(theLoginNameXPath))
                                {
                                    theNewRow.Add(new string[] { theLoginNameXPath, theSPUser.UserName });
                                }
                                if (!string.IsNullOrEmpty(theFullNameXPath))
                                {
                                    theNewRow.Add(new string[] { theFullNameXPath, theSPUser.DisplayName });
                                }
                                if (!string.IsNullOrEmpty(theEmailXPath))
                                {
                                    theNewRow.Add(new string[] { theEmailXPath, theSPUser.Email });
                                }
                                if (!string.IsNullOrEmpty(theGroupNameXPath))
                                {
                                    // Records which group the row came from; this is the only
                                    // branch that fills the GroupName column.
                                    theNewRow.Add(new string[] { theGroupNameXPath, sg });
                                }
                                theNewRows.Add(theNewRow);
                            }
                        }
                    }
                }
                // Runs once per control, even when theNewRows is empty.
                SVUtility.InsertFormValues(formXmlDoc, xmlNamespaceManager, fz.RepeatingSections, theNewRows);
            }
            _logger.LogInformation("Processed SharePoint Users Controls.");
            }
    }
    }
}
