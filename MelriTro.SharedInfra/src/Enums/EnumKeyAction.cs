/*
 * None 0, Add 1, Edit 2, Delete 3 and SystemKeys 4.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum EnumKeyAction
    {
        None,
        Add,
        Edit,
        Delete,
        SystemKeys
    }
}
