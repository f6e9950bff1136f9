/*
 * Incoming mail settings for a tenant id: a server type, an open string dictionary of settings,
 * and an approval account.
 */
using System;
using System.Collections.Generic;

namespace MelriTro.SharedInfra.Models
{
    public class IncomingMailConfigurations
    {
        public Guid TenantId { get; set; }
        public string ServerType { get; set; }
       
        public Dictionary<string, string> EmailSettings { get; set; }

        public string EmailApprovalAccount { get; set; }
    }
}
