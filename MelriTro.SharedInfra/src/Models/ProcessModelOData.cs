/*
 * Flat process record that combines identifiers, dates, status, timing, and flags for the views
 * and files a process has. ProcessStatusCode, ProcessStatus and ProcessDueStatus sit side by side
 * as an int, a string and an enum, and nothing here keeps them consistent.
 */
using System;
using MelriTro.SharedInfra.Enums;

namespace MelriTro.SharedInfra.Models
{
    public class ProcessModelOData
    {
        public Guid ID { get; set; }
        public Guid DefId { get; set; }
        public Guid TenantId { get; set; }
        public Guid TeamspaceId { get; set; }
        public string Name { get; set; }
        public DateTime CreationDate { get; set; }
        /// <summary>
        /// DueDate, CompletionDate, ParentProcessId and ProcessTime are nullable, so a process
        /// without those values keeps them null.
        /// </summary>
        public DateTime? DueDate { get; set; }
        public string Originator { get; set; }
        public DateTime? CompletionDate { get; set; }
        public int ProcessStatusCode { get; set; }
        public Guid LibraryId { get; set; }
        public Guid SolutionId_LibraryId { get; set; }
        public string DefName { get; set; }
        public Guid DataFileId { get; set; }
        public byte[] TimeStamp { get; set; }
        public Guid? ParentProcessId { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// IsForced is text, not a bool.
        /// </summary>
        public string IsForced { get; set; }
        public string ProcessStatus { get; set; }
        public Guid UserId { get; set; }
        public int? ProcessTime { get; set; }
        public ProcessDueStatus ProcessDueStatus { get; set; }
        public bool SystemWorkflow { get; set; }
        public Guid ComposerPkgId { get; set; }
        public bool HasZenteVexPostProcessView { get; set; }
        public bool HasZenteVexProcessStatusView { get; set; }
        public bool HasZenteVexResubmitView { get; set; }
        public bool HasExternalFile { get; set; }
        public string DefaultViewName { get; set; }
        public byte DataItemType { get; set; }
    }
}
