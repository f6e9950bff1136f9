/*
 * Groups the string keys, column names, library titles and URLs, SharePoint content type IDs and
 * workflow template IDs that the application pages share, each as a const field in a struct with
 * no other members. Several sets run in parallel. DocumentLibararyType holds library titles and
 * DocumentLibraryUrl the URL names, DocumentLibararyContentType holds content type names and
 * ContentTypeIDs their IDs, and members with the same name pair up across them. Every value is a
 * const, so it is compiled into each assembly that reads it, and a changed value reaches another
 * assembly only when that assembly is rebuilt.
 */
using System;
using System.Collections.Generic;

namespace Talberen.ralneDor.ApplicationPages.Common
{
    #region Database Schema Keys

    /// <summary>
    /// Key names for stored configuration values. Besides site, locale, schedule and master page
    /// keys, BackupLocation, RestoreFile, Overwrite, BackUpSiteURL, Action and Operations name
    /// backup and restore settings.
    /// </summary>
    public struct ConfigurationKeys
    {
        public const string SiteURL = "SiteURL";
        public const string BackupLocation = "BackupLocation";
        public const string SiteID = "SiteID";
        public const string RestoreFile = "RestoreFile";
        public const string Action = "Action";
        public const string Operations = "Operations";
        public const string TriggerType = "TriggerType";
        public const string Overwrite = "Overwrite";
        public const string BackUpSiteURL = "BackUpSiteURL";
        public const string LocaleID = "LocaleID";
        public const string UserName = "UserName";
        public const string Schedule = "Schedule";
        public const string SQLXmlString = "SQLXmlString";
        public const string UtcOffset = "UtcOffset";
        /// <summary>
        /// Has the same text as AppSettings.CentralSPVersion, so both structs name one key string.
        /// </summary>
        public const string CentralSPVersion = "CentralSPVersion";
        public const string CentralDefaultAppMaster = "CentralDefaultAppMaster";
        public const string CentralDefaultMaster = "CentralDefaultMaster";
        public const string CentralDefaultTaskMaster = "CentralDefaultTaskMaster";
        public const string WorkFlowID = "WorkFlowID";
        public const string ZenteVexNotifyUrl = "ZenteVexNotifyUrl";
        public const string SP2013UIVersion = "SP2013UIVersion";
    }

    /// <summary>
    /// Column names for developer rows; SHUTTLEUSERNAME has the same text as
    /// ColPolicyOfUser.SHUTTLEUSERNAME.
    /// </summary>
    public struct DevScenerioColumns
    {
        public const string SHUTTLEUSERNAME = "SHUTTLEUSERNAME";
        public const string DevProficiencyLevel = "DevProficiencyLevel";
        public const string IsDDA = "IsDDA";
        public const string AddedInList = "AddedInList";
        public const string IsSystemPostDesigner = "IsSystemPostDesigner";
    }

    public struct EmailTemplatesColumns
    {
        public const string Key = "Key";
        public const string Value = "Value";
        public const string LocaleID = "LocaleID";
        public const string Subject = "Subject";
        public const string ProductId = "ProductId";
        public const string Description = "Description";
    }

    /// <summary>
    /// Column names for LDAP connection rows. SERVERNAME and USERNAME are upper case while the rest
    /// are mixed case, so use these exact spellings wherever lookups are case-sensitive.
    /// </summary>
    public struct LDAPConnectionsColumns
    {
        public const string Password = "Password";
        public const string SERVERNAME = "SERVERNAME";
        public const string USERNAME = "USERNAME";
        public const string DomainName = "DomainName";
        public const string TargetOU = "TargetOU";
        public const string CreatedBy = "CreatedBy";
    }

    /// <summary>
    /// Column names for proficiency level settings, ending in four audit columns: CreatedBy,
    /// CreatedOn, ModifiedBy and ModifiedOn. ClientFeaturesColumns repeats those four with the same
    /// text.
    /// </summary>
    public struct DevProfLevelColumns
    {
        public const string DevProfLevelMstrID = "DevProfLevelMstrID";
        public const string AllowJoinsCreationDeletion = "AllowJoinsCreationDeletion";
        public const string AllowClusterPoolJoins = "AllowClusterPoolJoins";
        public const string MaxTablesInQB = "MaxTablesInQB";
        public const string EnableQueryCreationOnInfoset = "EnableQueryCreationOnInfoset";
        public const string EnableLeftOuterJoin = "EnableLeftOuterJoin";
        public const string AllowManualJoinMismatchField = "AllowManualJoinMismatchField";
        public const string CreatedBy = "CreatedBy";
        public const string CreatedOn = "CreatedOn";
        public const string ModifiedBy = "ModifiedBy";
        public const string ModifiedOn = "ModifiedOn";
    }

    public struct AuthorizationFieldsColumns
    {
        public const string TableName = "TableName";
        public const string ObjectName = "ObjectName";
        public const string FieldName = "FieldName";
        public const string FieldText = "FieldText";
        public const string AuthoText = "AuthoText";
    }

    public struct ClientFeaturesColumns
    {
        public const string ClientFeatureId = "ClientFeatureId";
        public const string ControlledByServer = "ControlledByServer";
        public const string DefaultValue = "DefaultValue";
        public const string CreatedBy = "CreatedBy";
        public const string CreatedOn = "CreatedOn";
        public const string ModifiedBy = "ModifiedBy";
        public const string ModifiedOn = "ModifiedOn";
    }

    /// <summary>
    /// Column names of a user's policy rows. The values are not all upper case: Name maps to
    /// "NAME", while SAPServer, ProductTypeID and ALLOWEDSystemUsageLEVELS keep mixed case.
    /// </summary>
    public struct ColPolicyOfUser
    {
        public const string POLICYID = "POLICYID";
        public const string ALLOWTRANSACTION = "ALLOWTRANSACTION";
        public const string DISALLOWTRANSACTION = "DISALLOWTRANSACTION";
        public const string TRANSACTIONPERJOB = "TRANSACTIONPERJOB";
        public const string Name = "NAME";
        public const string DESCRIPTION = "DESCRIPTION";
        public const string SAPSERVERCONFIGID = "SAPSERVERCONFIGID";
        public const string SERVERTYPE = "SERVERTYPE";
        public const string ACCESSTYPE = "ACCESSTYPE";
        public const string MONTH = "MONTH";
        public const string DAY = "DAY";
        public const string TIMEFROM = "TIMEFROM";
        public const string TIMETO = "TIMETO";
        public const string SAPServer = "SAPServer";
        public const string TIMEZONEID = "TIMEZONEID";
        public const string ALLOWEDSystemUsageLEVELS = "ALLOWEDSystemUsageLEVELS";
        public const string RECORDSPERRUN = "RECORDSPERRUN";
        public const string ALLOWTABLE = "ALLOWTABLE";
        public const string DISALLOWTABLE = "DISALLOWTABLE";
        public const string SHUTTLEUSERNAME = "SHUTTLEUSERNAME";
        public const string ProductTypeID = "ProductTypeID";
    }

    #endregion

    /// <summary>
    /// Several member names are shorter than their values, so look up by the value, not by the
    /// member name. For example, ActivationId is "LicenseActivationId" and TotalLicenses is
    /// "TotalNumberOfLicenses".
    /// </summary>
    public struct LicensePageElements
    {
        public const string ActivationId = "LicenseActivationId";
        public const string UId = "UId";
        public const string UserName = "UserName";
        public const string UserCompleteName = "UserCompleteName";
        public const string PId = "PId";
        public const string ProductName = "ProductName";
        public const string TotalLicenses = "TotalNumberOfLicenses";
        public const string AvailableLicenses = "AvailableNumberOfLicenses";
        public const string EXPIRYDATE = "EXPIRYDATE";
        public const string ActivationCode = "ActivationCode";
        public const string LicenseTypeID = "LicenseTypeID";
    }

    /// <summary>
    /// SharePoint content type IDs show inheritance by prefix. DataFileDoc and DataFileDoc_stp each
    /// begin with the full DataTemplateDoc ID, followed by "00" and 32 more hex digits, so both
    /// derive from DataTemplateDoc. ShuttleFileDoc and MetaInfoShuttleFileDoc share one parent
    /// prefix, and so do QueryFileDoc and MetaInfoQueryFileDoc. Changing a parent ID without its
    /// children breaks that chain.
    /// </summary>
    public struct ContentTypeIDs
    {
        /// <summary>
        /// DATA FILE Content Type.
        /// </summary>
        public const string DataFileDoc = "0x0101005925722AF397436E80A261E55958AAEE00A9F5F78C250B414F817495974817ABB900B48FD5D8BC2E4C7DB4AE499439C88464";

        /// <summary>
        /// Completed Data File Content Type.
        /// </summary>
        public const string DataFileDoc_stp = "0x0101005925722AF397436E80A261E55958AAEE00A9F5F78C250B414F817495974817ABB900E72F4CC54C3249D2A540A22E5C42E9CB";

        /// <summary>
        /// DATA TEMPLATE Content Type.
        /// </summary>
        public const string DataTemplateDoc = "0x0101005925722AF397436E80A261E55958AAEE00A9F5F78C250B414F817495974817ABB9";

        /// <summary>
        /// TRANSACTION Script Content Type.
        /// </summary>
        public const string ShuttleFileDoc = "0x0101005925722AF397436E80A261E55958AAEE00D78164F893844A9190547B233052798B00D6194D704D5C40E1B1AA196FBCA5BADC";

        /// <summary>
        /// QUERY Script Content Type.
        /// </summary>
        public const string MetaInfoQueryFileDoc = "0x0101005925722AF397436E80A261E55958AAEE00B34D860C8D664A2E85F426D8A70FC17500B3BFE4D978FC49EA87BBC7FA1011AFCC";

        /// <summary>
        /// TRANSACTION Script Content Type.
        /// </summary>
        public const string MetaInfoShuttleFileDoc = "0x0101005925722AF397436E80A261E55958AAEE00D78164F893844A9190547B233052798B005562FA9E9A6E476187A2EF2877915EDA";

        /// <summary>
        /// Multiple QUERY Script Content Type.
        /// </summary>
        public const string MultipleQueryDoc = "0x010100CAA088D93E0543E8BC7D6DAB04F7AE43";

        /// <summary>
        /// Multiple TRANSACTION Script Content Type.
        /// </summary>
        public const string MultiplralneDorDoc = "0x010100E1C129CE368B4C6088EFB00D993BDE80";

        /// <summary>
        /// Data Dictionary Content Type.
        /// </summary>
        public const string DataDictionaryDoc = "0x0101005925722AF397436E80A261E55958AAEE00E089F020A08F4B64AE5486B06E74CB9E";

        /// <summary>
        /// Query Input File Content Type.
        /// </summary>
        public const string QueryInputDoc = "0x0101008D8059B133CE4F35BCC0463DF3BF2BB5";

        /// <summary>
        /// QUERY Templates Content Type.
        /// </summary>
        public const string QueryTemplateDoc = "0x0101005925722AF397436E80A261E55958AAEE00169C53FACDEE48D5B7349F44564DDB7C";

        /// <summary>
        /// QUERY Scripts Content Type.
        /// </summary>
        public const string QueryFileDoc = "0x0101005925722AF397436E80A261E55958AAEE00B34D860C8D664A2E85F426D8A70FC17500FB879C1E097943CC84E0ECE0C488281D";

        /// <summary>
        /// QUERY Data File Content Type.
        /// </summary>
        public const string QueryDataFileDoc = "0x0101005925722AF397436E80A261E55958AAEE0043A01B8F9A034107AB95C391FB168C6E";

        /// <summary>
        /// Completed Data File Content Type.
        /// </summary>
        public const string CompletedDataFileDoc = "0x0101005925722AF397436E80A261E55958AAEE0064781A226C304BA6A959B4934AF38533";
    }

    /// <summary>
    /// Workflow template IDs written as GUID text in mixed case. Guid parsing ignores case, but an
    /// ordinal string comparison does not.
    /// </summary>
    public struct BaseWorkflowTemplateGUIDs
    {
        /// <summary>
        /// Data File Reviw Workflow.
        /// </summary>
        public const string DataReviewWorkflow = "2c07c8b7-c9dc-4c57-ac30-8502b7b21443";

        /// <summary>
        /// QUERY Scripts Review Workflow.
        /// </summary>
        public const string QueryReviewWorkflow = "BE24C93A-F9DB-465a-9260-577DB436BD89";

        /// <summary>
        /// TRANSACTION Scripts Review Workflow.
        /// </summary>
        public const string ShuttleReviewWorkflow = "aee3157b-f9bd-41e7-a936-1c34a7d0d303";

        /// <summary>
        /// Unlike the three GUIDs above, this value has the 0x-prefixed content type ID form, so it
        /// cannot be parsed as a Guid.
        /// </summary>
        public const string RunTaskWorklow = "0x01080100BA8100FB5D84425dAC276B01BA1442B2";
    }

    /// <summary>
    /// For each of the TRANSACTION, data file and QUERY review flows, the *Template member names
    /// the workflow template and the matching *Association member the association's display name.
    /// WorkflowHistory names a workflow history library.
    /// </summary>
    public struct DocumentLibararyWorkflow
    {
        /// <summary>
        /// Document Library Workflow History.
        /// </summary>
        public const string WorkflowHistory = "CENTRAL Workflow History";

        public const string ShuttleReviewWorkflowTemplate = "CENTRAL ShuttleReviewWorkflow";

        /// <summary>
        /// Workflow Review for TRANSACTION Scripts Document Library.
        /// </summary>
        public const string ShuttleReviewWorkflowAssociation = "TRANSACTION Script Review Workflow";

        public const string DataReviewWorkflowTemplate = "CENTRAL DataReviewWorkflow";

        /// <summary>
        /// Workflow Review for DATA FILE Document Library.
        /// </summary>
        public const string DataReviewWorkflowAssociation = "Data File Review Workflow";

        public const string QueryReviewWorkflowTemplate = "CENTRAL QueryReviewWorkflow";

        /// <summary>
        /// QUERY Scripts Review Workflow.
        /// </summary>
        public const string QueryReviewWorkflowAssociation = "QUERY Script Review Workflow";
    }

    /// <summary>
    /// Display titles of the document libraries, which contain spaces and mixed case. A member that
    /// shares its name with one in DocumentLibraryUrl gives the title for that URL name. For
    /// example, QueryFiles is titled "QUERY scripts" here and is "QueryFiles" there.
    /// </summary>
    public struct DocumentLibararyType
    {
        public const string Tasks = "Tasks";
        /// <summary>
        /// Title of the TRANSACTION Scripts document library; its URL is <see cref="DocumentLibraryUrl.ShuttleFiles"/>.
        /// </summary>
        public const string ShuttleFiles = "TRANSACTION Scripts";
        public const string DataFiles = "Data Files";
        public const string DataTemplates = "Data Templates";
        public const string SupportingFiles = "Supporting Files";
        /// <summary>
        /// Title of the Completed Data Files document library; its URL is <see cref="DocumentLibraryUrl.ArchiveFiles"/>.
        /// </summary>
        public const string ArchiveFiles = "Completed Data Files";
        public const string MultiplralneDorFiles = "Multiple TRANSACTION Scripts";
        public const string MultipleQueryFiles = "Multiple QUERY Scripts";
        public const string QueryFiles = "QUERY scripts";
        public const string QueryTemplates = "QUERY Templates";
        public const string QueryInputFiles = "Query Input Files";
        public const string DataDictionaries = "Data Dictionaries";
        public const string ZipFiles = "CENTRAL Zip Files";
        public const string QueryDataFiles = "QUERY Data Files";
        public const string BackupRestoreLogFiles = "Backup Restore Log Files";
        /// <summary>
        /// Holds a content type name, not a library title, and has no counterpart in
        /// DocumentLibraryUrl.
        /// </summary>
        public const string TalberenFolderContentType = "TalberenFolder";
        public const string Trash = "Trash";
        /// <summary>
        /// Its counterpart in DocumentLibraryUrl is spelled WorkflowsSolutionPackage.
        /// </summary>
        public const string WorrkflowsSolutionPackage = "Solution Packages";
    }

    /// <summary>
    /// URL names are not derived from the titles. "TRANSACTION Scripts" maps to ShuttleFiles and
    /// "Completed Data Files" to RunCompletedDataFiles, so keep both structs in step by hand.
    /// DataTemplates is the only URL name with a space, which becomes %20 once URL-encoded.
    /// </summary>
    public struct DocumentLibraryUrl
    {
        public const string Tasks = "Tasks";
        public const string ShuttleFiles = "ShuttleFiles";
        public const string DataFiles = "DataFiles";
        public const string DataTemplates = "Data Templates";
        public const string SupportingFiles = "SupportingFiles";
        public const string ArchiveFiles = "RunCompletedDataFiles";
        public const string MultiplralneDorFiles = "MultiplralneDorFiles";
        public const string MultipleQueryFiles = "MultipleQueryFiles";
        public const string QueryFiles = "QueryFiles";
        public const string QueryTemplates = "QueryTemplates";
        public const string QueryInputFiles = "QueryInputFiles";
        public const string DataDictionaries = "DataDictionaries";
        public const string ZipFiles = "CENTRALZipFiles";
        public const string QueryDataFiles = "QueryDataFiles";
        public const string BackupRestoreLogFiles = "BackupRestoreLogFiles";
        public const string Trash = "Trash";
        public const string WorkflowsSolutionPackage = "SolutionPackages";
    }

    /// <summary>
    /// SharePoint Document Library Content Type.
    /// </summary>
    public struct DocumentLibararyContentType
    {
        /// <summary>
        /// Each name here except Document and Task has a member of the same name in ContentTypeIDs
        /// holding its ID.
        /// </summary>
        public const string ShuttleFileDoc = "ShuttleFileDoc";

        public const string DataFileDoc = "DataFileDoc";

        public const string DataFileDoc_stp = "DataFileDoc_stp";

        public const string MetaInfoShuttleFileDoc = "MetaInfoShuttleFileDoc";

        public const string DataTemplateDoc = "DataTemplateDoc";

        public const string QueryFileDoc = "QueryFileDoc";

        public const string MetaInfoQueryFileDoc = "MetaInfoQueryFileDoc";

        public const string QueryTemplateDoc = "QueryTemplateDoc";

        public const string DataDictionaryDoc = "DataDictionaryDoc";

        public const string QueryInputDoc = "QueryInputDoc";

        public const string MultiplralneDorDoc = "MultiplralneDorDoc";

        public const string MultipleQueryDoc = "MultipleQueryDoc";

        public const string CompletedDataFileDoc = "CompletedDataFileDoc";

        public const string QueryDataFileDoc = "QueryDataFileDoc";

        /// <summary>
        /// Document and Task are SharePoint's built-in content type names and have no entry in
        /// ContentTypeIDs.
        /// </summary>
        public const string Document = "Document";

        public const string Task = "Task";
    }

    /// <summary>
    /// ClientFeatureCategory and ClientFeatureKey hold the same four strings, so a category text
    /// and a key text cannot be told apart by value.
    /// </summary>
    public struct ClientFeatureCategory
    {
        public const string SAPDefaults = "SAP Defaults";
        public const string AdvanceRunOptions = "Advance Run Options";
        public const string AutoUpdate = "AutoUpdate";
        public const string ProductionServer = "Production Server";
    }

    public struct ClientFeatureKey
    {
        public const string SAPDefaults = "SAP Defaults";
        public const string AdvanceRunOptions = "Advance Run Options";
        public const string AutoUpdate = "AutoUpdate";
        public const string ProductionServer = "Production Server";
    }

    /// <summary>
    /// AppSettings
    /// </summary>
    public struct AppSettings
    {
        public const string CentralAllowFileDelete = "CentralAllowFileDelete";

        public const string SendEmailOnPostComplete = "SendEmailOnPostComplete";

        public const string CentralSPVersion = "CentralSPVersion";

        /// <summary>
        /// ZenteVex JS Path
        /// </summary>
        public const string ZentevexJSPath = "ZentevexJSPath";

        public const string CENTRALHelpURL = "CENTRALHelpURL";
    }

    /// <summary>
    /// Column names for list information rows, all in upper case.
    /// </summary>
    public struct ListInfoColumn
    {
        public const string DOCLIBINFO = "DOCLIBINFO";

        public const string TITLE = "TITLE";

        public const string CONTENTTYPES = "CONTENTTYPES";

        public const string GUID = "GUID";

        public const string URL = "URL";
    }

    /// <summary>
    /// SharePoint's built-in CSS class names for error text and success text.
    /// </summary>
    public struct CssClassType
    {
        public const string MsError = "ms-error";
        public const string MsSuccess = "ms-successcolor";
    }

    /// <summary>
    /// Column names in login results. Each SiteExists column has a v15 twin for SharePoint 2013
    /// (version 15) sites. Authenticated and RalneDorLicenseOnly are the only values that begin
    /// with a lower-case letter.
    /// </summary>
    public struct LoginColumns
    {
        public const string SiteExists = "SiteExists";
        public const string SiteExistsv15 = "SiteExistsv15";
        public const string SiteExistsError = "SiteExistsError";
        public const string SiteExistsErrorv15 = "SiteExistsErrorv15";
        public const string SPVersion = "SPVersion";
        public const string SiteID = "SiteID";
        public const string Authenticated = "authenticated";
        public const string RalneDorLicenseOnly = "ralneDorLicenseOnly";
    }

    /// <summary>
    /// Table names in login results; SiteExists is also the text of a column name in LoginColumns.
    /// </summary>
    public struct LoginTableNames
    {
        public const string SiteExists = "SiteExists";
        public const string UserDefaults = "UserDefaults";
        public const string UserDefaultsInfo = "UserDefaultsInfo";
        public const string UserRoles = "UserRoles";
        public const string ProficiencyLevelSettings = "ProficiencyLevelSettings";
    }

    public struct DataColExtProps
    {
        public const string CheckBox = "CheckBox";
        public const string ControlID = "ControlID";
        public const string DataField = "DataField";
        public const string Editable = "Editable";
        public const string Hidden = "Hidden";
        public const string ShowCheckBox = "ShowCheckBox";
    }

    public struct DataSourceType
    {
        public const string MSExcel = "MSExcel";
        public const string XMLForms = "XMLForms";
        public const string MSAccess = "MSAccess";
    }

    /// <summary>
    /// Master page file names.
    /// </summary>
    public struct DefaultMasterPages
    {
        /// <summary>
        /// Three families of the same three pages (application, default and task), whose file names
        /// differ only in the v4 suffix, the v15 suffix or no suffix.
        /// </summary>
        public const string ApplicationPagesMasterV4 = "Talberenapplicationv4.master";
        public const string TalberenMasterV4 = "TalberenDefaultv4.master";
        public const string TasksPagesMasterV4 = "TalberenTaskv4.master";
        public const string ApplicationPagesMasterV15 = "Talberenapplicationv15.master";
        public const string TalberenMasterV15 = "TalberenDefaultv15.master";
        public const string TasksPagesMasterV15 = "TalberenTaskv15.master";
        public const string ApplicationPagesMaster = "Talberenapplication.master";
        public const string TasksPagesMaster = "TalberenTask.master";
        public const string TalberenMaster = "TalberenDefault.master";
    }

    /// <summary>
    /// Level names are upper case.
    /// </summary>
    public struct LogLevel
    {
        public const string Debug = "DEBUG";
        public const string Error = "ERROR";
    }

    /// <summary>
    /// Parameters, ErrorOccured, ReturnValue and ButtonClick end with ": " so a value can be
    /// appended directly, e.g. ReturnValue + 5 gives "Return Value: 5". The other messages are
    /// whole sentences.
    /// </summary>
    public struct LogMessages
    {
        public const string PageLoadStarted = "Page load started.";
        public const string PageLoadEnded = "Page load ended.";
        public const string PageLoadError = "Error in Page Load.";
        public const string Entering = "Entering...";
        public const string Exiting = "Exiting...";
        public const string Parameters = "Parameters: ";
        public const string ErrorOccured = "Error occured: ";
        public const string ReturnValue = "Return Value: ";
        public const string ButtonClick = "Button Click: ";
    }
}

namespace Talberen.ralneDor.ApplicationPages.Common
{
    /// <summary>
    /// Kinds of reviewer rows ("Type" column): a SharePoint group, and a local computer group or a
    /// domain group inside one ("group@kind").
    /// </summary>
    public struct Constants
    {
        public const string strGroup = "Group";
        public const string strLocalComputerUser = "LocalComputerUser";
        /// <summary>
        /// The member name says LocalDomainUser, but the stored text is "DomainUser".
        /// </summary>
        public const string strLocalDomainUser = "DomainUser";
    }

    /// <summary>Developer proficiency level ids (1 basic, 2 standard, 3 advanced) and a flag's default.</summary>
    public struct CommonConstants
    {
        public const int INT_ONE = 1;
        public const int INT_TWO = 2;
        public const int INT_THREE = 3;
        public const bool BOOL_FALSE = false;
    }
}
