/*
 * Logging settings held entirely as strings, so the enable flag, size and count need parsing
 * before use.
 */
namespace MelriTro.SharedInfra.Models
{
    public class LogSettings
    {
        public string EnableLogging { get; set; }
        public string FileSize { get; set; }
        public string MaxRollingFileCount { get; set; }
        public string DestinationPathForLogFiles { get; set; }
    }
}
