/*
 * Byte levels Basic 1, Standard 2 and Advanced 3, with no member for 0.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum EnumDeveloperProficiency : byte
    {
        Basic = 1,
        Standard,
        Advanced
    }
}
