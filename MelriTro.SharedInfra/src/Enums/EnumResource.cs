namespace MelriTro.SharedInfra.Enums
{
    /// <summary>
    /// Defines Resources
    /// </summary>
    public enum EnumResource
    {
        App,
        Users,
        Global,
        // A teamspace's own defaults (ResourceType 0): the same value as App.
        Tenant = App,
        User = 4
    }
}
