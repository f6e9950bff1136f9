/*
 * Finds row extents on the worksheet named by RowSourceName through Excel COM calls, each wrapped
 * in ComRetryAction.Action.Execute. GetUsedRange builds an A1-style range string for one column,
 * from a start row down to the used-range row count. GetUsedRows reads a block spanning the mapped
 * columns into a 2D array and scans it for the first row whose cells are all blank. It then turns
 * that array index into a worksheet row number, or falls back to the used-range row count.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using Talberen.Common.Logging;
using Talberen.Core.ClientUtility;
using Talberen.Core.ClientUtility.ComRetry;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;


namespace Talberen.Core.Datasource.Spreadsheet
{

    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// Assume column is mapped on startRow as header
        /// </summary>
        public string GetUsedRange(int startRow, string mappedColumn)
        {
            int rows = -1;
            string range = string.Empty;
            ComRetryAction.Action.Execute(() =>
            {
                rows = mobjWorkbook.Worksheets[RowSourceName].UsedRange.Rows.Count;
                // The used-range row count serves as the last row number, so column "C", startRow
                // 2 and 40 used rows give "C2:C40".
                range = mappedColumn + startRow + ":" + mappedColumn + rows;
            });
            return range;
        }

        public override int GetUsedRows(List<string> strMappedValue, int startRow)
        {
            int intRowNumber = -1;
            int rows = -1;
            dynamic objRange = null;
            // The caller's list is sorted in place so that its first and last entries become the
            // left and right bounds of the range; an empty list makes First throw.
            strMappedValue.Sort();
            string firstMapped = strMappedValue.First();
            string lasttMapped = strMappedValue.Last();
            try
            {

                ComRetryAction.Action.Execute(() =>
                {
                    rows = mobjWorkbook.Worksheets[RowSourceName].UsedRange.Rows.Count;

                    try
                    {
                        objRange = mobjWorkbook.Worksheets[RowSourceName].Range[firstMapped + startRow + ":" + lasttMapped + rows];
                        if (objRange != null)
                        {
                            // A multi-cell Value comes back as a 1-based 2D array; any other value
                            // falls back to a 1x1 array.
                            object[,] cellValues = objRange.Value as object[,] ?? new object[1, 1];
                            for (int r = cellValues.GetLowerBound(0); r < cellValues.GetUpperBound(0); r++)
                            {
                                // A row gets the full check only when its first mapped column is
                                // blank.
                                if (cellValues[r, 1] == null || string.IsNullOrEmpty(cellValues[r, 1].ToString()))
                                {
                                    // This flag becomes true as soon as any cell in the row has
                                    // text, so false means the whole row is blank.
                                    bool alleEmpty = false;
                                    for (int j = cellValues.GetLowerBound(1); j <= cellValues.GetUpperBound(1); j++)
                                    {
                                        if (cellValues[r, j] != null)
                                        {
                                            if (!string.IsNullOrEmpty(cellValues[r, j].ToString()))
                                            {
                                                alleEmpty = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (!alleEmpty)
                                    {
                                        intRowNumber = r;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        throw;
                    }
                });

                TalberenLogger.Instance.LogDebug("Find value in Row number:" + intRowNumber.ToString());
            }

            finally
            {
                // Drops the reference to the COM range object.
                objRange = null;
            }

            if (intRowNumber != -1)
            {
                // r is 1-based within the range, so startRow 2 and r 5 give worksheet row 6.
                intRowNumber = intRowNumber + startRow - 1;
            }
            else
            {
                // When no blank row is found, the used-range row count is returned instead.
                intRowNumber = rows;
            }
            return intRowNumber;
        }       
    }


}
