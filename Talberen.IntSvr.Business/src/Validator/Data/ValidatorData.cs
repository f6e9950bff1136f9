/*
 * Outcome of a validator as a validity flag, an error code and a message.
 */
namespace Talberen.IntSvr.Business.Validator.Data
{
    public class ValidatorData
    {
        public bool IsValid { get; set; }
        public string ErrorCode{ get; set; }
        public string ErrorMessage { get; set; }
    }
}
