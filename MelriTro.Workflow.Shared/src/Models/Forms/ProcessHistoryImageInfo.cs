/*
 * Image data held as a string, with its name and integer height and width.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class ProcessHistoryImageInfo
    {
        public string ImageBytes { get; set; }
        public string ImageName { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
    }
}
