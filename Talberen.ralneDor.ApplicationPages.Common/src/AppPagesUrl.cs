namespace Talberen.ralneDor.ApplicationPages.Common
{
    /// <summary>
    /// Page URLs relative to the layouts folder, unless they start with a slash.
    /// </summary>
    public struct AppPagesUrl
    {
        /// <summary>
        /// Product Activation Page Url
        /// </summary>
        public const string Activation = "Activation.aspx";

        public const string AddGroupToPolicy = "AddGroupToPolicy.aspx";

        public const string Administration = "Administration.aspx";

        public const string LogSettings = "LogSettings.aspx";

        public const string AdminRoles = "AdminRoles.aspx";

        public const string Error = "Error.aspx";

        public const string RalneDorSiteSettings = "ralneDorSiteSettings.aspx";

        public const string ManageApplicationServers = "ManageApplicationServers.aspx";

        public const string EmailTemplates = "EmailTemplates.aspx";

        public const string ManageLicenseCheckOuts = "ManageLicenseCheckOuts.aspx";

        public const string ManageLicenses_Products = "ManageLicensesByProduct.aspx";

        public const string ManageLicenses_Activation = "ManageLicensesByActivation.aspx";

        public const string ManageRoles = "ManageRoles.aspx";

        public const string ManageMasterPages = "MasterPagePicker.aspx";

        public const string ManageSAPServers = "ManageSAPServers.aspx";

        public const string ManageServerPolicy = "ManageServerPolicy.aspx";

        /// <summary>
        /// PID selects the product and matches EnuProductType: 1001 is TransactionShuttle and 1003
        /// is queryShuttle.
        /// </summary>
        public const string Reports_Tx = "Reports.aspx?PID=1001";

        public const string Reports_Qs = "Reports.aspx?PID=1003";

        /// <summary>
        /// Without a PID, the page shows all products.
        /// </summary>
        public const string Reports_All = "Reports.aspx";

        public const string FormsReports_Tx = "FormsReports.aspx?PID=1001";

        public const string FormsReports_Qs = "FormsReports.aspx?PID=1003";

        /// <summary>
        /// Server Policy Page Url
        /// </summary>
        public const string ServerPolicy_Tx = "ServerPolicy.aspx";

        /// <summary>
        /// Client Features Page Url
        /// </summary>
        public const string ManageClientFeatures = "ManageClientFeatures.aspx";

        public const string RalneDorPreRequisites = "ralneDorPreRequisites.aspx";

        public const string ManageLDAPConnections = "ManageLDAPConn.aspx";

        public const string ArchiveDataFiles = "ArchiveDataFiles.aspx";

        public const string ServerPolicy_QS = "ServerPolicy_QS.aspx";

        public const string RalneDorSiteSettings_QS = "ralneDorSiteSettings_QS.aspx";

        public const string ManageRoles_DDA = "ManageRoles_DDA.aspx";

        /// <summary>
        /// The same PID convention applies to the role, policy and preference lists below.
        /// </summary>
        public const string RolesList_Tx = "RolesList.aspx?PID=1001";

        public const string RolesList_Qs = "RolesList.aspx?PID=1003";

        public const string PolicyList_Tx = "PolicyList.aspx?PID=1001";

        public const string PolicyList_Qs = "PolicyList.aspx?PID=1003";

        public const string ApplicationServersList = "ApplicationServersList.aspx";

        public const string SystemUsageLevelSettings_Qs = "SystemUsageLevelSettings.aspx";

        public const string DevProfLevelSettings_Qs = "DevProfLevelSettings.aspx";

        public const string AuthorizationFields_Qs = "AuthorizationFields.aspx";

        public const string PreferencesList_Tx = "PreferencesList.aspx?PID=1001";

        public const string PreferencesList_Qs = "PreferencesList.aspx?PID=1003";

        /// <summary>
        /// Manage SQLShuttleConfiguration Page Url
        /// </summary>
        public const string SqlShuttleConfiguration_Qs = "sqlSHUTTLEConfig.aspx";

        public const string ManageQsDevRole = "ManageQSDevRole.aspx";

        /// <summary>
        /// Ends with "?" so that query parameters can be appended directly.
        /// </summary>
        public const string StartWorkFlow = "_layouts/Workflow.aspx?";

        /// <summary>
        /// Server Runner Configuration Page
        /// </summary>
        public const string ServerRunnerConfiguration = "ServerRunnerConfig.aspx?PID=1001";

        /// <summary>
        /// Server Runner Configuration Page for Query Policy
        /// </summary>
        public const string ServerRunnerForQueryConfiguration = "ServerRunnerConfig.aspx?PID=1003";

        /// <summary>
        /// Server Runner Web Services UI Page
        /// </summary>
        public const string ServerRunnerWebServices = "ServerRunnerWebServices.aspx";

        /// <summary>
        /// Manage SAP Credential UI Page
        /// </summary>
        public const string ManageSAPCredentials = "ManageSAPCredentials.aspx";

        /// <summary>
        /// Manage Developer Roles Page UI Page
        /// </summary>
        public const string ManageTxDevRole = "ManageTxDevRole.aspx";

        /// <summary>
        /// ROI CHART UI Page
        /// </summary>
        public const string TxROIChart = "TxROIChart.aspx";

        /// <summary>
        /// Manage TimerJobs UI Page
        /// </summary>
        public const string ManageTimerJobs = "ManageTimerJobs.aspx";

        /// <summary>
        /// ASPX page for All Tasks View
        /// </summary>
        public const string AllTasks = "Lists/Tasks/AllItems.aspx";

        /// <summary>
        /// Auditing Config Page Url
        /// </summary>
        public const string AuditConfig = "AuditConfig.aspx";

        /// <summary>
        /// Log Viewer Page Url
        /// </summary>
        public const string AuditLogViewer = "AuditLogViewer.aspx";

        /// <summary>
        /// Roles By Users Page Url
        /// </summary>
        public const string RolesByUsers = "RolesByUsers.aspx";

        /// <summary>
        /// Admin Report Page Url
        /// </summary>
        public const string AdminAuditReport = "AdminAuditReport.aspx";

        /// <summary>
        /// Application Settings Page Url
        /// </summary>
        public const string ManageApplicationSettings = "ManageApplicationSettings.aspx";

        /// <summary>
        /// Manage Zentevex AppKey page
        /// </summary>
        public const string ManageZentevexSettings = "ManageZentevexSettings.aspx";

        /// <summary>
        /// TimerJobHistory PageUrl
        /// </summary>
        public const string TimerJobHistory = "TimerJobHistory.aspx";

        /// <summary>
        /// BackUp &amp; Restore page Url
        /// </summary>
        public const string BackupRestore = "BackupRestore.aspx";

        /// <summary>
        /// Workflow Configurations Url
        /// </summary>
        public const string WorkflowConfigurations = "WorkflowConfigurations.aspx";

        /// <summary>
        /// Auto post callback URL.
        /// </summary>
        public const string AutoPostCallBackUrl = "/_vti_bin/Talberen.ralneDor/WSAutoPost.asmx";


        public const string DBConnStringConfig = "DBConnStringConfig.aspx";
    }
}
