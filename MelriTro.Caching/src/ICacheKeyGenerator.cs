/*
 * Contract for building a cache key from scope parts and extra parameters.
 */
namespace MelriTro.Caching
{
    public interface ICacheKeyGenerator
    {
        string GenerateKey(string tenantID = "", string teamspaceID = "", string solutionID = "", string entityType = "", params string[] listParameters);
    }
}
