/*
 * Groups, as plain settable properties with no behaviour, the values passed around for a process
 * start: tenant, process definition, referenced item, current user, titles and comments, optional
 * parents, a linked document, swimlane parameters and the data item type.
 */
using System;
using System.Collections.Generic;
using MelriTro.Workflow.Shared;
using MelriTro.SharedInfra.Constant;

namespace MelriTro.Workflow
{
    public class StartProcessContext
    {
        public Guid TenantId { get; set; }

        public WFProcDefModel ProcessDefinition { get; set; }

        public Guid ReferenceId { get; set; }

        public Guid ItemId { get; set; }

        public string CurrentUserEmail { get; set; }

        public string CurrentUserName { get; set; }

        public string TaskItemTitle { get; set; }

        public string ProcessName { get; set; }

        public string Comments { get; set; }

        public Guid TeamspaceGuid { get; set; }

        public Guid CurrentUserId { get; set; }

        /// <summary>
        /// Nullable, so a missing parent is null rather than Guid.Empty, unlike the other Guid
        /// properties.
        /// </summary>
        public Guid? ParentProcessId { get; set; }

        public WFLinkedDocument LinkedDocument { get; set; }

        public Dictionary<string, string> WFSwimlaneParams { get; set; }

        public ProcessDataItemType ProcessDataItemType { get; set; }

        public Guid SolutionLibraryId { get; set; }

        public Guid? ParentAssignmentId { get; set; }
    }
}
