/*
 * Receives the key that Invalidate has just removed from the local store.
 */
namespace MelriTro.Caching
{
    public interface ICacheChangeNotifier
    {
        void Notify(string key);
    }
}
