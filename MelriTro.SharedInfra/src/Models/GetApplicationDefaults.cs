/*
 * Stored row of one application default key, with a tenant id and optional teamspace, user and
 * solution ids.
 */
using System;

namespace MelriTro.SharedInfra.Models
{
    public class GetApplicationDefaults
    {
        public Guid ApplicationDefaultsId { get; set; }
        public Guid TenantId { get; set; }
        public Guid? TeamspaceId { get; set; }
        public Guid? UserId { get; set; }
        public byte ResourceType { get; set; }
        /// <summary>
        /// Scope and Category are raw bytes here, unlike the enum-typed Scope and Category of
        /// CreateApplicationDefaults.
        /// </summary>
        public byte Scope { get; set; }
        public byte Category { get; set; }
        public string KeyName { get; set; }
        public string KeyValue { get; set; }
        public Guid? SolutionId { get; set; }
        public DateTime ModifiedDate { get; set; }
    }

    
}
