/*
 * Gives synchronous callers access to an async template service and an async email service. Each
 * call runs on the thread pool and blocks the caller until it finishes, then hands back only the
 * payload of the service response.
 */
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;
using MelriTro.EmailService;
using MelriTro.Workflow.Shared.Interfaces;
using System;
using MelriTro.SharedInfra;
using System.Threading.Tasks;

namespace  MelriTro.Workflow.Shared.Common
{
    public class WFEmailWrapper : IWFEmail
    {
        private IEmailService emailService = null;
        private ITemplateService itemmplateService = null;

        public WFEmailWrapper(IEmailService emailService, ITemplateService itemmplateService)
        {
            this.emailService = emailService;
            this.itemmplateService = itemmplateService;
        }
        public GetAppTemplate GetTemplate(short locale, string templateName)
        {
            ServiceResponse<GetAppTemplate> response = new ServiceResponse<GetAppTemplate>();
            // Blocks on Wait, so a fault inside GetByName surfaces here wrapped in an
            // AggregateException.
            var task =  Task.Run(async () => await this.itemmplateService.GetByName(locale, templateName));
            task.Wait();
            var result = task.Result;
            if (result.Errors.Count > 0) { }
            return result.Result;
        }
        public bool SendEMail(EmailModel emailmodel, Guid teamspaceID, Guid tenantID)
        {
            ServiceResponse<bool> response = new ServiceResponse<bool>();
            // Returns only the Result flag of the email service's response.
            var task = Task.Run(async () => await this.emailService.SendEmail(emailmodel, teamspaceID, tenantID));

            task.Wait();
            var result = task.Result;
            response.Result = result.Result;
            return response.Result;
        }
    }
}
