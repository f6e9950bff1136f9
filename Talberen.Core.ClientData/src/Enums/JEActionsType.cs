/*
 * Numbers journal entry actions explicitly from NONE (0) to OfflineValidate (7); an unset value
 * reads NONE.
 */
namespace Talberen.Core.ClientData.Enums
{
    /// <summary>
    /// Journal entry posting actions
    /// </summary>
    public enum JEActionsType
    {
        NONE = 0,
        POST = 1,
        PARK = 2,
        SIMULATE = 3,
        VALIDATE = 4,
        SaveAsCompleted = 5,
        DEBUG = 6,
        OfflineValidate = 7
    }
}
