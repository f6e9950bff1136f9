/*
 * NotStarted is 0 and so the default, while StatusNotSet is 4, not zero.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum DeleteStatus
    {
        NotStarted = 0,
        InProgress = 1,
        Completed = 2,
        Scheduled = 3,
        StatusNotSet = 4
    }
}
