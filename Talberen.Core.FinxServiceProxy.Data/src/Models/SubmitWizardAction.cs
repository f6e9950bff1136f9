/*
 * Wizard outcomes 0 to 3; RemainOpened is the default value 0.
 */
namespace Talberen.Core.FinxServiceProxy.Data.Models
{
    public enum SubmitWizardAction
    {
        RemainOpened = 0,
        CloseButNoTask = 1,
        SuccessfulClose = 2,
        SuccessfullRevise = 3
    }
}
