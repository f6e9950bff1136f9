/*
 * Describes a saved draft: its id, tenant and teamspace, name, data item, process definition,
 * creation time and creator.
 */
using Newtonsoft.Json;
using System;

namespace MelriTro.Workflow.Shared.Models
{
    public class DraftModel
    {
        public Guid Id { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
        public string Name { get; set; }
        public Guid DataItemId { get; set; }
        public Guid ProcDefId { get; set; }
        public DateTime CreationDate { get; set; }
        public Guid CreatedBy { get; set; }
        /// <summary>
        /// Newtonsoft.Json skips ProcDefName, so it is neither written nor read during
        /// serialization.
        /// </summary>
        [JsonIgnore]
        public string ProcDefName { get; set; }
    }

}
