/*
 * Builds and sends workflow email notifications for queued workflow events. Each WFEvent is
 * created for either an assignment or a whole process, along with an event type, an email
 * formatting choice and time helpers. fireEvents walks the context's event queue and runs a
 * handler on each queued event object. The handlers take subject and body text from the process
 * definition, the context or a named email template. They merge placeholders through the
 * mergeMessage overloads, wrap the result in an HTML table between mailHeader and mailEnd, and
 * pass it to notify. Each handler sets _mobileClientText before addTextOnly reads it to choose the
 * final body form.
 */
using MelriTro.DAL;
using MelriTro.SVRemotable;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using MelriTro.SharedInfra.Models;
using MelriTro.SharedInfra.Enums;
using MelriTro.Workflow.Interfaces;
using System.Reflection;
using MelriTro.SharedInfra;

namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// Each event object carries its own assignment or process, variable source, old reviewer and
    /// formatting type. fireEvents runs every handler on the queued event, so those per-event
    /// fields decide the email content, not the fields of the instance that calls fireEvents.
    /// </summary>
    public class WFEvent
    {
        /// <summary>
        /// Set by the assignment constructors and null for process events; getAssignment returns it
        /// to fireEvents.
        /// </summary>
        private WF_Assignment _assignment;
        /// <summary>
        /// Set only by the process constructors; cancelEvent and forceCompleteEvent find the
        /// originator performer through it.
        /// </summary>
        private WF_Process _process;
        /// <summary>
        /// The assignment constructors store the caller's tag; the process constructors set -1.
        /// </summary>
        private int _tag;
        private WFEventType _type;
        private string _EMailApprovalAddress;
        /// <summary>
        /// Read by addTextOnly to choose between the HTML body, the plain text in
        /// _mobileClientText, or both joined by a separator line.
        /// </summary>
        private WFEmailFormattingType _emailFormattingType;
        /// <summary>
        /// Plain-text form of the current message. Each handler rewrites it before calling
        /// addTextOnly, and some convert &lt;br&gt; to CRLF in it, so it must be set before the
        /// body is finalized.
        /// </summary>
        private string _mobileClientText;
        IGlobalConfiguration configuration;
        SVConfigurationContext configurationContext;
        /// <summary>
        /// Source of workflow variable values for bracketed placeholders, $Format arguments and the
        /// send-delay override; one assignment constructor leaves it null.
        /// </summary>
        IWFVariables variables;
        static ResourceManager rm = new ResourceManager("ZenteVex.WorkFlow.WorkFlowDef", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Converts computed reminder and notification send times through GetLocalizedTime.
        /// </summary>
        SVDateTime _svDT;

        /// <summary>
        /// Business-day calculator used by notificationEvent when a numeric send delay applies;
        /// only the two constructors that take a WFDateTime parameter receive one from the caller.
        /// </summary>
        readonly WFDateTime wfDateTime = null;
        IPerformerRepository performerRepository = null;
        /// <summary>
        /// When non-null, assignment emails built from the system-defined template use the
        /// reassignment templates, and [OldReviewer] is filled with this value.
        /// </summary>
        string Oldreviewer = null;
        /// <summary>
        /// Leaves every field at its default, so an event made this way has no assignment, process
        /// or variables; fireEvents still works from it because it uses only the context and the
        /// queued events.
        /// </summary>
        public WFEvent()
        {

        }
        
        /// <summary>
        /// Assignment event with a variable source; the event type decides which handler fireEvents
        /// runs for it.
        /// </summary>
        public WFEvent(WF_Assignment assign, IWFVariables variables, int tag, WFEventType type, WFEmailFormattingType theFormattingType, SVDateTime svDT)
        {
            _assignment = assign;
            this.variables = variables;
            _tag = tag;
            _type = type;
            _process = null;

            _mobileClientText = "";
            _EMailApprovalAddress = "";
            _emailFormattingType = theFormattingType;
            _svDT = svDT;
            this.wfDateTime = wfDateTime;
        }

        /// <summary>
        /// Same as the assignment constructor above, plus the value stored in Oldreviewer, which
        /// switches system-template assignment emails to the reassignment templates.
        /// </summary>
        public WFEvent(WF_Assignment assign, IWFVariables variables, int tag, WFEventType type, WFEmailFormattingType theFormattingType, SVDateTime svDT,string oldreviewer)
        {
            _assignment = assign;
            this.variables = variables;
            _tag = tag;
            _type = type;
            _process = null;

            _mobileClientText = "";
            _EMailApprovalAddress = "";
            _emailFormattingType = theFormattingType;
            _svDT = svDT;
            this.wfDateTime = wfDateTime;
            this.Oldreviewer = oldreviewer;
        }
		/// <summary>
		/// Assignment event that takes the business-day calculator and performer repository but no
		/// variable source. Because variables stays null, every variable lookup inside mergeMessage
		/// fails into its catch block, and the bracketed tokens are removed.
		/// </summary>
		public WFEvent(WF_Assignment assign, int tag, WFEventType type, WFEmailFormattingType theFormattingType, SVDateTime svDT, WFDateTime wfDateTime, IPerformerRepository performerRepository)
        {
            _assignment = assign;
            _tag = tag;
            _type = type;
            _process = null;

            _mobileClientText = "";
            _EMailApprovalAddress = "";
            _emailFormattingType = theFormattingType;
            _svDT = svDT;
            this.wfDateTime = wfDateTime;
            this.performerRepository = performerRepository;
        }
        /// <summary>
        /// Process-level event used for cancellation and forced completion; _assignment is null and
        /// _tag is -1, so handlers that read an assignment cannot run on it.
        /// </summary>
        public WFEvent(WF_Process process, IWFVariables variables, WFEventType type, WFEmailFormattingType theFormattingType, SVDateTime svDT, WFDateTime wfDateTime, IPerformerRepository performerRepository)
        {
            _assignment = null;
            this.variables = variables;
            _tag = -1;
            _type = type;
            _process = process;

            _mobileClientText = "";
            _EMailApprovalAddress = "";

            _emailFormattingType = theFormattingType;
            _svDT = svDT;
            this.performerRepository = performerRepository;
            this.wfDateTime = wfDateTime;
        }
        
        /// <summary>
        /// Process-level event without a business-day calculator or performer repository.
        /// </summary>
        public WFEvent(WF_Process process, IWFVariables variables, WFEventType type, WFEmailFormattingType theFormattingType, SVDateTime svDT)
        {
            _assignment = null;
            this.variables = variables;
            _tag = -1;
            _type = type;
            _process = process;

            _mobileClientText = "";
            _EMailApprovalAddress = "";

            _emailFormattingType = theFormattingType;
            _svDT = svDT;
            wfDateTime = wfDateTime;
        }

        /// <summary>
        /// Turns a comma-separated recipient list into a comma-joined list of addresses. An entry
        /// containing '@' is kept as written. Any other entry is treated as a performer definition
        /// name and replaced by the Email of every performer of this process with that name. Names
        /// with no match are dropped. Example: one literal address A plus the name Manager, with
        /// two Manager performers whose emails are M1 and M2, gives "A,M1,M2".
        /// </summary>
        private string ResolveEmails(WFContext theContext, string theRecipients, Guid theProcessId, WF_Process proc)
        {
            // for each of the values in theRecipient that is not an email address, we query
            // the db to resolve this role name into one or more emails.
            // if the role name is not defined in the process, we will exclude them in the process.

            StringBuilder resolvedRecipientList = new StringBuilder();

            // Splits on commas only; each entry is trimmed below, so spaces after commas do no
            // harm.
            string[] recipientList = theRecipients.Split(new char[] { ',' });

            string performer;
            for (int recipientIdx = 0; recipientIdx < recipientList.Length; recipientIdx++)
            {
                string currentRecipient = recipientList[recipientIdx].Trim();

                if (currentRecipient.IndexOf("@") != -1)
                {
                    // this is a eamil, no need to translate
                    if (resolvedRecipientList.ToString().Length > 0)
                    {
                        // A comma is added only when something was already appended, so the result
                        // never starts with a separator.
                        resolvedRecipientList.Append(",");
                    }
                    resolvedRecipientList.Append(currentRecipient);
                    continue;
                }

                 // Matching needs both the definition name and this process's own ID, so
                 // performers with another OriginalProcId are ignored.
                 IEnumerable<WF_Performer> performers = proc.WFPerformer.Where(x => x.PerformerDefName == currentRecipient && x.OriginalProcId == proc.ID).ToArray();

                if (performers != null && performers.Count() > 0)
                {
                    foreach (WF_Performer oPerformer in performers)
                    {
                        WF_Performer actorInstDef = oPerformer;
                        if (resolvedRecipientList.ToString().Length > 0)
                        {
                            resolvedRecipientList.Append(",");
                        }
                        resolvedRecipientList.Append(actorInstDef.Email);
                    }
                    continue;
                }         
            } // for recipientIdx

            performer = resolvedRecipientList.ToString();

            return performer;
        }

        /// <summary>
        /// Opens the HTML email. It writes a doctype and a STYLE block holding the fixed ms-notif-*
        /// classes that every row writer in this class uses, then the caller's extra styles (null
        /// adds none). It then opens BODY, TABLE and TBODY, which mailEnd closes. Every body built
        /// here is header, then table rows, then mailEnd, in that order.
        /// </summary>
        private string mailHeader(string theStyles)
        {
            string mailHeader =
                "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\"><HTML dir=ltr><HEAD>\r\n" +
                "        <TITLE>Message</TITLE>\r\n" +
                "        <STYLE type=text/css>\r\n" +
                "        .ms-notif-detail {\r\n" +
                "        \tFONT-SIZE: 8pt; COLOR: black; FONT-FAMILY: verdana\r\n" +
                "        }\r\n" +
                "        .ms-notif-header {\r\n" +
                "        \tFONT-WEIGHT: bold; FONT-SIZE: 8pt; VERTICAL-ALIGN: top; FONT-FAMILY: verdana; BACKGROUND-COLOR: #f2f2f2; TEXT-ALIGN: left; TEXT-DECORATION: none\r\n" +
                "        }\r\n" +
                "        .ms-notif-titlearea {\r\n" +
                "        \tFONT-SIZE: 9pt; FONT-FAMILY: verdana\r\n" +
                "        }\r\n" +
                "        .ms-notif-pagetitle {\r\n" +
                "        \tFONT-WEIGHT: normal; FONT-SIZE: 14pt; COLOR: black; FONT-FAMILY: arial\r\n" +
                "        }\r\n" +
                "        .ms-notif-sectionline {\r\n" +
                "        \tBACKGROUND-COLOR: #2254b1\r\n" +
                "        }\r\n" +
                "        " + (null != theStyles ? theStyles : "") + "</STYLE>" +
                "<META content=\"MSHTML 6.00.2800.1226\" name=GENERATOR></HEAD>\r\n" +
                "<BODY text=#000000 vLink=#bb1cff aLink=#ff1c2c link=#1b55fb leftMargin=0\r\n" +
                "topMargin=0 marginwidth=\"5%\" marginheight=\"0\">\r\n" +
                "<TABLE cellSpacing=0 cellPadding=2 width=\"100%\" border=0>\r\n" +
                "<TBODY>\r\n";
            return mailHeader;
        }

        /// <summary>
        /// Writes the main-page link rows when the activity's MainPageLinkOption is on and the
        /// context's ReferenceURL is non-empty; otherwise it returns an empty string and leaves
        /// spaceUsed unchanged. spaceUsed is shared with the other two link writers, so only the
        /// first link written in a Reference section gets a leading blank spacer row.
        /// </summary>
        private string GetMainLink(WF_Assignment assignment, WFContext context, ref bool spaceUsed, WFProcDefModel wFProcDefModel)
        {
            // SingleOrDefault throws if two activity definitions share the assignment's
            // InternalTag, while the other link writers take the first match.
            WFActivityDefModel aDef = wFProcDefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).SingleOrDefault();
            string mainPageLink = context.ReferenceURL;
            StringWriter theLink = new StringWriter();
            if (aDef.MainPageLinkOption && null != mainPageLink && mainPageLink.Length > 0)
            {
                if (!spaceUsed)
                {
                    theLink.WriteLine("<TR><TD class=ms-notif-detail colspan=4 height=1>&nbsp;</TD></TR>");
                }
                // Set once a link is written, so the next link writer skips its spacer row.
                spaceUsed = true;
                String urlText = mainPageLink;
                // The configured link text replaces the URL as the visible text only when it is
                // non-empty; the href is always the URL.
                if (null != aDef.MainPageLinkText && aDef.MainPageLinkText.Length > 0)
                {
                    urlText = aDef.MainPageLinkText;
                }
                theLink.Write("<TR><TD class=ms-notif-detail colspan=4 height=1> <A HREF=\"");
                theLink.Write(mainPageLink);
                theLink.WriteLine("\">");
                theLink.WriteLine(urlText);
                theLink.WriteLine("</A></TD></TR><TR><TD class=ms-notif-detail colspan=4 height=1>&nbsp;</TD></TR>");
            }
            theLink.Close();

            return theLink.ToString();
        }

        /// <summary>
        /// Same row layout as GetMainLink, but gated by LinkOption and labelled with ItemLinkText;
        /// the href is the itemLink value assigned below, not a context URL.
        /// </summary>
        private string GetItemLink(WF_Assignment assignment, WFContext context, ref bool spaceUsed, WFProcDefModel wFProcDefModel)
        {
            WFActivityDefModel aDef = wFProcDefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).FirstOrDefault();
            string itemLink = "test.com";

            StringWriter theLink = new StringWriter();
            if (aDef.LinkOption && null != itemLink && itemLink.Length > 0)
            {
                if (!spaceUsed)
                {
                    theLink.WriteLine("<TR><TD class=ms-notif-detail colspan=4 height=1>&nbsp;</TD></TR>");
                }
                spaceUsed = true;
                String urlText = itemLink;
                if (null != aDef.ItemLinkText && aDef.ItemLinkText.Length > 0)
                {
                    urlText = aDef.ItemLinkText;
                }
                theLink.Write("<TR><TD class=ms-notif-detail colspan=4 height=1> <A HREF=\"");
                theLink.Write(itemLink);
                theLink.WriteLine("\">");
                theLink.WriteLine(urlText);
                theLink.WriteLine("</A></TD></TR><TR><TD class=ms-notif-detail colspan=4 height=1>&nbsp;</TD></TR>");
            }
            theLink.Close();

            return theLink.ToString();
        }

        /// <summary>
        /// Same row layout, gated by AssignmentCompletionLinkOption and labelled with
        /// AssignmentCompletionLinkText; the href is the assignmentLink value assigned below.
        /// </summary>
        private string GetAssignmentLink(WF_Assignment assignment, WFContext context, ref bool spaceUsed, WFProcDefModel wFProcDefModel)
        {
            WFActivityDefModel aDef = wFProcDefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).FirstOrDefault();
            string assignmentLink = "DuummytURL";
            StringWriter theLink = new StringWriter();
            if (aDef.AssignmentCompletionLinkOption && null != assignmentLink && assignmentLink.Length > 0)
            {
                if (!spaceUsed)
                {
                    theLink.WriteLine("<TR><TD class=ms-notif-detail colspan=4 height=1>&nbsp;</TD></TR>");
                }
                spaceUsed = true;
                String urlText = assignmentLink;
                if (null != aDef.AssignmentCompletionLinkText && aDef.AssignmentCompletionLinkText.Length > 0)
                {
                    urlText = aDef.AssignmentCompletionLinkText;
                }
                theLink.Write("<TR><TD class=ms-notif-detail colspan=4 height=1> <A HREF=\"");
                theLink.Write(assignmentLink);
                theLink.WriteLine("\">");
                theLink.WriteLine(urlText);
                theLink.WriteLine("</A></TD></TR><TR><TD class=ms-notif-detail colspan=4 height=1>&nbsp;</TD></TR>");
            }
            theLink.Close();

            return theLink.ToString();
        }
        /// <summary>
        /// Builds the Reference section for assignment emails. When none of the three link options
        /// is on it returns just &lt;br&gt;, so no Reference header appears. Otherwise it writes
        /// the header row and calls the three link writers in the order LinkOrder gives, passing
        /// one spaceUsed flag through them. A LinkOrder outside the six cases yields the header row
        /// alone. Example: ItemMainAssignment with only MainPageLinkOption on gives the header, an
        /// empty item line, then a spacer and the main link, then an empty assignment line.
        /// </summary>
        private string mailRef(WF_Assignment assignment, WFContext context, WFProcDefModel wFProcDefModel)
        {
            WFActivityDefModel aDef = wFProcDefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).FirstOrDefault();

            if ((!aDef.MainPageLinkOption) && (!aDef.LinkOption) && (!aDef.AssignmentCompletionLinkOption))
            {
                return "<br>";
            }
            else
            {
                bool spaceUsed = false;
                StringWriter mailRef = new StringWriter();
                mailRef.WriteLine("<TR><TD class=ms-notif-header colSpan=4 height=1>Reference</TD></TR>");

                switch (aDef.LinkOrder)
                {
                    case WFLinkOrder.MainItemAssignment:
                        mailRef.WriteLine(GetMainLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        mailRef.WriteLine(GetItemLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        mailRef.WriteLine(GetAssignmentLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        break;

                    case WFLinkOrder.MainAssignmentItem:
                        mailRef.WriteLine(GetMainLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        mailRef.WriteLine(GetAssignmentLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        mailRef.WriteLine(GetItemLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        break;

                    case WFLinkOrder.ItemMainAssignment:
                        mailRef.WriteLine(GetItemLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        mailRef.WriteLine(GetMainLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        mailRef.WriteLine(GetAssignmentLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        break;

                    case WFLinkOrder.ItemAssignmentMain:
                        mailRef.WriteLine(GetItemLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        mailRef.WriteLine(GetAssignmentLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        mailRef.WriteLine(GetMainLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        break;

                    case WFLinkOrder.AssignmentItemMain:
                        mailRef.WriteLine(GetAssignmentLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        mailRef.WriteLine(GetItemLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        mailRef.WriteLine(GetMainLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        break;

                    case WFLinkOrder.AssignmentMainItem:
                        mailRef.WriteLine(GetAssignmentLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        mailRef.WriteLine(GetMainLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        mailRef.WriteLine(GetItemLink(assignment, context, ref spaceUsed, wFProcDefModel));
                        break;
                }
                mailRef.Close();
                return mailRef.ToString();
            }
        }

        /// <summary>
        /// Reference section for process-level and cancellation emails: a header row, one spacer
        /// and a single link whose href and visible text are both refURL.
        /// </summary>
        private string mailRef(string refURL)
        {
            string mailRef =
            "<TR><TD class=ms-notif-header colSpan=4 height=1>Reference</TD></TR>\r\n" +
            "<TR><TD class=ms-notif-detail colSpan=4 height=1>&nbsp;</TD></TR>\r\n" +
            "<TR><TD class=ms-notif-detail colSpan=4 height=1> <A HREF=\"" + refURL + "\">\r\n" +
            refURL + "</A></TD></TR><TR><TD class=ms-notif-detail colSpan=4 height=1>&nbsp;</TD></TR>\r\n";

            return mailRef;
        }

        /// <summary>
        /// Closes the TBODY and TABLE opened by mailHeader and ends the HTML document.
        /// </summary>
        private string mailEnd()
        {
            return "</TBODY></TABLE></HTML>";
        }


        /// <summary>
        /// Handles an Assignment event in up to three independent steps. First, the immediate
        /// assignment email when Notify is true. Second, a reminder before the due date when the
        /// reminder period fits inside the assignment's time span and SendReminderEmail is on.
        /// Third, a past-due message when SendPastDueEmail is on. The reminder and past-due steps
        /// run even when Notify is false; itemURL and theDataFile then keep their empty defaults.
        /// </summary>
        private void assignmentEvent(WFContext context, WF_Assignment assignment, bool Notify, WFProcDefModel wFProcDefModel)
        {
            WF_Process proc = assignment.WFProcess;
            string itemURL = "";
            string theDataFile = string.Empty;
            string paramsstr = string.Empty;

            WFActivityDefModel aDef = wFProcDefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).SingleOrDefault();
            // The performer is matched on definition name, on the assignment's Actor as LookupKey,
            // and on the process ID. When none matches, actorDef is null, the Actor placeholder
            // becomes empty and the email goes out with an empty recipient.
            WF_Performer actorDef = proc.WFPerformer.Where(x => x.PerformerDefName == aDef.Performer && x.LookupKey == assignment.Actor && x.OriginalProcId == proc.ID).FirstOrDefault();

            // send assignment notification
            if (Notify)
            {
                // message subject
                string subj = wFProcDefModel.AssignSubject;
                // An empty process-definition subject falls back to the context default; a named
                // template found below overrides either.
                if (null == subj || subj.Length == 0)
                {
                    subj = context.EmailAssignmentSubject;
                }

                string msg = wFProcDefModel.AssignText;
                
                // Only a body that begins with the SystemDefined template marker is swapped for a
                // stored template; any other AssignText is merged as written.
                if (msg.StartsWith("<p>$EmailTemplate.SystemDefined"))
                {
                    //Old Reviewer

                    if(Oldreviewer != null)
                    {
                        
                        // ProcessDataItemType 1 and 11 share one template, and 2 and 4 each have
                        // their own. Any other type leaves paramsstr empty, so the original text
                        // is kept.
                        if (proc.ProcessDataItemType == 1 || proc.ProcessDataItemType == 11)
                        {
                            paramsstr = "TxTaskReassignment";
                        }
                        if (proc.ProcessDataItemType == 2)
                        {
                            paramsstr = "QsTaskReassignment";
                        }
                        if (proc.ProcessDataItemType == 4)
                        {
                            paramsstr = "DataFileTaskReassignment";
                        }
                    }
                    else
                    {
                        // Without an old reviewer, the template name comes from the activity name
                        // through getTemplateName.
                        paramsstr = getTemplateName(aDef,proc, context);
                    }


                    // The stored template supplies both body and subject, replacing the fallback
                    // subject chosen above.
                    if (!string.IsNullOrEmpty(paramsstr))
                    {
                        var template = context.emailwrapper.GetTemplate(1033, paramsstr);
                        msg = template.Value;
                        subj = template.Subject;
                    }

                    // [ApprovalDate] is filled only when AssignedDate has a value. Otherwise the
                    // token is left for mergeMessage, which looks it up as a workflow variable and
                    // removes it if unresolved.
                    if (assignment.AssignedDate!=null)
                    {
                        msg = msg.Replace("[ApprovalDate]", assignment.AssignedDate.ToString());
                    }
                    // Runs even when Oldreviewer is null; String.Replace with a null replacement
                    // removes the token.
                    msg = msg.Replace("[OldReviewer]", Oldreviewer);
                }


                // The subject is merged without table markup. The message is merged twice: once
                // plain for the text form and once wrapped as a table row for the HTML body.
                subj = mergeMessage(subj, assignment, actorDef, false, wFProcDefModel);
                _mobileClientText = msg;
                _mobileClientText = mergeMessage(msg, assignment, actorDef, false, wFProcDefModel);
                // Turns HTML line breaks into real lines for the text-only form; only lowercase
                // <br> is matched.
                _mobileClientText = _mobileClientText.Replace("<br>", "\r\n");

                string body = mailHeader(context.Styles);
                body += mergeMessage(msg, assignment, actorDef, true, wFProcDefModel);
                body += mailRef(assignment, context, wFProcDefModel);

                // With EmailApprovalIgnoreIncludeItem on, email approval alone is enough to attach
                // the item; otherwise only IncludeItem counts. The item reference is the string
                // TenantId;Context;SolutionId_LibraryId.
                bool ignoreItem = context.EmailApprovalIgnoreIncludeItem;
                if (ignoreItem)
                {
                    if ((aDef.isEMailApprovalEnabled) || (aDef.IncludeItem))
                    {
                        itemURL = proc.TenantId.ToString() + ";" + wFProcDefModel.Context + ";" + proc.SolutionId_LibraryId.ToString(); 
                    }
                }
                else
                {
                    if (aDef.IncludeItem)
                    {
                        itemURL = proc.TenantId.ToString() + ";" + wFProcDefModel.Context + ";" + proc.SolutionId_LibraryId.ToString();
                    }
                }

                // Translates IncludeDataFile into two flags set on the activity definition object
                // itself, so later readers of that shared model see these values. Unknown values
                // clear both flags.
                switch (aDef.IncludeDataFile)
                {
                    case EmailDataFile.None:
                        aDef.AttachamentAsDataFile = aDef.LinkToDataFile = false;
                        break;
                    case EmailDataFile.LinkToDataFile:
                        aDef.AttachamentAsDataFile = false;
                        aDef.LinkToDataFile = true;
                        break;
                    case EmailDataFile.DataFileAsAttachment:
                        aDef.AttachamentAsDataFile = true;
                        aDef.LinkToDataFile = false;
                        break;
                    case EmailDataFile.BothLinkAndAttachment:
                        aDef.AttachamentAsDataFile = aDef.LinkToDataFile = true;
                        break;
                    default:
                        aDef.AttachamentAsDataFile = aDef.LinkToDataFile = false;
                        break;
                }

                // Uses the same TenantId;Context;SolutionId_LibraryId reference as the item, set
                // whenever either data-file flag is on.
                if (aDef.LinkToDataFile || aDef.AttachamentAsDataFile)
                {
                    theDataFile = proc.TenantId.ToString() + ";" + wFProcDefModel.Context + ";" + proc.SolutionId_LibraryId.ToString();
                }

                body += mailEnd();
                // CC and BCC start from the context's lists, gain any CC or BCC attribute from the
                // process design, and then have placeholders merged for this performer.
                string cc = mergeMessage(getAddressList(context, wFProcDefModel, context.Cc, "CC"), assignment, actorDef, false, wFProcDefModel);
                string bc = mergeMessage(getAddressList(context, wFProcDefModel, context.Bcc, "BCC"), assignment, actorDef, false, wFProcDefModel);
                string from = null == actorDef ? "" : actorDef.Email;
                // The performer's email goes in the recipient position and NotifySender in the
                // sender position. addTextOnly reads the _mobileClientText set above to pick the
                // final body.
                notify(context, context.Pop3server, from, cc, bc, context.NotifySender, "", subj, addTextOnly(body), itemURL, aDef.FormView, true, (Guid)assignment.ID, aDef.FormAttachmentFormat, aDef.LinkToDataFile, aDef.AttachamentAsDataFile, proc.ID, theDataFile);
            }

            // ReminderPeriod and span are both in hours. span counts whole days and hours between
            // assignment and due date and drops minutes. A period of a day or more, set against a
            // span under a day, is divided by 24. Example: period 48 and span 10 give period 2,
            // and since 2 < 10 the reminder is due 2 hours before DueDate. Period 48 and span 72
            // stays 48, so the reminder comes 48 hours before.
            int reminderPeriod = context.ReminderPeriod;
            // Requires both DueDate and AssignedDate to have values; casting a null difference to
            // TimeSpan throws.
            TimeSpan ts = (TimeSpan)(assignment.DueDate - assignment.AssignedDate);
            int span = ts.Days * 24 + ts.Hours;
            if ((reminderPeriod >= 24) && (span < 24))
            {
                reminderPeriod = reminderPeriod / 24;
            }

            // A reminder period equal to or longer than the span sends no reminder, because it
            // would fall at or before the assignment time.
            if (reminderPeriod < span && aDef.SendReminderEmail)
            {
                DateTime sendReminderOn = ((DateTime)assignment.DueDate).AddHours(-reminderPeriod);
                // Localized only when an SVDateTime was supplied; otherwise DueDate's own clock is
                // used.
                if (_svDT != null) sendReminderOn = _svDT.GetLocalizedTime(sendReminderOn);

                // mail subject   
                string subj = wFProcDefModel.ReminderSubject;
                if (null == subj || subj.Length == 0)
                {
                    subj = context.EmailReminderSubject;
                }
                subj = mergeMessage(subj, assignment, actorDef, false, wFProcDefModel);

                // mail body
                string msg = wFProcDefModel.ReminderText;
                string body = mailHeader(context.Styles);
                body += mergeMessage(msg, assignment, actorDef, true, wFProcDefModel);
                body += mailRef(assignment, context, wFProcDefModel);
                body += mailEnd();

                // Extra reminder recipients come from PastDueEmailCC, the same list the past-due
                // step uses, resolved to addresses by ResolveEmails.
                string dynamicReminderRecipient = ResolveEmails(context, aDef.PastDueEmailCC, (Guid)proc.ID, proc);
                string cc = mergeMessage(getAddressList(context, wFProcDefModel, context.Cc, "CC"), assignment, actorDef, false, wFProcDefModel);
                // mergeMessage returns empty for null input; this guard and the comma join below
                // keep cc a plain comma-separated list.
                if (null == cc)
                {
                    cc = "";
                }

                if (null != dynamicReminderRecipient && dynamicReminderRecipient.Length > 0)
                {
                    if (cc.Length > 0)
                    {
                        cc += ",";
                    }
                    cc += dynamicReminderRecipient;
                }
                string bc = mergeMessage(getAddressList(context, wFProcDefModel, context.Bcc, "BCC"), assignment, actorDef, false, wFProcDefModel);
                string from = null == actorDef ? "" : actorDef.Email;
                notifyWithAttachmentIfAssignment(context, context.Pop3server, from, cc, bc, context.NotifySender, subj, addTextOnly(body), (DateTime)sendReminderOn, (Guid)assignment.ID, 5, itemURL, aDef.FormAttachmentFormat, aDef.LinkToDataFile, aDef.AttachamentAsDataFile, proc.ID, theDataFile);
            }

            // Runs independently of the reminder. The subject falls back to the context's past-due
            // subject, and extra CCs come from PastDueEmailCC resolved the same way.
            if (aDef.SendPastDueEmail)
            {
                DateTime sendPastDueEmailOn = DateTime.UtcNow;
                // mail subject
                string subj = wFProcDefModel.PastDueSubject;
                if (null == subj || subj.Length == 0)
                {
                    subj = context.EmailPastDueSubject;
                }
                subj = mergeMessage(subj, assignment, actorDef, false, wFProcDefModel);


                // mail body
                string msg = wFProcDefModel.PastDueText;
                string body = mailHeader(context.Styles);
                body += mergeMessage(msg, assignment, actorDef, true, wFProcDefModel);
                body += mailRef(assignment, context, wFProcDefModel);
                body += mailEnd();

                string dynamicPastDuePerformer = ResolveEmails(context, aDef.PastDueEmailCC, (Guid)proc.ID, proc);
                string cc = mergeMessage(getAddressList(context, wFProcDefModel, context.Cc, "CC"), assignment, actorDef, false, wFProcDefModel);
                if (null == cc)
                {
                    cc = "";
                }

                if (null != dynamicPastDuePerformer && dynamicPastDuePerformer.Length > 0)
                {
                    if (cc.Length > 0)
                    {
                        cc += ",";
                    }
                    cc += dynamicPastDuePerformer;
                }

                string bc = mergeMessage(getAddressList(context, wFProcDefModel, context.Bcc, "BCC"), assignment, actorDef, false, wFProcDefModel);
                string from = null == actorDef ? "" : actorDef.Email;
                notifyWithAttachmentIfAssignment(context, context.Pop3server, from, cc, bc, context.NotifySender, subj, addTextOnly(body), (DateTime)sendPastDueEmailOn, (Guid)assignment.ID, 4, itemURL, aDef.FormAttachmentFormat, aDef.LinkToDataFile, aDef.AttachamentAsDataFile, proc.ID, theDataFile);
            }
        }

        /// <summary>
        /// Maps three known activity names to stored email template names. Any other name returns
        /// an empty string, and so does the shuttle review activity when ProcessDataItemType is not
        /// 1, 11 or 2. assignmentEvent then keeps its original text.
        /// </summary>
        private string getTemplateName(WFActivityDefModel actdef,WF_Process proc, WFContext context)
        {
            string name = string.Empty;
            switch (actdef.Name)
            {
                case "TalbeRen Shuttle and Data File Workflow Review Task":
                    if (proc.ProcessDataItemType == 1 || proc.ProcessDataItemType == 11)
                    {
                        name = "TxReviewTaskCreated";
                    }
                    if (proc.ProcessDataItemType == 2)
                    {
                        name = "QsTaskCreated";
                    }
                    break;
                case "TalbeRen Data File Workflow Review Task":
                    name = "DataFileTaskCreated";
                    break;
                case "TalbeRen Data File Workflow Run Task":
                    name = "DataFileRunRequired";
                    break;
            }
            return name;
        }

        /// <summary>
        /// Sends a Notify event's message to every performer of the activity's performer definition
        /// in this process. It first works out a send time from the activity's send delay or its
        /// override. It then picks the subject and body, optionally swapping in a stored template,
        /// and finally merges and sends one email per performer.
        /// </summary>
        private void notificationEvent(WFContext context, WF_Assignment assignment, WFProcDefModel wFProcDefModel)
        {
            WF_Process proc = assignment.WFProcess;
            WFActivityDefModel aDef = wFProcDefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).SingleOrDefault();

            // SendDelay is passed to addBusinessDays from the current UTC time when no explicit
            // time is found below.
            int delay = aDef.SendDelay;

            // determine when to send the mail
            DateTime sendNotificationOn = System.DateTime.Now;
            string dynamicDelayTime = aDef.OverrideSendDelay;
            string strFormat = aDef.FormAttachmentFormat;
            bool gotTime = false;
            // The override's bracket characters are stripped to leave a variable name, which is
            // then looked up. A DateTime value becomes the send time. A string is tried first as a
            // TimeSpan added to now, then as an absolute date. Other values are tried as an
            // integer delay. Example: a variable holding "1.02:00:00" sends 1 day and 2 hours from
            // now.
            if (null != dynamicDelayTime && dynamicDelayTime.Length > 0)
            {
                // The first bracketed token of the override is used, or the whole override when
                // it has none.
                dynamicDelayTime = getVariable(dynamicDelayTime) ?? dynamicDelayTime;
                string ddt = dynamicDelayTime;
                // strip the bracket
                ddt = ddt.Replace("[", "");
                ddt = ddt.Replace("]", "");
                // Lookup failures, including a missing variable source, leave objDDT null, so the
                // plain SendDelay applies.
                object objDDT = null;
                try
                {
                    objDDT = variables.getVariable(ddt);
                }
                catch (Exception)
                {
                    objDDT = null;
                }
                if (null != objDDT)
                {
                    if (objDDT is DateTime)
                    {
                        sendNotificationOn = (DateTime)objDDT;
                        gotTime = true;
                    }
                    else if (objDDT is string)
                    {
                        try
                        {
                            // try to parse it as a timespan
                            TimeSpan ts = TimeSpan.Parse((string)objDDT);
                            sendNotificationOn = sendNotificationOn.Add(ts);
                            gotTime = true;
                        }
                        catch (Exception)
                        {
                            // check if the DDT is a date then
                            try
                            {
                                // then treat it as absolute time	
                                sendNotificationOn = DateTime.Parse((string)objDDT);
                                gotTime = true;
                            }
                            catch (Exception)
                            {
                                // not a parsable time stamp then
                                // treat it as string
                            }
                        }
                    }
                    else
                    {
                        // Any exception in this conversion leaves delay at the value taken from
                        // SendDelay.
                        try
                        {
                            // try to parse it as a int
                            delay = System.Convert.ToInt32((string)objDDT);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            // A parsed override time skips the business-day step even when the delay is non-zero.
            // This step needs both wfDateTime and _svDT to be set.
            if (!gotTime && delay != 0)
            {
                SVConfigurationContext ConfigurationContext = context.ConfigurationContext;
                sendNotificationOn = wfDateTime.addBusinessDays((DateTime)DateTime.UtcNow, delay, ConfigurationContext);
                sendNotificationOn = _svDT.GetLocalizedTime(sendNotificationOn);
            }
            // Every performer instance with the activity's definition name in this process gets
            // its own email; if none match, nothing is sent.
            WF_Performer[] actorDefList = proc.WFPerformer.Where(x => x.PerformerDefName == aDef.Performer && x.OriginalProcId == proc.ID).ToArray();

            // mail subject
            string subj = aDef.NotificationSubject;
            if (null == subj || subj.Length == 0)
            {
                subj = context.EmailNotificationSubject;
            }

            // mail body
            string msg = aDef.NotificationMessage;
            // A body of the form <p>$EmailTemplate.Name</p> names a stored template: the name is
            // the text between the prefix and the first </p>. Example: <p>$EmailTemplate.Foo</p>
            // yields Foo. The body must contain </p> after the prefix for the substring length to
            // be valid.
            string paramstr = "<p>$EmailTemplate.";
            if (msg.StartsWith ("<p>$EmailTemplate."))
            {
                msg = msg.Substring(paramstr.Length, msg.IndexOf("</p>") - paramstr.Length);

                // SystemDefined is resolved from the activity name and ProcessDataItemType: 1 and
                // 11 pick the Tx templates, and every other type picks the Qs ones. For an
                // unrecognized activity name, msg stays SystemDefined and is looked up under that
                // name.
                if(msg == "SystemDefined")
                {
                    switch (aDef.Name)
                    {                        
                        case "Review Task Rejected Mail":
                            if (proc.ProcessDataItemType == 1 || proc.ProcessDataItemType == 11)
                            {
                                msg = "TxReviewTaskRejection";
                            }else
                            {
                                msg = "QsReviewTaskRejection";
                            }
                            break;
                        case "Review Task Approved Mail":
                            if (proc.ProcessDataItemType == 1 || proc.ProcessDataItemType == 11)
                            {
                                msg = "TxReviewTaskApproval";
                            }
                            else
                            {
                                msg = "QsReviewTaskApproval";
                            }
                            break;
                        

                    }                    
                }
                // Template text replaces both body and subject. [$Process.LastApprover] is filled
                // here because the merge step would only look it up as a workflow variable.
                if (!string.IsNullOrEmpty(msg))
                {
                    // Will get template names based on param

                    var template = context.emailwrapper.GetTemplate(1033, msg);
                    msg = template.Value;
                    subj = template.Subject;
                    msg=msg.Replace("[$Process.LastApprover]", proc.LastApprover);
                }

                if (assignment.AssignedDate != null)
                {
                    msg = msg.Replace("[ApprovalDate]", assignment.AssignedDate.ToString());
                }
            }
           

            // The template and subject are shared by all recipients; placeholders, including the
            // Actor name, are merged separately for each performer.
            foreach (WF_Performer item in actorDefList)
            {
                // get the actor instance
                WF_Performer actorDef = item;

                // merge subject and body with process instance
                string s = mergeMessage(subj, assignment, actorDef, false, wFProcDefModel);
               
                string body = mailHeader(context.Styles);
                _mobileClientText = msg;
                _mobileClientText = mergeMessage(msg, assignment, actorDef, false, wFProcDefModel);
                _mobileClientText = _mobileClientText.Replace("<br>", "\r\n");
                body += mergeMessage(msg, assignment, actorDef, true, wFProcDefModel);   
                
                // If the Reference section cannot be built, this performer is skipped and the loop
                // moves on to the next one.
                try
                {
                    body += mailRef(assignment, context, wFProcDefModel);
                    body += mailEnd();
                }
                catch (Exception)
                {
                    continue;
                }


                string itemURL = "";
                string theDataFile = string.Empty;
                string theView = null;
                // Only IncludeItem matters here; the email-approval rule used for assignments does
                // not apply.
                if (aDef.IncludeItem)
                {
                    itemURL = proc.TenantId.ToString() + ";" + wFProcDefModel.Context + ";" + proc.SolutionId_LibraryId.ToString();
                    theView = aDef.FormView;
                }

                string theCC = mergeMessage(getAddressList(context, wFProcDefModel, context.Cc, "CC"), assignment, actorDef, false, wFProcDefModel);
                // Each performer's email is the recipient and the computed send time is passed
                // through; both data-file flags are always off.
                string theBCC = mergeMessage(getAddressList(context, wFProcDefModel, context.Bcc, "BCC"), assignment, actorDef, false, wFProcDefModel);
                // send mail
                notify(context, context.Pop3server, actorDef.Email, theCC, theBCC, context.NotifySender, "", s, addTextOnly(body), sendNotificationOn, itemURL, theView, true, (Guid)assignment.ID, strFormat, false, false, proc.ID, theDataFile);
            }
        }

        /// <summary>
        /// Tells the process originator that the process was cancelled. The originator is found on
        /// this event's own process, which fireEvents also passes in as proc, and must exist for
        /// its Email to be read. The body is the definition's CancellationText, or the context's
        /// CancelMessage when that is empty. It is merged against process data only and added to
        /// the HTML without a wrapping row, and there is no CC or BCC.
        /// </summary>
        private void cancelEvent(WFContext context, WF_Process proc, WFProcDefModel wFProcDefModel)
        {
            WF_Performer actorDef = getProcess().WFPerformer.Where(x => x.PerformerDefName == "Originator" && x.OriginalProcId == proc.ID).FirstOrDefault();

            // mail subject
            string subj = "Process Cancelled: '{0}'";
            // The subject is fixed text around the definition name, not taken from a template.
            subj = String.Format(subj, wFProcDefModel.Name);

            // mail body

            string msg = wFProcDefModel.CancellationText;
            if (null == msg || msg.Length == 0)
            {
                msg = context.CancelMessage;
            }
            msg = mergeMessage(msg, proc, false, wFProcDefModel);

            _mobileClientText = msg;

            string body = mailHeader(context.Styles);
            body += msg;
            body += mailRef(context.ReferenceURL);
            body += mailEnd();
            // Sent with an empty Guid as the assignment ID and an empty format.
            notify(context, context.Pop3server, actorDef.Email, "", "", context.NotifySender, "", subj, addTextOnly(body),new System.Guid (),"");
        }

        /// <summary>
        /// Notifies the performer of a cancelled assignment when the activity has
        /// SendCancellationEmail on; with no matching performer it returns without sending. The
        /// body comes from the context's CancellationMessage, merged for the assignment without
        /// table markup. The subject comes from the definition, or from the context default when
        /// that is empty.
        /// </summary>
        private void AssignmentCancellationEvent(WFContext context, WF_Assignment assignment, WFProcDefModel wFProcDefModel)
        {
            WFActivityDefModel aDef = wFProcDefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).SingleOrDefault();
            if (aDef.SendCancellationEmail)
            {

                WF_Process proc = assignment.WFProcess;
                // assignment is canceled
                WF_Performer actorDef = proc.WFPerformer.Where(x => x.PerformerDefName == aDef.Performer && x.LookupKey == assignment.Actor && x.OriginalProcId == proc.ID).FirstOrDefault();
                if (null == actorDef)
                {
                    return;
                }

                // mail subject
                string subj = wFProcDefModel.CancellationSubject;
                if (null == subj || subj.Length == 0)
                {
                    subj = context.EmailCancellationSubject;
                }
                subj = mergeMessage(subj, assignment, actorDef, false, wFProcDefModel);

                // mail body	
                // format the notification payload as a process instance without having to 
                // query the DB for the instance data
                string msg = context.CancellationMessage;
                msg = mergeMessage(msg, assignment, actorDef, false, wFProcDefModel);
                _mobileClientText = msg;
                string body = mailHeader(context.Styles);
                body += msg;
                body += mailRef(context.ReferenceURL);
                body += mailEnd();

                string cc = mergeMessage(getAddressList(context, wFProcDefModel, context.Cc, "CC"), assignment, actorDef, false, wFProcDefModel);
                string bc = mergeMessage(getAddressList(context, wFProcDefModel, context.Bcc, "BCC"), assignment, actorDef, false, wFProcDefModel);
                notify(context, context.Pop3server, actorDef.Email, cc, bc, context.NotifySender, "", subj, addTextOnly(body), (Guid)assignment.ID, "");
            }
        }

        /// <summary>
        /// Emails the originator when a process is force-approved or force-rejected. GetType here
        /// is this class's member returning the event type, so ForcedApproval picks the approval
        /// subject and message. ForcedRejetion, the only other type fireEvents routes here, takes
        /// the rejection branch. The message is merged with markup, so it is already a table row,
        /// and that same row text becomes _mobileClientText.
        /// </summary>
        private void forceCompleteEvent(WFContext context, WF_Process proc, WFProcDefModel wFProcDefModel)
        {
            WF_Performer actorDef = getProcess().WFPerformer.Where(x => x.PerformerDefName == "Originator" && x.OriginalProcId == proc.ID).FirstOrDefault();

            // mail subject
            string subj = null;

            // mail body
            string msg = null;

            if (GetType() == WFEventType.ForcedApproval)
            {
                subj = "Forced Completion: '{0}'";
                subj = String.Format(subj, wFProcDefModel.Name);

                msg = context.ForcedApprovalMessage;
                msg = mergeMessage(msg, proc, true, wFProcDefModel);
            }
            else
            {
                subj = "Forced Rejection: '{0}'";
                subj = String.Format(subj, wFProcDefModel.Name);

                msg = context.ForceRejectionMessage;
                msg = mergeMessage(msg, proc, true, wFProcDefModel);
            }
            string body = mailHeader(context.Styles);

            _mobileClientText = msg;
            body += msg;
            body += mailRef(context.ReferenceURL);
            body += mailEnd();
            // Converted before CC and BCC are built; the order has no effect because those lists
            // use only the context and the process design.
            body = addTextOnly(body);

            string cc = mergeMessage(getAddressList(context, wFProcDefModel, context.Cc, "CC"), proc, false, wFProcDefModel);
            string bc = mergeMessage(getAddressList(context, wFProcDefModel, context.Bcc, "BCC"), proc, false, wFProcDefModel);
            notify(context, context.Pop3server, actorDef.Email, cc, bc, context.NotifySender, "", subj, body, new System.Guid(), "");
        }

        /// <summary>
        /// Returns the first bracketed token including its brackets, or null when there is no '['
        /// or no later ']'. Example: "Hi [Name], see [Due]" gives "[Name]". mergeMessage depends on
        /// each replacement removing that token so the next call finds the next one.
        /// </summary>
        private string getVariable(string body)
        {
            string rval = null;
            int startPos = body.IndexOf('[');
            if (startPos < 0) return rval;
            int endPos = body.IndexOf(']', startPos + 1);
            if (endPos < 0) return rval;
            return body.Substring(startPos, endPos - startPos + 1);
        }

        private string addProcessHistory(WFContext context, WF_Assignment assignment, string source, WFProcDefModel wFProcDefModel)
        {
            WF_Process proc = assignment.WFProcess;
            WFActivityDefModel aDef = wFProcDefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).SingleOrDefault();
            if (!aDef.HistoryOption)
                return "<br>";

            List<WF_Process> list = new List<WF_Process>();
            list.Add(proc);
            return null;
        }

        /// <summary>
        /// MatchEvaluator for the $Format pattern: group 1 is a .NET format string and group 2 a
        /// variable name with optional brackets. The native value is formatted through
        /// String.Format with "{0:format}". When the variable is missing, or the lookup or
        /// formatting throws, the whole matched text is returned unchanged. Example:
        /// $Format("N2",[Total]) with Total 3.5 gives 3.50 in a culture that uses a decimal point.
        /// </summary>
        private string ReplaceFormatFunction(Match m)
        {
            string result = null;
            string format = m.Groups[1].ToString();
            string varName = m.Groups[2].ToString();

            // strip bracket ( if any )
            if (varName.StartsWith("["))
            {
                varName = varName.Substring(1);
            }
            if (varName.EndsWith("]"))
            {
                varName = varName.Substring(0, varName.Length - 1);
            }

            try
            {
                object o = variables.GetNativeVariable(varName);
                if (null != o)
                {
                    result = String.Format("{0:" + format + "}", o);
                }
                else
                {
                    result = m.Groups[0].ToString();
                }
            }
            catch (Exception)
            {
                result = m.Groups[0].ToString();

            }
            return result;
        }

        /// <summary>
        /// Merges a message for process-level events, which have no assignment. It fills the three
        /// process tokens, decodes &amp;quot; and &amp;amp;, and replaces each bracketed token with
        /// its workflow variable value or removes it. It then applies $Format and optionally wraps
        /// the result in one table row. Unlike the assignment overload, it does not turn null input
        /// into an empty string.
        /// </summary>
        private string mergeMessage(string theSource, WF_Process theProcess, bool wrapWithMarkup, WFProcDefModel wFProcDefModel)
        {
            string msgTemplate = theSource;

            msgTemplate = msgTemplate.Replace("[$Process.Name]", theProcess.Name);
            msgTemplate = msgTemplate.Replace("[$ProcessDefinition.Name]", wFProcDefModel.Name);
            msgTemplate = msgTemplate.Replace("[$Process.Comment]", theProcess.Note);
            msgTemplate = msgTemplate.Replace("&quot;", "\"");
            msgTemplate = msgTemplate.Replace("&amp;", "&");


            string varName;
            // Each pass replaces every copy of the first remaining token, so the loop ends once no
            // bracket pair is left; unresolved tokens are deleted rather than kept.
            while ((varName = getVariable(msgTemplate)) != null)
            {
                // strip the bracket
                string s = varName.Replace("[", "");
                s = s.Replace("]", "");
                object data = null;
                try
                {
                    data = variables.getVariable(s);
                }
                catch (Exception)
                {
                    data = null;
                }
                if (null != data)
                {
                    msgTemplate = msgTemplate.Replace(varName, data.ToString());
                }
                else
                {
                    msgTemplate = msgTemplate.Replace(varName, "");
                }
            }

            // handle $Format function
            string formatPattern = "\\$Format\\([\\s]*\\\"([^\\\"]+)\\\"[\\s]*,[\\s]*([\\[]?[^\\]\\)]+[\\]]?)[\\s]*\\)";

            // $format("mm/dd/yyyy hh:mm:ss",[$Process.DueDate])
            // match 1 -> mm/dd/yyyy hh:mm:ss
            // match 2 -> [$Process.DueDate]
            if (Regex.IsMatch(msgTemplate, formatPattern))
            {
                msgTemplate = Regex.Replace(msgTemplate, formatPattern, new MatchEvaluator(ReplaceFormatFunction));
            }
            // Wrapping makes the message a single cell spanning the four-column layout used by the
            // header and reference rows.
            if (wrapWithMarkup)
            {
                // replce the variable
                msgTemplate = "<TR><TD vAlign=top class=ms-notif-detail colSpan=4 height=1>" + msgTemplate + "</TD></TR>";
            }

            return msgTemplate;
        }
        /// <summary>
        /// Entry point for assignment messages; merges at top level, so the activity description is
        /// expanded once and the result can be wrapped.
        /// </summary>
        private string mergeMessage(string source, WF_Assignment assignment, WF_Performer performer, bool wrapWithMarkup, WFProcDefModel wFProcDefModel)
        {
            return mergeMessage(source, assignment, performer, wrapWithMarkup, true, wFProcDefModel);
        }

        /// <summary>
        /// Merges an assignment message. When the text contains "[$", activity and process tokens
        /// are filled first. The activity description is merged recursively with topLevel false, so
        /// its own placeholders expand but it gets no markup and is not expanded again. HTML
        /// entities are then decoded, remaining bracketed tokens resolve to workflow variables or
        /// are removed, and $Format runs last.
        /// </summary>
        private string mergeMessage(string source, WF_Assignment assignment, WF_Performer performer, bool wrapWithMarkup, bool topLevel, WFProcDefModel wFProcDefModel)
        {
            // variable substitution order is:
            // 1. system generated variables   - activity name, description, actor, dates
            // 2. Process instance Data        - process name, definition name, comment
            // 3. workflow variables
            // 4. format						- format( "MM/dd/yyyy mm:hh:ss", variable)
            string msgTemplate = source;

            if (source == null) return "";

            WF_Process proc = assignment.WFProcess;
            WFActivityDefModel aDef = wFProcDefModel.WFActivityDef.Where(x => x.InternalTag == assignment.InternalTag).SingleOrDefault();

            // Without any "[$", the system and process token steps are skipped, but the
            // description is still merged when topLevel is true.
            bool hasSystemVariables = msgTemplate.IndexOf("[$") != -1;

            // 1. system generated variables
            if (hasSystemVariables)
            {
                msgTemplate = msgTemplate.Replace("[$Activity.Name]", aDef.Name);
            }
            string desc = aDef.Description;
            if (topLevel)
            {
                desc = mergeMessage(desc, assignment, performer, wrapWithMarkup, false, wFProcDefModel);
            }
            if (hasSystemVariables)
            {
                msgTemplate = msgTemplate.Replace("[$Activity.Description]", desc);
                // The Actor text falls back from FullName to Name to Email, and then to empty.
                if (performer != null && performer.FullName != null && performer.FullName.Length > 0)
                {
                    msgTemplate = msgTemplate.Replace("[$Activity.Actor]", performer.FullName);
                }
                else if (performer != null && performer.Name != null && performer.Name.Length > 0)
                {
                    msgTemplate = msgTemplate.Replace("[$Activity.Actor]", performer.Name);
                }
                else if (performer != null && performer.Email != null && performer.Email.Length > 0)
                {
                    msgTemplate = msgTemplate.Replace("[$Activity.Actor]", performer.Email);
                }
                else
                {
                    msgTemplate = msgTemplate.Replace("[$Activity.Actor]", "");
                }

                // The casts need DueDate and AssignedDate to have values; dates are written in the
                // current culture's default format.
                DateTime dueDate = (DateTime)assignment.DueDate;
                DateTime assignedDate = (DateTime)assignment.AssignedDate;
                DateTime? completedDate = assignment.CompletedDate;
                msgTemplate = msgTemplate.Replace("[$Activity.DueDate]", dueDate.ToString());
                msgTemplate = msgTemplate.Replace("[$Activity.AssignedDate]", assignedDate.ToString());
                // Year 1 means DateTime.MinValue, so a completed date left at its default reads as
                // Not Completed.
                if (null != completedDate && completedDate.Value.Year > 1)
                {
                    msgTemplate = msgTemplate.Replace("[$Activity.CompletedDate]", completedDate.Value.ToString());
                }
                else
                {
                    msgTemplate = msgTemplate.Replace("[$Activity.CompletedDate]", " Not Completed ");
                }

                // 2. process instance data
                msgTemplate = msgTemplate.Replace("[$Process.Name]", proc.Name);
                msgTemplate = msgTemplate.Replace("[$ProcessDefinition.Name]", wFProcDefModel.Name);
                msgTemplate = msgTemplate.Replace("[$Process.Comment]", proc.Note);
            }
            msgTemplate = msgTemplate.Replace("&quot;", "\"");
            msgTemplate = msgTemplate.Replace("&amp;", "&");


            string varName;
            while ((varName = getVariable(msgTemplate)) != null)
            {
                // strip the bracket
                string s = varName.Replace("[", "");
                s = s.Replace("]", "");
                object data = null;
                try
                {
                    data = variables.getVariable(s);
                }
                catch (Exception)
                {
                    data = null;
                }
                if (null != data)
                {
                    msgTemplate = msgTemplate.Replace(varName, data.ToString());
                }
                else
                {
                    msgTemplate = msgTemplate.Replace(varName, "");
                }
            }


            // handle $Format function on strings
            string formatPattern = "\\$Format\\([\\s]*\\\"([^\\\"]+)\\\"[\\s]*,[\\s]*([\\[]?[^\\]\\)]+[\\]]?)[\\s]*\\)";

            // $format("mm/dd/yyyy hh:mm:ss",[$Process.DueDate])
            // match 1 -> mm/dd/yyyy hh:mm:ss
            // match 2 -> [$Process.DueDate]
            if (Regex.IsMatch(msgTemplate, formatPattern))
            {
                msgTemplate = Regex.Replace(msgTemplate, formatPattern, new MatchEvaluator(ReplaceFormatFunction));
            }

            string msg = msgTemplate;
            // Only the outer call wraps, so a description merged inside stays plain text within
            // the same cell.
            if (wrapWithMarkup && topLevel)
            {
                // replce the variable
                msg = "<TR><TD vAlign=top class=ms-notif-detail colSpan=4 height=1>" + msgTemplate + "</TD></TR>";
            }
            return msg;
        }

        /// <summary>
        /// Picks the body form from _emailFormattingType. Html keeps the HTML. Text uses
        /// _mobileClientText when it is non-empty. HtmlAndText joins the text, a separator line and
        /// the HTML. With an empty _mobileClientText, both Text and HtmlAndText fall back to the
        /// HTML alone, and any other formatting value also keeps the HTML.
        /// </summary>
        private string addTextOnly(String htmlBody)
        {
            string body = htmlBody;
            switch (_emailFormattingType)
            {
                case WFEmailFormattingType.Html:
                    body = htmlBody;
                    break;
                case WFEmailFormattingType.Text:
                    if (null != _mobileClientText && _mobileClientText.Length > 0)
                    {
                        body = _mobileClientText;
                    }
                    break;
                case WFEmailFormattingType.HtmlAndText:
                    if (null != _mobileClientText && _mobileClientText.Length > 0)
                    {
                        // The separator's angle brackets are written as &gt; and &lt; entities.
                        body = _mobileClientText + "\r\n&gt;&gt;&gt;&gt;&gt;Alternative Seperator&lt;&lt;&lt;&lt;&lt;\r\n" + htmlBody;
                    }
                    break;
            }
            return body;
        }
        /// <summary>
        /// Dispatches every event queued on the context. The queue is first copied to an array, so
        /// handlers run over a fixed snapshot. Each handler is called on the queued event, so that
        /// event's fields are used, not this instance's. Blocked, NoPerformer and DefaultCompletion
        /// send nothing. For Assignment, the immediate email needs both the definition's
        /// AssignByEmail and the activity's SendAssignmentEmail, while reminders and past-due
        /// messages do not.
        /// </summary>
        public void fireEvents(WFContext context, WFProcDefModel wFProcDefModel)
        {
            var fir = context.WfEvents.ToArray();

            SVConfigurationContext ConfigurationContext = context.ConfigurationContext;
            foreach (WFEvent e in fir)
            {
                WF_Assignment asgn = e.getAssignment();
                WF_Process proc = e.getProcess();
                switch (e.GetType())
                {
                    case WFEventType.Blocked:
                        break;
                    case WFEventType.NoPerformer:
                        break;
                    case WFEventType.DefaultCompletion:
                        break;
                    case WFEventType.Assignment:
                        {
                            WFActivityDefModel aDef = wFProcDefModel.WFActivityDef.Where(x => x.InternalTag == asgn.InternalTag).SingleOrDefault();
                            e.assignmentEvent(context, asgn, wFProcDefModel.AssignByEmail && aDef.SendAssignmentEmail, wFProcDefModel);
                            break;
                        }
                    case WFEventType.Notify:
                        e.notificationEvent(context, asgn, wFProcDefModel);
                        break;
                    case WFEventType.Cancellation:
                        e.cancelEvent(context, proc, wFProcDefModel);
                        break;
                    case WFEventType.AssignmentCancellation:
                        e.AssignmentCancellationEvent(context, asgn, wFProcDefModel);
                        break;
                    case WFEventType.ForcedApproval:
                    case WFEventType.ForcedRejetion:
                        e.forceCompleteEvent(context, proc, wFProcDefModel);
                        break;
                }
            }
        }
		
		
        public WF_Assignment getAssignment()
        {
            return _assignment;
        }

        public WF_Process getProcess()
        {
            return _process;
        }

        /// <summary>
        /// Hides object.GetType: through a WFEvent-typed reference it returns the event type, which
        /// fireEvents and forceCompleteEvent switch on.
        /// </summary>
        public WFEventType GetType()
        {
            return _type;
        }

        /// <summary>
        /// Overload that sends immediately, using the current local time as the start time.
        /// </summary>
        public void notify(WFContext context, string server, string to, string cc, string bcc, string from, string replyTo, string subject, string body, string attachDoc, string theFormView, bool theIncludeAttachments, Guid theAssignmentId, string theFormat, bool linkToDataFile, bool attachmentAsDataFile, System.Guid processId, string linkedDoc)
        {
            notify(context, server, to, cc, bcc, from, replyTo, subject, body, System.DateTime.Now, attachDoc, theFormView, theIncludeAttachments, theAssignmentId, theFormat, linkToDataFile, attachmentAsDataFile, processId, linkedDoc);
        }
        /// <summary>
        /// Overload without attachment or data-file options; the process ID is an empty Guid.
        /// </summary>
        public void notify(WFContext context, string server, string to, string cc, string bcc, string from, string replyTo, string subject, string body, Guid theAssignmentId, string theFormat)
        {
            notify(context, server, to, cc, bcc, from, replyTo, subject, body, System.DateTime.Now, "", null, true, theAssignmentId, theFormat,false,false,new System.Guid(),string.Empty);
        }

        /// <summary>
        /// Overload with a start time but no attachment or data-file options.
        /// </summary>
        public void notify(WFContext context, string server, string to, string cc, string bcc, string from, string replyTo, string subject, string body, DateTime theStartDateTime, Guid theAssignmentId, string theFormat)
        {
            notify(context, server, to, cc, bcc, from, replyTo, subject, body, theStartDateTime, "", null, true, theAssignmentId, theFormat,false,false, new System.Guid(), string.Empty);
        }

        /// <summary>
        /// Builds one EmailModel marked as a workflow email and sends it through the context's
        /// email wrapper for the context's teamspace and tenant. To and CC are set only when
        /// non-empty, each as a single array element, so a comma-joined list is passed as one
        /// entry. Any exception from sending is swallowed, so callers never learn of a failed send.
        /// </summary>
        public void notify(WFContext context, string server, string to, string cc, string bcc, string from, string replyTo, string subject, string body, DateTime theStartDateTime, string attachDoc, string theFormView, bool theIncludeAttachments, Guid theAssignmentId, string theFormat, bool linkToDataFile, bool attachmentAsDataFile, System.Guid processId, string linkedDoc)
        {
            EmailModel emailsettings = new EmailModel();

            emailsettings.Body = body;
            if (!string.IsNullOrEmpty(to))
            emailsettings.ToAddresses = new string[] { to };
            if (!string.IsNullOrEmpty(cc))
                emailsettings.CCAddresses = new string[] { cc };
          
            emailsettings.Subject = subject;
            try
            {
                emailsettings.EmailType = EmailType.Workflow;
                context.emailwrapper.SendEMail(emailsettings, context.TeamspaceId, context.TenantId);
            } 
            catch(Exception)
            {
            }
        }

        
        public void notifyWithAttachmentIfAssignment(WFContext context, string server, string to, string cc, string bcc, string from, string subject, string body, DateTime theStartDateTime, Guid theAssignmentId, int theType, string pstrAttachmentDocument, string pstrAttachmentFormat, bool linkToDataFile, bool attachmentAsDataFile, System.Guid processId, string linkedDoc)
        {
        }

        /// <summary>
        /// Builds a CC or BCC list. It starts from the context's value, with null taken as empty.
        /// If the process design XML has a Process element below its root carrying an attribute
        /// named by key, that attribute's value is added after a comma. Example: context CC A and
        /// design &lt;Def&gt;&lt;Process CC="B"/&gt;&lt;/Def&gt; give "A,B". Invalid design XML
        /// leaves just the context value.
        /// </summary>
        private string getAddressList(WFContext context, WFProcDefModel procDef, string value, string key)
        {
            string addrList = value;
            if (null == addrList)
                addrList = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver set, DTDs and external entities are not fetched while the
                // design is loaded.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(procDef.Design);

                // The descendant axis excludes the root, so a root element named Process is not
                // matched; only the first match below it is used.
                XmlNode processNode = xmlDoc.DocumentElement.SelectSingleNode("descendant::Process");
                if (null != processNode
                    && ((XmlElement)processNode).HasAttribute(key))
                {
                    // we need to append the email specified in the process definition
                    if (addrList.Length > 0)
                    {
                        addrList += ",";
                    }
                    addrList += ((XmlElement)processNode).Attributes[key].Value;
                }

            }
            catch (XmlException)
            {
                // we do nothing if the XML def is not valid
                // in the cc or bcc list.
            }
            return addrList;
        }
    }
}
