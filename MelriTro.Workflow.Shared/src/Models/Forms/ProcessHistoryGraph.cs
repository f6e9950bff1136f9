/*
 * One history graph: its image, height and width scale factors, and arrays of WGNode and
 * WGSwimlane entries, including loop nodes.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    using System;
    using Talberen.Composer;

    public class ProcessHistoryGraph
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string as its id unless a caller assigns one.
        /// </summary>
        public string GraphId { get; set; } = Guid.NewGuid().ToString();
        public ProcessHistoryImageInfo GraphImage { get; set; }
        public float ScaleHeight { get; set; }
        public float ScaleWidth { get; set; }
        public WGNode[] GraphNodes { get; set; }
        public WGSwimlane[] GraphSwimlanes { get; set; }
        public WGNode[] LoopNodes { get; set; }
    }
}
