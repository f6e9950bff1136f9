/*
 * Names for kinds of cached entries, such as incoming and outgoing email settings and a data
 * validator.
 */
namespace MelriTro.Caching
{
    public static class CacheEntity
    {
        public static string OutgoingEmailSettings = "OutgoingEmailSettings";
        public static string IncomingEmailSettings = "IncomingEmailSettings";
        public static string DataValidatorKey = "DataValidatorKey";
    }
}
