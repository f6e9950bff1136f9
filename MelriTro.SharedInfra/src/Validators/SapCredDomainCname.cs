/*
 * Validates a SapCredsPut, passing only when ConnectionType is SapServerCreds and ConnectionName
 * is non-empty; any other connection type fails with "Invalid Request", whatever the name.
 */
using System.ComponentModel.DataAnnotations;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.Validators
{
    internal class SapCredDomainCname : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            SapCredsPut model = (SapCredsPut)validationContext.ObjectInstance;
            if ((model.ConnectionType == SapCredsType.SapServerCreds) && !string.IsNullOrEmpty(model.ConnectionName))
            {
                return ValidationResult.Success;
            }
            return new ValidationResult("Invalid Request");
        }
    }
}
