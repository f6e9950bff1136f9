namespace MelriTro.Caching
{
    public static class CacheEntity
    {
        /// <summary>
        /// Entity type names passed to the key generator; the values are used as they stand in
        /// keys.
        /// </summary>
        public static string OutgoingEmailSettings = "OutgoingEmailSettings";
        public static string IncoimngEmailSettings = "IncoimngEmailSettings";
        public static string DataValidatorKey = "DataValidatorKey";
    }
}
