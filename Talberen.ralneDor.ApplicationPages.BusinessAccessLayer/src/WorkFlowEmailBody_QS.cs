/*
 * Produces localized subject and body text for QS workflow notifications, following the
 * review-workflow methods but with "Qs" template keys. Each method fills a MailObject with its
 * arguments, builds a MailTemplate with the key and locale id, and copies Subject and/or Body into
 * ref strings. No state is shared between calls.
 */
using Talberen.ralneDor.Mail;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.ApplicationPages.Common;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public static class WorkFlowEmailBody_QS
    {
        /// <summary>
        /// Returns only the body by ref; no subject is handed back. It uses the "QsTaskCreated"
        /// key.
        /// </summary>
        public static void TaskCreated(string pstrFileName, string pstrAuthorName, string pstrSupportingDocs, string pstrWebUrl, ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, AuthorName = pstrAuthorName, SupportingDocs = pstrSupportingDocs, WebUrl = pstrWebUrl }, "QsTaskCreated", pintLocaleId);
            string txEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        /// <summary>
        /// The two status strings are kept apart: Status and TaskStatus fill distinct template
        /// fields for the "QsTaskChanged" key.
        /// </summary>
        public static void TaskChanged(string pstrWebUrl, string pstrFileName, string pstrReviewer, string pstrApprovalDate, string pstrWorkflowComments, string pstrStatus, string pstrTaskStatus, ref string pstrEmailSubject,
            ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, Reviewer = pstrReviewer, ApprovalDate = pstrApprovalDate, WorkflowComments = pstrWorkflowComments, Status = pstrStatus, TaskStatus = pstrTaskStatus }, "QsTaskChanged", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        /// <summary>
        /// Order matters for callers passing arguments by position: comments come before the web
        /// URL, the ref body comes before the ref subject, and the old reviewer and approval date
        /// follow the outputs.
        /// </summary>
        public static void TaskReassigned(string pstrFileName, string pstrAuthorName, string pstrSupportingDocs, string pstrWorkflowComments, string pstrWebUrl,
            ref string pstrEmailBody, ref string pstrEmailSubject, string pstrOldReviewer, string pstrApprovalDate, int pintLocaleId)
        {
            // Sets seven fields, including OldReviewer, for the "QsTaskReassigned" key.
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, AuthorName = pstrAuthorName, SupportingDocs = pstrSupportingDocs, WebUrl = pstrWebUrl, OldReviewer = pstrOldReviewer, ApprovalDate = pstrApprovalDate, WorkflowComments = pstrWorkflowComments }, "QsTaskReassigned", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        /// <summary>
        /// Takes the same four inputs as TaskCreated but renders them with "QsDataCollTaskCreated",
        /// and returns only the body.
        /// </summary>
        public static void QsDataCollectorTaskCreated(string pstrFileName, string pstrAuthorName, string pstrSupportingDocs, string pstrWebUrl, ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, AuthorName = pstrAuthorName, SupportingDocs = pstrSupportingDocs, WebUrl = pstrWebUrl }, "QsDataCollTaskCreated", pintLocaleId);
            string txEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        /// <summary>
        /// Fills the same six fields as TaskRejected and differs only by the "QsReviewTaskApproved"
        /// key; neither method sets WebUrl.
        /// </summary>
        public static void TaskApproved(string pstrWebUrl, string pstrFileName, string pstrReviewer, string pstrApprovalDate, string pstrWorkflowComments, string pstrStatus,
            string pstrTaskStatus, ref string pstrEmailSubject, ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, Reviewer = pstrReviewer, ApprovalDate = pstrApprovalDate, WorkflowComments = pstrWorkflowComments, Status = pstrStatus, TaskStatus = pstrTaskStatus }, "QsReviewTaskApproved", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        public static void TaskRejected(string pstrWebUrl, string pstrFileName, string pstrReviewer, string pstrApprovalDate, string pstrWorkflowComments, string pstrStatus,
            string pstrTaskStatus, ref string pstrEmailSubject, ref string pstrEmailBody, int pintLocaleId)
        {
            // Rendered with "QsReviewTaskRejected"; the subject and body both overwrite the
            // caller's ref values.
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, Reviewer = pstrReviewer, ApprovalDate = pstrApprovalDate, WorkflowComments = pstrWorkflowComments, Status = pstrStatus, TaskStatus = pstrTaskStatus }, "QsReviewTaskRejected", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }
    }
}
