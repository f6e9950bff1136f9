/*
 * Sends one email over SMTP. A fresh SmtpClient is configured from the stored
 * SMTPConnectionSetting for each send, with an optional host override. The EmailModel becomes a
 * MailMessage with To, CC and BCC recipients, an HTML or plain body, and the caller's attachments.
 * The send is then awaited.
 */
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using MelriTro.SharedInfra;
using System.Collections.Generic;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.Models;
using System.Linq;

namespace MelriTro.EmailService
{
    public class SMTPMailSender : IMailSender
    {
        private readonly SMTPConnectionSetting mailConnectionSetting = null;
        /// <summary>
        /// Takes the base settings type but casts to SMTPConnectionSetting, so any other subclass
        /// throws InvalidCastException here.
        /// </summary>
        public SMTPMailSender(MailConnectionSetting mailConnectionSetting)
        {
            if (mailConnectionSetting == null)
            {
                throw new FinxException("INVALID_MAIL_SERVER_CONFIGURATION", "INVALID_MAIL_SERVER_CONFIGURATION");
            }
            this.mailConnectionSetting = (SMTPConnectionSetting)mailConnectionSetting;
        }

        public async Task Send(EmailModel emailModel, string fromAddress, List<System.Net.Mail.Attachment> attachments, string MailServer = null)
        {
            if (mailConnectionSetting == null)
            {
                throw new FinxException("MAIL_SERVER_CONFIGURATION_MISSING", "MAIL_SERVER_CONFIGURATION_MISSING");
            }
                SmtpClient smtpClient = new SmtpClient();
                smtpClient.Port = mailConnectionSetting.Port;
                // A non-null MailServer replaces only the host; port, SSL and credentials still
                // come from the stored settings.
                if (MailServer != null)
                {
                    smtpClient.Host = MailServer;
                }
                else
                {
                    smtpClient.Host = mailConnectionSetting.Host;
                }

                smtpClient.EnableSsl = mailConnectionSetting.EnableSSL;
                smtpClient.UseDefaultCredentials = mailConnectionSetting.UseDefaultCrentials;
                // Explicit credentials are attached only when default credentials are off,
                // matching the factory's requirement that Username and Password be set in that
                // case.
                if (!mailConnectionSetting.UseDefaultCrentials)
                {
                    smtpClient.Credentials = new System.Net.NetworkCredential(mailConnectionSetting.Username, mailConnectionSetting.Password);
                }
                MailMessage mail = new MailMessage();
                mail.Body = emailModel.Body;
                // MailAddress throws for a null, empty or malformed address, so a missing from
                // address fails the send here.
                mail.From = new MailAddress(fromAddress);
                mail.Subject = emailModel.Subject;

                // ToAddresses is iterated without a null check, unlike CC and BCC, and each entry
                // must be a valid address.
                foreach (string toAddress in emailModel.ToAddresses)
                {
                    mail.To.Add(new MailAddress(toAddress));
                }
                if (emailModel.CCAddresses != null && emailModel.CCAddresses.Count() > 0)
                {
                    foreach (string ccAddress in emailModel.CCAddresses)
                    {
                        mail.CC.Add(new MailAddress(ccAddress));
                    }
                }
                if (emailModel.BCCAddresses != null && emailModel.BCCAddresses.Count() > 0)
                {
                    foreach (string bccAddress in emailModel.BCCAddresses)
                    {
                        mail.Bcc.Add(new MailAddress(bccAddress));
                    }
                }

                // Only EmailType.HTML marks the body as HTML; every other type sends it as plain
                // text.
                mail.IsBodyHtml = emailModel.EmailType == EmailType.HTML;
                // attachments must not be null, because Count is read before the list is used.
                if (attachments.Count > 0)
                {
                    attachments.ForEach(x =>
                    {
                        mail.Attachments.Add(x);


                    });
                }

                // Exceptions from the SMTP server or the network propagate to the caller, which in
                // EmailService becomes a Failed response.
                await smtpClient.SendMailAsync(mail);
            
        }



    }
}
