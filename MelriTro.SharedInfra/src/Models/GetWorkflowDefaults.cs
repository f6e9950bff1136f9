/*
 * Read model of one application default key, with tenant, teamspace, library and solution names
 * beside their ids.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Models
{
    public class GetWorkflowDefaults
    {
        [Key]
        public Guid ApplicationDefaultsId { get; set; }
        public Guid TenantId { get; set; }
        public Guid? TeamspaceId { get; set; }
        public Guid? UserId { get; set; }
        public Guid? SolutionId { get; set; }
        public byte ResourceType { get; set; }
        /// <summary>
        /// Scope is a string here while ResourceType and Category stay raw bytes; in
        /// GetApplicationDefaults, Scope is a byte.
        /// </summary>
        public string Scope { get; set; }
        public byte Category { get; set; }
        public string KeyName { get; set; }
        public string KeyValue { get; set; }
        public string TenantName { get; set; }
        public string TeamSpaceName { get; set; }
        public string LibraryName { get; set; }
        public string SolutionName { get; set; }
        public string KeyMetaData { get; set; }
    }
}
