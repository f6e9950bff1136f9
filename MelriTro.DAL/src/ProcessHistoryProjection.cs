/*
 * Result shape for one process in a history list, with data-file, store and library keys, dates,
 * status and parent links. ParentProcessId is a plain Guid here but nullable on WF_Process, so the
 * source query must supply a non-null value.
 */
using System;

namespace MelriTro.DAL
{
    public class ProcessHistoryProjection
    {
        #region Public Properties
        public Guid Id { get; set; }
        public Guid DataFileId { get; set; }
        public Guid StoreId { get; set; }
        public Guid LibraryId { get; set; }
        public string Name { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime? CompletionDate { get; set; }
        public byte Type { get; set; }
        public string TaskItemTitle { get; set; }
        public string Comments { get; set; }
        public int Status { get; set; }

        public DateTime? DueDate { get; set; }

        public bool SystemWorkflow { get; set; }

        public Guid ParentProcessId { get; set; }

        public Guid? ParentAssignmentId { get; set; }
        #endregion
    }
}
