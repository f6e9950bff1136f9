/*
 * Holds the inputs for building a pool of candidate performers, filled either from explicit
 * arguments or from a markup context. The argument constructor sets everything except DocumentId
 * and DocumentLibraryId. The converting constructor sets only ReferenceId, FormXml,
 * CurrentUserName and IncludeSelf, and leaves the process, assignment, ids and definitions at
 * their defaults.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using MelriTro.Workflow.Shared;
using System;

namespace MelriTro.WF
{
    public class PerformerResolutionManagerGetPoolContext
    {
        public PerformerResolutionManagerGetPoolContext(
            WFProcessModel theProcess, 
            WFAssignmentModel theAssignment, 
            ICollection<WFPerformerDefModel> performerDefModel,
            System.Guid theReferenceId, 
            string theFormXml,
            System.Guid teamspaceId, 
            System.Guid tenantId,
            string theCurrentUserName, 
            bool theIncludeSelf,
            WFPerformerDefModel PerformerDefModel,
            WFActivityDefModel ActivityDefModel)
        {
            this.ReferenceId = theReferenceId;
            this.FormXml = theFormXml;
            this.Process = theProcess;
            this.WFPerformerDef = performerDefModel;
            this.Assignment = theAssignment;
            this.TeamspaceId = teamspaceId;
            this.TenantId = tenantId;
            this.CurrentUserName = theCurrentUserName;
            this.IncludeSelf = theIncludeSelf;
            this.PerformerDefModel = PerformerDefModel;
            this.ActivityDefModel = ActivityDefModel;
            this.TenantId = tenantId;
        }

        public PerformerResolutionManagerGetPoolContext(PerformerResolutionManagerGetMarkupContext theContext)
        {
            this.ReferenceId = theContext.ReferenceId;
            this.FormXml = theContext.FormXml;
            this.CurrentUserName = theContext.CurrentUserName;
            // The Hashtable indexer returns null for a missing IncludeSelf key, so the default
            // text is "true"; otherwise the stored value's ToString text is used.
            string theIncludeSelf = theContext.Options["IncludeSelf"] != null ? theContext.Options["IncludeSelf"].ToString() : "true";
            // The match ignores case: a stored "TRUE" gives true, a boolean false becomes "False"
            // and gives false, and any other text such as "yes" gives false.
            this.IncludeSelf = string.Equals(theIncludeSelf, "true", StringComparison.OrdinalIgnoreCase);
        }

        public WFPerformerDefModel PerformerDefModel { get; set; }
        public WFActivityDefModel ActivityDefModel { get; set; }
        public System.Guid TeamspaceId { get; set; }
        public System.Guid TenantId { get; set; }
        public System.Guid ReferenceId { get; set; }
        public string FormXml { get; set; }
        public WFProcessModel Process { get; set; }
        public string CurrentUserName { get; set; }
        public bool IncludeSelf { get; set; }
        public WFAssignmentModel Assignment { get; set; }
        public System.Guid DocumentId { get; set; }
        public System.Guid DocumentLibraryId { get; set; }
        /// <summary>
        /// Holds the collection argument, kept apart from the single PerformerDefModel.
        /// </summary>
        public ICollection<WFPerformerDefModel> WFPerformerDef { get; set; }
    }
}
