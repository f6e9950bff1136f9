/*
 * Shared string constants for workflow plugins: entry and exit markers and a settable static key.
 */
namespace MelriTro.Plugins
{
    public class WFConstants
    {
        public const string ENTERING           = "Entering";
        public const string EXITING            = "Exiting";      
        public static string EncryptionKey = "<encryption-key>";

        public WFConstants()
        {
        }
    }
}
