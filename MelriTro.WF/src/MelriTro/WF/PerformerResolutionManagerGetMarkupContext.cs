/*
 * Carries the inputs for resolving performers into markup: the constructor copies fourteen
 * arguments, and every other property, such as FormXml, ActivityDefModel, AssignmentModel and
 * SelectedUsers, keeps its default until a caller sets it. The pool context's converting
 * constructor reads ReferenceId, FormXml, CurrentUserName and Options from this object. FormXml
 * therefore has to be set, and Options must not be null, before that conversion.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.IO;
using MelriTro.SharedInfra.Constant;
using MelriTro.Workflow.Shared;
using MelriTro.Workflow.Shared.Models;
using System;

namespace MelriTro.WF
{
    public class PerformerResolutionManagerGetMarkupContext
    {
        /// <summary>
        /// Stores each argument as given with no null checks. The Hashtables are kept by reference,
        /// so the caller and this object share the same Options, UserIdTable and GroupData
        /// instances.
        /// </summary>
        public PerformerResolutionManagerGetMarkupContext(
            WFPerformerDefModel performerDefModel,
            WFProcDefModel procDefModel,
            Hashtable theOptions,
            Hashtable userIdTable,
            string theCurrentUserName,
            System.Guid teamspaceId,
            System.Guid tenantId,
            string currentSwimLane,
            string controlSwimLane,
            System.Guid referenceId,
            System.Guid documentId,
            System.Guid documentLibraryId,
            WFProcessModel process,
            Hashtable groupData
            )
        {
            this.PerformerDefModel = performerDefModel;
            this.ProcDefModel = procDefModel;
            this.ProcessModel = process;
            this.Options = theOptions;
            this.CurrentUserName = theCurrentUserName;
            this.TeamspaceId = teamspaceId;
            this.UserIdTable = userIdTable;
            this.TenantId = tenantId;
            this.CurrentSwimLane = currentSwimLane;
            this.ControlSwimLane = controlSwimLane;
            this.ReferenceId = referenceId;
            this.DocumentId = documentId;
            this.DocumentLibraryId = documentLibraryId;
            this.GroupData = groupData;
        }

        public System.Guid DocumentId { get; set; }
        public System.Guid DocumentLibraryId { get; set; }
        public ProcessDataItemType ProcessDataItemType { get; set; }
        public string CurrentSwimLane { get; set; }
        public string ControlSwimLane { get; set; }
        /// <summary>
        /// The constructor does not set this, so it is null until assigned, and the pool context
        /// copies whatever value it holds at conversion time.
        /// </summary>
        public string FormXml { get; set; }
        public System.Guid ReferenceId { get; set; }
        public WFActivityDefModel ActivityDefModel { get; set; }
        public WFAssignmentModel AssignmentModel { get; set; }
        public WFPerformerDefModel PerformerDefModel { get; set; }
        public WFProcDefModel ProcDefModel { get; set; }
        public WFProcessModel ProcessModel { get; set; }
        /// <summary>
        /// The pool context's converting constructor reads the IncludeSelf key from this table, and
        /// a null table there throws NullReferenceException.
        /// </summary>
        public Hashtable Options { get; set; }
        public Hashtable UserIdTable { get; set; }
        public string CurrentUserName { get; set; }
        public System.Guid TeamspaceId { get; set; }
        public System.Guid TenantId { get; set; }
        public SVTransactionContext SVTransactionContext { get; set; }
        public bool Complete { get; set; }
        public bool DeferLoading { get; set; }
        public bool ReassignSwimLane { get; set; }
        public string LabeledAssignmentName { get; set; }
        public string Binding { get; set; }
        /// <summary>
        /// ActorInfos and SelectedUsers start null, so callers must create the lists before adding
        /// to them.
        /// </summary>
        public List<ActorInfo> ActorInfos { get; set; }
        public bool AllowNone { get; set; }
        public int DisplayType { get; set; }
        public int SwimlaneBehavior { get; set; }
        public int CurrentIndex { get; set; }
        public Hashtable GroupData { get; set; }
        public List<string> SelectedUsers { get; set; }

        public override string ToString()
        {
            StringWriter sw = new StringWriter();
            sw.Close();
            return sw.ToString();
        }
    }
}
