/*
 * Reads, clears, searches and writes the sheets of a SpreadsheetGear workbook for the Excel data
 * source base class. The constructor takes a live workbook from a components wrapper or an
 * IWorkbook, or keeps raw bytes in DataSourceStream instead. Most operations act on the sheet
 * named by RowSourceName, so callers set that property before clearing, evaluating or searching.
 * Most methods take GetWorkbookLock inside a try and call ReleaseWorkbookLock in the finally, so a
 * throwing call still releases the lock; SetFormulaOnStartCell takes no lock and runs under its
 * caller's. Search results are one-based row numbers, converted from the zero-based Row of IRange.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SpreadsheetGear;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.Resources;
using Talberen.Core.ClientData.DataSource;
using System.Drawing;
using System.Text;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class SpreadSheetGear : Excel
    {
        /// <summary>
        /// Decides what Close does: when false the workbook itself is closed, when true only
        /// ReleaseLockOnDataFile is called.
        /// </summary>
        bool alreadyOpen = false;
        /// <summary>
        /// Set by the constructor when the data arrived as a byte array in DataSourceStream rather
        /// than as a live workbook.
        /// </summary>
        bool isOpenedFromStream = false;
        /// <summary>
        /// The workbook every operation works on; it stays null when the constructor received
        /// bytes, null or an unrecognised object.
        /// </summary>
        private IWorkbook mobjWorkbook = null;
        private IWorkbookSet mobjWorkbookSet = null;
        /// <summary>
        /// Backing store for RowSourceName; empty until a sheet name is set.
        /// </summary>
        private string mstrRowSource = string.Empty;

        /// <summary>
        /// Per-sheet cache of each sheet's ProtectContents flag, keyed by sheet name and filled by
        /// the RowSourceName setter.
        /// </summary>
        private Dictionary<string, bool> dictSheetProtect = new Dictionary<string, bool>();
        private FileStream fileStream = null;

        /// <summary>
        /// Culture name from the data source config, or the invariant culture's name when the
        /// config or its culture name is null.
        /// </summary>
        string spreadSheetCulture = string.Empty;
        /// <summary>
        /// The runtime type of pSpreadSheetData picks the source: components wrapper, workbook,
        /// byte array or null. Any other type sets neither the workbook nor DataSourceStream here.
        /// </summary>
        public SpreadSheetGear(DataSourceConfig pobjDataSourceConfig, object pSpreadSheetData)
            : base(pobjDataSourceConfig)
        {
            CanChangeFormat = true;

            SpreadsheetDataSourceComponents spreadSheetDataComponents = pSpreadSheetData as SpreadsheetDataSourceComponents;

            // The known sheet names start empty; AddNewRowsource appends each sheet it creates.
            MlstRowSources = new List<string>();

            mobjWorkbook = null;
            if (pobjDataSourceConfig != null && pobjDataSourceConfig.CultureInfoName != null)
                spreadSheetCulture = pobjDataSourceConfig.CultureInfoName;
            else
                spreadSheetCulture = System.Globalization.CultureInfo.InvariantCulture.Name;
            if (spreadSheetDataComponents != null)
            {
                // A wrapper whose ExcelApplication is not an IWorkbook leaves the workbook null,
                // because the as cast yields null.
                mobjWorkbook = spreadSheetDataComponents.ExcelApplication as IWorkbook;
            }
            else if (pSpreadSheetData is IWorkbook)
            {
                mobjWorkbook = (IWorkbook)pSpreadSheetData;
            }
            else if (pSpreadSheetData is byte[])
            {
                DataSourceStream = pSpreadSheetData as byte[];
                isOpenedFromStream = true;
            }
            else if (pSpreadSheetData == null)
            {
                DataSourceStream = null;
                isOpenedFromStream = false;
            }
        }

        /// <summary>
        /// Selects the sheet that most methods here act on; setting it can also read that sheet's
        /// protection state into the cache.
        /// </summary>
        public override string RowSourceName
        {
            get
            {
                return mstrRowSource;
            }
            set
            {
                mstrRowSource = value;
                // The workbook is read only for a known sheet that is not cached yet, and only
                // once the cache already holds at least one entry; any other name is just stored.
                if (MlstRowSources.Contains(value) && dictSheetProtect.Keys.Count > 0 && !dictSheetProtect.ContainsKey(value))
                {
                    try
                    {
                        GetWorkbookLock();
                        bool isProtected = mobjWorkbook.Worksheets[value].ProtectContents;
                        dictSheetProtect[value] = isProtected;
                    }
                    finally
                    {
                        ReleaseWorkbookLock();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the named worksheet under the lock; the name is not taken out of MlstRowSources
        /// here.
        /// </summary>
        public void RemoveSheet(string rowSource)
        {
            try
            {
                GetWorkbookLock();
                if (mobjWorkbook.Worksheets != null)
                {
                    IWorksheet obj = mobjWorkbook.Worksheets[rowSource];
                    ((ISheet)obj).Delete();
                }
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Builds a fresh structure from the data source name's extension on every read, so loops
        /// that use it rebuild it each pass.
        /// </summary>
        public override MSOfficeStructure ObjMSOfficeStructure
        {
            get
            {
                MSOfficeStructure objMSOfficeStructure = new MSOfficeStructure();
                objMSOfficeStructure = objMSOfficeStructure.GetStructureDataBySpreadsheetExtension(DataSourceName);
                return objMSOfficeStructure;
            }
        }

        /// <summary>
        /// Adds a visible worksheet for each name the workbook lacks and records it in
        /// MlstRowSources. Names that already exist are gathered and reported together in one
        /// DataSourceException after the loop, so sheets created earlier in the same call stay
        /// created. For example, with North and South where South exists, North is added and the
        /// exception names South.
        /// </summary>
        public override void AddNewRowsource(List<string> rowsourceList)
        {
            IWorksheet objWorkSheet = null;
            System.Text.StringBuilder strInfo = new StringBuilder();
            try
            {
                GetWorkbookLock();
                foreach( string rowsource in rowsourceList)
                {
                    if ((mobjWorkbook.Worksheets[rowsource] == null))
                    {
                        TalberenLogger.Instance.LogDebug("Adding worksheet" + rowsource + " to workbook " + DataSourceName);
                        objWorkSheet = mobjWorkbook.Worksheets.Add();
                        ((ISheet)objWorkSheet).Name = rowsource;
                        ((ISheet)objWorkSheet).Visible = SpreadsheetGear.SheetVisibility.Visible;
                        MlstRowSources.Add(rowsource);
                    }
                    else
                    {
                        strInfo.AppendLine("Sheet " + rowsource + " already exist in excel workbook.");
                    }
                }

                if(!string.IsNullOrWhiteSpace(strInfo.ToString()))
                {
                    throw new DataSourceException(strInfo.ToString());
                }
            }
            finally
            {
                objWorkSheet = null;
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Makes the named sheet the active one in the workbook's window info; RowSourceName is not
        /// changed.
        /// </summary>
        public override void ChangeActiveRowsource(string pstrRowSource)
        {
            try
            {
                GetWorkbookLock();
                mobjWorkbook.WindowInfo.ActiveSheet = (ISheet)mobjWorkbook.Worksheets[pstrRowSource];
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Reports whether every cell of range on the current sheet is blank by comparing the
        /// range's cell count with COUNTBLANK evaluated on that sheet. For B2:B7 the count is 6; a
        /// COUNTBLANK of 6 gives true, and one filled cell gives 5 and false.
        /// </summary>
        public override bool CheckEmptyRange(string range)
        {
            bool returnValue = true;
            try
            {
                GetWorkbookLock();
                IRange cecks = null;
                cecks = mobjWorkbook.Worksheets[RowSourceName].Range[range];
                double totalCell = Convert.ToDouble(mobjWorkbook.Worksheets[RowSourceName].Range[range].CellCount);
                // EvaluateValue returns an object, so the dynamic conversion turns the COUNTBLANK
                // result into a double for the comparison.
                double blankCell = ((dynamic)(((ISheet)mobjWorkbook.Worksheets[RowSourceName]).EvaluateValue(string.Format("COUNTBLANK({0})", range))));
                if (totalCell == blankCell)
                {
                    returnValue = true;
                }
                else
                {
                    returnValue = false;
                }
            }
            finally
            {
                ReleaseWorkbookLock();
            }
            return returnValue;
        }

        /// <summary>
        /// Accepts names ending in .xls, .xlsx, .xlsm or .xlsb in any case after trimming, provided
        /// a file name precedes the extension. Book.xls passes, while .xls alone or C:\Data\.xls
        /// fails, because a bare extension or one directly after a backslash is rejected.
        /// </summary>
        public override bool CheckExtension()
        {
            bool blnValidateExtension = false;
            string validatein = DataSourceName.Trim().ToUpperInvariant();

            if (validatein.EndsWith(".XLS", StringComparison.OrdinalIgnoreCase) && !validatein.EndsWith(@"\.XLS", StringComparison.OrdinalIgnoreCase))
            {
                if(validatein.Length > 4)
                    blnValidateExtension = true;
            }
            else if ((validatein.Length > 5))
            {

                if (validatein.EndsWith(".XLSX", StringComparison.OrdinalIgnoreCase) && !validatein.EndsWith(@"\.XLSX", StringComparison.OrdinalIgnoreCase))
                {
                    blnValidateExtension = true;
                }
                else if (validatein.EndsWith(".XLSM", StringComparison.OrdinalIgnoreCase) && !validatein.EndsWith(@"\.XLSM", StringComparison.OrdinalIgnoreCase))
                {
                    blnValidateExtension = true;
                }
                else if (validatein.EndsWith(".XLSB", StringComparison.OrdinalIgnoreCase) && !validatein.EndsWith(@"\.XLSB", StringComparison.OrdinalIgnoreCase))
                {
                    blnValidateExtension = true;
                }
            }

            TalberenLogger.Instance.LogDebug("Excel datasource file extension is valid: " + blnValidateExtension.ToString());            

            return blnValidateExtension;
        }


        /// <summary>
        /// Checks that the current sheet exists and its cells allow editing, throwing a
        /// DataSourceException with a resource message otherwise, then clears the whole sheet's
        /// cells, not just their contents.
        /// </summary>
        public override void ClearAllRange()
        {
            try
            {
                GetWorkbookLock();
                if ((mobjWorkbook.Worksheets[RowSourceName] == null))
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, @"IDM_SheetNotExist"), RowSourceName));
                }
                if (!mobjWorkbook.Worksheets[RowSourceName].Cells.AllowEdit)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, @"IDM_ReadOnlyFile"), mobjWorkbook.Name));
                }
                mobjWorkbook.Worksheets[RowSourceName].Cells.Clear();
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// A protected range is skipped without error, while merged cells or a range that disallows
        /// editing throw; otherwise only the contents are cleared and formatting stays.
        /// </summary>
        public override void ClearContent(string strRange)
        {
            try
            {
                GetWorkbookLock();
                IRange object1 = mobjWorkbook.Worksheets[RowSourceName].Range[strRange];
                if (CheckRangeProtected(object1))
                {
                    return;
                }
                else if (IsMergeCellExist(strRange))
                {
                    throw new DataSourceException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_UnableToWriteData"));
                }
                TalberenLogger.Instance.LogDebug("Clearing Content in cell Range:" + strRange);
                if (!object1.AllowEdit)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ReadOnlyFile"), mobjWorkbook.Name));
                }
                object1.ClearContents();
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// The address covers one column from start to end row: column B, start 2 and end 10 give
        /// B2:B10. Only contents are cleared.
        /// </summary>
        public override void ClearRange(string strColumn, string strStart, string strEnd)
        {
            try
            {
                GetWorkbookLock();
                TalberenLogger.Instance.LogDebug("Clear in cell Range:" + strColumn + strStart + ":" + strColumn + strEnd);

                if ((mobjWorkbook.Worksheets[RowSourceName] == null))
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), RowSourceName));
                }
                if (!mobjWorkbook.Worksheets[RowSourceName].Range[strColumn + strStart + ":" + strColumn + strEnd].AllowEdit)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ReadOnlyFile"), mobjWorkbook.Name));
                }
                mobjWorkbook.Worksheets[RowSourceName].Range[strColumn + strStart + ":" + strColumn + strEnd].ClearContents();
            }	          
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Errors while closing or releasing the file lock are logged and not rethrown, and the
        /// workbook lock is released in every case.
        /// </summary>
        public override void Close()
        {
            try
            {
                GetWorkbookLock();
                if (!alreadyOpen)
                {
                    TalberenLogger.Instance.LogDebug("Closing Excel workbook with the specified filename : " + DataSourceName);
                    if (mobjWorkbook != null)
                    {
                        mobjWorkbook.Close();
                    }
                }
                else
                {
                    ReleaseLockOnDataFile();
                }
            }
            catch (Exception exc1)
            {
                TalberenLogger.Instance.LogError("Error in closing excel spreadsheet : ", exc1);
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Registers a workbook name for every field, each pointing at row 1 of its column on the
        /// current sheet, then evaluates formula on that sheet so it can refer to those names. It
        /// returns true only when evaluation yields a non-null value; an evaluation error gives
        /// false rather than throwing. The added names remain in the workbook after the call.
        /// </summary>
        public override bool EvaluateFormulaByCustomNames(string formula, Dictionary<string, string> fields)
        {
            // The finally block below releases the lock, even when Names.Add throws something
            // other than the duplicate case.
            GetWorkbookLock();

            bool success = false;
            try
            {

            //iterate thru the keys and add them to the named ranges in the spreadsheet
            bool duplicate = false;
            foreach (KeyValuePair<string, string> fieldPair in fields)
            {
                try
                {
                    // Each field maps a name to row 1 of its column on the current sheet. For
                    // example, key "Qty" with value "C" on sheet "Data" gives "='Data'!$C$1".
                    string uniqueCellName = "='" + RowSourceName.Replace("'", "''") + "'!$" + fieldPair.Value + "$1";
                    this.mobjWorkbook.Names.Add(fieldPair.Key, uniqueCellName);
                }
                catch (Exception exc)
                {
                    //there is an exception when duplicate names are added, so ignore these
                    if (exc.HResult != -2147024809)
                        throw;
                }

            }

            try
            {
                // TrimStart removes every leading equals sign, so ==A1 is evaluated as A1.
                var formulaValue = (((ISheet)mobjWorkbook.Worksheets[RowSourceName]).EvaluateValue(formula.TrimStart(new char[] { '=' })));
                if (formulaValue != null)
                    success = true;
            }
            catch (Exception)
            {
                success = false;
            }

            }
            finally
            {
                ReleaseWorkbookLock();
            }

            return success;

        }

        /// <summary>
        /// Filters column fieldIndex of the region at cellAddress on the current sheet with both
        /// criteria joined by And, then applies the sheet's filter. Any exception is swallowed, so
        /// the caller is not told when filtering fails.
        /// </summary>
        public void AutoFilter(string cellAddress, int fieldIndex, string criteria1, string criteria2)
        {
            try
            {
                GetWorkbookLock();
                IRange cell = mobjWorkbook.Worksheets[RowSourceName].Cells[cellAddress];
                cell.AutoFilter(fieldIndex, criteria1, AutoFilterOperator.And, criteria2, false);
                mobjWorkbook.Worksheets[RowSourceName].AutoFilter.ApplyFilter();
            }
            catch (Exception)
            {
            }
            finally
            {
                ReleaseWorkbookLock();
            }

        }

        /// <summary>
        /// Writes a formula into a cell of the current sheet, evaluates it, recalculates the
        /// workbook set and returns the result as text in the workbook set's culture. On the start
        /// row, or when isCellBased is true, the formula goes straight into the target cell; on
        /// later rows the start cell is copied down so relative references shift. A currentRow
        /// below startRow with isCellBased false evaluates nothing and returns an empty string.
        /// </summary>
        public override string EvaluateFormula(int currentRow, int startRow, string evaluateColumn, string formulaLocal, string formulaStored, bool isCellBased)
        {
            string returnValue = string.Empty;
            object evaluatedValue = null;
            System.Globalization.CultureInfo culture = null;
            try
            {
                GetWorkbookLock();
                culture = mobjWorkbook.WorkbookSet.Culture;

                string formula = string.Empty;
                // When isCellBased is true, evaluateColumn holds a full address such as D4 and
                // startRow is ignored; otherwise the address is column plus start row, as C2.
                if (currentRow == startRow || isCellBased)
                {
                    string etRange = evaluateColumn + startRow;
                    if (isCellBased)
                        etRange = evaluateColumn;

                    IRange eObject = mobjWorkbook.Worksheets[RowSourceName].Range[etRange];
                    // A stored formula takes precedence and is converted by GetSSGFormula; the
                    // local formula is used only when none is stored.
                    if (string.IsNullOrEmpty(formulaStored))
                    {
                        formula = formulaLocal;
                    }
                    else
                    {
                        formula = GetSSGFormula(formulaStored);
                    }
                    eObject.Formula = formula;
                    evaluatedValue = (((ISheet)mobjWorkbook.Worksheets[RowSourceName]).EvaluateValue(formula.TrimStart(new char[] { '=' })));

                    //Need to get the value out of the XValue object type.
                    try { evaluatedValue = ((dynamic)evaluatedValue).Text; } catch { }
                    // Recalculates the whole workbook set so cells that depend on the written
                    // formula reflect it.
                    mobjWorkbook.WorkbookSet.Calculate();
                }
                else if (currentRow > startRow)
                {
                    // The start cell is rewritten first so the copy below carries the current
                    // formula.
                    SetFormulaOnStartCell(evaluateColumn, startRow, formulaLocal, formulaStored);
                    string etRangeStart = evaluateColumn + startRow;
                    IRange etObjectStart = mobjWorkbook.Worksheets[RowSourceName].Range[etRangeStart];

                    string etRange = evaluateColumn + currentRow;
                    IRange eObject = mobjWorkbook.Worksheets[RowSourceName].Range[etRange];

                    // Copying adjusts relative references: =A2*2 in C2 becomes =A5*2 when copied
                    // to C5, and that adjusted formula is the one evaluated.
                    etObjectStart.Copy(eObject);
                    formula = eObject.Formula;
                    evaluatedValue = (((ISheet)mobjWorkbook.Worksheets[RowSourceName]).EvaluateValue(formula.TrimStart(new char[] { '=' })));

                    //Need to get the value out of the XValue object type.
                    try { evaluatedValue = ((dynamic)evaluatedValue).Text; } catch { }
                    mobjWorkbook.WorkbookSet.Calculate();
                }
            }
            catch (Exception oEx)
            {
                // The original exception is only logged; callers receive a plain Exception
                // carrying the resource message.
                var strMessage = CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDC_TransformFormulaError");
                TalberenLogger.Instance.LogError(strMessage, oEx);
                throw new Exception(strMessage);
            }
            finally
            {
                ReleaseWorkbookLock();
            }
            if (evaluatedValue == null)
            {
                returnValue = string.Empty;
            }
            else
            {
                // The invariant culture has an empty name, so that case falls back to the value's
                // own ToString.
                if (!string.IsNullOrEmpty(culture.Name))
                {
                    returnValue = Convert.ToString(evaluatedValue, culture);
                }
                else
                {
                    returnValue = evaluatedValue.ToString();
                }
                return returnValue;
            }
            return returnValue;
        }

        /// <summary>
        /// this function enters the formula in start row cell before EvaluateFormula called, to speed up the transformation when rows are large
        /// </summary>
        /// <param name="evaluateColumn"></param>
        /// <param name="startRow"></param>
        /// <param name="formulaLocal"></param>
        /// <param name="formulaStored"></param>
        public void SetFormulaOnStartCell(string evaluateColumn, int startRow, string formulaLocal, string formulaStored)
        {
            // Takes no workbook lock itself; within this class EvaluateFormula calls it while
            // holding the lock. The formula is chosen as in EvaluateFormula, written to the start
            // cell, evaluated, and followed by a full recalculation.
            string etRangeStart = evaluateColumn + startRow;
            IRange etObjectStart = mobjWorkbook.Worksheets[RowSourceName].Range[etRangeStart];

            string formula = string.Empty;
            if (string.IsNullOrEmpty(formulaStored))
            {
                formula = formulaLocal;
            }
            else
            {
                formula = GetSSGFormula(formulaStored);
            }
            etObjectStart.Formula = formula;

            object evaluatedValue = (((ISheet)mobjWorkbook.Worksheets[RowSourceName]).EvaluateValue(formula.TrimStart(new char[] { '=' })));
            //Need to get the value out of the XValue object type.
            try { evaluatedValue = ((dynamic)evaluatedValue).Text; } catch { }
            mobjWorkbook.WorkbookSet.Calculate();
        }

        /// <summary>
        /// Steps down five rows at a time from startRow until every listed column is blank over a
        /// six-row window, and returns the row the window was advanced to. With columns A and B and
        /// startRow 1, A1:A6 and B1:B6 are checked; if both are blank the result is 6, otherwise
        /// the next pass checks A6:A11 and B6:B11. It returns 0 once a window would end past the
        /// structure's RowCount.
        /// </summary>
        public override int FindEmptyRowNumber(System.Collections.Generic.List<string> pstrColumn, int emptyRowCount = 1, int startRow = 1)
        {
            int blankCells = 0;
            bool done = false;
            int row = startRow;
            int PstrCount = 0;
            if (pstrColumn != null)
            {
                PstrCount = pstrColumn.Count;
            }
            while (!done)
            {
                blankCells = 0;
                // A null list acts like an empty one: no column is checked, both counts are zero,
                // and startRow plus five is returned.
                foreach (string column in pstrColumn ?? new System.Collections.Generic.List<string>())
                {
                    int lastRow = row + 5;
                    if (lastRow > ObjMSOfficeStructure.RowCount)
                        return 0;
                    string rangeAddress = column + row + ":" + column + lastRow;
                    if (CheckEmptyRange(rangeAddress))
                    {
                        blankCells++;

                    }
                    else
                    {
                        // The first non-blank column ends the pass, since the window can no longer
                        // be blank in every column.
                        break;
                    }
                }
                // Consecutive windows share one row, because the next window starts at the
                // previous window's last row.
                row += 5;
                if (blankCells == PstrCount)
                {
                    break;
                }
            }
            return row;
        }
        /// <summary>
        /// Scans pstrColumn from startRow to endRow for the first row that holds data somewhere and
        /// whose cell in that column is empty, starts with errorPrefix, or, when no prefix is
        /// given, has a fill colour equal to objColorFormat. It returns that one-based row, or -1
        /// when none is found or the run of fully empty rows reaches emptyRowThreshold, where 0
        /// means 50.
        /// </summary>
        public override int FindRowNumberForErrorUnprocessed(string pstrColumn, int startRow, int endRow, string errorPrefix = "", double objColorFormat = 0, int emptyRowThreshold = 0)
        {
            try
            {
                GetWorkbookLock();
                if ((mobjWorkbook.Worksheets[RowSourceName] == null))
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), RowSourceName));
                }
                IWorksheet worksheet = mobjWorkbook.Worksheets[RowSourceName];
                IRange ur = worksheet.UsedRange;
                int foundRow = -1;
                // IRange.Row is zero-based, so this is the zero-based index of the last used row,
                // and adding one gives the one-based limit. For a used range A1:D20, Row 0 and
                // RowCount 20 give 19, and endRow is capped at 20.
                int usedRowCount = ur.Row + (ur.RowCount - 1);
                if (endRow > usedRowCount)
                {
                    endRow = usedRowCount + 1;
                }
                IRange cell = null;
                if (startRow < 1)
                {
                    startRow = 1;
                }

                int blankRowEmpty = 0;
                if (emptyRowThreshold == 0)
                {
                    emptyRowThreshold = 50;
                }
                for (int row = startRow; row <= endRow; row++)
                {
                    // The threshold is checked before the row is read: with a threshold of 2 and
                    // rows 5 and 6 fully empty, the scan stops at row 7 with -1.
                    if (blankRowEmpty == emptyRowThreshold)
                    {
                        foundRow = -1;
                        break;
                    }
                    cell = mobjWorkbook.Worksheets[RowSourceName].Range[pstrColumn + row];
                    // COUNTA over the entire row tells whether the row holds any data at all.
                    var cnt = ((dynamic)(((ISheet)mobjWorkbook.Worksheets[RowSourceName]).EvaluateValue(string.Format("CountA({0})", cell.EntireRow.Address))));
                    bool found = false;
                    if (string.IsNullOrEmpty(errorPrefix))
                    {
                        // objColorFormat is an OLE colour value; it is turned into a Color and
                        // both sides are compared as ARGB integers.
                        System.Drawing.Color checkCol = System.Drawing.ColorTranslator.FromOle((int)objColorFormat);
                        found = (string.IsNullOrEmpty(cell.Text)) || (cell.Interior.Color.ToArgb() == checkCol.ToArgb());
                    }
                    else
                    {
                        found = string.IsNullOrEmpty(cell.Text) || cell.Text.StartsWith(errorPrefix, StringComparison.InvariantCultureIgnoreCase);
                    }

                    // An empty or matching cell counts only in a row with data elsewhere, so fully
                    // blank rows are never returned.
                    if (found && cnt != 0)
                    {
                        // Row is zero-based, so adding one gives the scanned one-based row number.
                        foundRow = cell.Row + 1;
                        break;
                    }
                    if (cnt == 0)
                    {
                        blankRowEmpty++;
                    }
                    else
                    {
                        blankRowEmpty = 0;
                    }
                }
                return foundRow;
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Returns the one-based row of the first cell in pstrColumn, from startRow down, whose
        /// value equals strValue, or 0 when none is found. A blank strValue hands the work to the
        /// FindEmptyRowNumber overload taking a start row and one column. A startRow below 1
        /// compares row 1 directly and otherwise repeats the search from row 1.
        /// </summary>
        public override int FindRowNumber(string pstrColumn, string strValue, int startRow)
        {
            IRange foundRow = null;
            IRange selectCell = null;
            try
            {
                GetWorkbookLock(); 
                TalberenLogger.Instance.LogDebug("Find value:" + strValue);
                TalberenLogger.Instance.LogDebug("Find Column:" + pstrColumn);
                int rowFound = 0;
                if ((mobjWorkbook.Worksheets[RowSourceName] == null))
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), RowSourceName));
                }

                if (startRow >= 1)
                {
                    if (string.IsNullOrWhiteSpace(strValue))  //For Empty Row Finding
                    {
                        rowFound = FindEmptyRowNumber(startRow, pstrColumn);
                    }
                    else
                    {

                        // The searched range runs from startRow down to the RowCount given by
                        // ObjMSOfficeStructure for this data source.
                        foundRow = mobjWorkbook.Worksheets[RowSourceName].Range[pstrColumn + startRow + @":" + pstrColumn + ObjMSOfficeStructure.RowCount];
                        selectCell = mobjWorkbook.Worksheets[RowSourceName].Range[pstrColumn + startRow];
                        // selectCell is passed as the cell to search after, and whole cell values
                        // are matched without case sensitivity.
                        foundRow = foundRow.Find(strValue, selectCell, FindLookIn.Values, LookAt.Whole, SearchOrder.ByRows, SearchDirection.Next, false);
                        if (foundRow != null)
                        {
                            rowFound = foundRow.Row + 1; //+1 because object model represents it from 0, in vbscript it from 1
                        }
                    }
                }
                else
                {
                    // Row 1 is compared directly before the search from row 1 runs.
                    string cellValue = ReadCell(pstrColumn + "1");
                    if (cellValue.Equals(strValue))
                    {
                        rowFound = 1;
                    }
                    else
                    {
                        rowFound = FindRowNumber(pstrColumn, strValue, 1);
                    }
                }
                TalberenLogger.Instance.LogDebug("Find value in Row number:" + rowFound.ToString());
                return rowFound;
            }
            finally
            {
                foundRow = null;
                selectCell = null;
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Returns the one-based row of the first cell in pstrColumn, from startRow to endRow
        /// inclusive, whose fill colour equals the OLE colour objColorFormat, or -1. Unlike
        /// FindRowNumberForErrorUnprocessed, a match counts even in an otherwise empty row and
        /// endRow is not capped to the used range. Scanning still stops after emptyRowThreshold
        /// fully empty rows in a row, with 0 meaning 50.
        /// </summary>
        public override int FindRowNumberWithColorFormat(string pstrColumn, double objColorFormat, int startRow, int endRow, int emptyRowThreshold)
        {
            int foundRow = -1;            
            IRange cell = null;
            try
            {
                GetWorkbookLock();
                System.Drawing.Color checkCol = System.Drawing.ColorTranslator.FromOle((int)objColorFormat);
              
                if (startRow < 1)
                {
                    startRow = 1;
                }
                int blankRowEmpty = 0;
                if (emptyRowThreshold == 0)
                {
                    emptyRowThreshold = 50;
                }
                for (int row = startRow; row <= endRow; row++)
                {
                    if (blankRowEmpty == emptyRowThreshold)
                    {
                        foundRow = -1;
                        break;
                    }
                    cell = mobjWorkbook.Worksheets[RowSourceName].Range[pstrColumn + row];
                    int color = cell.Interior.Color.ToArgb();
                    // The colour test comes before COUNTA, so a matching row returns without its
                    // row count being evaluated.
                    if (color == checkCol.ToArgb())
                    {
                        foundRow = cell.Row + 1;
                        break;
                    }
                    var cnt = ((dynamic)(((ISheet)mobjWorkbook.Worksheets[RowSourceName]).EvaluateValue(string.Format("CountA({0})", cell.EntireRow.Address))));
                    if (cnt == 0)
                    {
                        blankRowEmpty++;
                    }
                    else
                    {
                        blankRowEmpty = 0;
                    }
                }
            }
            finally
            {
                cell = null;
                ReleaseWorkbookLock();
            }

            return foundRow;
        }
        /// <summary>
        /// Finds a cell in pstrColumn at or after startRow matching strValue followed by anything,
        /// looking in formulas, and returns its one-based row only when the cell's displayed text
        /// also starts with strValue ignoring case; otherwise -1. Only the first hit is checked, so
        /// a hit whose text fails gives -1 even if a later cell would pass. For strValue ERR, a
        /// cell showing Error: disk full matches.
        /// </summary>
        public override int FindRowNumberWithPrefix(string pstrColumn, string strValue, int startRow)
        {
            TalberenLogger.Instance.LogDebug("Find value:" + strValue);
            TalberenLogger.Instance.LogDebug("Find Column:" + pstrColumn);
            int rowfound = -1;
            IRange foundRow = null;
            IRange selectCell = null;
            try
            {
                GetWorkbookLock();
                if (startRow >= 1)
                {

                    foundRow = mobjWorkbook.Worksheets[RowSourceName].Range[pstrColumn + startRow + @":" + pstrColumn + ObjMSOfficeStructure.RowCount];
                    selectCell = mobjWorkbook.Worksheets[RowSourceName].Range[pstrColumn + startRow];
                    foundRow = foundRow.Find(strValue + "*", selectCell, FindLookIn.Formulas, LookAt.Whole, SearchOrder.ByRows, SearchDirection.Next, false);
                    if (foundRow != null)
                    {

                        var strvalue = foundRow.Text;
                        if (strvalue.StartsWith(strValue, StringComparison.OrdinalIgnoreCase))
                        {
                            rowfound = foundRow.Row + 1;
                        }
                    }
                    // A hit on startRow itself is reported as -1, so only rows after the start
                    // cell are returned.
                    if (rowfound == startRow)
                    {
                        rowfound = -1;
                    }
                }
                else
                {
                    // Row 1 is tested directly because the follow-up search from row 1 reports a
                    // hit in row 1 as -1.
                    var str = ReadCell(pstrColumn + "1");
                    if (str.StartsWith(strValue, StringComparison.OrdinalIgnoreCase))
                    {
                        rowfound = 1;
                    }
                    else
                    {
                        rowfound = FindRowNumberWithPrefix(pstrColumn, strValue, 1);
                    }
                }
                TalberenLogger.Instance.LogDebug("Find value in Row number:" + rowfound.ToString());
            }
            finally
            {
                foundRow = null;
                selectCell = null;
                ReleaseWorkbookLock();
            }

            return rowfound;
        }

    }
}
