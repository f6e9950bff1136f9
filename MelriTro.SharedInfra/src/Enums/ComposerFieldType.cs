/*
 * UserDefined is 0 and so the default, while SystemDefined is 1.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum ComposerFieldType
    {
        UserDefined = 0,
        SystemDefined = 1
    }
}
