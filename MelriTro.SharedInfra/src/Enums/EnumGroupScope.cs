namespace MelriTro.SharedInfra.Enums
{
    /// <summary>
    /// Defines Group Scope
    /// </summary>
    public enum EnumGroupScope
    {
        /// <summary>
        /// Implicit values from 0; do not reorder.
        /// </summary>
        Tenant,
        Teamspace,
        Solution
    }
}
