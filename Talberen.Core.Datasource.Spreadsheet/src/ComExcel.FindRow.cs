/*
 * Locates rows in the worksheet named by RowSourceName through Excel COM automation, with each
 * workbook access wrapped in ComRetryAction so it can be retried. FindEmptyRowNumber walks down
 * the sheet in steps of five rows and asks CheckRangeEmpty whether every listed column is blank in
 * the current window. FindRowNumber searches one column with Excel's Range.Find. Both searches
 * stop at ObjMSOfficeStructure.RowCount.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Talberen.Core.ClientUtility.ComRetry;
using Talberen.Common.Logging;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Datasource.Spreadsheet.Excel, IDisposable
    {
        #region public override int FindEmptyRowNumber(List<string> pstrColumn, int emptyRowCount = 1, int startRow = 1)

        /// <summary>
        /// Returns the last row of the first window that is blank in every listed column. Returns 0
        /// once a window would pass RowCount. For example, with columns A and B and startRow 1, a
        /// blank A1:A6 and B1:B6 gives 6.
        /// </summary>
        public override int FindEmptyRowNumber(List<string> pstrColumn, int emptyRowCount = 1, int startRow = 1)
        {
            int colCount = 0;
            bool result = false;
            int intCurrentRow = startRow;
            int columnCount = 0;

            if (pstrColumn != null)
            {
                // With a null or empty list, columnCount stays 0, so the first pass matches at
                // once and startRow + 5 is returned.
                columnCount = pstrColumn.Count;
            }

            while (!result)
            {
                colCount = 0;
                foreach (string strCol in pstrColumn ?? new List<string>())
                {
                    int iRowCount = intCurrentRow + 5;
                    // This bound is checked only inside the column loop, so it never applies when
                    // there are no columns.
                    if (iRowCount > ObjMSOfficeStructure.RowCount)
                    {
                        return 0;
                    }

                    string strRange = $"{strCol}{intCurrentRow}:{strCol}{iRowCount}";

                    if (CheckRangeEmpty(strRange))
                    {
                        colCount++;
                    }
                    else
                    {
                        // One non-blank column rules out this window, so the remaining columns are
                        // not queried.
                        break;
                    }
                }

                // Each range spans six rows but the step is five, so consecutive windows share one
                // row, such as row 6 in A1:A6 and A6:A11.
                intCurrentRow += 5;

                if (colCount == columnCount)
                {
                    break;
                }
            }


            return intCurrentRow;
        }
        #endregion

        #region "protected boolean CheckRangeEmpty(string strRange)

        /// <summary>
        /// Treats a range as empty when Excel's CountBlank equals the range's cell count.
        /// CountBlank also counts cells holding empty text.
        /// </summary>
        protected bool CheckRangeEmpty(string pstrRange)
        {
            object[] args = new object[2];
            dynamic objRange = null;
            dynamic objWorkSheetFns = null;
            bool isEmpty = false;
            object totalCellCount = 0d;
            object blankCellCount = 0d;
            try
            {
                args[0] = pstrRange;
                args[1] = Missing.Value;

                ComRetryAction.Action.Execute(() =>
                {
                    objRange = mobjWorkbook.Worksheets[RowSourceName].Range[pstrRange];
                    objWorkSheetFns = excelApp.WorksheetFunction;

                    totalCellCount = objRange.Count();
                    blankCellCount = objWorkSheetFns.CountBlank(objRange);
                });

                // The COM counts arrive as boxed numbers, with defaults of double, so both are
                // converted to long before they are compared.
                if (Convert.ToInt64(totalCellCount) == Convert.ToInt64(blankCellCount))
                {
                    isEmpty = true;
                }
                else
                {
                    isEmpty = false;
                }
            }
            catch (Exception ex)
            {
              
                // The exception is logged and rethrown, so callers such as FindEmptyRowNumber see
                // the failure.
                TalberenLogger.Instance.LogDebug("Exception occurred :" + ex);
                throw;
            }
            finally
            {
            }
            return isEmpty;
        }
        #endregion
       
        #region "public override int FindRowNumber(string pstrColumn, string strValue, int startRow)"

        /// <summary>
        /// Returns the row of the first cell in the column from startRow to RowCount whose value
        /// matches strValue, ignoring case, or -1 if there is no match.
        /// </summary>
        public override int FindRowNumber(string pstrColumn, string strValue, int startRow)
        {
            TalberenLogger.Instance.LogDebug("Find value:" + strValue);
            TalberenLogger.Instance.LogDebug("Find Column:" + pstrColumn);

            int intRowNumber = -1;
            dynamic objRange = null;
            dynamic objRangeAfter = null;

            try
            {

                if (startRow >= 1)
                {
                    ComRetryAction.Action.Execute(() =>
                    {
                        objRange = this.mobjWorkbook.Worksheets[this.RowSourceName].Range[pstrColumn + startRow + ":" + pstrColumn + this.ObjMSOfficeStructure.RowCount];

                        objRangeAfter = this.mobjWorkbook.Worksheets[this.RowSourceName].Range[pstrColumn + startRow.ToString()];
                        // Because After is the range's first cell, Find starts below it and wraps
                        // around, so a match in startRow itself is returned only when no later row
                        // matches.
                        objRange = objRange.Find(strValue, objRangeAfter, -4163, 1, 1, 1, false);

                        if (objRange != null)
                        {
                            intRowNumber = objRange.Row;
                        }
                    });
                }
                else
                {

                    // When startRow is below 1, cell 1 is compared exactly and case-sensitively
                    // before the search is retried from row 1.
                    string readValue = ReadCell(pstrColumn + "1");

                    if (readValue.Equals(strValue))
                    {
                        intRowNumber = 1;
                    }
                    else
                    {
                        intRowNumber = FindRowNumber(pstrColumn, strValue,1);
                    }

                }

                TalberenLogger.Instance.LogDebug("Find value in Row number:" + intRowNumber.ToString());
                   
                
            }
            finally
            {
                // The COM range references are cleared whether or not the search succeeded.
                objRange = null;
                objRangeAfter = null;
            }
            
            return intRowNumber;
        }
        #endregion

        }
        


}
