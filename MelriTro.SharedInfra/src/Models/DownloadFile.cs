/*
 * Carries a single file name for a download request.
 */
namespace MelriTro.SharedInfra.Models
{
    public class DownloadFile
    {
        public string FileName { get; set; }
    }
}
