/*
 * Checks a LibraryPut's workflow name against its workflow type. OOB needs a non-empty name,
 * UserDefined accepts any name, and NoWorkFlow needs none; NoWorkFlow with a name fails, and so
 * does OOB with an empty name.
 */
using MelriTro.SharedInfra.Models;
using System.ComponentModel.DataAnnotations;

namespace MelriTro.SharedInfra.Validators
{
    internal class RequireWfName : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // The value being validated is ignored; the whole object instance is cast instead, so
            // the attribute throws InvalidCastException on any type other than LibraryPut.
            LibraryPut model = (LibraryPut)validationContext.ObjectInstance;
            if ((!string.IsNullOrEmpty(model.WorkFlowName) && model.workFlowType == Constant.WorkFlowType.OOB) || (model.workFlowType == Constant.WorkFlowType.UserDefined))
            {
                return ValidationResult.Success;
            }
            else if ((model.workFlowType == Constant.WorkFlowType.NoWorkFlow) && string.IsNullOrEmpty(model.WorkFlowName))
            {
                return ValidationResult.Success;
            }
            else
                return new ValidationResult("Workflow Name is Required");
        }
    }
}
