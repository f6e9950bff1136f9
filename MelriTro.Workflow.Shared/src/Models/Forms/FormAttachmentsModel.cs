/*
 * Describes an attachment change for an assignment and view: file names to delete and
 * FormAttachmentFile entries to add. Both lists start null unless set.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    using MelriTro.SharedInfra.Models.WF;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class FormAttachmentsModel
    {
        public List<string> FileNamesToDelete { get; set; }
        public List<FormAttachmentFile> FilesToAdd { get; set; }
        public string AssignmentId { get; set; }
        public string ViewName { get; set; }
    }
}
