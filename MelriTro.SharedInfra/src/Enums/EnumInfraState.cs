/*
 * Enabled is 0 and so the default, while Disabled is 1.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum EnumInfraState
    {
        Enabled,
        Disabled,
    }
}
