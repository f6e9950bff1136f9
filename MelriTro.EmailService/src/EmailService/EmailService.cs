/*
 * Sends one email on behalf of a tenant. It reads the tenant's outgoing mail settings and checks
 * the server type. MailServerConnectionFactory builds an IMailSender from the settings dictionary.
 * Each requested attachment becomes a System.Net.Mail.Attachment, either from inline bytes or from
 * a stored data file. The model, sender address and attachments then go to the mail sender.
 * Exceptions during attachment loading or sending are logged and returned as a Failed
 * ServiceResponse, while an unrecognised server type or a bad settings dictionary throws out of
 * SendEmail.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using MelriTro.DAL;
using MelriTro.DAL.Entities;
using MelriTro.QMS.QueueContracts;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.Constant;
using MelriTro.SharedInfra.Enums;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;


namespace MelriTro.EmailService
{
    public interface IEmailService
    {
        /// <summary>
        /// Returns Success with true once the sender finishes, or Failed with false when attachment
        /// loading or sending threw; MailServer is passed through to the sender, and the SMTP
        /// sender uses it as the host.
        /// </summary>
        Task<ServiceResponse<bool>> SendEmail(EmailModel emailModel, Guid TeamspaceId, Guid TenantId, string MailServer = null);
    }
    public class EmailService : IEmailService
    {
        readonly IFinxQueueSender<QueueMessage> sender;
        readonly ILogger<EmailService> logger;
        private readonly IFileInfoScriptRepository fileInfoScriptRepository;
        private readonly IFileInfoDataTemplateRepository fileInfoDataTemplateRepository;
        private readonly IFileInfoDataFileRepository fileInfoDataFileRepository;
        private readonly IFileInfoInputFileRepository fileInfoInputFileRepository;
        private readonly IFileInfoSupportingDocumentRepository fileInfoSupportingDocumentRepository;
        private IEmailSettingStore mailSettingsStore;


        public EmailService(ILogger<EmailService> logger,
            IFinxQueueSender<QueueMessage> sender, IFileInfoInputFileRepository fileInfoInputFileRepository,
            IFileInfoDataTemplateRepository fileInfoDataTemplateRepository,
            IFileInfoDataFileRepository fileInfoDataFileRepository,
            IFileInfoScriptRepository fileInfoScriptRepository,
            IFileInfoSupportingDocumentRepository fileInfoSupportingDocumentRepository,
            IEmailSettingStore mailSettingsStore)
        {
            this.logger = logger;
            this.sender = sender;
            this.fileInfoScriptRepository = fileInfoScriptRepository;
            this.fileInfoDataTemplateRepository = fileInfoDataTemplateRepository;
            this.fileInfoDataFileRepository = fileInfoDataFileRepository;
            this.fileInfoInputFileRepository = fileInfoInputFileRepository;
            this.fileInfoSupportingDocumentRepository = fileInfoSupportingDocumentRepository;
            this.mailSettingsStore = mailSettingsStore;
        }
        public async Task<ServiceResponse<bool>> SendEmail(EmailModel emailModel, Guid TeamspaceId, Guid TenantId, string Mailserver = null)
        {
            logger.LogDebug("Sending Email " + emailModel.Subject);
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            string mailServerType = string.Empty;
            string mailServerKeyName = string.Empty;
            // Settings are fetched per tenant on every call; nothing here keeps them between
            // sends.
            ServiceResponse<OutgoingMailConfigurations> mailTypeConfiguration = await mailSettingsStore.GetOutgoingEmailSettings(TenantId);
            if (mailTypeConfiguration == null)
            {
                // A null response falls back to SMTP, but no sender is built from it, so the send
                // below is reported as Failed.
                mailServerType = "SMTP";
            }
            else
            {
                mailServerType = mailTypeConfiguration.Result.ServerType;
            }
            MailServerType mailTypeEnum = MailServerType.InValid;
            // TryParse ignores case, so "smtp" matches SMTP; its return value is not checked, and
            // a string that does not parse leaves mailTypeEnum at the enum's default value rather
            // than InValid.
            Enum.TryParse(mailServerType, true, out mailTypeEnum);
            // The throw below sits outside the try block, so an unlisted type reaches the caller
            // as an exception, not as a Failed response.
            switch (mailTypeEnum)
            {
                case MailServerType.SMTP:
                    mailServerKeyName = "SMTPSettings";
                    break;
                case MailServerType.EWS:
                    mailServerKeyName = "EWSSettings";
                    break;
                case MailServerType.IMAP:
                    mailServerKeyName = "IMAPSettings";
                    break;
                case MailServerType.MAPI:
                    mailServerKeyName = "MAPISettings";
                    break;
                case MailServerType.POP3:
                    mailServerKeyName = "POP3Settings";
                    break;
                default:
                    throw new FinxException("INVALID_MAIL_SERVER_TYPE", "INVALID_MAIL_SERVER_TYPE");
            }
            Dictionary<string, string> mailServerConfiguration = mailTypeConfiguration?.Result.EmailSettings;
            // Also outside the try block, so missing keys or invalid values in the settings
            // dictionary throw to the caller; for types other than SMTP the factory returns null.
            IMailSender mailSender = mailTypeConfiguration == null ? null : MailServerConnectionFactory.GetMailSender(mailTypeEnum, mailServerConfiguration);
            try
            {
                List<Attachment> attachments = new List<Attachment>();
                if (emailModel.Attachments != null && emailModel.Attachments.Count() > 0)
                {
                    foreach (MailAttachment attachmentModel in emailModel.Attachments)
                    {
                        // Inline bytes win: storage is read by StoreId, LibraryType and FileId
                        // only when FileName or AttachmentContent is null.
                        if (attachmentModel.FileName != null && attachmentModel.AttachmentContent != null)
                        {
                            // The stream wraps the byte array and is read when the message is
                            // sent, so it has to stay open until Send completes.
                            var fileStream = new System.IO.MemoryStream(attachmentModel.AttachmentContent);
                            System.Net.Mail.Attachment file = new System.Net.Mail.Attachment(fileStream, attachmentModel.FileName);
                            attachments.Add(file);
                        }
                        else
                        {
                            // A null result, as for any library type other than DataFile, makes
                            // the next line throw, and the catch turns that into a Failed
                            // response.
                            FileBlobModel fileDetails = await GetFileObjectFromDb(TeamspaceId, TenantId, attachmentModel.StoreId, attachmentModel.LibraryType, attachmentModel.FileId);
                            var fileStream = new System.IO.MemoryStream(fileDetails.AttachmentBlob);
                            System.Net.Mail.Attachment file = new System.Net.Mail.Attachment(fileStream, fileDetails.FileName);
                            attachments.Add(file);
                        }

                    }
                }
                // A null or empty FromAddress uses the tenant's configured fromAddress instead.
                if (string.IsNullOrEmpty(emailModel.FromAddress))
                {
                    await mailSender.Send(emailModel, mailTypeConfiguration?.Result.fromAddress, attachments, Mailserver);
                }
                else
                {
                    await mailSender.Send(emailModel, emailModel.FromAddress, attachments, Mailserver);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from attachment loading and sending stop here and are not rethrown.
                logger.LogError(ex, "Error occured while sending email");
                response.Result = false;
                response.ResponseStatus = ResponseStatus.Failed;
                return response;
            }
            logger.LogDebug("Sent Email " + emailModel.Subject);
            response.Result = true;
            response.ResponseStatus = ResponseStatus.Success;
            return response;
        }
        /// <summary>
        /// Only DataFile is looked up: it selects the row marked IsLatest for this tenant,
        /// teamspace, store and file id and projects its blob content and Title, while the other
        /// library types return null. SingleOrDefault gives null when no row matches and throws
        /// when more than one does.
        /// </summary>
        private async Task<FileBlobModel> GetFileObjectFromDb(Guid TeamspaceId, Guid TenantId, Guid StoreId, LibraryType libraryType, Guid FileId)
        {
            FileBlobModel FileDetails = null;
            switch (libraryType)
            {
                case LibraryType.DataFile:
                    FileDetails = this.fileInfoDataFileRepository.Get(x => x.TenantId == TenantId && x.TeamspaceId == TeamspaceId && x.StoreId == StoreId && x.DataFileID == FileId && x.IsLatest == true && x.StoreId == StoreId).Select(x =>
                   new FileBlobModel
                   {
                       AttachmentBlob = x.FR_FileBlob_DataFiles.FileContent,
                       FileName = x.Title
                   }).SingleOrDefault();

                    break;
                case LibraryType.DataTemplate:
                    break;
                case LibraryType.InputFile:
                    break;
                case LibraryType.SupportingDocument:
                    break;
            }
            return FileDetails;
        }
    }
}
