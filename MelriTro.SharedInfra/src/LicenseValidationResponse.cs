/*
 * Lists license validation outcomes; only the first is numbered, so the rest take 1 to 7 and
 * reordering renumbers them.
 */
namespace MelriTro.SharedInfra
{
    public enum LicenseValidationResponse
    {
        IntialValidation = 0,
        CloseClientApplication,
        LicenseCheckedOutAgain,
        NoCheckOutInvolvedAddOnsChanged,
        NoCheckOutInvolvedAddOnsNotChanged,
        LicenseCheckedOutAgainAddOnChanged,
        NoCheckOutInvolved,
        LicenseCheckedOutAgainAddOnsNotChanged
    }
}
