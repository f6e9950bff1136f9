/*
 * Writes details of the current user, the current time and the current activity into nodes of the
 * form XML that each current user control points at by XPath. For each control, every known
 * property that holds a non-empty XPath is looked up in theXmlDocument with the given namespace
 * manager. The node found is overwritten when refresh applies, or when it is still empty. The
 * document is changed in place, and the returned list reports only which date nodes were written.
 */
using System.Collections;
using System.Xml;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Models;
using MelriTro.Workflow;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using MelriTro.Workflow.Shared;
using MelriTro.WF.Interfaces;

namespace MelriTro.WF.Services.FormControlsRendering
{
    /// <summary>
    /// Class that contains services related to the Workflow Form Current User Control.
    /// </summary>
    public class CurrentUserControlService : ICurrentUserControlService
    {
        private readonly ILogger<CurrentUserControlService> _logger;
        private readonly ILoggerFactory _loggerFactory;

        public CurrentUserControlService(ILogger<CurrentUserControlService> logger, ILoggerFactory loggerFactory)
        {
            _logger = logger;
            _loggerFactory = loggerFactory;
        }

        /// <summary>
        /// Update the Form Xml with the Workflow Form Current User Controls.
        /// </summary>
        /// <param name="fz"></param>
        /// <param name="theXmlDocument"></param>
        /// <param name="theNamespaceManager"></param>
        /// <param name="currentUser"></param>
        /// <param name="currentActivity"></param>
        /// <param name="currentAssignment"></param>
        /// <returns>The list of form nodes that were updated.</returns>
        public List<string> UpdateXml(FormZombie fz, bool resubmit, XmlDocument theXmlDocument, XmlNamespaceManager theNamespaceManager, UserModel currentUser, WFActivityDefModel currentActivity, WFAssignmentModel currentAssignment)
        {
            _logger.LogInformation("About to process the Current User Controls.");

            var updatedNodes = new List<string>();
            var currentUserControls = fz.CurrentUserControls;
            if (currentUserControls.Count > 0)
            {
                foreach (Hashtable currentUserControl in currentUserControls)
                {
                    // A missing Autorefresh value is null, which is not "0", so such controls
                    // refresh on every call.
                    var refresh = resubmit || ((string)currentUserControl["Autorefresh"]) != "0";

                    // The guard avoids building nine debug entries when debug logging is off.
                    if (_logger.IsEnabled(LogLevel.Debug))
                    {
                        _logger.LogDebug("About to process the Current User Control bound to '{0}'.", (string)currentUserControl["xd:binding"]);
                        _logger.LogDebug("XPath for 'UserName', Value '{0}'.", currentUserControl["UserName"]);
                        _logger.LogDebug("XPath for 'LoginName', Value '{0}'.", currentUserControl["LoginName"]);
                        _logger.LogDebug("XPath for 'UserNameOnly', Value '{0}'.", currentUserControl["UserNameOnly"]);
                        _logger.LogDebug("XPath for 'UserId', Value '{0}'.", currentUserControl["UserId"]);
                        _logger.LogDebug("XPath for 'CurrentDate', Value '{0}'.", currentUserControl["CurrentDate"]);
                        _logger.LogDebug("XPath for 'EMail', Value '{0}'.", currentUserControl["EMail"]);
                        _logger.LogDebug("XPath for 'TaskName', Value '{0}'.", currentUserControl["TaskName"]);
                        _logger.LogDebug("XPath for 'TaskDescription', Value '{0}'.", currentUserControl["TaskDescription"]);
                        _logger.LogDebug("Refresh: {0}", refresh);
                    }

                    var xpath = (string)currentUserControl["UserName"];
                    if (!string.IsNullOrEmpty(xpath))
                    {
                        // Only the first node matching the XPath is written; any other matches
                        // keep their text.
                        var userNameNode = theXmlDocument.SelectSingleNode(xpath, theNamespaceManager);
                        if (userNameNode != null)
                        {
                            _logger.LogDebug("Display Name node found. Node.InnerText: {0}", userNameNode.InnerText);

                            if (refresh || string.IsNullOrEmpty(userNameNode.InnerText))
                            {
                                var displayName = currentUser.DisplayName;
                                userNameNode.InnerText = displayName;

                                _logger.LogInformation("Updated the UserName value: '{0}'.", displayName);
                            }
                        }
                    }

                    xpath = (string)currentUserControl["UserNameOnly"];
                    if (!string.IsNullOrEmpty(xpath))
                    {
                        var userNameOnlyNode = theXmlDocument.SelectSingleNode(xpath, theNamespaceManager);
                        if (userNameOnlyNode != null)
                        {
                            _logger.LogDebug("User Name node found. Node.InnerText: {0}", userNameOnlyNode.InnerText);

                            if (refresh || string.IsNullOrEmpty(userNameOnlyNode.InnerText))
                            {
                                var userName = currentUser.UserName;
                                if (userName.Contains("\\"))
                                {
                                    // Slashes are an illegal character, and are rejected by encodeXml.
                                    userName = userName.Substring(userName.LastIndexOf("\\") + 1);
                                }
                                else if (userName.Contains("/"))
                                {
                                    // Slashes are an illegal character, and are rejected by encodeXml.
                                    userName = userName.Substring(userName.LastIndexOf("/") + 1);
                                }
                                userNameOnlyNode.InnerText = userName;

                                _logger.LogInformation("Updated the UserName value: '{0}'.", userName);
                            }
                        }
                    }

                    xpath = (string)currentUserControl["LoginName"];
                    if (!string.IsNullOrEmpty(xpath))
                    {
                        var loginNameNode = theXmlDocument.SelectSingleNode(xpath, theNamespaceManager);
                        if (loginNameNode != null)
                        {
                            _logger.LogDebug("LoginName node found. Node.InnerText: {0}", loginNameNode.InnerText);

                            if (refresh || string.IsNullOrEmpty(loginNameNode.InnerText))
                            {
                                // Unlike the UserNameOnly node, the login name is written in full,
                                // prefix included.
                                loginNameNode.InnerText = currentUser.UserName;

                                _logger.LogInformation("Updated the LoginName value: '{0}'.", currentUser.UserName);
                            }
                        }
                    }

                    xpath = (string)currentUserControl["UserId"];
                    if (!string.IsNullOrEmpty(xpath))
                    {
                        var userIdNode = theXmlDocument.SelectSingleNode(xpath, theNamespaceManager);
                        if (userIdNode != null)
                        {
                            _logger.LogDebug("UserId node found. Node.InnerText: {0}", userIdNode.InnerText);

                            if (refresh || string.IsNullOrEmpty(userIdNode.InnerText))
                            {
                                // The numeric id is stored in its default string form.
                                userIdNode.InnerText = currentUser.UserId.ToString();
                                _logger.LogInformation("Updated the UserId value: '{0}'.", userIdNode.InnerText);
                            }
                        }
                    }

                    xpath = (string)currentUserControl["CurrentDate"];
                    if (!string.IsNullOrEmpty(xpath))
                    {
                        XmlNode dateNode = theXmlDocument.SelectSingleNode(xpath, theNamespaceManager);
                        if (dateNode != null)
                        {
                            _logger.LogDebug("Found the CurrentDate node. Node.InnerText: {0}", dateNode.InnerText);

                            if (refresh || string.IsNullOrEmpty(dateNode.InnerText))
                            {
                                // The time is taken in UTC and formatted by a shared helper, so a
                                // refreshing control gets a new timestamp on each pass.
                                dateNode.InnerText = SVUtility.GetUtcFormatTime(System.DateTime.UtcNow);
                                // The CurrentDate XPath is the only one added to the returned
                                // list; with two controls that both write dates, both XPaths are
                                // returned in control order.
                                updatedNodes.Add(xpath);

                                _logger.LogInformation("Updated the CurrentDate value: '{0}'.", dateNode.InnerText);
                            }
                        }
                    }

                    xpath = (string)currentUserControl["EMail"];
                    if (!string.IsNullOrEmpty(xpath))
                    {
                        var eMailNode = theXmlDocument.SelectSingleNode(xpath, theNamespaceManager);
                        if (eMailNode != null)
                        {
                            _logger.LogDebug("Found the EMail node. Node.InnerText: {0}", eMailNode.InnerText);

                            if (refresh || string.IsNullOrEmpty(eMailNode.InnerText))
                            {
                                eMailNode.InnerText = currentUser.Email;
                                _logger.LogInformation("Updated the EMail value: '{0}'.", eMailNode.InnerText);
                            }
                        }
                    }

                    string taskName = null;
                    string taskDescription = null;
                    xpath = (string)currentUserControl["TaskName"];
                    if (!string.IsNullOrEmpty(xpath))
                    {
                        XmlNode node = theXmlDocument.SelectSingleNode(xpath, theNamespaceManager);
                        if (node != null)
                        {
                            _logger.LogDebug("Found the Task Name node. Node.InnerText: {0}", node.InnerText);

                            if (refresh || string.IsNullOrEmpty(node.InnerText))
                            {
                                // The name is read from currentActivity, but only when
                                // currentAssignment is non-null; with no assignment the node keeps
                                // its current text, even when refresh applies.
                                if (currentAssignment != null)
                                {
                                    _logger.LogInformation("About to get the WFActivityDef.");                                    
                                    taskName = currentActivity.Name;
                                    node.InnerText = taskName;
                                    _logger.LogInformation("Updated the TaskName value: '{0}'.", taskName);
                                }
                                else
                                {
                                    _logger.LogInformation("The assignment id was 0.  No definition retrieved.");
                                }
                            }
                        }
                    }
                
                    xpath = (string)currentUserControl["TaskDescription"];
                    if (!string.IsNullOrEmpty(xpath))
                    {
                        var node = theXmlDocument.SelectSingleNode(xpath, theNamespaceManager);
                        if (node != null)
                        {
                            _logger.LogDebug("Found the Task Description node. Node.InnerText: {0}", node.InnerText);

                            if (refresh || string.IsNullOrEmpty(node.InnerText))
                            {
                                // taskDescription starts as null for each control, so the
                                // description comes from currentActivity when an assignment is
                                // present; without one, nothing is written and the node is left as
                                // it was.
                                if (taskDescription == null)
                                {
                                    if (currentAssignment != null)
                                    {
                                        taskDescription = currentActivity.Description;
                                        _logger.LogInformation("Found the Task Description.");
                                    }
                                    else
                                    {
                                        _logger.LogInformation("The assignment id was 0.  No definition retrieved.");
                                    }
                                }

                                if (taskDescription != null)
                                {
                                    node.InnerText = taskDescription;
                                    _logger.LogInformation("Updated the Task Description value: '{0}'.", taskDescription);
                                }
                            }
                        }
                    }
                }
            }
            // The list is empty when there are no controls or when no date node was written.
            return updatedNodes;
        }
    }
}
