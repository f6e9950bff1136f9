/*
 * Byte units hours 0, days 1 and percentage 2.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum ThresholdUnits : byte
    {
        hours,
        days,
        percentage
    }
}
