/*
 * Gives callers a synchronous mail API over the async services. It fetches a template by language
 * and name, sends an email through IEmailService and reduces the result to a bool. It also runs a
 * message through every registered resolver in turn.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelriTro.DAL.Entities;
using MelriTro.DAL.IRepositories;
using MelriTro.SharedInfra;
using MelriTro.SharedInfra.IFinxEmailWrapper;
using MelriTro.SharedInfra.IServices;
using MelriTro.SharedInfra.Models;

namespace MelriTro.EmailService
{
    public class FinxEmailWrapper : SharedInfra.IFinxEmailWrapper.IFinxEmailWrapper
    {
        private ITemplateService itemmplateService = null;
        private IEmailService emailService = null;
        private List<SharedInfra.IFinxEmailWrapper.IMessageResolver> messageResolverList = new List<SharedInfra.IFinxEmailWrapper.IMessageResolver>();
        public FinxEmailWrapper(ITemplateService itemmplateService,
            IEmailService emailService)
        {
            this.itemmplateService = itemmplateService;
            this.emailService = emailService;
        }
        public GetAppTemplate GetTemplate(short language, string templateName)
        {
            ServiceResponse<GetAppTemplate> response = new ServiceResponse<GetAppTemplate>();
            Task<ServiceResponse<GetAppTemplate>> tmplTask = Task.Run(async () =>
            await itemmplateService.GetByName(language, templateName));
            // Running the call through Task.Run and then waiting lets a synchronous caller block
            // without the awaited continuation needing the caller's context; a faulted call
            // surfaces here as an AggregateException.
            tmplTask.Wait();
            ServiceResponse<GetAppTemplate> usrResult = tmplTask.Result;
            // Errors are not acted on: Result is returned whether or not the response carries
            // errors.
            if (usrResult.Errors.Count > 0)
            {
            }
            return usrResult.Result;

        }
        public void RegisterMessageResolver(IMessageResolver messageResolver)
        {
            messageResolverList.Add(messageResolver);
        }

        public bool SendEMail(EmailModel emailmodel, Guid teamspaceID, Guid tenantID, string Mailserver = null)
        {
            ServiceResponse<bool> emailResponse = new ServiceResponse<bool>();
            // Blocks on the async send; only the bool survives, so a Failed status comes back as
            // false with no detail.
            ServiceResponse<bool> responsetask = emailService.SendEmail(emailmodel, teamspaceID, tenantID, Mailserver).Result;
            emailResponse.Result = responsetask.Result;
            return emailResponse.Result;
        }

        public string ResolveMessage(string message)
        {
            // Resolvers run in registration order, each receiving the previous one's output; with
            // none registered the message comes back unchanged.
            foreach (var messageResolver in messageResolverList)
            {
                message = messageResolver.ResolveMessage(message);
            }
            return message;
        }
    }
}
