namespace MelriTro.SharedInfra.Enums
{
    /// <summary>
    /// Implicit values from 0, so new entries belong at the end to keep stored numbers valid.
    /// </summary>
    public enum EnumTenantPreference
    {
        /// <summary>
        /// Tenant Preferences - Company Branding config.
        /// </summary>
        CompanyBranding,
        /// <summary>
        /// Tenant Preferences - Logs settings config.
        /// </summary>
        LogsSettings,
        /// <summary>
        /// Tenant Preferences - Active Directory config.
        /// </summary>
        ActiveDirectory,
        /// <summary>
        /// Tenant Preferences - Auditsettings config.
        /// </summary>
        AuditSettings,
        ADSettings,
        LoggingAuditing,
        EmailSettings
    }
}
