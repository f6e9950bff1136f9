/*
 * Declares numeric codes for file types, post types, schedule days, SAP access and usage levels,
 * proficiency levels, server versions, license types, file statuses and user roles, plus the
 * FileTypes folder names. Most enums set an explicit start and let later members count up by one.
 * Inserting a member in the middle therefore renumbers every member after it. DaysOfTheWeek and
 * EnuUserRolesOnFile instead use powers of two, so their values can be combined.
 */
using System;
using System.Linq;

namespace Talberen.ralneDor.ApplicationPages.Common
{
    public enum EnuFileType
    {
        ShuttleFile = 1,
        DataFile,
        MultiplralneDorFile,
        LinkedShuttleFile,
        LinkedQueryFile,
        QueryFile,
        eSe16Transaction,
        eSE16Embedded,
        RESOURCEFILE,
        WORKBOOK,
        CUSTOM_OBJECT,
        TXR,
        UTXR,
        LTXR,
        FileBase,
        ScriptBase,
        MultiplralneDorBase,
        MultipleScriptBase
    }

    public enum EnuPostType
    {
        Manual = 0, // post data now manually
        Immediate = 1, // post data now immediately
        scheduleFromCentral = 2, // unattended post data at scheduled time (from CENTRAL)
        scheduleFromClient = 3, // unattended post data at scheduled time (from client)
    }

    public enum DaysOfTheWeek
    {
        /// <summary>
        /// Each day is a single bit, so Monday | Wednesday = 2 | 8 = 10. All is 0 rather than 127,
        /// and None is -1, whose two's complement has every bit set. Both need separate checks
        /// before any bit test.
        /// </summary>
        None = -1,
        All = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }

    /// <summary>
    /// SAP Access Type Enum
    /// </summary>
    public enum EnuSAPAccessType
    {
        Standard = 1,
        Weekly = 2,
        Monthly = 3
    };

    /// <summary>
    /// DevProfLevel used in Developer and Proficiency Table
    /// </summary>
    public enum EnuDevProfLevel
    {
        Basic = 1,
        /// <summary>
        /// Intermediate takes 4, after Advanced at 3; CommonConstants covers only 1 to 3.
        /// </summary>
        Standard, Advanced, Intermediate
    }

    public enum EnuQuerySystemUsageLevel
    {
        // SAP System Usage Levels for Queries
        NotDefined = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        /// <summary>
        /// Execution, View and UpdateMaster take 4, 5 and 6 after High.
        /// </summary>
        Execution,
        View,
        UpdateMaster
    }

    public enum EnuSapServerType
    {
        None = 0, Production = 1, NonProduction = 2,
        /// <summary>
        /// All is 3, which equals Production | NonProduction (1 | 2).
        /// </summary>
        All = 3
    }

    /// <summary>
    /// The Description attribute carries the version text, e.g. V1031 reads "10.3.1". The
    /// underlying values run from 1 to 8 in ascending version order.
    /// </summary>
    public enum EnumServerVersion
    {
        [System.ComponentModel.Description("10.0")]
        V100 = 1,
        [System.ComponentModel.Description("10.1")]
        V101 = 2,
        [System.ComponentModel.Description("10.2")]
        V102 = 3,
        [System.ComponentModel.Description("10.3")]
        V103 = 4,
        [System.ComponentModel.Description("10.3.1")]
        V1031 = 5,
        [System.ComponentModel.Description("10.4")]
        V104 = 6,
        [System.ComponentModel.Description("10.5")]
        V105 = 7,
        [System.ComponentModel.Description("10.6")]
        V106 = 8
    }

    public enum EnuLicenseType
    {
        Regular = 1, Enterprise,
    }

    public enum EnuFileStatus
    {
        Work_in_Progress = 1,
        Review,
        Production,
        ReadyToRun,
        RunInProgress,
        ApprovalDenied,
        Completed,
        DataTemplate,
        QueryTemplate,
        NotApplicable,
        DataFileReadyForReview,
        DataFileInProgress
    }

    /// <summary>
    /// Defines the User Roles for a file
    /// </summary>
    public enum EnuUserRolesOnFile
    {
        /// <summary>
        /// Values are bits so roles can be combined, e.g. Creator | Reviewer = 6. None is 1, not 0,
        /// so it also occupies a bit.
        /// </summary>
        None = 1,
        Creator = 2,
        Reviewer = 4
    }

    /// <summary>
    /// Defines the User Roles on a SAP Server
    /// </summary>
    public enum EnuUserRolesOnServer
    {
        None,
        Developer,
        ShuttleReviewer,
        Runner,
        DataReviewer,
        LicenseAdministrator,
        ralneDorSiteAdministrator,
        QueryShuttleDeveloper,
        QueryShuttleReviewer,
        QueryShuttleRunner,
        QueryShuttleDDA,
        ReportsViewer,
        SystemWebServiceDeveloper,
        AccessDevelpoers,
        /// <summary>
        /// Equals AccessDevelpoers + 1, which is 14, the same value implicit numbering would give;
        /// inserting a member above shifts it along with the rest.
        /// </summary>
        QUERY_SHUTTLE_SERVER = AccessDevelpoers + 1
    }

    public enum EnuDataReviewProcess
    {
        /// <summary>
        /// Numbering starts at 0 with DeveloperDefined.
        /// </summary>
        DeveloperDefined,
        NoDataReview,
        RunAndReviewOneStep,
        RunAndReviewSeparately
    }


    /// <summary>
    /// The alias members share values with the originals, e.g. ClientFeatureID is 0 and
    /// ControlByServer is 4. ToString on a shared value returns one of the names, and .NET does not
    /// define which one.
    /// </summary>
    public enum ClientFeatureGridViewColumns
    {
        ClientFeatureId,
        Feature,
        Category,
        LabelControlledByServer,
        ddlControlledByServer,
        FeatureDefaultValue,
        FeatureDataType,
        ClientFeatureID = ClientFeatureId,
        ControlByServer = ddlControlledByServer,
        IsControlled = LabelControlledByServer,
        Value = FeatureDefaultValue,
        DataType = FeatureDataType
    }

    /// <summary>
    /// Differs from DocumentLibraryUrl in two places: DataTemplates has no space, and
    /// SupportingFiles is "SupportingDocs".
    /// </summary>
    public struct FileTypes
    {
        public const string ShuttleFiles = "ShuttleFiles";
        public const string DataFiles = "DataFiles";
        public const string DataTemplates = "DataTemplates";
        public const string QueryFiles = "QueryFiles";
        public const string QueryTemplates = "QueryTemplates";
        public const string SupportingFiles = "SupportingDocs";
    }
}
