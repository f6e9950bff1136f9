/*
 * Declares a contravariant contract that checks a value and returns ValidatorData.
 */
using Talberen.IntSvr.Business.Validator.Data;

namespace Talberen.IntSvr.Business.Validator.Interface
{
    internal interface IValidator<in T>
    {
        ValidatorData Validate(T data);
    }
}
