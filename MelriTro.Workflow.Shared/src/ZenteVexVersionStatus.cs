/*
 * Byte-backed status where None is 0, so an unset value means neither approved nor rejected.
 */
namespace MelriTro.Workflow.Shared
{
    public enum ZenteVexVersionStatus : byte
    {
        None=0,
        Approved = 1,
        Rejected = 2
    }
}
