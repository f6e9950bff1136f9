/*
 * Shares its first three numbers with ProcessDueStatus, then adds Locked 3.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum TaskDueStatus : byte
    {
        Normal,
        OverDue,
        ClosedtoDue,
        Locked,
    }
}
