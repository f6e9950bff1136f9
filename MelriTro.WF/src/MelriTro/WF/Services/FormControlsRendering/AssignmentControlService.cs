/*
 * Fills the workflow participant fields of a form's XML document from the data of a running
 * workflow process. For each assignment control of the form, it first sets an optional process due
 * date node. It then finds the activity named by the control's TaskName in the process definition
 * and gathers the process's assignments that share that activity's InternalTag. When the control
 * maps any participant field, each assignment writes its actor display name and email (looked up
 * through the user service), disposition text, note, due date and completion date. These go either
 * into its own cloned repeating-group row or straight into fixed nodes. The document is edited in
 * place, and the XPaths of the date nodes that were written are returned.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MelriTro.DAL.Entities;
using MelriTro.QMS;
using MelriTro.SharedInfra;
using MelriTro.SVRemotable;
using MelriTro.Workflow;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;
using MelriTro.WF.Interfaces;
using MelriTro.WF.Extensions;
using MelriTro.SharedInfra.IServices;
using MelriTro.DAL.Entities.WF;
using System.Threading.Tasks;

namespace MelriTro.WF.Services.FormControlsRendering
{
    /// <summary>
    /// Implements IAssignmentControlService. All fields are readonly and set only in the
    /// constructor, so the service keeps no state between calls to UpdateFormXml.
    /// </summary>
    public class AssignmentControlService: IAssignmentControlService
    {
        private readonly ILogger<AssignmentControlService> _logger;
        /// <summary>
        /// _finxContext and _loggerFactory are used here only to build the SVConfigurationContext
        /// passed to the configuration factory at the start of UpdateFormXml.
        /// </summary>
        private readonly FinxContext _finxContext;
        private readonly ILoggerFactory _loggerFactory;
        private readonly ConfigurationFactoryDefaultImpl _configurationFactoryDefaultImpl;
        /// <summary>
        /// Resolves an assignment's Actor user name to the user model whose DisplayName and Email
        /// are written into the form.
        /// </summary>
        private readonly IUserService _userService;

        /// <summary>
        /// Stores the injected collaborators unchanged; no work happens until UpdateFormXml runs.
        /// </summary>
        public AssignmentControlService(
            FinxContext finxContext,
            ILogger<AssignmentControlService> logger,
            ILoggerFactory loggerFactory,
            ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl,
            IUserService userService
        )
        {
            _finxContext = finxContext;
            _logger = logger;
            _loggerFactory = loggerFactory;
            _configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            _userService = userService;
        }
    
     /// <summary>
     /// Mutates theXmlDocument in place. The method reads two things from fz. AssignmentControls is
     /// a sequence of Hashtables keyed by ProcessDueDate, TaskName, ActorName, ActorEmail,
     /// ActorComment, Disposition, DueDate and CompletionDate; every value is an XPath except
     /// TaskName, which is an activity name. RepeatingSections is handed to the repeating-section
     /// helper. A missing key reads as null from a Hashtable, which the code treats as an unmapped
     /// field.
     /// </summary>
     public async Task<List<string>> UpdateFormXml(WFProcDefModel wFProcessDefModel, WFProcessModel theProcess, FormZombie fz, XmlDocument theXmlDocument, XmlNamespaceManager theNamespaceManager)
        {
            _logger.LogDebug("Entering");
           

            // Collects the XPath of every node that received a formatted date, in write order; it
            // stays empty when no date was written.
            List<string> dateFieldXPaths = new List<string>();
            // With a null process or document nothing is touched and an empty list comes back; fz
            // and wFProcessDefModel are used without such checks.
            if (theProcess != null && theXmlDocument != null)
            {
                SVConfigurationContext svConfigurationContext = new SVConfigurationContext(_finxContext, _loggerFactory);
                IConfiguration configuration = _configurationFactoryDefaultImpl.GetConfiguration(svConfigurationContext);

                // Each Hashtable is one assignment control, handled independently; if two controls
                // write to the same XPath, the later control's value remains.
                foreach (Hashtable h in fz.AssignmentControls)
                {
                    // The process-wide due date is written whether or not this control's TaskName
                    // matches any assignment further down.
                    string theProcessDueDateXPath = (string)h["ProcessDueDate"];
                    if (!string.IsNullOrEmpty(theProcessDueDateXPath))
                    {
                        _logger.LogInformation("ProcessDueDate XPath was non-null.");
                        _logger.LogDebug("Process Due Date XPath: {0}", theProcessDueDateXPath);

                        XmlNode theNode = theXmlDocument.SelectSingleNode(theProcessDueDateXPath, theNamespaceManager);
                        if (theNode != null)
                        {
                            _logger.LogInformation("Node was non-null.");
                            // The process DueDate is formatted by GetUtcFormatTime, and its XPath
                            // is then recorded as a date field.
                            string theDueDateString = theProcess.DueDate.GetUtcFormatTime();
                            theNode.InnerText = theDueDateString;
                            dateFieldXPaths.Add(theProcessDueDateXPath);
                        }
                    }

                    string theTaskName = (string)h["TaskName"];
                    _logger.LogDebug("Processing task: {0}", theTaskName);

                    // The activity is matched by Name ignoring case, and only the first match is
                    // used. If none matches, theAssignments stays empty and the rest of this
                    // control is skipped.
                    var correspondingActivity = wFProcessDefModel.WFActivityDef.FirstOrDefault(a => a.Name.Equals(theTaskName, StringComparison.InvariantCultureIgnoreCase));
                    List<WFAssignmentModel> theAssignments = new List<WFAssignmentModel>();
                    if (correspondingActivity != null)
                        theAssignments = theProcess._WFAssignment.Where(a => a.InternalTag == correspondingActivity.InternalTag).ToList();

                    if (theAssignments != null && theAssignments.Count > 0)
                    {
                        _logger.LogInformation("About to check the Assignment Control for keys.");
                        // The participant section runs only if at least one of the six participant
                        // XPaths is non-empty after SafeToString. Otherwise only the process due
                        // date above has been applied for this control.
                        if (((string)h["ActorName"]).SafeToString().Length > 0
                            || ((string)h["ActorEmail"]).SafeToString().Length > 0
                            || ((string)h["ActorComment"]).SafeToString().Length > 0
                            || ((string)h["Disposition"]).SafeToString().Length > 0
                            || ((string)h["DueDate"]).SafeToString().Length > 0
                            || ((string)h["CompletionDate"]).SafeToString().Length > 0)
                        {
                            _logger.LogInformation("About to verify that all repeating group elements are in the same group.");
                            // Both lists are shared across the six calls below, so they accumulate
                            // entries for every field of this control. An unmapped field passes
                            // its null XPath through as is.
                            ArrayList theRepeatingSections = new ArrayList();
                            ArrayList theUnindexedSections = new ArrayList();
                            theXmlDocument.UpdateRepeatingSectionsList(theNamespaceManager, fz.RepeatingSections, theRepeatingSections, theUnindexedSections, (string)h["ActorName"]);
                            theXmlDocument.UpdateRepeatingSectionsList(theNamespaceManager, fz.RepeatingSections, theRepeatingSections, theUnindexedSections, (string)h["ActorEmail"]);
                            theXmlDocument.UpdateRepeatingSectionsList(theNamespaceManager, fz.RepeatingSections, theRepeatingSections, theUnindexedSections, (string)h["ActorComment"]);
                            theXmlDocument.UpdateRepeatingSectionsList(theNamespaceManager, fz.RepeatingSections, theRepeatingSections, theUnindexedSections, (string)h["Disposition"]);
                            theXmlDocument.UpdateRepeatingSectionsList(theNamespaceManager, fz.RepeatingSections, theRepeatingSections, theUnindexedSections, (string)h["DueDate"]);
                            theXmlDocument.UpdateRepeatingSectionsList(theNamespaceManager, fz.RepeatingSections, theRepeatingSections, theUnindexedSections, (string)h["CompletionDate"]);
                            // Every adjacent pair of unindexed entries must match, which forces
                            // all of them to match. With zero or one entry the condition c - 1
                            // leaves the loop body unrun. The entries are typed object, so != is
                            // the object operator, a reference comparison.
                            for (int i = 0, c = theUnindexedSections.Count; i < c - 1; i++)
                            {
                                if (theUnindexedSections[i] != theUnindexedSections[i + 1])
                                {
                                    throw new FinxException("InconsistentRepeatingSections", "A Workflow Participant Control must point to the same repeating group.");
                                }
                            }
                            XmlNode theRepeatingXmlNode = null;
                            XmlNode theRepeatingParentXmlNode = null;

                            // Only the first repeating section becomes the row template, even if
                            // more than one entry was collected.
                            if (theRepeatingSections.Count > 0)
                            {
                                _logger.LogInformation("About to process repeating sections.");
                                string theRepeatingSection = (string)theRepeatingSections[0];
                                theRepeatingXmlNode = theXmlDocument.SelectSingleNode(theRepeatingSection, theNamespaceManager);
                                // The parent is saved before the template is detached: after
                                // RemoveChild the node's ParentNode is null, and the clones below
                                // would have nowhere to attach.
                                theRepeatingParentXmlNode = theRepeatingXmlNode.ParentNode;

                                // Every sibling of the template is removed, whatever its name,
                                // along with any row data the form already held. After the
                                // assignment loop the parent therefore holds only the rows
                                // generated here.
                                while (theRepeatingXmlNode.PreviousSibling != null)
                                {
                                    theRepeatingXmlNode.PreviousSibling.ParentNode.RemoveChild(theRepeatingXmlNode.PreviousSibling);
                                }
                                while (theRepeatingXmlNode.NextSibling != null)
                                {
                                    theRepeatingXmlNode.NextSibling.ParentNode.RemoveChild(theRepeatingXmlNode.NextSibling);
                                }

                                // The template itself is detached too and kept only as a source
                                // for clones. With three assignments, the parent ends up with
                                // exactly three rows, in the order of theAssignments.
                                theRepeatingXmlNode.ParentNode.RemoveChild(theRepeatingXmlNode);
                            }

                            _logger.LogInformation("About to iterate over the assignments.");
                            _logger.LogDebug("Assignment Length: {0}", theAssignments.Count);

                            // Users already fetched while handling this control are kept here, so
                            // a later assignment with the same actor is served without another
                            // service call.
                            List<MelriTro.SharedInfra.Models.UserModel> userList = new List<MelriTro.SharedInfra.Models.UserModel>();
                            for (int i = 0; i < theAssignments.Count; i++)
                            {
                                XmlNode theTargetXmlNode = null;
                                string theTargetXPath = null;
                                // Without a repeating section theTargetXmlNode stays null and each
                                // field's absolute XPath is used. Every assignment then writes to
                                // the same nodes, and the last assignment's values are what
                                // remain.
                                if (theRepeatingXmlNode != null)
                                {
                                    // A deep clone carries the template's child field nodes. It is
                                    // appended to the saved parent, and its XPath becomes the base
                                    // that field XPaths are made relative to.
                                    theTargetXmlNode = theRepeatingXmlNode.CloneNode(true);
                                    theRepeatingParentXmlNode.AppendChild(theTargetXmlNode);
                                    theTargetXPath = SVCoreUtility.GetXPath(theTargetXmlNode, false);
                                }

                                WFAssignmentModel theAssignment = theAssignments[i];
                                {
                                    {
                                        string theActorUserName = theAssignment.Actor;
                                        if (!string.IsNullOrEmpty(theActorUserName))
                                        {
                                            _logger.LogInformation("About to process the actor name.");
                                            _logger.LogDebug("Actor name: {0}", theActorUserName);

                                            string theActorFullName = null;
                                            string theActorEmail = null;

                                            // Cached users are matched by UserName ignoring case.
                                            var userModel = userList.FirstOrDefault(u => u.UserName.Equals(theActorUserName, StringComparison.InvariantCultureIgnoreCase));

                                            if (userModel == null)
                                                userModel = (await _userService.GetByName(theActorUserName)).Result;

                                            if (userModel != null)
                                            {
                                                // After either lookup path the user is added to the
                                                // cache.
                                                userList.Add(userModel);
                                                theActorFullName = userModel.DisplayName;
                                                theActorEmail = userModel.Email;
                                            }
                                            
                                            // Name and email are written independently, so a user
                                            // with a display name but no email gets only the name
                                            // node filled.
                                            if (theActorFullName != null || theActorEmail != null)
                                            {
                                                _logger.LogInformation("User was non-null.");
                                                if (theActorFullName != null)
                                                {
                                                    _logger.LogInformation("Actor full name was non-null.");
                                                    _logger.LogDebug("Actor Full Name: {0}", theActorFullName);

                                                    string theXPath = (string)h["ActorName"];
                                                    if (!string.IsNullOrEmpty(theXPath))
                                                    {
                                                        _logger.LogInformation("ActorName XPath was non-null.");
                                                        _logger.LogDebug("ActorName XPath: {0}", theXPath);

                                                        XmlNode theNode;
                                                        // Inside a row clone, StripLeadingXPath removes the
                                                        // row's leading path from the field XPath, and the
                                                        // remainder is evaluated relative to the clone.
                                                        // Every field below follows the same pattern.
                                                        if (theTargetXmlNode != null)
                                                        {
                                                            _logger.LogInformation("Target node was non-null.");
                                                            theNode = theTargetXmlNode.SelectSingleNode(SVUtility.StripLeadingXPath(theTargetXPath, theXPath), theNamespaceManager);
                                                        }
                                                        else
                                                        {
                                                            _logger.LogInformation("Target node was null.");
                                                            theNode = theXmlDocument.SelectSingleNode(theXPath, theNamespaceManager);
                                                        }

                                                        // A field XPath that selects no node is skipped
                                                        // without error.
                                                        if (theNode != null)
                                                        {
                                                            _logger.LogInformation("Node was non-null. About to set the actor full name");
                                                            // The node receives the user's DisplayName, not the
                                                            // Actor user name.
                                                            theNode.InnerText = theActorFullName;
                                                        }
                                                    }
                                                }
                                                if (theActorEmail != null)
                                                {
                                                    _logger.LogInformation("Actor full name was non-null.");
                                                    _logger.LogDebug("Actor Email: {0}", theActorEmail);

                                                    string theXPath = (string)h["ActorEmail"];
                                                    if (!string.IsNullOrEmpty(theXPath))
                                                    {
                                                        _logger.LogInformation("ActorEmail XPath was non-null.");
                                                        _logger.LogDebug("ActorEmail XPath: {0}", theXPath);

                                                        XmlNode theNode;
                                                        if (theTargetXmlNode != null)
                                                        {
                                                            _logger.LogInformation("Target node was non-null.");
                                                            theNode = theTargetXmlNode.SelectSingleNode(SVUtility.StripLeadingXPath(theTargetXPath, theXPath), theNamespaceManager);
                                                        }
                                                        else
                                                        {
                                                            _logger.LogInformation("Target node was null.");
                                                            theNode = theXmlDocument.SelectSingleNode(theXPath, theNamespaceManager);
                                                        }

                                                        if (theNode != null)
                                                        {
                                                            _logger.LogInformation("Node was non-null.");
                                                            // The node receives the user model's Email.
                                                            theNode.InnerText = theActorEmail;
                                                        }
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                _logger.LogInformation("Neither full name nor email were set.");
                                            }
                                            theActorFullName = null;
                                            theActorEmail = null;
                                        }
                                        else
                                        {
                                            // An assignment without an Actor still gets its
                                            // disposition, comment and dates written below; only
                                            // name and email are skipped.
                                            _logger.LogWarning("The workflow participant name for the assignment with id '{0}' is null.", theAssignment.ID.ToString());
                                        }
                                        {
                                            string theXPath = (string)h["Disposition"];
                                            if (!string.IsNullOrEmpty(theXPath))
                                            {
                                                _logger.LogInformation("Disposition XPath was non-null.");
                                                _logger.LogDebug("Disposition XPath: {0}", theXPath);

                                                XmlNode theNode;
                                                if (theTargetXmlNode != null)
                                                {
                                                    _logger.LogInformation("Target node was non-null.");
                                                    theNode = theTargetXmlNode.SelectSingleNode(SVUtility.StripLeadingXPath(theTargetXPath, theXPath), theNamespaceManager);
                                                }
                                                else
                                                {
                                                    _logger.LogInformation("Target node was null.");
                                                    theNode = theXmlDocument.SelectSingleNode(theXPath, theNamespaceManager);
                                                }

                                                if (theNode != null)
                                                {
                                                    _logger.LogInformation("Node was non-null.");
                                                    // Only these four statuses produce text, through
                                                    // GetStatusText. Any other status blanks the node,
                                                    // so a fixed node shared by several assignments
                                                    // never keeps an earlier assignment's disposition.
                                                    if (theAssignment.Status == WFAssignmentState.Completed ||
                                                        theAssignment.Status == WFAssignmentState.Rejected ||
                                                        theAssignment.Status == WFAssignmentState.Approved ||
                                                        theAssignment.Status == WFAssignmentState.Assigned)
                                                    {
                                                        _logger.LogInformation("Assignment status was Completed, Rejected, Approved, or Assigned.");
                                                        theNode.InnerText = SVUtility.GetStatusText(theAssignment);
                                                        
                                                        _logger.LogDebug("Assignment Status: {0}", theNode.InnerText);
                                                    }
                                                    else
                                                    {
                                                        _logger.LogInformation("Assignment status was NOT Completed, Rejected, Approved, or Assigned.");
                                                        theNode.InnerText = "";
                                                    }
                                                }
                                            }
                                        }
                                        {
                                            string theXPath = (string)h["ActorComment"];
                                            if (!string.IsNullOrEmpty(theXPath))
                                            {
                                                _logger.LogInformation("ActorComments XPath was non-null.");
                                                _logger.LogDebug("ActorComments XPath: {0}", theXPath);

                                                XmlNode theNode;
                                                if (theTargetXmlNode != null)
                                                {
                                                    _logger.LogInformation("Target node was non-null.");
                                                    theNode = theTargetXmlNode.SelectSingleNode(SVUtility.StripLeadingXPath(theTargetXPath, theXPath), theNamespaceManager);
                                                }
                                                else
                                                {
                                                    _logger.LogInformation("Target node was null.");
                                                    theNode = theXmlDocument.SelectSingleNode(theXPath, theNamespaceManager);
                                                }

                                                if (theNode != null)
                                                {
                                                    _logger.LogInformation("Node was non-null.");
                                                    // The assignment's Note is copied into the node as
                                                    // is.
                                                    theNode.InnerText = theAssignment.Note;
                                                    
                                                    _logger.LogDebug("ActorComments: {0}", theNode.InnerText);
                                                }
                                            }
                                        }
                                        {
                                            string theXPath = (string)h["DueDate"];
                                            if (!string.IsNullOrEmpty(theXPath))
                                            {
                                                _logger.LogInformation("DueDate XPath was non-null.");
                                                _logger.LogDebug("DueDate XPath: {0}", theXPath);

                                                XmlNode theNode;
                                                if (theTargetXmlNode != null)
                                                {
                                                    _logger.LogInformation("Target node was non-null.");
                                                    theNode = theTargetXmlNode.SelectSingleNode(SVUtility.StripLeadingXPath(theTargetXPath, theXPath), theNamespaceManager);
                                                }
                                                else
                                                {
                                                    _logger.LogInformation("Target node was null.");
                                                    theNode = theXmlDocument.SelectSingleNode(theXPath, theNamespaceManager);
                                                }
                                                if (theNode != null)
                                                {
                                                    _logger.LogInformation("Node was non-null.");
                                                    // The assignment's own due date, formatted the same
                                                    // way as the process due date.
                                                    string theDueDateString = theAssignment.DueDate.GetUtcFormatTime();
                                                    theNode.InnerText = theDueDateString;
                                                    // The field's XPath is recorded here, not the
                                                    // clone's own path. In a repeating group the same
                                                    // XPath is therefore added once per assignment;
                                                    // three rows add it three times.
                                                    dateFieldXPaths.Add(theXPath);
                                                }
                                            }
                                        }
                                        {
                                            string theXPath = (string)h["CompletionDate"];
                                            if (!string.IsNullOrEmpty(theXPath))
                                            {
                                                _logger.LogInformation("CompletionDate XPath was non-null.");

                                                XmlNode theNode;
                                                if (theTargetXmlNode != null)
                                                {
                                                    _logger.LogInformation("Target node was non-null.");
                                                    theNode = theTargetXmlNode.SelectSingleNode(SVUtility.StripLeadingXPath(theTargetXPath, theXPath), theNamespaceManager);
                                                }
                                                else
                                                {
                                                    _logger.LogInformation("Target node was null.");
                                                    theNode = theXmlDocument.SelectSingleNode(theXPath, theNamespaceManager);
                                                }
                                                if (theNode != null)
                                                {
                                                    _logger.LogInformation("Node was non-null.");
                                                    // CompletedDate goes through the same formatter and
                                                    // is recorded as a date field, just like DueDate.
                                                    string theCompletedDateString = theAssignment.CompletedDate.GetUtcFormatTime();
                                                    theNode.InnerText = theCompletedDateString;
                                                    dateFieldXPaths.Add(theXPath);
                                                }
                                            }
                                        }
                                        // Cleared at the end of each assignment; the next
                                        // iteration creates and addresses its own clone.
                                        theTargetXmlNode = null;
                                        theTargetXPath = null;
                                    }
                                }
                            }
                            theRepeatingXmlNode = null;
                            theRepeatingParentXmlNode = null;
                        }
                    }
                }
            }

            _logger.LogDebug("Exiting");
            // The list spans all controls combined and keeps duplicate XPaths.
            return dateFieldXPaths;
        }
    }
}
