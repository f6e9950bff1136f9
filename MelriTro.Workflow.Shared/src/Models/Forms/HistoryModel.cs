/*
 * One comment history entry: the note text, the display name of its user and attachment names.
 */
using System.Collections.Generic;

namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class HistoryModel
    {
        public string Note { get; set; }
        public string UserDisplayName { get; set; }
        public List<string> AttachmentNames { get; set; }
    }
}
