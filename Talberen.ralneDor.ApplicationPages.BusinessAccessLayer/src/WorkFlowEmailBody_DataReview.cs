/*
 * Produces localized subject and body text for data-file review and auto-post notifications. Each
 * method copies its arguments into a MailObject, builds a MailTemplate from it with a fixed key
 * and the locale id, then reads Subject and Body into the caller's ref strings. Calls are
 * independent of each other. The template sees only the fields placed on the MailObject, so a
 * parameter left out of the initializer has no effect on the text.
 */
using Talberen.ralneDor.Mail;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.ApplicationPages.Common;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public static class WorkFlowEmailBody_DataReview
    {
        /// <summary>
        /// Hands back only the body through a ref argument, rendered with the
        /// "DataFileDataCollTaskCreated" key.
        /// </summary>
        public static void DataCollectorTaskCreated(string pstrFileName, string pstrAuthorName, string pstrSupportingDocs, string pstrWebUrl, ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, AuthorName = pstrAuthorName, SupportingDocs = pstrSupportingDocs, WebUrl = pstrWebUrl }, "DataFileDataCollTaskCreated", pintLocaleId);
            string txEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }
        
        /// <summary>
        /// Unlike the reject methods of the other workflow classes, this one passes the author
        /// rather than a reviewer, plus the comments and approval date. Subject and body are
        /// returned through pstrSubject and pstrBody.
        /// </summary>
        public static void TaskRejected(string pstrWebUrl, string pstrFileName, string pstrAuthorName, string pstrApprovalDate, string pstrWorkflowComments, ref string pstrSubject, ref string pstrBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, AuthorName = pstrAuthorName, WorkflowComments = pstrWorkflowComments, ApprovalDate = pstrApprovalDate }, "DataFileTaskRejected", pintLocaleId);
            pstrSubject = oMailTemplate.Subject;
            pstrBody = oMailTemplate.Body;
        }
        
        /// <summary>
        /// WebUrl comes before WorkflowComments here, whereas the transmittal and QS reassign
        /// methods take the comments first. Because every parameter is a string, a swapped call
        /// still compiles, so callers must follow this order.
        /// </summary>
        public static void TaskReassigned(string pstrFileName, string pstrAuthorName, string pstrSupportingDocs, string pstrWebUrl, string pstrWorkflowComments, ref string pstrEmailBody,
            ref string pstrEmailSubject, string pstrOldReviewer, string pstrApprovalDate, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, AuthorName = pstrAuthorName, SupportingDocs = pstrSupportingDocs, WebUrl = pstrWebUrl, OldReviewer = pstrOldReviewer, ApprovalDate = pstrApprovalDate, WorkflowComments = pstrWorkflowComments }, "DataFileTaskReassigned", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        /// <summary>
        /// The next-run time is carried in the RunTime field alongside the approval error text, for
        /// the "AutoPostApprovalError" key.
        /// </summary>
        public static void AutoPostApprovalError(string pstrFileName, string pstrSupportingDocs, string pstrApprovalError, string pstrAuthorName, string pstrNextRunTime, string pstrWebUrl,
            string pstrApprovalDate, ref string pstrEmailSubject, ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, WebUrl = pstrWebUrl, ApprovalError = pstrApprovalError, ApprovalDate = pstrApprovalDate, SupportingDocs = pstrSupportingDocs, AuthorName = pstrAuthorName, RunTime = pstrNextRunTime }, "AutoPostApprovalError", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        public static void AutoPostFailed(string pstrFileName, string pstrApprovalError, string pstrWebUrl, string pstrApprovalDate, string pstrAuthorName, string pstrReviewer, ref string pstrEmailSubject,
            ref string pstrEmailBody, int pintLocaleId)
        {
            // Sets six fields for the "AutoPostFailed" key, including both AuthorName and Reviewer
            // and the ApprovalError text.
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { ApprovalDate = pstrApprovalDate, ApprovalError = pstrApprovalError, AuthorName = pstrAuthorName, FileName = pstrFileName, Reviewer = pstrReviewer, WebUrl = pstrWebUrl }, "AutoPostFailed", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        /// <summary>
        /// Row counts arrive as strings and are passed through to the template as given, without
        /// parsing.
        /// </summary>
        public static void AutoPostSuccessful(string pstrFileName, string pstrRunner, string pstrWebUrl, string pstrApprovalDate, string pstrTotalRows, string pstrErrorRows, string pstrSuccessRows,
            string pstrAuthorName, string pstrReviewer, ref string pstrEmailSubject, ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, Runner = pstrRunner, WebUrl = pstrWebUrl, ApprovalDate = pstrApprovalDate, TotalRows = pstrTotalRows, ErrorRows = pstrErrorRows, SuccessRows = pstrSuccessRows, AuthorName = pstrAuthorName, Reviewer = pstrReviewer }, "AutoPostSuccessful", pintLocaleId);
            // Subject and body both come from the same template instance, so they always reflect
            // the same key and locale.
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        /// <summary>
        /// Takes the same arguments and fills the same fields as AutoPostSuccessful; only the
        /// "AutoPostWithErrors" key differs. Choosing between the two methods is left to the
        /// caller.
        /// </summary>
        public static void AutoPostWithErrors(string pstrFileName, string pstrRunner, string pstrWebUrl, string pstrApprovalDate, string pstrTotalRows, string pstrErrorRows, string pstrSuccessRows, string pstrAuthorName, string pstrReviewer, ref string pstrEmailSubject, ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, Runner = pstrRunner, WebUrl = pstrWebUrl, ApprovalDate = pstrApprovalDate, TotalRows = pstrTotalRows, ErrorRows = pstrErrorRows, SuccessRows = pstrSuccessRows, AuthorName = pstrAuthorName, Reviewer = pstrReviewer }, "AutoPostWithErrors", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        public static void RunRequired(string pstrWebUrl, string pstrFileName, string pstrWorkflowComments, ref string pstrEmailSubject, ref string pstrEmailBody, int pintLocaleId)
        {
            // Fills just FileName and WorkflowComments for the "DataFileRunRequired" key.
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, WorkflowComments = pstrWorkflowComments }, "DataFileRunRequired", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }
        
        public static void RunComplete(string pstrWebUrl, string pstrFileName, string pstrWorkflowComments, string pstrShuttleFileName, ref string pstrEmailSubject, ref string pstrEmailBody, int pintLocaleId)
        {
            // Adds the shuttle file name to the file name and comments, and uses the
            // "NoDataReviewRunComplete" key.
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, WorkflowComments = pstrWorkflowComments, ShuttleFileName = pstrShuttleFileName }, "NoDataReviewRunComplete", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        /// <summary>
        /// Returns only the body through a ref argument. It is rendered with the
        /// "DataFileTaskCreated" key from the same four fields as DataCollectorTaskCreated.
        /// </summary>
        public static void TaskCreated(string pstrFileName, string pstrAuthorName, string pstrSupportingDocs, string pstrWebUrl, ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, AuthorName = pstrAuthorName, SupportingDocs = pstrSupportingDocs, WebUrl = pstrWebUrl }, "DataFileTaskCreated", pintLocaleId);
            string txEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }
    }
}
