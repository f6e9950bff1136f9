/*
 * Unprocessed is 0 and so the default, while Processsed is 1.
 */
namespace MelriTro.SharedInfra.Constant
{
    public enum ZipBlobStatus
    {
        Unprocessed = 0,
        Processsed = 1
    }
}
