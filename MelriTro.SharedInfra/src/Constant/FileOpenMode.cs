/*
 * OpenWithRead is 0, so it is the default FileOpenMode value.
 */
namespace MelriTro.SharedInfra.Constant
{
    public enum FileOpenMode
    {
        OpenWithRead = 0,
        OpenWithLock = 1
    }
}
