/*
 * A central list of string names shared across the workflow code: configuration keys, item
 * property types, element name prefixes, button property names, and groups of feature names, each
 * with a matching Executor name and data name. All members are static readonly, so they are fixed
 * when the type initialises rather than compiled in as const values. Callers reach them through
 * the type name.
 */
namespace MelriTro.Workflow.Shared {
    /// <summary>
    /// Declared as a struct but used only as a holder of static members; because they are readonly
    /// rather than const, these cannot appear in switch case labels or attribute arguments.
    /// </summary>
    public struct Constants {
        /// <summary>
        /// A file name and lookup keys for directory settings. The resource key is dotted and the
        /// config directory key is not, so each must be used exactly as written.
        /// </summary>
        public static readonly string CLASS_XML_FILENAME = "Class.xml";
        public static readonly string RESOURCE_DIRECTORY_KEY = "ZenteVex.ResourceDirectory";
        public static readonly string ZENTEVEX_CONFIG_DIRECTORY_KEY = "ZenteVexConfigDirectory";

        /// <summary>
        /// The ZENTEVEX_ constants hold values beginning with SharePoint; the constant name and its
        /// value differ, so search by value when tracing a key.
        /// </summary>
        public static readonly string ZENTEVEX_IMPERSONATION_USERNAME_KEY = "SharePointImpersonationUsername";
        public static readonly string ZENTEVEX_IMPERSONATION_DOMAIN_KEY = "SharePointImpersonationDomain";
        /// <summary>
        /// Both password keys contain "Password", so ConfigurationTableCacheImpl.GetValue masks
        /// their values in its debug log.
        /// </summary>
        public static readonly string ZENTEVEX_IMPERSONATION_PASSWORD_KEY = "SharePointImpersonationPassword";

        public static readonly string DATABASE_IMPERSONATION_USERNAME_KEY = "DatabaseImpersonationUsername";
        public static readonly string DATABASE_IMPERSONATION_DOMAIN_KEY = "DatabaseImpersonationDomain";
        public static readonly string DATABASE_IMPERSONATION_PASSWORD_KEY = "DatabaseImpersonationPassword";

        /// <summary>
        /// Must stay exactly "SqlConnection": ConfigurationTableCacheImpl.GetValue matches that
        /// string to log the value through HidePasswordSQLConnection.
        /// </summary>
        public static readonly string SQL_CONNECTION_KEY = "SqlConnection";
        public static readonly string ADMIN_EMAIL_RETURN_ADDRESS_KEY = "AdminEmailReturnAddress";
        public static readonly string REVERTED_VERSION_KEY = "RevertedVersion";
        public static readonly string APPROVED_VERSION_KEY = "ApprovedVersion";
        public static readonly string AUTO_DELETE_NON_ZENTEVEX_VERSIONS_KEY = "AutoDeleteNonZenteVexVersions";
        public static readonly string CATCH_ACCESS_DENIED_EXCEPTION_KEY = "CatchAccessDeniedException";
        public static readonly string PROCESS_NAME_COLUMN_KEY = "ProcessNameColumn";
        /// <summary>
        /// The ITEM_PROPERTY_ names mix type names with one key, ProcessId; the _TYPE suffix is
        /// part of the constant name, not of the value.
        /// </summary>
        public static readonly string ITEM_PROPERTY_ITEM_DATA_TYPE = "ItemData";
        public static readonly string ITEM_PROPERTY_CACHE_TYPE = "Cache";
        public static readonly string ITEM_PROPERTY_PAGE_CACHE_TYPE = "PageCache";
        public static readonly string ITEM_PROPERTY_PROCESS_INHERITANCE_WIREUP_TYPE = "ProcessInheritanceWireup";
        public static readonly string ITEM_PROPERTY_MASTER_SYNC_TYPE = "MasterSync";
        public static readonly string ITEM_PROPERTY_PROCESS_ID_KEY = "ProcessId";
        public static readonly string HEADLESS_FORM_XML = "HeadlessFormXml";
        /// <summary>
        /// The value ends with an underscore, as do the TASK_LIST and TARGET_FRAME roots below, so
        /// whatever is appended follows it directly.
        /// </summary>
        public static readonly string HIDDEN_FIELD_PREFIX = "SVHiddenField_";
        public static readonly string HIDDEN_FIELD_TYPE = "HiddenField";

        public static readonly string AD_HOC_ROUTER_ENABLED_KEY = "AdHocRouterEnabled";
        public static readonly string PROCESS_DEFINITION_FILTER_TYPE_KEY = "ProcessDefinitionFilterType";

        public static readonly string PROCESS_STATUS_COLUMN_KEY = "ProcessStatusColumn";
        public static readonly string ITEM_KEY_NODE_CACHE_TYPE = "NodeCache";
        public static readonly string ITEM_KEY_NODE_CACHE_BOUNDARY_TICKS_TYPE = "NodeCacheBoundaryTicks";
        public static readonly string ITEM_KEY_IMAGE_DIRECTORY_TYPE = "ImageDirectory";

        public static readonly string TASK_LIST_DIV_ROOT = "TaskListDiv_";
        public static readonly string TASK_LIST_TABLE_ROOT = "TaskListTable_";
        public static readonly string TARGET_FRAME_ROOT = "TargetFrame_";
        /// <summary>
        /// The whole bracketed text, brackets included, is one token.
        /// </summary>
        public static readonly string LOOKUP_SEARCHKEY = "[theReplacedSearchValue]";

        /// <summary>
        /// The only int member; all the other members are strings.
        /// </summary>
        public static readonly int SALT_SIZE = 256;
        public static readonly string PARTICIPANT_FORM_FILTER_KEY = "ParticipantFormFilter";
        /// <summary>
        /// Members from here mostly have PascalCase names that often equal their values, though
        /// TenantScope holds "Tenant".
        /// </summary>
        public static readonly string AllowOlderVersionDrafts = "AllowOlderVersionDrafts";

        public static readonly string JavascriptInclude = "JavascriptInclude";
        public static readonly string TenantScope = "Tenant";
        /// <summary>
        /// A composite format string whose {0} sits inside single quotes in a JavaScript call, to
        /// be filled by string.Format or similar.
        /// </summary>
        public static readonly string EXTJS_TEMPLATE = "loadExternalScript('{0}');";

        public static readonly string FormDefaultButtons = "FormDefaultButtons";
        public static readonly string ProcessStartButtons = "ProcessStartButtons";
        public static readonly string ButtonLabelRoute = "ButtonLabelRoute";
        public static readonly string ButtonLabelCancel = "ButtonLabelCancel";
        public static readonly string ButtonLabelSave = "ButtonLabelSave";
        public static readonly string ButtonLabelApprove = "ButtonLabelApprove";
        public static readonly string ButtonLabelContinue = "ButtonLabelContinue";
        public static readonly string ButtonLabelReject = "ButtonLabelReject";
        public static readonly string AssignmentCompletionButtons = "AssignmentCompletionButtons";
        /// <summary>
        /// Lower-case button property names, unlike the PascalCase configuration keys above.
        /// </summary>
        public static readonly string SaveButtonProp = "save";
        public static readonly string LockButtonProp = "lock";
        public static readonly string UnlockButtonProp = "unlock";
        public static readonly string AllButtonProp = "all";
        public static readonly string CancelButtonProp = "cancel";
        public static readonly string YesButtonProp = "yes";

        /// <summary>
        /// Each feature from here has a feature name, an ...Executor name and a data name, though
        /// the order of the three varies between groups.
        /// </summary>
        public static readonly string CopyDocument = "CopyDocument";
        public static readonly string CopyDocumentExecutor = "CopyDocumentExecutor";
        public static readonly string WFCopyDocumentData = "WFCopyDocumentData";
        public static readonly string EnforceUniqueFormName = "EnforceUniqueFormName";

        public static readonly string UpdateDueDateExecutor = "UpdateDueDateExecutor";
        public static readonly string WFUpdateDueDateData = "WFUpdateDueDateData";
        public static readonly string UpdateDueDate = "UpdateDueDate";

        public static readonly string ExecutePowershellPluginExecutor = "ExecutePowershellPluginExecutor";
        public static readonly string WFExecutePowershellPlugin = "WFExecutePowershellPlugin";
        public static readonly string ExecutePowershellPlugin = "ExecutePowershellPlugin";

        public static readonly string DeferredColumnUpdateExecutor = "DeferredColumnUpdateExecutor";
        public static readonly string WFDeferredColumnUpdateData = "WFDeferredColumnUpdateData";
        public static readonly string DeferredColumnUpdate = "DeferredColumnUpdate";

        public static readonly string RenameProcess = "RenameProcess";
        public static readonly string RenameProcessExecutor = "RenameProcessExecutor";
        public static readonly string WFRenameProcessData = "WFRenameProcessData";

        public static readonly string FormMonitor = "FormMonitor";
        public static readonly string FormMonitorExecutor = "FormMonitorExecutor";
        public static readonly string FormMonitorData = "FormMonitorData";

        public static readonly string ExecuteCommandLine = "ExecuteCommandLine";
        public static readonly string CommandLineExecutor = "CommandLineExecutor";
        public static readonly string WFExecuteCommandLine = "WFExecuteCommandLine";

        public static readonly string RepeatingAttachmentSupport = "RepeatingAttachmentSupport";

        public static readonly string SetFormDataExecutor = "SetFormDataExecutor";
        public static readonly string WFExecuteSetFormData = "WFExecuteSetFormData";
        public static readonly string DeferredSetFormData = "DeferredSetFormData";

        public static readonly string FormProcessLaunch = "FormProcessLaunch";
        public static readonly string WFFormProcessLaunchData = "WFFormProcessLaunchData";
        public static readonly string FormProcessLaunchExecutor = "FormProcessLaunchExecutor";

        public static readonly string WaitForChildProcesses = "WaitForChildProcesses";
        public static readonly string WaitForChildProcessesExecutor = "WaitForChildProcessesExecutor";
        public static readonly string WFWaitForChildData = "WFWaitForChildData";

        /// <summary>
        /// These last two keys stand alone, without Executor or data companions.
        /// </summary>
        public static readonly string IncludeImplicitlyCompletedHistoryItems = "IncludeImplicitlyCompletedHistoryItems";
        public static readonly string SortProcessHistoryByCompletionDate = "SortProcessHistoryByCompletionDate";
    }
}
