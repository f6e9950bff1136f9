namespace MelriTro.Workflow.Shared.Models.Forms
{
    using System;

    public class ProcessHistoryGraph
    {
        /// <summary>
        /// Each instance gets a new random id when created.
        /// </summary>
        public string GraphId { get; set; } = Guid.NewGuid().ToString();
        public ProcessHistoryImageInfo GraphImage { get; set; }
        /// <summary>
        /// Scale factors of the graph image.
        /// </summary>
        public float ScaleHeight { get; set; }
        public float ScaleWidth { get; set; }
        public WFNode[] GraphNodes { get; set; }
        public WFSwimlane[] GraphSwimlanes { get; set; }
        /// <summary>
        /// Nodes and swimlanes that make up the drawn graph.
        /// </summary>
        public WFNode[] LoopNodes { get; set; }
    }
}
