namespace MelriTro.SharedInfra.Enums
{
    /// <summary>
    /// Defines Teamspace Type
    /// </summary>
    public enum EnumTeamspaceType
    {
        /// <summary>
        /// AdminApp is 0 and is the default value.
        /// </summary>
        AdminApp,
        App
    }
}
