/*
 * Produces localized subject and body text for review-workflow notifications. Each method packs
 * its arguments into a MailObject, builds a MailTemplate from that object, a fixed template key
 * and the locale id, and copies the resulting Subject and/or Body into the caller's ref strings.
 * Methods share no state and can be called in any order. Only the fields set on the MailObject are
 * supplied to the template, so a parameter not copied into it does not affect the output.
 */
using Talberen.ralneDor.Mail;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.ApplicationPages.Common;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public static class WorkFlowEmailBody
    {
        /// <summary>
        /// Returns only the body through a ref argument, so this signature gives the caller no
        /// subject. It uses the "TxDataCollTaskCreated" key.
        /// </summary>
        public static void DataCollectorTaskCreated(string pstrFileName, string pstrAuthorName, string pstrSupportingDocs, string pstrWebUrl, ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, AuthorName = pstrAuthorName, SupportingDocs = pstrSupportingDocs, WebUrl = pstrWebUrl }, "TxDataCollTaskCreated", pintLocaleId);
            string txEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        /// <summary>
        /// Takes the same inputs as DataCollectorTaskCreated but renders them with the
        /// "TxReviewTaskCreated" key, and again hands back only the body.
        /// </summary>
        public static void TaskCreated(string pstrFileName, string pstrAuthorName, string pstrSupportingDocs, string pstrWebUrl, ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, AuthorName = pstrAuthorName, SupportingDocs = pstrSupportingDocs, WebUrl = pstrWebUrl }, "TxReviewTaskCreated", pintLocaleId);
            string txEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        public static void JobDeleted(string pstrWebUrl, string pstrFileName, string pstrReviewer, string pstrApprovalDate, ref string pstrEmailSubject,
            ref string pstrEmailBody, int pintLocaleId)
        {
            // The reviewer argument is stored in the OldReviewer field, not Reviewer, so the
            // template sees it under that name.
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, OldReviewer = pstrReviewer, ApprovalDate = pstrApprovalDate }, "AutoPostJobDeleted", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        public static void TaskChanged(string pstrWebUrl, string pstrFileName, string pstrReviewer, string pstrApprovalDate, string pstrWorkflowComments, string pstrStatus, string pstrTaskStatus, ref string pstrEmailSubject,
            ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, Reviewer = pstrReviewer, ApprovalDate = pstrApprovalDate, WorkflowComments = pstrWorkflowComments, Status = pstrStatus, TaskStatus = pstrTaskStatus }, "TxTaskReassigned", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        /// <summary>
        /// Of the approve, reject and change methods here, only this one copies a URL (the site
        /// URL) into WebUrl for the template.
        /// </summary>
        public static void TaskApproved(string pstrSiteUrl, string pstrFileName, string pstrReviewer, string pstrApprovalDate, string pstrWorkflowComments, string pstrStatus,
            string pstrTaskStatus, ref string pstrEmailSubject, ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, Reviewer = pstrReviewer, ApprovalDate = pstrApprovalDate, WorkflowComments = pstrWorkflowComments, Status = pstrStatus, TaskStatus = pstrTaskStatus, WebUrl = pstrSiteUrl }, "TxReviewTaskApproved", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        public static void TaskRejected(string pstrWeburl, string pstrFileName, string pstrReviewer, string pstrApprovalDate, string pstrWorkflowComments, string pstrStatus,
            string pstrTaskStatus, ref string pstrEmailSubject, ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, Reviewer = pstrReviewer, ApprovalDate = pstrApprovalDate, WorkflowComments = pstrWorkflowComments, Status = pstrStatus, TaskStatus = pstrTaskStatus }, "TxReviewTaskRejected", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        /// <summary>
        /// Parameter order differs from the other methods: the ref body precedes the ref subject,
        /// and the old reviewer and approval date come after them. Callers passing arguments by
        /// position must match this exact sequence.
        /// </summary>
        public static void TaskReassigned(string pstrFileName, string pstrAuthorName, string pstrSupportingDocs, string pstrWorkflowComments, string pstrWebUrl,
            ref string pstrEmailBody, ref string pstrEmailSubject, string pstrOldReviewer, string pstrApprovalDate, int pintLocaleId)
        {
            // Combines the author and supporting-document fields of the creation methods with
            // OldReviewer, ApprovalDate and WorkflowComments.
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, AuthorName = pstrAuthorName, SupportingDocs = pstrSupportingDocs, WebUrl = pstrWebUrl, OldReviewer = pstrOldReviewer, ApprovalDate = pstrApprovalDate, WorkflowComments = pstrWorkflowComments }, "TxTaskReassigned", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }
    }
}
