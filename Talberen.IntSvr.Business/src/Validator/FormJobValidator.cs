/*
 * Checks an ExecutionEntity. It is valid only when ServiceName is neither null nor empty, and
 * otherwise it returns the code "Service_Name_Empty".
 */
using MelriTro.FR.Constant;
using MelriTro.SharedInfra.Models.IS;
using Talberen.IntSvr.Business.Validator.Interface;
using Talberen.IntSvr.Business.Validator.Data;

namespace Talberen.IntSvr.Business.Validator
{
    public class FormJobValidator : IValidator<ExecutionEntity>
    {
        public ValidatorData Validate(ExecutionEntity executionEntity)
        {
            ValidatorData validate = new ValidatorData();
            // The result starts invalid so the early return needs only the error code.
            validate.IsValid = false;
            if (string.IsNullOrEmpty(executionEntity.ServiceName))
            {
                validate.ErrorCode = "Service_Name_Empty";
                return validate;
            }
            validate.IsValid = true;
            return validate;
        }
    }
}
