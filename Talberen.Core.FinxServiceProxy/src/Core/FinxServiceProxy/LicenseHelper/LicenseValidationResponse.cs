/*
 * Lists the outcomes a license validation can report, covering re-checkout and add-on changes.
 */
namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
    /// <summary>
    /// No explicit values are set, so members number from zero in declaration order.
    /// </summary>
    public enum LicenseValidationResponse
    {
        IntialValidation,

        CloseClientApplication,

        LicenseCheckedOutAgain,

        NoCheckOutInvolvedAddOnsChanged,

        NoCheckOutInvolvedAddOnsNotChanged,

        LicenseCheckedOutAgainAddOnChanged,

        NoCheckOutInvolved,

        LicenseCheckedOutAgainAddOnsNotChanged
    }
}
