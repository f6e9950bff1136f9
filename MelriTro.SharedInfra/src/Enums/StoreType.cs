namespace MelriTro.SharedInfra.Enums
{
    /// <summary>
    /// Explicit values from 0 keep stored codes stable.
    /// </summary>
    public enum StoreType
    {
        /// <summary>
        /// Profile
        /// </summary>
        Profile = 0,
        /// <summary>
        /// Company Logo. CompanyLogo
        /// </summary>
        CompanyLogo = 1,
        /// <summary>
        /// Header Logo. Image displayed in hearder.
        /// </summary>
        HeaderLogo = 2,
    }
}
