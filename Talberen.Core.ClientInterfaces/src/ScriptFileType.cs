/*
 * Enumerates the two script kinds: transaction scripts and query scripts.
 */
namespace Talberen.Core.ClientInterfaces
{
    public enum ScriptFileType
    {
        TransactionScript,
        QueryScript,

    }
}
