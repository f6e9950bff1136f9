/*
 * Byte values HTML 1, Text 2, Workflow 3 and AUTORUN 4, with no 0 member.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum EmailType : byte
    {
        HTML = 1,
        Text,
        Workflow,
        AUTORUN
    }
}
