/*
 * Precondition checks that throw a FinxException when a condition is false, with the message
 * passed in.
 */
namespace MelriTro.SharedInfra
{
    public class FinxContract
    {
        /// <summary>
        /// Uses the error code INVALID_PARAMETER; the overload below takes a code chosen by the
        /// caller.
        /// </summary>
        public static void Requires(bool precondition, string message)
        {
            if (!precondition)
            {
                throw new FinxException("INVALID_PARAMETER", message);
            }
        }

        public static void Requires(bool precondition, string message, string errorCode)
        {
            if (!precondition)
            {
                throw new FinxException(errorCode, message);
            }
        }
    }
}
