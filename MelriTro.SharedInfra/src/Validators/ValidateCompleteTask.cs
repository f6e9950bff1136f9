/*
 * Validates a CompleteTaskModel and fails only when FileContent has content but FileMetaData is
 * null. Null or zero-length content passes, and so does metadata sent without content.
 */
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.Validators
{
    internal class ValidateCompleteTask : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            CompleteTaskModel model = (CompleteTaskModel)validationContext.ObjectInstance;
            if ((model.FileContent != null) && model.FileContent.Length != 0 && model.FileMetaData == null)
            {
                return new ValidationResult("Both File is Required");
            }
            return ValidationResult.Success;
        }
    }
}
