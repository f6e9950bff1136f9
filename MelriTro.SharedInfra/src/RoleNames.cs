/*
 * Holds the role name TeamSpaceUser in a writable static field.
 */
namespace MelriTro.SharedInfra
{
    public static class RoleNames
    {
        public static string TeamspaceUser = "TeamSpaceUser";
    }
}
