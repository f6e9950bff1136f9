/*
 * Mail configuration update: a mail type and server type as text, an approval account, and a
 * string settings dictionary.
 */
using System.Collections.Generic;

namespace MelriTro.SharedInfra.Models
{
    public class UpdateMailConfigurations
    {
        public string MailType { get; set; }
        public string ServerType { get; set; }
        public string EmailApprovalAccount { get; set; }
        public Dictionary<string, string> EmailSettings { get; set; }
    }
}
