/*
 * Tag names held as string constants, with a LogStructure property bag of log fields beside them.
 * Being const, each value is compiled into every assembly that references it, so a changed value
 * takes effect there only after those assemblies are rebuilt. Most constants equal their own
 * names, but a few do not and two share one value, so code must go by the value. XML names are
 * case-sensitive, so each value must match the document's spelling exactly.
 */
namespace Talberen.Core.ClientData
{
    /// <summary>
    /// xml tag contain from txclient_command.xml file
    /// </summary>
    public sealed class TxCommandTags
    {
        /// <summary>
        /// Each value is the exact XML name matched. Renaming a constant changes nothing in the
        /// XML, but editing its string changes which element or attribute is read or written.
        /// </summary>
        public const string AdvanceRunOptions = "AdvanceRunOptions";
        public const string AdvanceRunInfo = "AdvanceRunInfo";
        public const string Alf = "Alf";
        public const string AndOrOperator = "AndOrOperator";
        public const string AppendTimeStamp = "AppendTimeStamp";
        public const string AutoRun = "AutoRun";
        public const string AvgRecordingTime = "AvgRecordingTime";
        public const string SapUserName = "SapUserName";
        /// <summary>
        /// The value has a capital U, "BackUpSAP", while BackupSAPData keeps a lower-case u, so the
        /// two don't share one casing pattern.
        /// </summary>
        public const string BackupSAP = "BackUpSAP";
        public const string BackupSAPData = "BackupSAPData";
        public const string AutoLogonConfig = "AutoLogonConfig";
        public const string DataFileName = "DataFileName";
        public const string RowSourceName = "RowSourceName";
        public const string BapiDocumentation = "BapiDocumentation";
        public const string BapiFunction = "BapiFunction";

        public const string LinkInfo = "LinkInfo";
        public const string LinkRunSettingType = "LinkRunSettingType";
        public const string ChainInfo = "ChainInfo";
        public const string LinkCarryType = "LinkCarryType";
        public const string CustomRunSettings = "CustomRunSettings";
        public const string ChainLink = "ChainLink";

        public const string LinkedQryPath = "LinkedQryPath";
        public const string RequireRunReason = "RequireRunReason";
        public const string BapiInfo = "BapiInfo";
        public const string BapiName = "BapiName";
        public const string BapiReleaseVersion = "BapiReleaseVersion";
        public const string BaseName = "BaseName";

        public const string BaseType = "BaseType";
        public const string Both = "Both";
        public const string CarryFile = "CarryFile";
        public const string CarryRow = "CarryRow";
        public const string CarrySheet = "CarrySheet";
        /// <summary>
        /// These CAT-prefixed values are entirely upper case and must be matched exactly as
        /// written.
        /// </summary>
        public const string CATBDCDATA = "CATBDCDATA";
        public const string CATDPFLDTABLE = "CATDPFLDTABLE";
        public const string CATDPFORTABLE = "CATDPFORTABLE";
        public const string CATDPPROTABLE = "CATDPPROTABLE";
        public const string CATDPTABTABLE = "CATDPTABTABLE";
        public const string CATPARAMSDATA = "CATPARAMSDATA";
        public const string CATSVARSTABLE = "CATSVARSTABLE";
        public const string CATVARSTABLE = "CATVARSTABLE";
        public const string CATVERBSTABLE = "CATVERBSTABLE";
        public const string Checked = "Checked";
        public const string CloseApplication = "CloseApplication";
        public const string CloseDsAfterRun = "CloseDsAfterRun";
        public const string Comment = "Comment";
        public const string CommitRequired = "CommitRequired";
        public const string Condition = "Condition";
        public const string ConditionGroup = "ConditionGroup";
        public const string CreatedBy = "CreatedBy";

        public const string CreatedOn = "CreatedOn";
        /// <summary>
        /// DataSource doesn't match its name: its value is "SourceInfo", the same string as the
        /// SourceInfo constant below, so both constants select the same tag.
        /// </summary>
        public const string DataSource = "SourceInfo";

        public const string DelayBeforeLogon = "DelayBeforeLogon";
        public const string DelayBetweenTxn = "DelayBetweenTxn";
        public const string DelayBetweenUploads = "DelayBetweenUploads";
        public const string Description = "Description";
        public const string DestinationInfo = "DestinationInfo";
        public const string DocObject = "DocObject";
        public const string DocumentUpload = "DocumentUpload";
        public const string EmptyRowThreshold = "EmptyRowThreshold";
        public const string Enable = "Enable";
        public const string EndRow = "EndRow";
        public const string EndSession = "EndSession";
        public const string EndSessionValue = "EndSessionValue";
        public const string EnqueueRequired = "EnqueueRequired";
        public const string ExtendedLog = "ExtendedLog";
        public const string ExtendedMessage = "ExtendedMessage";

        public const string Field = "Field";
        public const string FieldCompare = "FieldCompare";
        public const string FieldLength = "FieldLength";
        public const string FieldSpecialType = "FieldSpecialType";
        public const string FieldType = "FieldType";
        public const string FileName = "FileName";
        public const string FileType = "FileType";
        public const string FMType = "FMType";
        public const string HeaderRowId = "HeaderRowId";
        /// <summary>
        /// Idcol, Ifcmd and Rfcinfo keep this exact mixed casing in their values; "IdCol" would be
        /// a different XML name.
        /// </summary>
        public const string Idcol = "Idcol";
        public const string Identifier = "Identifier";
        public const string Ifcmd = "Ifcmd";
        public const string IndexField = "IndexField";
        public const string IsElse = "IsElse";
        public const string IsLoopField = "IsLoopField";
        public const string IsPadding = "IsPadding";
        public const string IsValidatedByLov = "IsValidatedByLov";
        public const string KeepConnection = "KeepConnection";
        public const string LaunchGui = "LaunchGui";
        public const string LeftOperand = "LeftOperand";
        public const string LineItemId = "LineItemId";
        public const string LineItemSheet = "LineItemSheet";
        public const string LinkScript = "LinkScript";
        public const string ListOfValues = "ListOfValues";
        public const string LogCol = "LogCol";
        public const string LogData = "LogData";
        public const string LongTextRawData = "LongTextRawData";
        public const string Loop = "Loop";
        public const string LoopHeaderSheet = "LoopHeaderSheet";
        public const string MappedValue = "MappedValue";
        public const string MapperData = "MapperData";
        public const string MappingPattern = "MappingPattern";
        public const string MappingType = "MappingType";
        public const string MasterSheet = "MasterSheet";
        public const string MessageTranslation = "MessageTranslation";
        public const string Metadata = "Metadata";
        public const string MethodName = "MethodName";
        public const string MsgIdAndNo = "MsgIdAndNo";
        public const string MultiByteColumn = "MultiByteColumn";
        public const string Name = "Name";
        public const string None = "None";
        public const string Number = "Number";
        public const string ObjectType = "ObjectType";
        public const string Operator = "Operator";
        public const string PrevVersionBetweenOperator = "PrevVersionBetweenOperator";
        public const string PaddingType = "PaddingType";
        public const string Password = "Password";
        public const string ProdServerWarning = "ProdServerWarning";
        public const string Purpose = "Purpose";
        public const string RecordingMode = "RecordingMode";
        public const string RecordingTime = "RecordingTime";
        public const string Rfcinfo = "Rfcinfo";
        public const string RightOperand = "RightOperand";
        public const string RightOperand2 = "RightOperand2";
        public const string RowSource = "RowSource";
        public const string RunNotPosted = "RunNotPosted";
        /// <summary>
        /// Same value as DataSource above; changing only one of the two would split a single tag
        /// into two different names.
        /// </summary>
        public const string SourceInfo = "SourceInfo";
        public const string RunOptions = "RunOptions";
        public const string RunReason = "RunReason";

        public const string SapRelease = "SapRelease";
        public const string SapScreen = "SapScreen";
        public const string SapSystem = "SapSystem";
        public const string SaveDataSource = "SaveDataSource";
        public const string SaveDsInterval = "SaveDsInterval";
        public const string Screen = "Screen";
        public const string ScriptInfo = "ScriptInfo";
        public const string ScriptVersion = "ScriptVersion";
        public const string SheetType = "SheetType";
        /// <summary>
        /// The value is "SkipField", without the Indicator suffix, so the XML uses that shorter
        /// name.
        /// </summary>
        public const string SkipFieldIndicator = "SkipField";
        public const string SkipScreen = "SkipScreen";
        public const string SkipTransaction = "SkipTransaction";
        /// <summary>
        /// IsRequired sits among the S entries, so the list is only roughly alphabetical; search by
        /// name rather than position.
        /// </summary>
        public const string IsRequired = "IsRequired";
        public const string StartRow = "StartRow";
        public const string Tcode = "Tcode";
        public const string Text = "Text";
        public const string Title = "Title";
        public const string TrimLeading = "TrimLeading";



        public const string TrimSpaces = "TrimSpaces";
        public const string TrimTrailing = "TrimTrailing";
        public const string Type = "Type";
        public const string Uid = "Uid";
        public const string ValidateLogCol = "ValidateLogCol";
        public const string ValidateRun = "ValidateRun";
        public const string Value = "Value";
        public const string Values = "Values";
        public const string VbsCommand = "VbsCommand";
        /// <summary>
        /// The value is "ClientVersion", not "Version"; ScriptVersion and BapiReleaseVersion are
        /// separate tags.
        /// </summary>
        public const string Version = "ClientVersion";
        public const string WarningLog = "WarningLog";
        public const string WFMRecordingMode = "WFMRecordingMode";

        // Do not instantiate this class.
        TxCommandTags()
        {

        }
    }
    /// <summary>
    /// Mutable property bag for one log entry with no behaviour. Most fields are strings or ints,
    /// and three are DateTime, whose default is DateTime.MinValue.
    /// </summary>
    public class LogStructure
    {
        /// <summary>
        /// Kept as text, so its format is whatever the caller writes; nothing here parses or checks
        /// it.
        /// </summary>
        public string DateTimeOfRun { get; set; }
        public int NumberOfRecords { get; set; }
        public string SAPSystem { get; set; }
        public string TablesUsed { get; set; }
        public string TxCode { get; set; }
        public string DataFileName { get; set; }
        public string ScriptFileName { get; set; }
        public string TimeToExecute { get; set; }
        /// <summary>
        /// These three are DateTime, unlike the string-typed DateTimeOfRun and TimeToExecute above,
        /// so they are compared and formatted as DateTime values, and unset ones stay
        /// DateTime.MinValue.
        /// </summary>
        public System.DateTime ManualUploadTime { get; set; }
        public System.DateTime TimeSaved { get; set; }
        public System.DateTime TotalTimeSaved { get; set; }
        public string UserName { get; set; }
        public string SelectionFields { get; set; }
        public string OutputFields { get; set; }
        public string SQLShuttleIP { get; set; }
        public string SystemUsageLevel { get; set; }
        public string Type { get; set; }
        public string ID { get; set; }
        public string ReasonForRun { get; set; }
        public string Client { get; set; }
        public string ResultFileName { get; set; }
    }
}
