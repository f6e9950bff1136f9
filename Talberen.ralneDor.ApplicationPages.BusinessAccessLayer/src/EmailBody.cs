/*
 * Builds the subject and body of the backup/restore log notification by constructing a
 * MailTemplate for the "BackupRestoreLog" key and locale, carrying only the log file name, and
 * copying both strings into the caller's ref arguments.
 */
using Talberen.ralneDor.Mail;
using Talberen.ralneDor.Logging;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.ApplicationPages.Common;

namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public static class EmailBody
    {
        public static void BackupRestoreLogEmail(string pstrLogFileName, ref string pstrEmailSubject, ref string pstrEmailBody, int pintLocaleId)
        {
            MailTemplate oMailTemplate = new MailTemplate(new MailObject() { FileName = pstrLogFileName }, "BackupRestoreLog", pintLocaleId);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }
    }
}
