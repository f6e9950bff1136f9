/*
 * Contract for sending one prepared email with attachments through a configured mail server.
 */
using System.Collections.Generic;
using MelriTro.SharedInfra.Models;
using System.Net.Mail;
using System.Threading.Tasks;

namespace MelriTro.EmailService
{
    public interface IMailSender
    {
        Task Send(EmailModel emailModel, string fromAddress, List<Attachment> attchements, string MailServer);
    }

}
