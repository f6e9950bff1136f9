/*
 * Builds a cache key by joining tenant, teamspace, solution, entity type and any extra parameters
 * with '^'.
 */
namespace MelriTro.Caching
{
    public class CacheKeyGenerator : ICacheKeyGenerator
    {
        public string GenerateKey(string tenantID = "", string teamspaceID ="", string solutionID="", string entityType="", params string[] listParameters)
        {
            // Empty parts keep their separator: GenerateKey("t1", "", "s1", "Mail", "a") gives
            // "t1^^s1^Mail^a", and all defaults give "^^^".
            var key = tenantID + "^" + teamspaceID + "^" + solutionID + "^" + entityType;
            foreach (var item in listParameters)
            {
                key = key + "^" + item;
            }
            return key;
        }
    }
}
