/*
 * Byte-backed definition kind; a zeroed value reads as Process, not AdHoc.
 */
namespace MelriTro.Workflow.Shared
{
    public enum WFDefinitionType : byte
    {
        Process = 0,
        AdHoc = 1
    }
}
