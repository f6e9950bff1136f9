/*
 * Carries one workflow run's settings: tenant and teamspace ids, mail subjects and messages, SMTP
 * values and flags. It also holds the collaborators that code reads off it, such as the mail
 * wrapper, XML source, listener and performer filters. Every setting is a plain auto-property with
 * no default beyond its type's, so an unset value reads as null, 0, false or an empty Guid. Two
 * collections gather work during the run: events added through addEvent, and post executors added
 * to PostExecutors. Both are created with the object and are never replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelriTro.WF.Impl;
using MelriTro.Workflow.Shared.Interfaces;

namespace MelriTro.Workflow.Shared
{
    /// <summary>
    /// The settings and collaborators of one unit of workflow work (built by WFContextHelper from
    /// the tenant's configuration), plus the events and post executors queued while it runs.
    /// </summary>
    public class WFContext
    {
        /// <summary>
        /// WfEvents hands out this same list, so callers see every event added and can change the
        /// list directly.
        /// </summary>
        private readonly List<WFEvent> wfEvents = new List<WFEvent>();

        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
        public SVConfigurationContext ConfigurationContext { get; set; }
        public IWFEmail emailwrapper { get; set; }
        public IXmlSource XmlSource { get; set; }
        public IWorkflowListener Listener { get; set; }
        public IPerformerFilter PerformerFilter { get; set; }
        /// <summary>
        /// This is set separately from PerformerFilter; neither property reads or updates the
        /// other.
        /// </summary>
        public PerformerFilterBypassImpl PerformerFilterBypassImpl { get; set; }
        /// <summary>
        /// The IWFPostExecutor instances run once the process work is done.
        /// </summary>
        public ArrayList PostExecutors { get; } = new ArrayList();

        public int SqlCommandTimeout { get; set; }
        public int ReminderPeriod { get; set; }
        public bool ForceUseAssignmentView2 { get; set; }
        public bool OOODComplianceCheck { get; set; }
        public bool IncludeImplicitlyCompletedHistoryItems { get; set; }
        public bool IncludeAutoApproved { get; set; }
        public bool EmailApprovalIgnoreIncludeItem { get; set; }
        public bool RemoveSharePointUsers { get; set; }

        public string EmailAssignmentSubject { get; set; }
        public string EmailReminderSubject { get; set; }
        public string EmailPastDueSubject { get; set; }
        public string EmailCancellationSubject { get; set; }
        public string EmailNotificationSubject { get; set; }
        public string EmailExceptionSubject { get; set; }
        public string EmailApprovalApproveSubject { get; set; }
        public string EmailApprovalRejectSubject { get; set; }
        public string EmailApprovalCompleteSubject { get; set; }
        /// <summary>
        /// The Styles property returns this value, so setting it changes both.
        /// </summary>
        public string EmailNotificationStyles { get; set; }
        /// <summary>
        /// The styles put in the head of notification mails.
        /// </summary>
        public string Styles { get { return EmailNotificationStyles; } }
        public string CancellationMessage { get; set; }
        public string CancelMessage { get; set; }
        public string ForcedApprovalMessage { get; set; }
        public string ForceRejectionMessage { get; set; }

        public string SmtpImplementation { get; set; }
        public string SmtpAuthMethod { get; set; }
        public string SmtpLoginDomain { get; set; }
        public string SmtpUsername { get; set; }
        public string SmtpPassword { get; set; }
        public string SmtpHost { get; set; }
        /// <summary>
        /// An unset port reads as 0.
        /// </summary>
        public int SmtpPort { get; set; }
        public string Pop3server { get; set; }
        public string NotifySender { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string ReferenceURL { get; set; }
        public string HostName { get; set; }

        /// <summary>
        /// Events queued here are sent by WFEvent.fireEvents.
        /// </summary>
        public List<WFEvent> WfEvents { get { return wfEvents; } }

        /// <summary>
        /// There is no null or duplicate check, so events queue in the order they are added,
        /// repeats included.
        /// </summary>
        public void addEvent(WFEvent theEvent)
        {
            wfEvents.Add(theEvent);
        }
    }
}
