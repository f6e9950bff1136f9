/*
 * Byte values Normal 0, OverDue 1 and ClosedtoDue 2.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum ProcessDueStatus : byte
    {
        Normal,
        OverDue,
        ClosedtoDue
    }
}
