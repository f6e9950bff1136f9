/*
 * File content as a string, with a cache-day count and a content type.
 */
namespace MelriTro.Workflow.Shared.Models.Forms
{
    public class WFFile
    {
        public string FileContent { get; set; }
        public int CacheDays { get; set; }
        public string ContentType { get; set; }
    }
}
