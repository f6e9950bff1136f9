/*
 * Finds the first row, below a start row, whose displayed text in one column of the RowSourceName
 * worksheet begins with a prefix, ignoring case, and returns -1 if there is none. Excel's Find
 * with partial matching gathers candidate cells, and each candidate's text is then checked for the
 * prefix, because a partial match also hits text in the middle of a cell. A start row of zero or
 * less checks row 1 directly and then recurses with 1 as the start row.
 */
using System;
using System.Dynamic;
using Microsoft.Extensions.Logging;
using Talberen.Common;
using Talberen.Common.Logging;
using Talberen.Core.ClientInterfaces;
using Talberen.Core.ClientData;
using Talberen.Core.ClientUtility;
using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// This methode will return the row number of the first cell whose text starts with strValue
        /// If not found will return -1
        /// </summary>
        /// <param name="pstrColumn">column</param>
        /// <param name="strValue">FindString</param>
        /// <param name="startRow">row after which the search starts</param>
        /// <returns></returns>
        public override int FindRowNumberWithPrefix(string pstrColumn, string strValue, int startRow)
        {
            // Excel enumeration values passed by position to Range.Find: look in formulas, match
            // part of the cell, search by rows, go forward; the last argument, false, turns off
            // case matching.
            const int xlFormulas = -4123;
            const int xlPart = 2;
            const int xlByRows = 1;
            const int xlNext = 1;

            TalberenLogger.Instance.LogDebug("Find value:" + strValue);
            TalberenLogger.Instance.LogDebug("Find Column:" + pstrColumn);

            int intRowNumber = -1;
            dynamic objRange = null;
            dynamic objRangeAfter = null;
            string txtvalue;

            try
            {
                if (startRow > 0)
                {
                    ComRetryAction.Action.Execute(() =>
                    {
                        // For column "B" and start row 5, the address runs from "B5:B" to the
                        // configured row count.
                        objRange = mobjWorkbook.Worksheets[RowSourceName].Range[pstrColumn + startRow + ":" + pstrColumn + ObjMSOfficeStructure.RowCount];
                        objRangeAfter = mobjWorkbook.Worksheets[RowSourceName].Range[pstrColumn + startRow];
                        // The searched range is kept, because objRange is reused for each hit and
                        // FindNext must be called on the original range.
                        dynamic objSearchRange = objRange;
                        objRange = objRange.Find(strValue, objRangeAfter, xlFormulas, xlPart, xlByRows, xlNext, false);
                        // Find wraps back to the top, so seeing the first address again ends the
                        // loop instead of cycling forever.
                        string strFirstAddress = objRange != null ? (string)objRange.Address : null;

                        while (objRange != null)
                        {
                            if (((string)objRange.Text).StartsWith(strValue, StringComparison.OrdinalIgnoreCase))
                            {
                                intRowNumber = (int)objRange.Row;
                                break;
                            }
                            objRange = objSearchRange.FindNext(objRange);
                            if (objRange != null && (string)objRange.Address == strFirstAddress)
                            {
                                objRange = null;
                            }
                        }
                    });

                    // Wrapping can return the start cell itself, but only rows after startRow
                    // count.
                    if(intRowNumber == startRow)
                    {
                        intRowNumber = -1;
                    }
                }
                else
                {
                    // Row 1 is checked here because the recursive call begins searching after row
                    // 1 and would skip it.
                    txtvalue = ReadCell(pstrColumn + "1");
                    if (txtvalue.StartsWith(strValue, StringComparison.OrdinalIgnoreCase))
                    {
                        intRowNumber = 1;
                    }
                    else
                    {
                        intRowNumber = FindRowNumberWithPrefix(pstrColumn, strValue, 1);
                    }
                }
                TalberenLogger.Instance.LogDebug("Find value in Row number:" + intRowNumber);
            }
            finally
            {
                objRange = null;
                objRangeAfter = null;
            }

            return intRowNumber;
        }
    }
}
