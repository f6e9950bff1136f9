/*
 * Produces localized subject and body text for scheduled-query notifications. The success method
 * picks a template key from the destination type, the row count and whether a template exists. The
 * failure methods either choose by the template flag alone or use a fixed key. Each method builds
 * a MailTemplate from a MailObject and the locale id and copies its Subject and Body into ref
 * strings.
 */
using System;
using Talberen.ralneDor.Mail;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Configuration;
using Talberen.UtilityFunctions;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public static class WorkFlowEmailBody_QueryScheduling
    {
        /// <summary>
        /// The key depends on pstrDestinationType, compared case-insensitively against "SQL",
        /// "Excel" or "SharePoint List". For Excel it also depends on the row count and
        /// blnHasTemplate. pstrDestinationType must not be null, since Equals is called on it.
        /// </summary>
        public static void QueryRunSuccessful(string pstrQueryFileName, string pstrRunner, string pstrQueryDataFile, string pstrRunTime,
            string pstrTotalRows,string pstrSAPSystem,string pstrTimeToExecute, ref string pstrEmailSubject, ref string pstrEmailBody, int pintLocaleId,
            string pstrDestinationType, bool blnHasTemplate)
        {
            MailObject oEmail = new MailObject();
            MailTemplate oMailTemplate = null;
            oEmail.FileName = pstrQueryFileName;
            oEmail.QueryDataFile = pstrQueryDataFile;
            oEmail.Runner = pstrRunner;
            oEmail.RunTime = pstrRunTime;
            oEmail.TotalRows = pstrTotalRows;
            oEmail.SapSystem = pstrSAPSystem;
            oEmail.TimeToExecute = pstrTimeToExecute;

            if (pstrDestinationType.Equals("SQL", StringComparison.InvariantCultureIgnoreCase))
            {
                oMailTemplate = new MailTemplate(oEmail, "SQLQueryRunSuccessful", pintLocaleId);
            }
            else if (pstrDestinationType.Equals("Excel", StringComparison.InvariantCultureIgnoreCase))
            {
                // Convert.ToInt32 throws on text that is not an integer and returns 0 for null,
                // which selects the zero-records branch. For example, "0" picks
                // QueryRunSuccessfulWithZeroRecords. "25" with blnHasTemplate false picks
                // QueryRunSuccessfulWithoutTemplate, and with true picks QueryRunSuccessful.
                if (Convert.ToInt32(pstrTotalRows) == 0)
                {
                    // The data file name is blanked before the zero-rows template is built, so
                    // that template receives an empty QueryDataFile.
                    oEmail.QueryDataFile = string.Empty;
                    oMailTemplate = new MailTemplate(oEmail, "QueryRunSuccessfulWithZeroRecords", pintLocaleId);
                }
                else
                {
                    if (blnHasTemplate == false)
                    {
                        oMailTemplate = new MailTemplate(oEmail, "QueryRunSuccessfulWithoutTemplate", pintLocaleId);
                    }
                    else
                    {
                        oMailTemplate = new MailTemplate(oEmail, "QueryRunSuccessful", pintLocaleId);
                    }
                }
            }
            else if (pstrDestinationType.Equals("SharePoint List", StringComparison.InvariantCultureIgnoreCase))
            {
                oMailTemplate = new MailTemplate(oEmail, "SharepointlistQueryRunSuccessful", pintLocaleId);
            }

            // Any other destination, such as "CSV", leaves oMailTemplate null and the caller's
            // subject and body unchanged.
            if (oMailTemplate != null)
            {
                pstrEmailSubject = oMailTemplate.Subject;
                pstrEmailBody = oMailTemplate.Body;
            }
        }

        public static void QueryRunValidationFailed(string pstrFileName, string pstrApprovalError, string pstrAuthorName, string pstrNextRunTime, 
            string pstrWebUrl, string pstrApprovalDate, ref string pstrEmailSubject, ref string pstrEmailBody, int pintLocaleId)
        {
            // The next-run time travels in RunTime next to the validation error text.
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrFileName, WebUrl = pstrWebUrl, ApprovalError = pstrApprovalError, ApprovalDate = pstrApprovalDate, AuthorName = pstrAuthorName, RunTime = pstrNextRunTime }, "QueryRunValidationFailed", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        public static void QueryRunFailed(string pstrFileName, string pstrApprovalError, string pstrWebUrl, string pstrApprovalDate, ref string pstrEmailSubject,
            ref string pstrEmailBody, int pintLocaleId, bool blnHasTemplate)
        {
            MailObject oMailObject = new MailObject();
            oMailObject.FileName = pstrFileName;
            oMailObject.WebUrl = pstrWebUrl;
            oMailObject.ApprovalError = pstrApprovalError;
            oMailObject.ApprovalDate = pstrApprovalDate;

            MailTemplate oMailTemplate = null;
            // Without a template the "QueryRunFailedWithoutTemplate" key is used; otherwise
            // "QueryRunFailed" is used. Both receive the same four fields.
            if (blnHasTemplate == false)
	          {
                oMailTemplate = new MailTemplate(oMailObject, "QueryRunFailedWithoutTemplate", pintLocaleId);
	          }
            else
	          {
                oMailTemplate = new MailTemplate(oMailObject, "QueryRunFailed", pintLocaleId);
	          }
            
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        public static void QueryTalbeRenServerError(string pstrQueryFileName, string pstrQueryDataFile, string pstrApprovalError, string pstrWebUrl, string pstrApprovalDate,
            ref string pstrEmailSubject, ref string pstrEmailBody, int pintLocaleId)
        {
            // The key passed is "QueryWinServerError", which differs from this method's name, so
            // search by that key when locating the template.
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrQueryFileName, QueryDataFile = pstrQueryDataFile, WebUrl = pstrWebUrl, ApprovalError = pstrApprovalError, ApprovalDate = pstrApprovalDate }, "QueryWinServerError", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }
    }
}
