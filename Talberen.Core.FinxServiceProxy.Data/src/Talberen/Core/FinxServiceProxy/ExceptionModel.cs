/*
 * Carries an error code and message pair, both plain strings defaulting to null.
 */
namespace Talberen.Core.FinxServiceProxy
{
    public class ExceptionModel
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
