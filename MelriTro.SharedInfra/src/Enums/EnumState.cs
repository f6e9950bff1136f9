/*
 * Enabled 0, Disabled 1 and Deleted 2, then New jumps to 101.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum EnumState
    {
        Enabled,
        Disabled,
        Deleted,
        New = 101,
    }
}
