/*
 * Carries the settings for one data-adapter run as plain auto-properties with no validation or
 * defaults: strings, lists and objects start null, numbers 0 and flags false until a caller
 * assigns them. Run-type styling sits in a separate RunTypeData object reached through RunType,
 * and custom log definitions are kept as raw XML elements.
 */
#region Using Directive

using System;
using System.Collections.Generic;

#endregion

namespace Talberen.Core.ClientData
{
    public class DataAdapterConfig
    {
        #region Public Variables

        public string DataSourceName { get; set; }

        public bool WriteLogHeaderEnabled { get; set; }

        public string SelectedRange { get; set; }

        public int EmptyRowThreshold { get; set; }

        public string MappingPattern { get; set; }

        public bool RunInBackGround { get; set; }

        /// <summary>
        /// Null until assigned, so a RunTypeData must be created and set before its prefixes or
        /// colors are read through this property.
        /// </summary>
        public RunTypeData RunType { get; set; }

        public string DbPassword { get; set; }

        public string HeaderRowsource { get; set; }

        public string DataSourceType { get; set; }

        public string SheetType { get; set; }

        /// <summary>
        /// StartRow and EndRow are independent ints; nothing in this class keeps StartRow at or
        /// below EndRow.
        /// </summary>
        public int StartRow { get; set; }

        public int EndRow { get; set; }

        public bool Backup { get; set; }

        public string BackupSheet { get; set; }

        public string LogColumn { get; set; }

        public bool Validate { get; set; }

        public bool CanChangeFormat { get; set; }

        public bool WriteItemHeader { get; set; }

        public bool IsExtendedLogEnabled { get; set; }

        public bool StopSAPISRunIfErrorEncountered { get; set; }

        public bool FullDataValidate { get; set; }

        public string ValidateLog { get; set; }

        public string ExtendedLog { get; set; }

        public int StopAfterNTransactionsValue { get; set; }

        public bool ProcessOneRowOnly { get; set; }

        public bool DoNotSave { get; set; }

        public bool SaveAfterRun { get; set; }

        public int SaveInterval { get; set; }

        public bool SaveAndCloseDataFile { get; set; }

        public String WriteExtLogAs { get; set; }

        public string DataReadPreference { get; set; }

        public int CustomizedRunCount { get; set; }

        public int ErrorRowThreshold { get; set; }

        /// <summary>
        /// Null until assigned; the elements are stored as given, so their structure is not checked
        /// here.
        /// </summary>
        public List<System.Xml.Linq.XElement> CustomLogs { get; set; }

        public SolutionType SolutionType { get; set; }

        public bool IsSplitDocument { get; set; }

        public int SplitRows { get; set; }

        public bool OfflineValidate { get; set; }

        public string TrimDataBeforeUpload { get; set; }

        public string SkipFieldIndicator { get; set; }

        public string MultiByteColumnval { get; set; }

        public string ScriptType { get; set; }

        public bool PreserveData { get; set; }

        public bool CreateCustomCom { get; set; }

        #endregion

    }

    /// <summary>
    /// Groups the run type with the error and fix prefix and color strings; all are plain settable
    /// values with no defaults beyond null, false and the enum's default.
    /// </summary>
    public class RunTypeData
    {
        #region Public Variables

        public RunType ObjRunType { get; set; }

        public string ErrPrefix { get; set; }

        public string ErrColor { get; set; }

        public string FixColor { get; set; }

        public string FixPrefix { get; set; }

        public bool UseErrPrefix { get; set; }

        #endregion
    }
}
