/*
 * Numbers four dictionary kinds from one, so zero matches no member.
 */
namespace MelriTro.SharedInfra.Constant
{
    public enum DataDictionaryType
    {
        Tables = 1,
        Queries = 2,
        LDB = 3,
        Reports = 4
    }
}
