/*
 * Holds shared strings in three writable static fields, with the Entering and Exiting labels as
 * compile-time constants.
 */
namespace MelriTro.SharedInfra
{
    public class SharedInfraConstants
    {
        public static string CurrentState = "577b6ac5-0605-4c9f-b1d1-e27d4bae92a0";
        public static string ConnectionService = "ConnectionService.svc";
        public static string EncryptionKey = "CHANGEME";
        public const string ENTERING = "Entering";
        public const string EXITING = "Exiting";
    }
}
