/*
 * Builds a WFContext for a tenant and teamspace from the configuration that
 * ConfigurationFactoryDefaultImpl returns for the caller's FinxContext. GetOpenContext creates a
 * fresh context on each call and copies in the ids, the email wrapper and the XML source. It then
 * reads timeouts, email subjects and messages, SMTP, reminder and bypass settings from that
 * configuration. Most settings are read with the tenant, teamspace and list ids as scope, while
 * the SMTP settings, SQLCommandTimeout and ForceUseAssignmentView2 are read without them. Nothing
 * read from configuration is kept on the helper; each value lives only in the returned context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using MelriTro.WF.Impl;
using MelriTro.Workflow;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Interfaces;
using MelriTro.SharedInfra;

namespace MelriTro.WF
{
    /// <summary>
    /// helper object used to create a workflow context
    /// </summary>
    public class WFContextHelper
    {
        #region Private Members
        private readonly ILogger<WFContextHelper> logger = null;
        private readonly ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl=null;
        private string smtpServer = null;
        private readonly IWFEmail wfemail = null;
        private readonly ILoggerFactory loggerFactory = null;
        private readonly IXmlSource xmlSource = null;
        #endregion

        /// <summary>
        /// Builds its own typed logger from loggerFactory and keeps the factory to hand to each
        /// SVConfigurationContext it creates.
        /// </summary>
        public WFContextHelper(ILoggerFactory loggerFactory, ConfigurationFactoryDefaultImpl configurationFactoryDefaultImpl, IWFEmail wfemail, IXmlSource xmlSource)
        {
            logger = new Logger<WFContextHelper>(loggerFactory);
            this.loggerFactory = loggerFactory;
            this.configurationFactoryDefaultImpl = configurationFactoryDefaultImpl;
            this.wfemail = wfemail;
            this.xmlSource = xmlSource;
        }

        /// <summary>
        /// Get the open context
        /// </summary>
        /// <param name="finxContext">Finx context</param>
        /// <returns>Context</returns>
        public WFContext GetOpenContext(FinxContext finxContext)
        {
            // Passes Guid.Empty as the list id to every list-scoped configuration read.
            return GetOpenContext(finxContext, Guid.Empty);
        }


        /// <summary>
        /// Get the open context
        /// </summary>
        /// <param name="finxContext">Finx context</param>
        /// <param name="ListId">List Id</param>
        /// <returns>Context</returns>
        public WFContext GetOpenContext(FinxContext finxContext, Guid ListId)
        {
            //Need to pull the configuration based on the finx context but the data sources are set to the default
            Guid theTenantId = finxContext.TenantId.Value;
            // Like TenantId above, .Value on the nullable id throws InvalidOperationException when
            // the id is missing, before any configuration is read.
            Guid theTeamSpaceId = finxContext.TeamspaceId.Value;

            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("Teanant Guid = '{0}'", theTenantId);
                logger.LogDebug("TeamSpace Guid = '{0}'", theTeamSpaceId);
                logger.LogDebug("List Guid = '{0}'", ListId);
            }
            // A new configuration context is created from finxContext on every call, and the same
            // instance is also stored on the returned WFContext.
            SVConfigurationContext SVConfigurationContext = new SVConfigurationContext(finxContext, loggerFactory);
            IConfiguration configuration = configurationFactoryDefaultImpl.GetConfiguration(SVConfigurationContext);
            WFContext theContext = new WFContext();
            theContext.TeamspaceId = theTeamSpaceId;
            theContext.TenantId = theTenantId;
            theContext.ConfigurationContext = SVConfigurationContext;
            theContext.emailwrapper = wfemail; 
            theContext.XmlSource = xmlSource; 

            
			string smtpServer = configuration.GetValue("SmtpHost", "");
            string SQLCommandTimeout = configuration.GetValue("SQLCommandTimeout", SVConstants.SQLCommandTimeout);

            int intRes = 0;
            // Example: "30" sets SqlCommandTimeout to 30. A non-numeric value leaves the
            // WFContext's own default and intRes stays 0, which is what the debug line below
            // reports.
            if (int.TryParse(SQLCommandTimeout, out intRes))
            {
                theContext.SqlCommandTimeout = intRes;
            }
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug("The Timeout value read from KEY 'SQLCommandTimeout': {0}, Actual Timeout after parsing to INTEGER: {1}", SQLCommandTimeout, intRes.ToString());
            }

            int ReminderPeriod = 0;
            string NotifySender = null;
            if (logger.IsEnabled(LogLevel.Debug))
            { 
                // Evaluated only when Debug logging is enabled; WindowsIdentity works only on
                // Windows.
                logger.LogDebug("Current Identity: {0}", System.Security.Principal.WindowsIdentity.GetCurrent().Name);
            }

            NotifySender = configuration.GetValue(Constants.ADMIN_EMAIL_RETURN_ADDRESS_KEY, "admin@yourcompany.com", theTenantId, theTeamSpaceId, ListId);

			// Convert.ToInt32 and Convert.ToBoolean throw FormatException on text they cannot
			// parse, so a malformed ReminderPeriod, SmtpPort or boolean flag stops context
			// creation with an exception.
			ReminderPeriod = Convert.ToInt32(configuration.GetValue("ReminderPeriod","0", theTenantId, theTeamSpaceId, ListId));
			theContext.ForceUseAssignmentView2 = Convert.ToBoolean(configuration.GetValue("ForceUseAssignmentView2","false"));
			theContext.OOODComplianceCheck = Convert.ToBoolean(configuration.GetValue("OOODComplianceCheck", "false", theTenantId, theTeamSpaceId, ListId));
			theContext.IncludeImplicitlyCompletedHistoryItems = SVUtility.IsAffirmative(configuration.GetValue("IncludeImplicitlyCompletedHistoryItems", "true", theTenantId, theTeamSpaceId, ListId));
			theContext.EmailAssignmentSubject = configuration.GetValue("EMailAssignmentSubject", "Assignment: [$ProcessDefinition.Name] - [$Process.Name] : [$Activity.Name]", theTenantId, theTeamSpaceId, ListId);
			theContext.EmailReminderSubject = configuration.GetValue("EMailReminderSubject", "Assignment Reminder: [$ProcessDefinition.Name] - [$Activity.Name]", theTenantId, theTeamSpaceId, ListId);
			theContext.EmailPastDueSubject = configuration.GetValue("EMailPastDueSubject", "Assignment Past Due: [$ProcessDefinition.Name] - [$Activity.Name]", theTenantId, theTeamSpaceId, ListId);
			theContext.EmailCancellationSubject = configuration.GetValue("EMailCancellationSubject", "Assignment Cancelled: [$ProcessDefinition.Name] - [$Activity.Name]", theTenantId, theTeamSpaceId, ListId);
			theContext.EmailNotificationSubject = configuration.GetValue("EMailNotificationSubject", "Assignment: [$ProcessDefinition.Name] - [$Process.Name] : [$Activity.Name]", theTenantId, theTeamSpaceId, ListId);
			theContext.EmailExceptionSubject = configuration.GetValue("EMailExceptionSubject", "Process Exception: [$ProcessDefinition.Name] - [$Activity.Name] Process Name: [$Process.Name]", theTenantId, theTeamSpaceId, ListId);
			theContext.EmailApprovalApproveSubject = configuration.GetValue("EMailApprovalApproveSubject", "[$Process.Name]", theTenantId, theTeamSpaceId, ListId);
			theContext.EmailApprovalRejectSubject =configuration.GetValue("EMailApprovalRejectSubject", "[$Process.Name]", theTenantId, theTeamSpaceId, ListId);
			theContext.EmailApprovalCompleteSubject = configuration.GetValue("EMailApprovalCompleteSubject", "[$Process.Name]", theTenantId, theTeamSpaceId, ListId);
			theContext.EmailNotificationStyles = configuration.GetValue("EMailNotificationStyles", "", theTenantId, theTeamSpaceId, ListId);
			theContext.CancellationMessage = configuration.GetValue("CancellationMessage", "The following assignment has been cancelled: Assignee: [$Activity.Actor]Process Name: [$Process.Name] Activity Name: [$Activity.Name] Activity Description: [$Activity.Description] Due Date: [$Activity.DueDate]", theTenantId, theTeamSpaceId, ListId);
			theContext.CancelMessage = configuration.GetValue("CancelMessage", "Your submission was cancelled. Process Name: [$Process.Name] Item Title:   [Title]", theTenantId, theTeamSpaceId, ListId);
			theContext.ForcedApprovalMessage = configuration.GetValue("ForcedApprovalMessage", "Your submission was force approved/completed. Process Name: [$Process.Name] Item Title:   [Title]", theTenantId, theTeamSpaceId, ListId);
			theContext.ForceRejectionMessage = configuration.GetValue("ForceRejectionMessage", "Your submission was force rejected. Process Name: [$Process.Name] Item Title:   [Title]", theTenantId, theTeamSpaceId, ListId);
			theContext.SmtpImplementation = configuration.GetValue("SmtpImplementation", "dotnet");
			theContext.SmtpAuthMethod = configuration.GetValue("SmtpAuthMethod", "");
			theContext.SmtpLoginDomain= configuration.GetValue("SmtpLoginDomain", "");
			theContext.SmtpUsername = configuration.GetValue("SmtpUsername", "");
			theContext.SmtpPassword = configuration.GetValue("SmtpPassword", "");
			theContext.SmtpPort = Convert.ToInt32(configuration.GetValue("SmtpPort", "0"));
			theContext.SmtpHost = smtpServer;
            // The configured value is multiplied by 24, so a ReminderPeriod of 3 is stored as 72.
            theContext.ReminderPeriod = ReminderPeriod * 24;

            string fromProps = configuration.GetValue("BypassSourceTasks", "", theTenantId, theTeamSpaceId, ListId);
            string toProps = configuration.GetValue("BypassDestinationTasks", "", theTenantId, theTeamSpaceId, ListId);

            // A bypass is set up only when both lists are non-empty; otherwise
            // PerformerFilterBypassImpl is left unset. Example: "Review, Approve" becomes "Review"
            // and "Approve" after the comma split and the trim loops below.
            if (fromProps.Length > 0 && toProps.Length > 0)
            {
                string[] fromActivities = fromProps.Split(new char[] { ',' });
                string[] toActivities = toProps.Split(new char[] { ',' });

                for (int activity = 0; activity < fromActivities.Length; ++activity)
                {
                    fromActivities[activity] = fromActivities[activity].Trim();
                }

                for (int activity = 0; activity < toActivities.Length; ++activity)
                {
                    toActivities[activity] = toActivities[activity].Trim();
                }

                theContext.PerformerFilterBypassImpl = new PerformerFilterBypassImpl(fromActivities, toActivities);
            }

            //only load some parameters for non-default implementation.
            if ((theTenantId != Guid.Empty) && (theTeamSpaceId != Guid.Empty))
            {
                // Cc, Bcc and EmailApprovalIgnoreIncludeItem are read only when both the tenant
                // and teamspace ids are non-empty; otherwise the context keeps its own values for
                // them.
                theContext.Cc = configuration.GetValue("Cc", "", theTenantId, theTeamSpaceId, ListId);
                theContext.Bcc = configuration.GetValue("Bcc", "", theTenantId, theTeamSpaceId, ListId);
                theContext.EmailApprovalIgnoreIncludeItem = Convert.ToBoolean(configuration.GetValue("EmailApprovalIgnoreIncludeItem", "true", theTenantId, theTeamSpaceId, ListId));
            }

            // A null or empty sender coming back from configuration is replaced by a fixed
            // fallback, so NotifySender is never left empty.
            if ((NotifySender == null) || (NotifySender.Length == 0))
            {
                NotifySender = "admin@mycompany.com";
            }
            theContext.NotifySender = NotifySender;

            logger.LogDebug("Exiting");

            return theContext;
        }

    }
}
