/*
 * Unity registration names that CacheRegistartion registers under and FinxWebCacheService resolves
 * as its defaults.
 */
namespace MelriTro.Caching
{
    public static class CacheConstants
    {
        public static string CacheStore_FinxInMemory = "CacheStore_FinxInMemory";
        public static string CacheChangeNotifier_Job = "CacheChangeNotifier_Job";
    }
}
