namespace Talberen.Core.ClientData
{
    using Talberen.Core.ClientData.DataSource;

    #region Enums

    #region public enums

    /// <summary>
    /// Enum ClientNotifyEventType
    /// </summary>
    public enum ClientNotifyEventType
    {
        /// <summary>
        /// Kinds of notification sent to the client: a status update or the run of a linked script.
        /// </summary>
        StatusUpdate,

        LinkedScriptRun
    }

    /// <summary>
    /// Enum DateConstants
    /// </summary>
    public enum DateConstants
    {
        /// <summary>
        /// Start of year
        /// </summary>
        StartOfYear,

        /// <summary>
        /// Start of month
        /// </summary>
        StartOfMonth,

        /// <summary>
        /// Start of week
        /// </summary>
        StartOfWeek,

        /// <summary>
        /// Today
        /// </summary>
        Today,

        /// <summary>
        /// End of year
        /// </summary>
        EndOfYear,

        /// <summary>
        /// End of month
        /// </summary>
        EndOfMonth,

        /// <summary>
        /// End of week
        /// </summary>
        EndOfWeek
    }

    /// <summary>
    /// Values start at 1, so a default-initialised variable (0) matches no member.
    /// </summary>
    public enum LicenseStatusType
    {
        Information = 1,

        LogClientOut = 2,

        ConnectionStatusChanged = 3,

        Refresh = 4,

        OfflineToOnline = 5,

        Error = 6,
    }

    /// <summary>
    /// Operators Struct.
    /// </summary>
    public struct Operators
    {
        ///<summary>
        /// Defines the NotEqualTo
        /// </summary>
        public const string NotEqualTo = "<>";
        ///<summary>
        /// Defines the GreaterThanEqualTo
        /// </summary>
        public const string GreaterThanEqualTo = ">=";
        ///<summary>
        /// Defines the LessThanEqualTo
        /// </summary>
        public const string LessThanEqualTo = "<=";
        ///<summary>
        /// Defines the GreaterThan
        /// </summary>
        public const string GreaterThan = ">";
        ///<summary>
        /// Defines the LessThan
        /// </summary>
        public const string LessThan = "<";
        ///<summary>
        /// Defines the EqualTo
        /// </summary>
        public const string EqualTo = "=";
        ///<summary>
        /// Defines the StartsWith
        /// </summary>
        public const string StartsWith = "{STARTS_WITH}";
        ///<summary>
        /// Defines the EndsWith
        /// </summary>
        public const string EndsWith = "{ENDS_WITH}";

        /// <summary>
        ///To Check contains space
        /// </summary>
        public const string ContainsSpace = "{CONTAINS_SPACE}";
        /// <summary>
        /// Defines the Blank
        /// </summary>
        public const string Blank = "{BLANK}";
        ///<summary>
        /// Defines the NotBlank
        /// </summary>
        public const string NotBlank = "{NOT_BLANK}";
        ///<summary>
        /// Defines the Between
        /// </summary>
        public const string Between = "{BETWEEN}";
        ///<summary>
        /// Defines the FromTo
        /// </summary>
        public const string FromTo = "{FROM_TO}";

        ///<summary>
        /// Defines the Contains
        /// </summary>
        public const string Contains = "{CONTAINS}";


    }

    /// <summary>
    /// Class PerformanceCategory
    /// </summary>
    public static class PerformanceCategory
    {
        /// <summary>
        /// The client sap logon
        /// </summary>
        public const string ClientSAPLogon = "ClientSAPLogon";

        /// <summary>
        /// The client pre run validation
        /// </summary>
        public const string ClientPreRunValidation = "ClientPreRunValidation";

        /// <summary>
        /// The source data read
        /// </summary>
        public const string SourceDataRead = "SourceDataRead";

        /// <summary>
        /// The source data processing
        /// </summary>
        public const string SourceDataProcessing = "SourceDataProcessing";

        /// <summary>
        /// The destination data processing
        /// </summary>
        public const string DestinationDataProcessing = "DestinationDataProcessing";

        /// <summary>
        /// The destination adapter data setup
        /// </summary>
        public const string DestinationAdapterDataSetup = "DestinationAdapterDataSetup";

        /// <summary>
        /// The sap transaction data processing
        /// </summary>
        public const string SapTransactionDataProcessing = "SapTransactionDataProcessing";

        /// <summary>
        /// The sap transaction bdc data formation
        /// </summary>
        public const string SapTransactionBDCDataFormation = "SapTransactionBDCDataFormation";

        /// <summary>
        /// The sap transaction rfc calls
        /// </summary>
        public const string SapTransactionRFCCalls = "SapTransactionRFCCalls";

        /// <summary>
        /// The sap transaction retrieve download data
        /// </summary>
        public const string SapTransactionRetrieveDownloadData = "SapTransactionRetrieveDownloadData";

        /// <summary>
        /// The destination write
        /// </summary>
        public const string DestinationWrite = "DestinationWrite";

        /// <summary>
        /// The source log write
        /// </summary>
        public const string SourceLogWrite = "SourceLogWrite";

        /// <summary>
        /// The source header log write
        /// </summary>
        public const string SourceHeaderLogWrite = "SourceHeaderLogWrite";

        /// <summary>
        /// The client run log
        /// </summary>
        public const string ClientRunLog = "ClientRunLog";

        /// <summary>
        /// The after run completion
        /// </summary>
        public const string AfterRunCompletion = "AfterRunCompletetion";

        /// <summary>
        /// The sharepoint list run
        /// </summary>
        public const string SharePointListRun = "SharePointListRun";
    }

    /// <summary>
    /// Class ProductNumbers
    /// </summary>
    public struct ProductNumbers
    {
        /// <summary>
        /// The Direct
        /// </summary>
        public const short Direct = 1006;

        /// <summary>
        /// The RALNEDOR
        /// </summary>
        public const short RALNEDOR = 5001;

        /// <summary>
        /// The QuerySHUTTLE
        /// </summary>
        public const short QuerySHUTTLE = 1003;

        /// <summary>
        /// The RunSHUTTLE
        /// </summary>
        public const short RunSHUTTLE = 1002;

        /// <summary>
        /// TransactionSHUTTLE
        /// </summary>
        public const short TransactionSHUTTLE = 1001;

        /// <summary>
        /// The Workflow
        /// </summary>
        public const short Workflow = 2001;

        /// <summary>
        /// XSHUTTLE
        /// </summary>
        public const short XSHUTTLE = 1004;
    }
    #endregion
    /// <summary>
    /// Enum ProductType
    /// </summary>
    public enum ProductType
    {
        /// <summary>
        /// The declaration order sets the numeric values from 0 upward. Inserting a member shifts
        /// every value after it.
        /// </summary>
        TRANSACTION,

        QUERY,

        RUNNER,

        RUNNERForTransaction,

        RUNNERForQuery,

        DIRECT,

        /// <summary>
        ///  Added None for "header icon" when suspended workitems are skipped
        /// </summary>
        None

    }

    /// <summary>
    /// Class QueryConstants
    /// </summary>
    public static class QueryConstants
    {
        /// <summary>
        /// The destination information
        /// </summary>
        public const string DestinationInfo = "DestinationInfo";

        /// <summary>
        /// The connection document
        /// </summary>
        public const string ConnectionDoc = "ConnectionDoc";

        /// <summary>
        /// The advance run information
        /// </summary>
        public const string AdvanceRunInfo = "AdvanceRunInfo";

        /// <summary>
        /// The run information
        /// </summary>
        public const string RunInfo = "RunInfo";

        /// <summary>
        /// The no of records fetched
        /// </summary>
        public const string NoOfRecordsFetched = "NoOfRecordsFetched";

        /// <summary>
        /// The append datato resultfile
        /// </summary>
        public const string AppendDatatoResultfile = "AppendDatatoResultfile";

        /// <summary>
        /// The clear result source
        /// </summary>
        public const string ClearResultSource = "ClearResultSource";

        /// <summary>
        /// The WFM background run
        /// </summary>
        public const string WFMBackgroundRun = "WFMBackgroundRun";

        /// <summary>
        /// The query type
        /// </summary>
        public const string QueryType = "QueryType";

        /// <summary>
        /// The header
        /// </summary>
        public const string Header = "Header";

        /// <summary>
        /// The run as sap background
        /// </summary>
        public const string RunAsSAPBackground = "RunAsSAPBackground";

        /// <summary>
        /// The number of records
        /// </summary>
        public const string NumberOfRecords = "NumberOfRecords";

        /// <summary>
        /// The log cell
        /// </summary>
        public const string LogCell = "LogCell";

        /// <summary>
        /// The append data in result souce
        /// </summary>
        public const string AppendDataInResultSouce = "AppendDataInResultSouce";

        /// <summary>
        /// The clear all mappeddatafromresultfile
        /// </summary>
        public const string ClearAllMappedDatafromResultfile = "ClearAllMappedDatafromResultfile";

        /// <summary>
        /// The result source
        /// </summary>
        public const string ResultSource = "ResultSource";

        /// <summary>
        /// The result file path
        /// </summary>
        public const string ResultFilePath = "ResultFilePath";
    }

    /// <summary>
    /// Enum RunType
    /// </summary>
    public enum RunType
    {
        /// <summary>
        /// Run scope. The numeric values follow the declaration order from 0.
        /// </summary>
        Run,

        RunNotPosted,

        RunOnError,

        RunNotPostedAndErrorRows,
    }

    /// <summary>
    /// Enum SolutionType
    /// </summary>
    public enum SolutionType
    {
        /// <summary>
        /// The default
        /// </summary>
        Default,

        /// <summary>
        /// The JEM
        /// </summary>
        JEM
    }

    #endregion
}
