namespace MelriTro.SharedInfra.Enums
{
    /// <summary>
    /// Defines Resource Scope
    /// </summary>
    public enum EnumScope
    {
        /// <summary>
        /// Implicit values from 0.
        /// </summary>
        Tenant,
        Teamspace,
        Library,
        WorkBench,
        System = 6
    }
}
