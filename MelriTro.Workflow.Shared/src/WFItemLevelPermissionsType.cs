/*
 * Byte-backed item permission mode: None 0, Add 1, Replace 2; the default is None.
 */
namespace MelriTro.Workflow.Shared
{
    public enum WFItemLevelPermissionsType : byte
    {
        None = 0,
        Add = 1,
        Replace = 2
    }
}
