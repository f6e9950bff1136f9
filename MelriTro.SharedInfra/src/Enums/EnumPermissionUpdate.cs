namespace MelriTro.SharedInfra.Enums
{
    /// <summary>
    /// Deines Permission Update mode
    /// </summary>
    public enum EnumPermissionUpdate
    {
        /// <summary>
        /// Overwrite is 0 and is the default update mode.
        /// </summary>
        Overwrite,
        Add,
        Remove
    }
}
