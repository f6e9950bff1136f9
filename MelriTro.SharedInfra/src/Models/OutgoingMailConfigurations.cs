using System;
using System.Collections.Generic;

namespace MelriTro.SharedInfra.Models
{
    /// <summary>
    /// Outbound mail settings for one tenant; EmailSettings holds server-specific keys as strings.
    /// </summary>
    public class OutgoingMailConfigurations
    {
        public Guid TenantId { get; set; }
        public string ServerType { get; set; }
        public string fromAddress { get; set; }
        /// <summary>
        /// Keys depend on ServerType, so each server type reads its own set of entries.
        /// </summary>
        public Dictionary<string, string> EmailSettings { get; set; }
    }
}
