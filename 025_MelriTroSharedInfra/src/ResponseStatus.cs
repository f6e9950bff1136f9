namespace MelriTro.SharedInfra
{
    /// <summary>
    /// Values are explicit, so numbers stay stable if members are reordered or stored as integers.
    /// </summary>
    public enum ResponseStatus
    {
        Success = 0,
        Error = 1,
        Conflict = 2,
        NotFound = 3,
        NoContent = 4,
        Created = 5,
        BadRequest = 6,
        InternalServerError = 7,
        Forbidden = 8,
        Unauthorized = 9
    }
}
