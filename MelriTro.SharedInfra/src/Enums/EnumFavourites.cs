/*
 * Forms is 0 and so the default, while Excel is 1.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum EnumFavourites
    {
        Forms,
        Excel
    }
}
