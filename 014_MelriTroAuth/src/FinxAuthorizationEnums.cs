namespace MelriTro.Auth
{
    /// <summary>
    /// ***IMP***: Enums.cs has corresponding entry with new mask value updation
    /// </summary>
    public enum EnumAuthorization : long
    {
        ManageUserAndGroups = 1,
        ViewUserAndGroups = 2,
        ManageTenant = 4,
        AccessTenant = 8,
        AccessTeamspace = 16,
        ManageTeamspaceConfiguration = 32,
        ViewTeamspaceConfiguration = 64,
        ViewUsageReports = 128,
        ViewLicenseReport = 256,
        ManageLicense = 512,
        Create = 1024,
        Review = 2048,
        View = 4096,
        Abort = 8192,
        Manage = 16384,
        AccessContent = 32768,
        SystemPostDesigner = 65536,
        QueryDDA = 131072,
    }
    /// <summary>
    /// ***IMP***: Enums.cs has corresponding entry with new mask value updation
    /// </summary>
    public enum EnumRoles : long
    {
        Designer = 5120,
        Viewer = 36864,
        VisitorAuditor = 474,
        Creator = 1024,
        QueryDDA = 131096,
        CentralApplicationAdmin = 197627,
        Owner = 61440,
        TeamSpaceUser = 24,
        EnterpriseLicenseAdmin = 795,
        DesignReviewer = 6144,
        Reviewer = 2048,
        TenantAdmin = 197631,
        SystemPostDesigner = 65560,
        TenantUser = 8
    }
    /// <summary>
    /// ***IMP***: Enums.cs has corresponding entry with new mask value updation
    /// </summary>
    public enum SolutionAuthLevel
    {
        Library = 0,
        Solution = 1,
        Item = 2
    }
}
