namespace MelriTro.UG
{
    /// <summary>
    /// Data source scope passed to the authorization check (FinxAuthorization's Scope).
    /// </summary>
    public static class DataSourceType
    {
        public const int WildCard = 0;
    }
}
