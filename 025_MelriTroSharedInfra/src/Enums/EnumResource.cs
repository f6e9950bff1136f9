namespace MelriTro.SharedInfra.Enums
{
    /// <summary>
    /// Defines Resources
    /// </summary>
    public enum EnumResource
    {
        /// <summary>
        /// Implicit values from 0.
        /// </summary>
        App,
        Users,
        Global,
        Tenant,
        User
    }
}
