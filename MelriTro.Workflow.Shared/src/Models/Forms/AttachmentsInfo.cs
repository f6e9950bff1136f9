/*
 * Groups attachment markup: a list of XSL strings, a node-map string and XML text.
 */
using System.Collections.Generic;

namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class AttachmentsInfo
    {
        public List<string> AttachmentXsl { get; set; }
        public string AttachmentNodeMap { get; set; }
        public string AttachmentXml { get; set; }
    }
}
