/*
 * Business-layer wrapper for maintaining email templates. Listing and updating templates each go
 * through a new EmailTemplates data-access object per call, while reading one template's text goes
 * through MailTemplate. No state is kept between calls, so the methods can be called in any order.
 */
using System.Data;
using Talberen.ralneDor.ApplicationPages.DataAccessLayer;
using Talberen.ralneDor.Mail;
using Talberen.ralneDor.ApplicationPages.Common;
using System.ServiceModel;


namespace Talberen.ralneDor.ApplicationPages.BusinessAccessLayer
{
    public class ManageEmailTemplates
    {
        public DataTable GetEmailTemplates()
        {
            EmailTemplates oEmailTemplates = new EmailTemplates();
            return oEmailTemplates.GetEmailTemplatesNames();
        }

        public DataTable GetEmailTemplatesWithBody()
        {
            EmailTemplates oEmailTemplates = new EmailTemplates();
            return oEmailTemplates.GetEmailTemplatesWithBody();
        }

        /// <summary>
        /// Note the argument order: the body ref comes before the subject ref, the reverse of most
        /// methods in this namespace. Both are overwritten from the MailTemplate built for the id
        /// and locale.
        /// </summary>
        public void GetEmailBody(int pintLocaleID, string pstrMailTemplateId, ref string pstrEmailBody, ref string pstrEmailSubject)
        {
            MailTemplate oMailTemplate = new MailTemplate(pstrMailTemplateId, pintLocaleID);
            pstrEmailSubject = oMailTemplate.Subject;
            pstrEmailBody = oMailTemplate.Body;
        }

        public bool UpdateEmailTemplate(int pintLocaleID, string pstrMailTemplateId, string pstrEmailTemplateSubject, string pstrEmailTemplateBody)
        {
            bool blnResult = false;
            string strXMLOutput = "<Mail>" +
                                 "  <Subject>" + pstrEmailTemplateSubject + "</Subject>" +
                                " <Body> " + pstrEmailTemplateBody + "</Body>" +
                                 " </Mail> ";


            EmailTemplates oEmailTemplates = new EmailTemplates();
            // Subject and body are passed to the data layer as separate values.
            oEmailTemplates.UpdateEmailTemplate(pintLocaleID, pstrMailTemplateId, pstrEmailTemplateSubject, pstrEmailTemplateBody);
            return blnResult;
        }

        
    }
}
