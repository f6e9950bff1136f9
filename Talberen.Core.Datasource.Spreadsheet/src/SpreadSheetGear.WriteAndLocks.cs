/*
 * Writes values, formulas and hyperlinks into cells of the worksheet named by RowSourceName in the
 * SpreadsheetGear workbook held in mobjWorkbook. It also reads cell text and formulas, finds empty
 * rows, totals a column SUMIF-style and copies ranges. Most methods wrap their work in
 * GetWorkbookLock and ReleaseWorkbookLock inside try/finally, and they call one another while
 * inside that pair, so lock calls nest. Cell writes first consult dictSheetProtect and the cell's
 * Locked flag, then AllowEdit, and clear log-column cells before setting the value. Separate
 * helpers hold a read-only handle on the data file and keep a memory copy of a file that has
 * custom XML parts, so those parts can be restored after SpreadsheetGear saves.
 */
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;
using SpreadsheetGear.Collections;
using SpreadsheetGear.Data;
using SpreadsheetGear.Formatting;
using SpreadsheetGear.Shapes;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Data.SqlClient;
using Talberen.Core.ClientData.Resources;
using CustomXMLPart = DocumentFormat.OpenXml.Packaging.CustomXmlPart;

using Talberen.Core.ClientData.DataSource;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Globalization = System.Globalization.CultureInfo;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class SpreadSheetGear : Excel
    {
        #region IDataSource Members

        /// <summary>
        /// Write cell.
        /// </summary>
        /// <param name="cell">
        /// cell address
        /// </param>
        /// <param name="value">
        /// value to write
        /// </param>
        public override void Write(string cell, string value)
        {
            try
            {
                // The lock is taken inside the try so the finally releases it on every path,
                // including the early return for protected cells and the DataSourceException
                // below.
                GetWorkbookLock();
                
                // The workbook culture is logged because it decides how SpreadsheetGear reads the
                // text being written, for example which list separator and decimal mark apply.
                Globalization objCulture = mobjWorkbook.WorkbookSet.Culture;
                TalberenLogger.Instance.LogDebug($"CultureInfo in Write is {objCulture.Name} and List Separator is {objCulture.TextInfo.ListSeparator} and CultureInfo Details are {objCulture.ToString()}");

                // The cell address is resolved only on the worksheet named by RowSourceName, not
                // on the active sheet.
                IRange range = mobjWorkbook.Worksheets[RowSourceName].Range[cell];                

                // A cell that is locked on a sheet flagged as protected in dictSheetProtect is
                // skipped without error. This check runs before AllowEdit, so such a cell never
                // reaches the exception below.
                if (CheckRangeProtected(range))
                {
                    return;
                }

                TalberenLogger.Instance.LogDebug("Writing in cell Range:" + cell);
                TalberenLogger.Instance.LogDebug("Writing value:" + value);

                // Any other cell that SpreadsheetGear reports as not editable stops the write with
                // a DataSourceException built from a localized resource and the workbook name.
                if (!(range.AllowEdit))
                {
                    // Datafile is not correct...
                    throw new DataSourceException(string.Format(CoreResourceLocator.
                        Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ReadOnlyFile"), 
                        mobjWorkbook.Name));
                }

                // For log columns the old cell is cleared first. A protected sheet loses only the
                // contents, while an unprotected sheet loses formats only when CanChangeFormat
                // allows it. Failures here are swallowed so the value is still written.
                if (IsLogColumn)
                {
                    try
                    {
                        if (WorksheetProtected)
                        {
                            range.ClearContents();
                        }
                        else if (CanChangeFormat)
                        {
                            range.ClearFormats();
                        }
                    }
                    catch
                    {
                    }
                }

                // 32767 is the largest number of characters an Excel cell can hold. A longer value
                // is cut to its first 32767 characters instead of failing.
                if (value.Length > 32767)
                {
                    value = value.Substring(0, 32767);
                }

                // Setting Value lets SpreadsheetGear parse the string under the workbook culture,
                // so text such as a number or date may be stored as that type.
                range.Value = value;

                // Wrap text is switched on after every successful write, whether or not the cell
                // was cleared first.
                range.WrapText = true;
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Puts a formula into strRange. A stored-form formula is converted through GetSSGFormula,
        /// and formulaLocal is used as given only when formulaStored is null or empty. Any failure
        /// is logged and rethrown as a plain Exception carrying the localized
        /// IDC_TransformFormulaError text.
        /// </summary>
        public override void WriteFormula(string formulaLocal, string formulaStored, string strRange, string cellFormat)
        {
            try
            {
                GetWorkbookLock();

                string strFormula = string.Empty;
                if (string.IsNullOrEmpty(formulaStored))
                {
                    strFormula = formulaLocal;
                }
                else
                {
                    strFormula = GetSSGFormula(formulaStored);
                }

                // The whole range is cleared first, values and formats, so no earlier content or
                // number format survives under the new formula.
                mobjWorkbook.Worksheets[RowSourceName].Range[strRange].Clear(); //220901
                mobjWorkbook.Worksheets[RowSourceName].Range[strRange].Formula = strFormula;
                // Whitespace before each '=' and any whitespace or '(' after it are collapsed into
                // a single '='. For example " = (TODAY()" becomes "=TODAY()", so the date test
                // below matches despite spacing or extra parentheses.
                string removewhitespace = Regex.Replace(strFormula, @"[\s\t]*[=][\s\t(]*", "=");
                // Only formulas that start with DATE( or TODAY(, in any letter case, receive
                // cellFormat as their number format. Other formulas keep the format the Clear left
                // behind.
                if (removewhitespace.StartsWith("=DATE(", StringComparison.InvariantCultureIgnoreCase) || removewhitespace.StartsWith("=TODAY(", StringComparison.InvariantCultureIgnoreCase))
                {
                    mobjWorkbook.Worksheets[RowSourceName].Range[strRange].NumberFormat = cellFormat;
                }
            }
            catch (Exception ex)
            {
                string str = CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDC_TransformFormulaError");
                TalberenLogger.Instance.LogError(str, ex);
                throw new Exception(str);
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }
        /// <summary>
        /// Returns the formula text of strRange on the RowSourceName sheet. A bad address or any
        /// other failure yields an empty string instead of an exception.
        /// </summary>
        public override string GetNextRowFormula(string strRange)
        {
            string result = string.Empty;
            try
            {
                GetWorkbookLock();

                result = mobjWorkbook.Worksheets[RowSourceName].Range[strRange].Formula;
            }
            catch
            {
            }
            finally
            {
                //release lock regardless, dont return before this step
                ReleaseWorkbookLock();
            }

            return result;
        }

        public override void WriteValueasComment(string cell, string pstrComment)
        {
        }

        /// <summary>
        /// This function is used to check the cell range merge with others or not. 
        /// If cell range product of merge then return true.
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        public override bool MergeCellExist(string range)
        {
            try
            {
                GetWorkbookLock();
                return IsMergeCellExist(range);
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Reports the MergeCells flag of the given range on the RowSourceName sheet. An invalid
        /// address lets SpreadsheetGear's exception pass to the caller after the lock is released.
        /// </summary>
        private bool IsMergeCellExist(string range)
        {
            try
            {
                GetWorkbookLock();
                IRange pobjRange = mobjWorkbook.Worksheets[RowSourceName].Range[range];
                return pobjRange.MergeCells;
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }
        #endregion

        /// <summary>
        /// Workbook Maintain culture information for internal use && Three Default is Excel Local Culture Data.
        /// DataDate property, DataDefaults table, when written to the excel slot, did not write
        /// exactly as intended (format lost).
        /// REASON: this fix was toexpect correct behaviour for another fault, which got fixed by enabling 
        /// Excel date exception handling
        /// </summary>
        /// <param name="strValues"></param>
        private void ModifyDate<T>(T[,] strValues)
        {
            for (int i = 0; i < strValues.GetLength(0); i++)
            {
                for (int j = 0; j < strValues.GetLength(1); j++)
                {
                    object tmpStrValue = strValues.GetValue(i, j);
                    if (tmpStrValue is DateTime)
                    {
                        if (((DateTime)tmpStrValue).Equals(DateTime.MinValue))
                        {
                            strValues.SetValue(String.Empty, i, j);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Checks that a workbook is open and that it contains a sheet named RowSourceName,
        /// throwing a localized DataSourceException for each failure.
        /// </summary>
        private void ValidateObjects()
        {
            // The null check comes before GetWorkbookLock because the lock goes through
            // mobjWorkbook.WorkbookSet.
            if (mobjWorkbook == null)
            {
                throw new DataSourceException(CoreResourceLocator.
                    Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_OpenDataFile"));
            }

            try
            {
                GetWorkbookLock();

                //array index out of bound exception is thrown repetitively in KTree
                // so we are returning error message incase we can't find any sheet name at all in data source
                bool flag = false;
                int count = mobjWorkbook.Worksheets.Count;
                // The names are compared ignoring case under the current culture, so "Data"
                // matches a sheet called "DATA". The loop stops at the first match.
                for (int i = 0; i < count; i++)
                {
                    if (mobjWorkbook.Worksheets[i].Name.Equals(RowSourceName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), RowSourceName));
                }
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }


        /// <summary>
        /// Check Cell Read Only or Not.
        /// </summary>
        /// <param name="pstrRange">
        /// Cell address
        /// </param>
        /// <returns>
        /// bool cell protected
        /// </returns>
        private bool CheckRangeProtected(string pstrRange)
        {
            Boolean blnRangeProtected = false;

            try
            {
                GetWorkbookLock();

                if (dictSheetProtect.ContainsKey(RowSourceName))
                {
                    IRange range = mobjWorkbook.Worksheets[RowSourceName].Range[pstrRange];
                    blnRangeProtected = CheckRangeProtected(range);
                }
            }
            finally
            {
                ReleaseWorkbookLock();
            }

            return blnRangeProtected;
        }

        /// <summary>
        /// Returns true only when dictSheetProtect holds true for the current sheet and the range's
        /// Locked flag is true. A missing entry, a false entry or an unlocked cell all give false.
        /// </summary>
        private bool CheckRangeProtected(IRange pobjRange)
        {
            try
            {
                GetWorkbookLock();

                if (dictSheetProtect.ContainsKey(RowSourceName))
                {
                    if (dictSheetProtect[RowSourceName].Equals(true) && pobjRange.Locked.Equals(true))
                    {
                        return true;
                    }
                }
            }
            finally
            {
                ReleaseWorkbookLock();
            }

            return false;
        }

        /// <summary>
        /// Reads one cell as a string. With the WYSIWYG read pattern it takes the formatted Text as
        /// displayed, and otherwise it takes the raw Value converted with ToString.
        /// </summary>
        private string ReadCell(string pstrCellAddress)
        {
            string strValue = string.Empty;
            Object objValue = null;
            try
            {
                GetWorkbookLock();

                Globalization objCulture = mobjWorkbook.WorkbookSet.Culture;
                TalberenLogger.Instance.LogDebug($"CultureInfo in ReadCell is {objCulture.Name} and List Separator is {objCulture.TextInfo.ListSeparator} and CultureInfo Details are {objCulture.ToString()}");
                if (ObjDataSourceConfig.ObjReadPattern == ReadPattern.WYSIWYG)
                {
                    objValue = mobjWorkbook.Worksheets[RowSourceName].Range[pstrCellAddress].Text;
                }
                else
                {
                    objValue = mobjWorkbook.Worksheets[RowSourceName].Range[pstrCellAddress].Value;
                }
            }
            catch
            {
                //wrong address
            }
            finally
            {
                ReleaseWorkbookLock();
            }

            if (objValue == null)
            {
                strValue = string.Empty;
            }
            else
            {
                strValue = objValue.ToString();
            }

            return strValue;
        }

        #region "Maintain Lock on File"
        /// <summary>
        /// Keeps a FileStream open on DataSourceName with FileShare.Read, so while it is held other
        /// opens of the file can only read. It acts only when the source is already open, not
        /// read-only, the file exists and no stream is held yet, so repeated calls do not open a
        /// second handle. Errors are ignored and leave fileStream null.
        /// </summary>
        private void GetLockOnDataFile()
        {
            try
            {
                if (alreadyOpen && !ReadOnly && fileStream == null)
                {
                    if (File.Exists(DataSourceName))
                    {
                        System.IO.FileInfo fileinfo = new System.IO.FileInfo(DataSourceName);
                        fileStream = fileinfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closes and drops the held stream and resets the field to null, so GetLockOnDataFile can
        /// take the handle again later. It does nothing when no stream is held.
        /// </summary>
        private void ReleaseLockOnDataFile()
        {
            try
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                }
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Searches one column from startRow for the first row with no value and returns that index
        /// plus one. For example, a used range starting at row 0 with RowCount 10 gives a last row
        /// of 9, and if startRow is 1 and index 4 is the first empty cell, the result is 5.
        /// </summary>
        int FindEmptyRowNumber(int startRow, string column)
        {
            //Returns Row Number of next blank row
            try
            {
                GetWorkbookLock();

                IWorksheet objSheet = mobjWorkbook.Worksheets[RowSourceName];
                IRange objUsedRange = objSheet.UsedRange;
                // The sheet is cast to IValues, whose indexer takes zero-based row and column
                // numbers and returns null for a cell that holds no value.
                IValues objValues = (IValues)objSheet;

                int retValue = -1;
                // The last used row and column are computed inclusively: Row plus RowCount minus
                // one.
                int totalRowCount = objUsedRange.Row + (objUsedRange.RowCount - 1);
                int totalColCount = objUsedRange.Column + (objUsedRange.ColumnCount - 1);

                int columnNo = ExcelUtility.GetColumnNumberForSSG(column) - 1;

                if (totalRowCount >= startRow)
                {
                    // When the requested column lies past the used columns, startRow + 1 is
                    // returned at once. When startRow lies past the last used row, or no empty
                    // cell is found in the used rows, the result stays -1.
                    if (totalColCount >= columnNo)
                    {
                        for (int i = startRow; i <= totalRowCount; i++)
                        {
                            IValue iValue = objValues[i, columnNo];
                            if (iValue == null)
                            {
                                retValue = i + 1;
                                break;
                            }
                        }
                    }
                    else
                    {
                        //column does not exists, so return the row following headers. Row# = 1
                        return startRow + 1;
                    }
                }

                return retValue;
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Execute Thread will Call this function. For Changing the state variable.
        /// </summary>
        private void GetWorkbookLock()
        {
            // Exceptions from SpreadsheetGear's GetLock are swallowed, so callers go on even if
            // the lock could not be taken. Each call is matched by one ReleaseWorkbookLock in a
            // finally block.
            try
            {
                mobjWorkbook.WorkbookSet.GetLock();
            }
            catch
            {
                //file read-only or modifications in spreadhseet.
            }
        }

        /// <summary>
        /// Execute Thread will Call this function. For Changing the state variable.
        /// </summary>
        private void ReleaseWorkbookLock()
        {
            try
            {
                // Failures while releasing are swallowed too, so a finally block calling this
                // never throws from here.
                mobjWorkbook.WorkbookSet.ReleaseLock();
            }
            catch
            {
                //file read-only or modifications in spreadhseet.
            }
        }

        /// <summary>
        /// In case the source spreadsheet contain the customxmlpart
        /// the SpreadsheetGear component will remove the customxmlparts before saving
        /// so to fix that issue we read the bytes of the source document if the customxmlpats are there
        /// and then write into datasource before accessing the datasource using SpreadsheetGear
        /// PreRequisite : call this function before accessing the workbook using SpreadsheetGear component
        /// </summary>
        MemoryStream GetSourceDocumentMemoryStream()
        {
            try
            {
                System.IO.MemoryStream data = null;

                bool hasCustomXmlParts = CheckForCustomXMLParts();

                if (hasCustomXmlParts)
                {
                    data = new System.IO.MemoryStream();

                    // FileShare.ReadWrite lets this open succeed while GetLockOnDataFile's read
                    // handle, or another writer, still has the file open.
                    using (System.IO.FileStream f = new System.IO.FileStream(DataSourceName, FileMode.Open,
                        FileAccess.Read, FileShare.ReadWrite))
                    {

                        // After CopyTo the stream position is at the end of the copied bytes, not
                        // at the start.
                        f.CopyTo(data);
                    }
                    return data;
                }

            }
            catch
            {
                //Ignore exception
            }

            return null;
        }

        /// <summary>
        ///  restores the customxmlparts after the source spreadsheet is saved
        ///  by SpreadSheetGear works
        ///  call this function after accessing the workbook using SpreadSheetGear component
        /// </summary>
        void RestoreCustomXMLPartsOnSave(System.IO.MemoryStream memoryStream)
        {
            try
            {
                if (memoryStream != null)
                {
                    try
                    {
                        RestoreCustomXMLParts(memoryStream);
                    }
                    finally
                    {
                        memoryStream.Close();
                        memoryStream.Dispose();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Like FindEmptyRowNumber, but the search stops at endrow, and a startRow past the
        /// searched range returns startRow + 1 instead of -1.
        /// </summary>
        public override int FindRowNumberEmpty(string pstrColumn, int startRow, int endrow)
        {
            TalberenLogger.Instance.LogDebug("Find Column:" + pstrColumn);
            try
            {
                GetWorkbookLock();

                IWorksheet objSheet = mobjWorkbook.Worksheets[RowSourceName];
                IRange objUsedRange = objSheet.UsedRange;
                IValues objValues = (IValues)objSheet;

                int retValue = -1;
                // Here the bound is Row plus RowCount without the minus one, then capped at
                // endrow. For example, Row 0 and RowCount 10 give 10, and with endrow 7 the loop
                // checks rows startRow through 7 inclusive.
                int totalRowCount = objUsedRange.Row + (objUsedRange.RowCount);
                totalRowCount = totalRowCount > endrow ? endrow : totalRowCount;
                int columnNo = ExcelUtility.GetColumnNumberForSSG(pstrColumn) - 1;

                if (totalRowCount >= startRow)
                {
                    for (int i = startRow; i <= totalRowCount; i++)
                    {
                        IValue iValue = objValues[i, columnNo];
                        if (iValue == null)
                        {
                            retValue = i + 1;
                            break;
                        }
                    }
                }
                else if (totalRowCount < startRow)
                {
                    retValue = startRow + 1;
                }

                return retValue;
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }
        /// <summary>
        /// Follows the same order as Write: skip protected locked cells, reject cells that are not
        /// editable, then clear log-column cells. Unlike Write, on an unprotected sheet it clears
        /// formats without checking CanChangeFormat and logs any clearing error instead of ignoring
        /// it. Value is not cut to 32767 characters here.
        /// </summary>
        public override void WriteHyperlink(string cell, string value)
        {
            try
            {
                GetWorkbookLock();
                IRange range = mobjWorkbook.Worksheets[RowSourceName].Range[cell];

                if (CheckRangeProtected(range))
                {
                    return;
                }

                TalberenLogger.Instance.LogDebug("Writing in cell Range:" + cell);
                TalberenLogger.Instance.LogDebug("Writing hyperlink:" + value);

                if (!(range.AllowEdit))
                {
                    //Datafile is not correct...
                    throw new DataSourceException(string.Format(CoreResourceLocator.
                        Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ReadOnlyFile"),
                        mobjWorkbook.Name));
                }

                if (IsLogColumn)
                {
                    try
                    {
                        if (WorksheetProtected)
                        {
                            range.ClearContents();
                        }
                        else
                        {
                            range.ClearFormats();
                        }
                    }
                    catch (Exception ex)
                    {
                        TalberenLogger.Instance.LogError("Error while clearing range and formats spreadsheet : ", ex);
                    }
                }
                // The hyperlink gets the value as its address and as its display text. The
                // leading quote makes the value show as text instead of being read as a number or
                // formula.
                range.Hyperlinks.Add(range, value, null, null, "'" + value);
                range.WrapText = true;
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// EvaluateSumIf IF 95936
        /// </summary>
        /// <param name="range1"></param>
        /// <param name="range2"></param>
        /// <param name="conditiononrange2"></param>
        /// <returns></returns>
        public override Object EvaluateSumIf(string range1, string range2, string conditiononrange2)
        {
            try
            {
                GetWorkbookLock();

                Globalization objCulture = mobjWorkbook.WorkbookSet.Culture;
                TalberenLogger.Instance.LogDebug($"CultureInfo in EvaluateSumIf is {objCulture.Name} and List Separator is {objCulture.TextInfo.ListSeparator} and CultureInfo Details are {objCulture.ToString()}");
                Globalization DefaultCulture = mobjWorkbook.WorkbookSet.Culture;
                bool defaultoncolumnA = false;

                //If only one range is provided , then range2 is the end point.
                if (string.IsNullOrEmpty(range1) && !string.IsNullOrEmpty(range2))
                {
                    range1 = range2;
                }
                else if (string.IsNullOrEmpty(range2) && !string.IsNullOrEmpty(range1))
                {
                    range2 = range1;
                    defaultoncolumnA = true;
                }

                string[] range1values = range1.Split(':'); //A1:F6
                string[] range2values = range2.Split(':');
                // Only range2's row span and the column letter of each range's first cell are
                // used. Rows are walked in step, so range1's own row numbers are ignored.
                long startingrow2 = ExcelUtility.GetRowNumberFromCell(range2values[0]);  // get the from range (start point) row number
                long endingrow2 = ExcelUtility.GetRowNumberFromCell(range2values[1]); // get the end range (end point) row number 
                string cellvaluerow2 = ExcelUtility.GetColumnNamefromCell(range2values[0]); // if data is like A2 , T20 , then it returns A,T

                string cellvaluerow1 = ExcelUtility.GetColumnNamefromCell(range1values[0]);
                double sumif = 0;
                for (long rowcount = startingrow2; rowcount <= endingrow2; rowcount++)
                {
                    double sumifrowvalue;
                    try
                    {
                        // Each cell is read through Read as a string and parsed under the workbook
                        // culture, so "1,5" is one and a half under a comma-decimal culture. Text
                        // that fails to parse counts as 0 and is skipped by the nonzero test.
                        sumifrowvalue = double.Parse(Read(cellvaluerow2 + rowcount.ToString().Trim(), false, "String"), DefaultCulture);
                    }
                    catch
                    {
                        sumifrowvalue = 0;
                    }

                    if (sumifrowvalue != 0)
                    {
                        //TRS : 135803
                        if (!defaultoncolumnA)
                        {
                            string temp = Read(cellvaluerow1 + (rowcount).ToString(), false, "String").Trim();
                            // The comparison is ordinal and case-sensitive. Only the cell text is
                            // trimmed, not the condition.
                            if (string.Equals(temp, conditiononrange2))
                            {
                                sumif = sumif + sumifrowvalue;
                            }
                        }
                        else
                        {
                            if (string.Equals(conditiononrange2, ">0"))
                            {
                                if (sumifrowvalue > 0)
                                {
                                    sumif = sumif + sumifrowvalue;
                                }
                            }
                            else if (string.Equals(conditiononrange2, "<0"))
                            {
                                if (sumifrowvalue < 0)
                                {
                                    sumif = sumif + sumifrowvalue;
                                }
                            }
                        }
                    }
                }
                // The total comes back boxed as a double, and is 0 when no row qualifies.
                return sumif;
            }
            finally
            {
                ReleaseWorkbookLock();
            }

        }

        /// <summary>
        /// Copies one cell by reading its text through ReadCell and writing it with Write, so the
        /// read pattern and the write rules, such as skipping protected cells and the
        /// 32767-character cut, both apply. With copyformats the source format is read and passed
        /// to the formatting Write overload.
        /// </summary>
        public override void CopyRangeSourceDestination(string sourcecell, string destinationcell, bool clearsource, bool copyformats)
        {
            try
            {
                GetWorkbookLock();
                string value = ReadCell(sourcecell);
                if (copyformats == true)
                {
                    FormatInfo formatInfo = ReadFormat(sourcecell);
                    Write(destinationcell, value, formatInfo);
                }
                else
                    Write(destinationcell, value);
                // The source is cleared only after the destination has been written, so a failure
                // while writing leaves the source intact. Both its contents and its formats are
                // removed.
                if (clearsource == true)
                {
                    ClearContent(sourcecell);
                    mobjWorkbook.Worksheets[RowSourceName].Range[sourcecell].ClearFormats();
                }
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

        /// <summary>
        /// Copies a whole range with SpreadsheetGear's Copy, pasting values only, so formulas
        /// arrive as their results and formats are not carried. No protection checks run here.
        /// </summary>
        public override void CopyRangeSourceDestination(string sourceRange, string destinationRange)
        {
            try
            {
                GetWorkbookLock();
                mobjWorkbook.Worksheets[RowSourceName].Range[sourceRange].Copy(mobjWorkbook.Worksheets[RowSourceName].Range[destinationRange], SpreadsheetGear.PasteType.Values, SpreadsheetGear.PasteOperation.None, false, false);
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }

    }
}
