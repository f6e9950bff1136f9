/*
 * Deleted is 0, so an unset ComposerFieldStatus reads as Deleted.
 */
namespace MelriTro.SharedInfra.Enums
{
    public enum ComposerFieldStatus
    {
        Deleted = 0,
        Active = 1
    }
}
