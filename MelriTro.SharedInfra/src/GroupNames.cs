/*
 * Holds group names in static, writable fields rather than constants; SystemPostRunner carries the
 * text SystemPostDesigner, not its own name.
 */
namespace MelriTro.SharedInfra
{
    public static class GroupNames
    {
        public static string SystemAdministrator = "SystemAdministrator";
        public static string EnterpriseLicenseAdmin = "EnterpriseLicenseAdmin";
        public static string VisitorAuditor = "Visitor/Auditor";
        public static string ReportsAdmin = "ReportsAdmin";
        public static string SystemPostRunner = "SystemPostDesigner";
    }
}
