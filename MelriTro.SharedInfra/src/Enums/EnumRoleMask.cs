/*
 * Role masks as long values: Designer 5120 equals Creator 1024 plus bit 4096, and DesignReviewer
 * 6144 equals Reviewer 2048 plus 4096.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum EnumRoleMask : long
    {
        Designer = 5120,

        DesignReviewer = 6144,

        Owner = 61440,

        Creator = 1024,
        Reviewer = 2048,
        Viewer = 36864
    }
}
