/*
 * Language codes whose values match the Windows locale identifiers, for example en is 1033.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum EnumLanguage
    {
        en=1033,
        es=1034,
        fr=1036,
        de=1031,
    }
}
