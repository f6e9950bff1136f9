/*
 * Levels from None 0 through All 4, rising in declaration order.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum EnumLogging
    {
        None,
        Errors,
        Warning,
        Information,
        All
    }
}
