using System;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Net.Mail;
using Talberen.ralneDor.Configuration;
using Talberen.ralneDor.Localization;
using Talberen.ralneDor.Localization.Resources;

namespace Talberen.ralneDor.Mail
{
    public class MailTemplate
    {
        private string subject;
        private string body;
        private Object entity;
        public MailTemplate(Object iEntity, string templateId, int intLCID)
        {
            string strBody = ConfigurationSettings.GetXmlString(templateId, intLCID);
            string strSubject = ConfigurationSettings.GetXmlStringSubject(templateId, intLCID);
            // Only the body is required; an empty or missing body stops construction with a
            // localized message naming templateId.
            if (string.IsNullOrEmpty(strBody))
                throw new Exception(string.Format(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Mail_IDM_MailTemplateNotFound), templateId));
            entity = iEntity;
            Subject = strSubject;
            Subject = MapContent(Subject);
            Body = strBody;
            Body = MapHttpContent(Body);
            Body = MapContent(Body);
        }
        public MailTemplate(string templateId, int intLCID)
        {
            string strBody = ConfigurationSettings.GetXmlString(templateId, intLCID);
            string strSubject = ConfigurationSettings.GetXmlStringSubject(templateId, intLCID);
            if (string.IsNullOrEmpty(strBody))
                throw new Exception(string.Format(SPResources.GetLocalizedString(Talberen_Common.ResourceManager.BaseName, () => Talberen_Common.Mail_IDM_MailTemplateNotFound), templateId));
            Subject = strSubject;
            Body = strBody;
        }

        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        public string Body
        {
            get { return body; }
            set { body = value; }
        }

        private string MapContent(string content)
        {
            // Lazy \S+? ends the name at the first ?~ and allows no spaces, so ~?Status?~ with
            // Status set to Open becomes Open, while ~?Due Date?~ is left untouched.
            string regexPattern = @"~\?(?'property'\S+?)\?~"; // ~?EntityProperty?~ 
            return Regex.Replace(content, regexPattern, RegexMatchEvaluation, RegexOptions.ExplicitCapture);
        }

        private string MapHttpContent(string content)
        {
            string regexPattern = @"http://~\?(?'property'\S+?)\?~"; // http://~?EntityProperty?~ 
            string result = Regex.Replace(content, regexPattern, RegexMatchEvaluation, RegexOptions.ExplicitCapture);

            regexPattern = @"http://~\/\?(?'property'\S+?)\?~"; // http://~/?EntityProperty?~ 
            result = Regex.Replace(result, regexPattern, RegexMatchEvaluation, RegexOptions.ExplicitCapture);

            return result;
        }

        private string RegexMatchEvaluation(Match match)
        {
            string propertyName = match.Groups["property"].Value;
            PropertyInfo pInfo = entity.GetType().GetProperty(propertyName);

            // An unknown name keeps the token verbatim, a null value becomes an empty string, and
            // any other value is written through ToString.
            if (pInfo == null)
            {
                return match.Value; // if propertyName does not exists in object then return same string
            }

            object oPropVal = pInfo.GetValue(entity, null);

            if (oPropVal != null)
            {
                return oPropVal.ToString();
            }
            else
            {
                return String.Empty;
            }
        }


    }
}
