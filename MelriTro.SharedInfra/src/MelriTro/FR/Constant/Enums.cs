/*
 * Declares numeric codes with fixed explicit values, so the numbers stay the same if members are
 * reordered.
 */
namespace MelriTro.FR.Constant
{
    /// <summary>
    /// AutoRunStatus, DataFileStatus and DataSource are byte-backed, so their values must stay
    /// within 0 to 255.
    /// </summary>
    public enum AutoRunStatus : byte
    {
        /// <summary>
        /// Failure is zero, so an unset AutoRunStatus reads as Failure, not Success.
        /// </summary>
        Failure = 0,
        Success = 1,
    }

    public enum BlobType
    {
        Query = 0,
        Rfq = 1,
    }

    /// <summary>
    /// An unset DataFileStatus reads as Review, its zero member.
    /// </summary>
    public enum DataFileStatus : byte
    {
        Review = 0,
        ReadyToRun = 1,
        ApprovalDenied = 2,
        Completed = 3,
        ErrorFromSAPWhilePosting = 4,
        ErrorsWhilePosting = 5,
        Error = 6,
        TalberenServerError = 7,
        /// <summary>
        /// Values jump from 7 to 101, so 8 to 100 carry no name; casting a byte such as 50 to
        /// DataFileStatus does not fail but yields an unnamed value.
        /// </summary>
        Approved = 101,
        NotSubmitted = 102,
        AutorunFailure = 103,
        CompletedWithErrors = 104,
        ReadyForReview = 105
    }

    public enum DataSource : byte
    {
        Excel = 0,
        Access = 1,
        XML = 2,
        SQL = 3,
        Sharepoint = 4,
        Text = 5,
    }

    public enum JobType
    {
        RunLaterExcel = 0,
        RunLaterReferenceData = 1,
        AutoRun = 2,
        RunLaterSQL = 3,
        SpreadSheetRfc = 4,
        SpreadSheetSoap = 5,
        SAPAutorun = 6
    }

    public enum MultipleScriptTypes
    {
        Single = 0,
        Link = 1,
        Multi = 2,
    }

    /// <summary>
    /// ProductType shares values 0 to 2 with ScriptType. ScriptType adds Form as 3.
    /// </summary>
    public enum ProductType
    {
        Transaction = 0,
        Query = 1,
        ReferenceData = 2,
        /// <summary>
        /// ProductType skips 3, so casting ScriptType.Form (3) gives no named member, and
        /// ScriptType.FileReporter (4) becomes Workflows.
        /// </summary>
        Workflows = 4,
        Nugg = 5,
        Finx = 6,
        RPA_SAP = 7,
        FileReporter = 8,
        DataManager = 9,
        AnalyticsRealTime = 10,
        FinxProcess = 11,
        FormDesigner = 12,
        FormRunner = 13,
        Process = 14,
    }

    public enum RecordingMode
    {
        WFM = 0,
        BatchMode = 1,
        Non_batch_with_record = 2,
        Non_batch_without_control = 3,
        GUI_scripting = 4,
    }

    public enum ReferenceSchemaType
    {
        Query = 0,
        Manual = 1,
        ExcelTemplate = 2,
    }

    public enum Scope
    {
        Local = 0,
        Global = 1,
    }

    public enum ScriptStatus
    {
        /// <summary>
        /// PendingApproval is zero, so an unset ScriptStatus reads as pending rather than approved.
        /// </summary>
        PendingApproval = 0,
        Approved = 1,
        ApprovalDenied = 2,
    }

    public enum ScriptInputType
    {
        /// <summary>
        /// DataFile is the only member and is 3, so the default value 0 of a ScriptInputType has no
        /// name.
        /// </summary>
        DataFile = 3,
    }

    public enum ScriptType
    {
        Transaction = 0,
        Query = 1,
        ReferenceData = 2,
        Form = 3,
        FileReporter = 4,
        /// <summary>
        /// Like DataFileStatus, values jump from 4 to 101, leaving 5 to 100 unnamed.
        /// </summary>
        NormalScript = 101,
        Solution = 102,
        Template = 103,
        Legacy = 104,
        Library = 105,
    }

    public enum SolutionStatus
    {
        Draft = 0,
        Production = 1,
    }

    /// <summary>
    /// Production is 0 here but 1 in SolutionStatus, so never convert between the two by number.
    /// </summary>
    public enum Status
    {
        Production = 0,
        NonProduction = 1,
    }

    public enum SystemUsageLevel
    {
        /// <summary>
        /// High is zero, so an unset SystemUsageLevel reads as High, and smaller numbers mean
        /// higher usage.
        /// </summary>
        High = 0,
        Mid = 1,
        Low = 2,
    }
}
