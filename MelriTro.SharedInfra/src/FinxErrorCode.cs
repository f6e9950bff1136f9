/*
 * Numeric error categories, 0 to 3, from bad request to generic error.
 */
namespace MelriTro.SharedInfra
{
    public enum FinxErrorCode
    {
        BadRequest = 0,
        AccountIdOrUserIdMissing = 1,
        InternalServerError = 2,
        Error = 3
    }
}
