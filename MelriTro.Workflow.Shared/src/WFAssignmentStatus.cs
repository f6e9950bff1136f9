/*
 * Byte-backed assignment status; a zeroed or default value reads as Open.
 */
namespace MelriTro.Workflow.Shared
{
    public enum WFAssignmentStatus : byte
    {
        Open = 0,
        InProgress = 1
    }
}
