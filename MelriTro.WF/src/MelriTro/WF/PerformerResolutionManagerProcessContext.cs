/*
 * Bundles the state for processing one workflow process during performer resolution: the process,
 * its definition, the performer definition, options, form XML, key-value pairs, the start flag and
 * the date. The constructor does not set DocumentLibraryId, DocumentId or ProcessDataItemType, so
 * they keep their defaults until assigned.
 */
using System.Collections;
using System.Diagnostics;
using System.Net.Http;
using MelriTro.SharedInfra.Constant;
using MelriTro.Workflow.Interfaces;
using MelriTro.Workflow.Shared;



namespace MelriTro.WF
{
    /// <summary>
    /// Encapsulates data that applies to processing a process in PerformerResolutionManager.
    /// </summary>
    public class PerformerResolutionManagerProcessContext
    {
        public PerformerResolutionManagerProcessContext(  
            WFProcessModel theProcess, 
            WFPerformerDefModel performerDefModel, 
            System.Guid teamspaceId,
            string theCurrentUserName, 
            Hashtable theOptions,
            string theFormXml, 
            IKeyValuePairCollection theKeyValuePairCollection, 
            bool theIsBeginning, 
            SVDateTime thesvDT, 
            System.Guid tenantId)
        {
            this.Process = theProcess;

            // ProcDefModel is taken from the process only when one is given, so with a null
            // process it stays null instead of throwing.
            if (theProcess != null) { this.ProcDefModel = theProcess.WFProcDefModel; }
            this.PerformerDefModel = performerDefModel;
            this.TeamspaceId = teamspaceId;
            this.TenantId = tenantId;
            this.CurrentUserName = theCurrentUserName;
            // The Hashtable is kept by reference, so later changes the caller makes to it show
            // through here.
            this.Options = theOptions;
            this.FormXml = theFormXml;
            this.KeyValuePairCollection = theKeyValuePairCollection;
            this.IsBeginning = theIsBeginning;
            this.SvDT = thesvDT;
        }

        public override string ToString()
        {
            // Summarises only the teamspace, the user and the start flag, for example "Teamspace
            // Guid: <guid>, Current User Name: admin, Beginning: True". A null user name appears
            // as empty text.
            return "Teamspace Guid: " + TeamspaceId.ToString() + ", Current User Name: " + CurrentUserName + ", Beginning: " + IsBeginning.ToString();
        }

        public System.Guid DocumentLibraryId { get; set; }
        public ProcessDataItemType ProcessDataItemType { get; set; }
        public System.Guid DocumentId { get; set; }
        public WFProcessModel Process { get; set; }
        public WFProcDefModel ProcDefModel { get; set; }
        public WFPerformerDefModel PerformerDefModel { get; set; }
        public System.Guid TeamspaceId { get; set; }
        public System.Guid TenantId { get; set; }
        public string CurrentUserName { get; set; }
        public Hashtable Options { get; set; }
        public string FormXml { get; set; }
        public IKeyValuePairCollection KeyValuePairCollection { get; set; }
        public bool IsBeginning { get; set; }
        public SVDateTime SvDT { get; set; }
    }
}
