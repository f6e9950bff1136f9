namespace Talberen.Core.FinxServiceProxy.Data.CommonData
{
    /// <summary>
    /// This class is used to get the global preferences.
    /// </summary>
    /// <remarks>it contains all global permseetings of teamspace configurations</remarks>
    public class SitePreferences
    {
        /// <summary>
        /// Permission to manage rejection Script Rsn.
        /// </summary>
        /// <remarks>true : enable rejection Script Rsn, false : disable rejection Script Rsn</remarks>
        public bool RequireRejectionReasonForQueryScript { get; set; }

        /// <summary>
        /// Permission to manage rejection Trans Script Rsn.
        /// </summary>
        /// <remarks>true : enable rejection Trans Script Rsn, false : disable rejection Trans Script Rsn</remarks>
        public bool RequireRejectionReasonForTransactionScript { get; set; }

        /// <summary>
        /// Permission to manage detailed task list .
        /// </summary>
        /// <remarks>true : enable detailed task list , false : disable detailed task list</remarks>
        public bool EnableDetailedTaskList { get; set; }

        /// <summary>
        /// Permission to manage workflowrequired.
        /// </summary>
        /// <remarks>true : enable workflowrequired, false : disable workflowrequired</remarks>
        public bool TransactionWorkflowrequired { get; set; }

        /// <summary>
        /// Permission to manage Script Approval.
        /// </summary>
        /// <remarks>true : enable Script Approval, false : disable Script Approval</remarks>
        public bool QueryScriptApproval { get; set; }

        /// <summary>
        /// Permission to manage Rejecttion Data File Reason.
        /// </summary>
        /// <remarks>true : enable Rejecttion Data File Reason, false : disable Rejecttion Data File Reason</remarks>
        public bool RequireRejectionReasonForDataFile { get; set; }

        /// <summary>
        /// Permission to manage desktop scheduling .
        /// </summary>
        /// <remarks>true : enable desktop scheduling , false : disable desktop scheduling</remarks>
        public bool AllowDesktopScheduling { get; set; }

        /// <summary>
        /// Permission to manage desktop scheduling Access.
        /// </summary>
        /// <remarks>true : enable desktop scheduling Access, false : disable desktop scheduling Access</remarks>
        public bool AllowDesktopScheduling_Access { get; set; }

        /// <summary>
        /// Permission to manage desktop scheduling SQL.
        /// </summary>
        /// <remarks>true : enable SQL, false : disable SQL</remarks>
        public bool AllowDesktopScheduling_SqlServer { get; set; }

        /// <summary>
        /// Permission to manage desktop scheduling Excel.
        /// </summary>
        /// <remarks>true : enable Excel, false : disable Excel</remarks>
        public bool AllowDesktopScheduling_Excel { get; set; }

        /// <summary>
        /// Permission to manage desktop scheduling Text.
        /// </summary>
        /// <remarks>true : enable desktop scheduling Text, false : disable desktop scheduling Text</remarks>
        public bool AllowDesktopScheduling_Text { get; set; }

        /// <summary>
        /// Permission to manage desktop scheduling XML.
        /// </summary>
        /// <remarks>true : enable XML, false : disable XML</remarks>
        public bool AllowDesktopScheduling_Xml { get; set; }

        /// <summary>
        /// Permission to manage Revision Files.
        /// </summary>
        /// <remarks>true : enable Revision Files, false : disable Revision Files</remarks>
        public bool AllowRevisionOfFiles { get; set; }

        /// <summary>
        /// Permission to manage Versioning Templets.
        /// </summary>
        /// <remarks>true : enable Versioning Templets, false : disable Versioning Templets</remarks>
        public bool AllowVersioningOfTemplates { get; set; }

        /// <summary>
        /// Permission to manage archive Data File.
        /// </summary>
        /// <remarks>true : enable archive Data File, false : disable archive Data File</remarks>
        public bool ArchiveDataFile { get; set; }

        /// <summary>
        /// Permission to manage auto post.
        /// </summary>
        /// <remarks>true : enable auto post, false : disable auto post</remarks>
        public bool AutoPost { get; set; }

        /// <summary>
        /// Permission to manage centralized DataDictionary.
        /// </summary>
        /// <remarks>true : enable centralized DataDictionary, false : disable centralized DataDictionary</remarks>
        public bool CentralizedDataDictionaryAdmin { get; set; }

        /// <summary>
        /// Permission to manage collaboration mode.
        /// </summary>
        /// <remarks>true : enable collaboration mode, false : disable collaboration mode</remarks>
        public bool CollaborationMode { get; set; }

        /// <summary>
        /// Permission to manage domain group.
        /// </summary>
        /// <remarks>true : enable domain group, false : disable domain group</remarks>
        public bool DomainGroup { get; set; }

        /// <summary>
        /// Permission to manage adaptiveQuery Throttling.
        /// </summary>
        /// <remarks>true : enable adaptiveQuery Throttling, false : disable adaptiveQuery Throttling</remarks>
        public bool EnableAdaptiveQueryThrottling { get; set; }

        /// <summary>
        /// Permission to manage string padding.
        /// </summary>
        /// <remarks>true : enable string padding, false : disable string padding</remarks>
        public bool ManageStringPadding { get; set; }

        /// <summary>
        /// Permission to manage run on errors.
        /// </summary>
        /// <remarks>true : enable run on errors, false : disable run on errors</remarks>
        public bool RunOnErrors { get; set; }

        /// <summary>
        /// Permission to manage RunReasonRequired .
        /// </summary>
        /// <remarks>true : enable RunReasonRequired , false : disable RunReasonRequired</remarks>
        public bool RunReasonRequired { get; set; }

        /// <summary>
        /// Permission to manage shuttle file approval.
        /// </summary>
        /// <remarks>true : enable shuttle file approval, false : disable shuttle file approval</remarks>
        public bool ShuttleFileApproval { get; set; }

        /// <summary>
        /// Permission to manage dataReviewProcess.
        /// </summary>
        /// <remarks>true : enable dataReviewProcess, false : disable dataReviewProcess</remarks>
        public bool TrackNoDataReviewProcess { get; set; }

        /// <summary>
        /// Permission to manage self approval for query.
        /// </summary>
        /// <remarks>true : enable self approval for query, false : disable self approval for query</remarks>
        public bool AllowSelfApprovalForQuery { get; set; }

        /// <summary>
        /// Permission to manage scheduled file.
        /// </summary>
        /// <remarks>true : enable scheduled file, false : disable scheduled file</remarks>
        public bool AllowToScheduleWithChangedSettings { get; set; }

        /// <summary>
        /// Permission to manage self approval for transaction.
        /// </summary>
        /// <remarks>true : enable self approval for transaction, false : disable self approval for transaction</remarks>
        public bool AllowSelfApprovalForTransaction { get; set; }

        /// <summary>
        /// Permission to manage Review Process.
        /// </summary>
        public int ReviewProcessID { get; set; }

        /// <summary>
        /// Permission to manage restrict GUI file.
        /// </summary>
        /// <remarks>true : enable restrict GUI file, false : disable restrict GUI file</remarks>
        public bool RestrictGuiFileOnServer { get; set; }

        /// <summary>
        /// Permission to manage configuration of moving file to completed library.
        /// </summary>
        public string MoveFiletoCompletedLib { get; set; }

        /// <summary>
        /// Permission to manage can move file to completed library.
        /// </summary>
        /// <remarks>true : enable move file to completed library, false : disable move file to completed library</remarks>
        public bool CanMovetoCompletedLib { get; set; }

        /// <summary>
        /// Permission to manage autorun through ReviewerCreator.
        /// </summary>
        /// <remarks>true : enable autorun through ReviewerCreato, false : disable autorun through ReviewerCreator</remarks>
        public bool AutoRunThroughReviewerCreator { get; set; }

        /// <summary>
        /// Permission to manage autorun through System Account.
        /// </summary>
        /// <remarks>true : enable autorun through System Account, false : disable autorun through System Account</remarks>
        public bool AutoRunThroughSystemAccount { get; set; }

        /// <summary>
        /// Permission to manage enable Auto Run Success Email.
        /// </summary>
        /// <remarks>true : enable Auto Run Success Email, false : disable Auto Run Success Email</remarks>
        public bool EnableAutoRunSuccessEmail { get; set; }

        /// <summary>
        /// Permission to manage enable Auto Run Error Email
        /// </summary>
        /// <remarks>true : enable Auto Run Error Email, false : disable Auto Run Error Email</remarks>
        public bool EnableAutoRunErrorEmail { get; set; }

        /// <summary>
        /// Permission to manage Auto run
        /// </summary>
        /// <remarks>true : enable Auto run , false : disable Auto run</remarks>
        public bool Autorun { get; set; }

        /// <summary>
        /// Permission to manage Manual run
        /// </summary>
        /// <remarks>true : enable Manual run , false : disable Manual run</remarks>
        public bool ManualRun { get; set; }

        /// <summary>
        /// Permission to manage Run developer defined
        /// </summary>
        /// <remarks>true : enable Run developer defined , false : disable Run developer defined</remarks>
        public bool RunDeveloperDefined { get; set; }

        /// <summary>
        /// Permission to manage Query output to sqlServer
        /// </summary>
        /// <remarks>true : enable Query output to sqlServer, false : disable Query output to sqlServer</remarks>
        public bool QueryOutputToSqlServer { get; set; }
    }

}
