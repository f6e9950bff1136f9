using System.ComponentModel;

namespace MelriTro.UG
{
    // State columns hold 0 for an active (enabled, visible) row and 2 for a deleted one, as the
    // repositories set them (TeamSpaceRepository, UserService.DeleteAllUserWithGuids).

    public enum ActiveState { Active = 0 }

    public enum FinxState { Active = 0, Deleted = 2 }

    public enum UserState { Active = 0, Deleted = 2 }

    public enum EnumUserState { Deleted = 2 }

    public enum RecordState { Normal = 0, Active = Normal }

    public enum LOAState { Active = 0 }

    public enum DisplayState { Visible = 0 }

    public enum EnumAppState { Enabled = 0 }

    public enum EnumTeamSpaceStatus { Created = 0 }

    /// <summary>TeamSpace.Type; the client's TeamspaceType has Private = 1, TeamApp = 2.</summary>
    public enum EnumTeamSpace { AdminTeamSpace = 0 }

    /// <summary>TeamSpace.Type, as EnumTeamSpace: a user's own teamspace is the client's Private (1).</summary>
    public enum TeamspaceType { MyTeamspace = 1 }

    /// <summary>OutOfOfficeDelegation.Status.</summary>
    public enum ExportDataStatus { ACTIVE = 0, DELETED = 2 }

    /// <summary>Scope of application defaults rows: the tenant-wide (global) or a teamspace's.</summary>
    public enum ResourceScope { Global = 0, Team = 1 }

    /// <summary>TenantLicConfiguration.OnPremiseMode of a tenant served from the cloud (Connect only).</summary>
    public enum TenantLicensingConfiguration { Service = MelriTro.SharedInfra.Enums.OnPremiseMaskMode.ConnectOnly }

    public enum EnumApplicationDefaultsScope { Tenant = 0 }

    /// <summary>Resource type of application defaults rows written by this service.</summary>
    public enum ResourceType { ApplicationDefaults = 0, UserDefaults = 1 }

    /// <summary>FR is read as a resource type: the teamspace's own defaults (ResourceType 0, EnumResource.Tenant).</summary>
    public enum ApplicationDefaultCategory { InfraServicesConfiguration, FR = 0 }

    public enum AppDefaultType { SystemWide }

    public enum AppDefaultCategory { Authentication }

    public enum EnumGlobalApplicationDefaults { Admin }

    public enum enumApplicationDefaultTypes { RoleSettings }

    public enum EnumInfraType { UG, AIC }

    /// <summary>Kind of object a DeletedMarkedObjects row points at.</summary>
    public enum EnumObjectType { RuleName, RoleID, UserId, GroupId }

    public enum EnumImageTemplateType { USER }

    public enum enumAuthMode { WINDOWS, OAUTH }

    /// <summary>Names of a teamspace's default application groups.</summary>
    public enum EnumDefaultAppGroups { CentralApplicationAdmin, SystemPostDesigner, QueryDDA }

    /// <summary>Teamspace permissions as masks (EnumAuthorization's AccessTeamspace, ManageTeamspaceConfiguration).</summary>
    public enum WinAuthPermission : long
    {
        ViewTeams = 16,
        EditTeams = 32
    }

    /// <summary>Bit positions of the library permissions in a permission mask (EnumAuthorization's Create = 1024 ... AccessContent = 32768).</summary>
    public enum LibraryPermissionId
    {
        CreateLibrary = 10,
        ReviewLibrary = 11,
        ViewLibrary = 12,
        AbortLibrary = 13,
        ManageLibrary = 14,
        AccessLibrary = 15
    }

    public enum EnumLoggingMessage
    {
        [Description("Entering")] Enteringlog,
        [Description("Exiting")] Exitinglog,
        [Description("Teamspace is null")] Teamspaceisnull,
        [Description("Teamspace or Solution not provided")] TeamspaceorSolutionnotprovided,
        [Description("Unwanted data in the Request")] UnwanteddataintheRequest,
        [Description("Application Default for the given key not found")] ApplicationDefaultforthegivenkeynotfound,
        [Description("Get Value of Application Default started")] GetValueofApplicationDefaultstarted
    }

    public static class LoggingConstants
    {
        public const string Entering = "Entering";
        public const string Exiting = "Exiting";
    }

    /// <summary>Keys of the tenant's email settings (application defaults).</summary>
    public static class EmailAddressKeys
    {
        public const string IncomingMailServerType = "IncomingMailServerType";
        public const string IncomingMailServerSettings = "IncomingMailServerSettings";
        public const string EmailApprovalAccount = "EmailApprovalAccount";
    }

    public static class ServiceErrorCodes
    {
        public static class SST
        {
            public const string TENANT_NOT_FOUND = "TENANT_NOT_FOUND";
        }
    }
}
