/*
 * Presents a running Excel instance, driven through late-bound COM calls on dynamic objects, as a
 * data source whose row sources are worksheet names. The constructor takes the application, main
 * window and protection flags from a components object. MlstRowSources then tracks which sheet
 * names exist: AddNewRowsource appends to it, and the RowSourceName setter checks it before
 * caching a sheet's protection state in dictSheetProtect. Each workbook access in the shown
 * methods runs inside ComRetryAction, so transient COM failures are retried. Native entry points
 * for the running object table, window lookup, UNC path resolution and accessibility objects are
 * also declared here.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.Resources;
using Talberen.Core.ClientUtility.ComRetry;
using Talberen.Common.Logging;
using System.Runtime.InteropServices.ComTypes;
using DataSource = Talberen.Core.ClientData.DataSource;


namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        private bool _alreadyOpen = false;
        private bool canAddNewWorkbook = false;
        private bool comExcelOpened = false;

        /// <summary>
        /// Maps sheet name to that sheet's ProtectContents value, filled one sheet at a time by the
        /// RowSourceName setter.
        /// </summary>
        private Dictionary<string, bool> dictSheetProtect = new Dictionary<string, bool>();
        private dynamic excelApp = null;
        private bool excelBusyRequired = false;
        private string masterGUIDPublish = string.Empty;
        private dynamic mobjWorkbook = null;
        private string mstrRowSource = string.Empty;
        private bool workbookProtected = false;
        private int excelLanguageID = 1033;

        public ComExcel(DataSource.DataSourceConfig pobjDataSourceConfig, object excelComponents)
            : base(pobjDataSourceConfig)
        {
            CanChangeFormat = true;
            // Any other components object leaves excelApp and the window unset, so later COM calls
            // on them would fail.
            if (excelComponents is SpreadsheetDataSourceComponents SpreadsheetComponents)
            {
                excelApp = SpreadsheetComponents.ExcelApplication;
                excelWindow = SpreadsheetComponents.ExcelMainWindow;
                workbookProtected = SpreadsheetComponents.WorkbookProtected;
                excelBusyRequired = SpreadsheetComponents.ExcelBusyRequired;
                IsLogColumn = false;
            }
            MlstRowSources = new List<string>();
        }

        public override bool IsLogColumn { get; set; }

        public override string RowSourceName
        {
            get => mstrRowSource;
            set
            {
                mstrRowSource = value;
                if (MlstRowSources.Contains(value))
                {
                    // A sheet's state is only cached when the dictionary already holds entries and
                    // lacks this name, so an empty dictionary stays empty through this setter.
                    if (dictSheetProtect.Keys.Count > 0 && !dictSheetProtect.ContainsKey(value))
                    {
                        bool blnProtect = false;
                        // The read runs inside the retry wrapper; the local is assigned inside the
                        // lambda so the final attempt's value is what gets cached.
                        ComRetryAction.Action.Execute(() => { blnProtect = (bool)mobjWorkbook.Worksheets[value].ProtectContents; });
                        dictSheetProtect[value] = blnProtect;
                    }
                }
            }
        }

        public bool AlreadyOpen => _alreadyOpen;

        #region "Win32 API Definitions"

        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(uint reserved, out IBindCtx pctx);

        [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowByCaption(IntPtr zeroOnly, string lpWindowName);

        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(uint reserved, out IRunningObjectTable pprot);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetWindowThreadProcessId(IntPtr hWnd, out UInt32 lpdwProcessId);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetUniversalName(string lpLocalPath, int dwInfoLevel, ref UNIVERSAL_NAME_INFO lpBuffer, ref int lpBufferSize);

        [DllImport("mpr", CharSet = CharSet.Unicode)]
        private static extern int WNetGetUniversalName(string lpLocalPath, int dwInfoLevel, IntPtr lpBuffer, ref int lpBufferSize);
        #endregion

        #region "Microsoft Office Win32 API"

        [DllImport("User32.dll")]
        internal static extern bool EnumChildWindows(int hWndParent, EnumChildCallback lpEnumFunc, ref int lParam);

        [DllImport("User32.dll")]
        internal static extern bool EnumChildWindows(IntPtr hWndParent, EnumChildCallback lpEnumFunc, ref IntPtr lParam);

        [DllImport("Oleacc.dll")]
        internal static extern int AccessibleObjectFromWindow(int hwnd, uint dwObjectID, byte[] riid, ref ExcelWindow window);

        [DllImport("User32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetClassName(int hWnd, System.Text.StringBuilder lpClassName, int nMaxCount);

        #endregion

        #region methods

        /// <summary>
        /// Treats the letters as a base-26 number with digits 1 to 26, subtracting 64 so that 'A'
        /// is 1. For "AB": B gives 2 × 1, then A gives 1 × 26, for a total of 28. An empty string
        /// returns 0, and the mapping only holds for uppercase A to Z.
        /// </summary>
        public static int GetExcelColumnNumber(string columnName)
        {
            int retVal = 0;
            int Multiplier = 1;
            for (int i = columnName.Length - 1; i >= 0; i--)
            {
                retVal += (columnName[i] - 64) * Multiplier;
                Multiplier *= 26;
            }
            return retVal;
        }

        public void ActivateSheet(string sheetName)
        {
            // Looking up the sheet and activating it share one retry block, so a retry repeats
            // both steps.
            ComRetryAction.Action.Execute(() =>
            {
                var mobjWorksheet = mobjWorkbook.Worksheets[sheetName];
                mobjWorksheet.Activate();
            });
        }

        public override void AddNewRowsource(List<string> rowsourceList)
        {
            // Every name is checked before any sheet is created, so a clash with an existing row
            // source throws and leaves the workbook unchanged.
            foreach (var item in rowsourceList)
            {
                if (MlstRowSources.Contains(item))
                {
                    TalberenLogger.Instance.LogWarning($"Sheet {item} already exists.");
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetAlreadyExists"), item));
                }
            }

            foreach (string item in rowsourceList)
            {
                dynamic objSheet = null;
                ComRetryAction.Action.Execute(() =>
                {
                    // DisplayAlerts is saved here and restored after Add.
                    var boolSave = (bool)excelApp.DisplayAlerts;
                    // The worksheet collection is 1-based, so indexing by Count gives the last
                    // sheet, and each new sheet is placed after it.
                    object lastsheet = mobjWorkbook.Worksheets.Item[mobjWorkbook.Worksheets.Count];
                    objSheet = mobjWorkbook.Worksheets.Add(After: lastsheet);
                    excelApp.DisplayAlerts = boolSave;
                });
                // Renaming gets its own retry block, so retrying a failed rename cannot add a
                // second sheet.
                ComRetryAction.Action.Execute(() => objSheet.Name = item);
                // The name is recorded only after the sheet has been created and renamed.
                MlstRowSources.Add(item);
            }
        }
        #endregion methods

        #region

        private bool disposed = false;

        #endregion
    }
}
