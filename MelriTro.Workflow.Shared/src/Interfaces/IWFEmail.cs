/*
 * Declares sending an email scoped by teamspace and tenant ids, and fetching a template by locale
 * and name.
 */
using System;
using MelriTro.SharedInfra.Models;

namespace MelriTro.Workflow.Shared.Interfaces
{
    public interface IWFEmail
    {
        bool SendEMail(EmailModel emailmodel, Guid teamspaceID, Guid  tenantID);

        GetAppTemplate GetTemplate(short locale, string templateName);
    }
}
