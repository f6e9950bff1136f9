/*
 * Identifies a library item for plugin creation: its LibraryType plus tenant, teamspace, store,
 * item and library GUIDs.
 */
using MelriTro.SharedInfra.Constant;
using System;

namespace MelriTro.Workflow.Shared.Models
{
    public class WFPluginFactoryVariableModel
    {
        public LibraryType LibraryType { get; set; }
        public Guid TeamSpaceId { get; set; }
        public Guid TenantId { get; set; }
        public Guid StoreId { get; set; }
        public Guid ItemId { get; set; }
        public Guid LibraryId { get; set; }
    }
}
