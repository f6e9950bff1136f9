/*
 * Flat result shape whose members mirror a WF_Process row together with fields of its ProcDef, so
 * callers read one object instead of walking navigations. Definition fields appear either with a
 * ProcDef prefix (ProcDefStatus, ProcDefVersion, ProcDefDuration, ProcDefCreationDate) or
 * unprefixed where no process field clashes (Author, Description, DocOrForm). ProcessStatusCode
 * and ProcessStatus have the int and string types of ProcessStatus.Code and Description. The class
 * carries no mapping attributes, so the query that selects into it decides what fills each member.
 */
using System;

namespace MelriTro.DAL
{
    public class ProcessDetailProjection
    {
        public Guid ID { get; set; }
        public Guid DefId { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
        public Guid SolutionId { get; set; }
        public string Name { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime? DueDate { get; set; }
        public string Originator { get; set; }
        public DateTime? CompletionDate { get; set; }
        public int ProcessStatusCode { get; set; }
        public Guid LibraryId { get; set; }
        public Guid SolutionId_LibraryId { get; set; }
        public string DefName { get; set; }
        public string LastApprover { get; set; }
        public Guid DataFileId { get; set; }
        public string TaskItemTitle { get; set; }
        /// <summary>
        /// A copy of the row-version bytes; without [Timestamp] here, EF runs no concurrency check
        /// through this class.
        /// </summary>
        public byte[] TimeStamp { get; set; }
        public string MiscInfo { get; set; }
        public Guid? ParentProcessId { get; set; }
        public string InheritanceLabel { get; set; }
        public string Note { get; set; }
        public string IsForced { get; set; }
        public byte ProcDefStatus { get; set; }
        public int ProcDefVersion { get; set; }
        public int ProcDefDuration { get; set; }
        public string Author { get; set; }
        public byte ProcessType { get; set; }
        public string Description { get; set; }
        public string DocOrForm { get; set; }
        public DateTime? ProcDefCreationDate { get; set; }
        public string ProcessStatus { get; set; }
        public Guid UserId { get; set; }
        public byte ProcessDataItemType { get; set; }
        /// <summary>
        /// A plain bool, while ProcDef.SystemWorkflow is bool?, so the query must yield a non-null
        /// value when materializing.
        /// </summary>
        public bool SystemWorkflow { get; set; }
        public Guid ComposerPkgId { get; set; }
        public bool HasZenteVexPostProcessView { get; set; }
        public bool HasZenteVexProcessStatusView { get; set; }
        public bool HasZenteVexResubmitView { get; set; }
        public String ExternalFileName { get; set; }
        public string DefaultViewName { get; set; }
    }
}
