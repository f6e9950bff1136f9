/*
 * Holds metadata for a stored script: its file id and parent file id, a state code, a title, SAP
 * object and client data text, optional source and recording mode bytes, and an optional order.
 */
using System;

namespace MelriTro.SharedInfra.Model
{
    public class ScriptMetaInfo
    {
        public Guid FileId { get; set; }
        public Int16 State { get; set; }
        public string Title { get; set; }
        public string SAPObject { get; set; }
        public string ClientData { get; set; }
        public byte? DataSource { get; set; }
        public byte? RecordingMode { get; set; }
        public Guid ParentFileId { get; set; }
        public int? ScriptOrder { get; set; }
    }
}
