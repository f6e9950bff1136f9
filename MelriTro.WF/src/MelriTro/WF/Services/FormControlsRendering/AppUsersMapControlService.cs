/*
 * Fills in user details next to user references already entered on a form. For each user-map
 * control, every node matched by its source XPath is read. A user is found by login name, email or
 * display name, depending on the text's shape. The user is then checked against the current
 * teamspace. The login, full name and email target nodes near that source node are then filled,
 * but only where they are still empty.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Threading.Tasks;
using System.Xml;
using MelriTro.DAL;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow.Shared;
using MelriTro.WF.Interfaces;
using System.Linq;

namespace MelriTro.WF.Services.FormControlsRendering
{
    public class AppUsersMapControlService:IAppUsersMapControlService
    {
        private readonly ILogger<AppUsersMapControlService> _logger;
        private readonly ITeamSpaceService _teamspaceService;
        private readonly IUserService _userService;
        private readonly FinxContext _finxContext;

        public AppUsersMapControlService(FinxContext finxContext, ILogger<AppUsersMapControlService> logger, ITeamSpaceService teamspaceService, IUserService userService) {
            _logger = logger;
            _teamspaceService = teamspaceService;
            _userService = userService;
            _finxContext = finxContext;
        }
        /// <summary>
        /// Works on theXmlDocument in place. The target XPaths are cut down to their last step and
        /// resolved from each source node, so each source node gets its own copy of the user
        /// fields.
        /// </summary>
        public async Task UpdateXml(FormZombie fz, XmlDocument theXmlDocument, XmlNamespaceManager theNamespaceManager) {
            _logger.LogInformation("About to process SharePoint User Map Controls.");
            ArrayList theList = fz.SharePointUserMapControls;
            foreach(Hashtable h in theList)
            {
                string theSourceXPath = (string)h["SourceXPath"];
                _logger.LogDebug("Source XPath: {0}", theSourceXPath);
                // A control with a blank SourceXPath, or one whose XPath matches no nodes, is
                // skipped entirely.
                if (!string.IsNullOrEmpty(theSourceXPath))
                {
                    XmlNodeList theSourceNodes = theXmlDocument.SelectNodes(theSourceXPath, theNamespaceManager);
                    if (theSourceNodes != null && theSourceNodes.Count > 0)
                    {
                        string theLoginNameXPath = (string)h["LoginNameXPath"];
                        string theFullNameXPath = (string)h["FullNameXPath"];
                        string theEmailXPath = (string)h["EmailXPath"];
                        if (_logger.IsEnabled(LogLevel.Debug))
                        {
                            _logger.LogDebug("Login Name XPath: {0}", theLoginNameXPath);
                            _logger.LogDebug("Full Name XPath: {0}", theFullNameXPath);
                            _logger.LogDebug("Email XPath: {0}", theEmailXPath);
                        }

                        // Keeps only the final path step so it can be looked up from the source
                        // node. Example: "/my:form/my:Approver/my:LoginName" becomes
                        // "my:LoginName"; a value with no "/" is used unchanged.
                        if (theLoginNameXPath != null)
                        {
                            int idx = theLoginNameXPath.LastIndexOf("/");
                            if (idx != -1)
                            {
                                theLoginNameXPath = theLoginNameXPath.Substring(idx + 1);
                            }
                        }
                        if (theFullNameXPath != null)
                        {
                            int idx = theFullNameXPath.LastIndexOf("/");
                            if (idx != -1)
                            {
                                theFullNameXPath = theFullNameXPath.Substring(idx + 1);
                            }
                        }
                        if (theEmailXPath != null)
                        {
                            int idx = theEmailXPath.LastIndexOf("/");
                            if (idx != -1)
                            {
                                theEmailXPath = theEmailXPath.Substring(idx + 1);
                            }
                        }

                        OdataUserModel theUser = null;
                        // Each source node is resolved on its own, so repeated entries such as
                        // rows of a repeating section can each map to a different user.
                        foreach (XmlNode theSourceNode in theSourceNodes)
                        {
                            _logger.LogDebug("Source Node Contents: {0}", theSourceNode.InnerText);
                            // If the source node contains a back slash, user login name will be used for retrieval
                            if (theSourceNode.InnerText.IndexOf("\\") != -1)
                            {
                                _logger.LogInformation("Retrieving based on user name.");
                                // Each source node fetches the full user list again. Matching
                                // trims the node text and ignores case on both sides, and the
                                // first match wins.
                                theUser = _userService.GetUsers().Result.FirstOrDefault(u => u.UserName.ToLower() == theSourceNode.InnerText.Trim().ToLower());
                            }
                            // If the source node contains an @ sign, email will be used for retrieval
                            else if (theSourceNode.InnerText.IndexOf("@") != -1)
                            {
                                _logger.LogInformation("Retrieving based on email.");
                                theUser = _userService.GetUsers().Result.FirstOrDefault(u => u.Email.ToLower() == theSourceNode.InnerText.Trim().ToLower());
                            }
                            // Otherwise, full name will be used for retrieval
                            else
                            {
                                _logger.LogInformation("Retrieving based on full name.");
                                theUser = _userService.GetUsers().Result.FirstOrDefault(u => u.DisplayName.ToLower() == theSourceNode.InnerText.Trim().ToLower());
                            }
                            // A found user is dropped when not a valid member of the current
                            // teamspace. If the teamspace lookup returns null, the user is kept
                            // without this check.
                            if (theUser != null)
                            {
                                var currentTeamspace = (await _teamspaceService.GetById(_finxContext.TeamspaceId.Value)).Result;
                                if (currentTeamspace != null)
                                {
                                    var isValidUser = await _userService.IsValidTeamspaceUser(theUser.UserId, currentTeamspace.SSID);
                                    if (isValidUser == false)
                                    {
                                        theUser = null;
                                    }
                                }
                            }
                            if (theUser != null)
                            {
                                _logger.LogInformation("Retrieved user was non-null.");
                                if (_logger.IsEnabled(LogLevel.Debug))
                                {
                                    _logger.LogDebug("Full Name: {0}", theUser.DisplayName);
                                    _logger.LogDebug("Email: {0}", theUser.Email);
                                    _logger.LogDebug("Login Name: {0}", theUser.UserName);
                                }

                                // A target node is written only when it exists and its text is
                                // empty, so values already on the form are never overwritten. A
                                // missing node is silently skipped.
                                if (!string.IsNullOrEmpty(theLoginNameXPath))
                                {
                                    XmlNode theNode = SVCoreUtility.FindNode(theSourceNode, theNamespaceManager, theLoginNameXPath);
                                    if (theNode != null && theNode.InnerText.Length == 0)
                                    {
                                        _logger.LogInformation("Got the login name node.");
                                        theNode.InnerText = theUser.UserName;
                                    }
                                }
                                if (!string.IsNullOrEmpty(theFullNameXPath))
                                {
                                    XmlNode theNode = SVCoreUtility.FindNode(theSourceNode, theNamespaceManager, theFullNameXPath);
                                    if (theNode != null && theNode.InnerText.Length == 0)
                                    {
                                        _logger.LogInformation("Got the full name node.");
                                        theNode.InnerText = theUser.DisplayName;
                                    }
                                }
                                if (!string.IsNullOrEmpty(theEmailXPath))
                                {
                                    XmlNode theNode = SVCoreUtility.FindNode(theSourceNode, theNamespaceManager, theEmailXPath);
                                    if (theNode != null && theNode.InnerText.Length == 0)
                                    {
                                        _logger.LogInformation("Got the email name node.");
                                        theNode.InnerText = theUser.Email;
                                    }
                                }
                            }
                        }
                        theUser = null;
                    }
                }
            }
        }
    }
}
