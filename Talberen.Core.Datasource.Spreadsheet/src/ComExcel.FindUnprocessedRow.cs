using System;
using SpreadsheetGear;
using Talberen.Core.ClientUtility;
using Talberen.Core.ClientData;
using Exception = System.Exception;
using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {

        /// <summary>
        /// Returns Row Number for caption which has color format as objColorFormat between startRow & endRow for column as Column Name.
        /// </summary>
        /// <param name="pstrColumn">Column name with respected caption color you want to find to get Row number.</param>
        /// <param name="startRow">Starting index of the row</param>
        /// <param name="endRow">ending index of the row</param>
        /// <param name="emptyRowThreshold">Allowable empty row count that can exist before reaching the error row</param>
        /// <returns>Returns Row Number for Given Color</returns>
        public override int FindRowNumberForErrorUnprocessed(string pstrColumn, int startRow, int endRow, string errorPrefix = "", double objColorFormat = 0, int emptyRowThreshold = 0)
        {
            int result = -1;
            dynamic objRange = null;
            
            try
            {
                // Worksheet rows start at 1, so lower start values are raised to 1.
                if (startRow < 1)
                {
                    startRow = 1;
                }

                int emptyRowCount = 0;

                //Default value
                if (emptyRowThreshold == 0)
                    emptyRowThreshold = 50;

                for (int i = startRow; i <= endRow; i++)
                {
                    //Exit early if we have too many empty rows (likely we have an issue)
                    if (emptyRowCount == emptyRowThreshold)
                    {
                        result = -1;
                        break;
                    }

                    double colorValue = 0;

                    string cellContent = string.Empty;

                    // The sheet is looked up again on every row, inside the loop.
                    dynamic excel = ((dynamic)mobjWorkbook).Worksheets[RowSourceName];

                    ComRetryAction.Action.Execute(() =>
                    {
                        objRange = excel.Range[pstrColumn + i];
                        colorValue = Convert.ToDouble(objRange.Interior.Color);

                        cellContent = (objRange == null) ? string.Empty : objRange.Text;
                    });

                    double rowCount = 0;
                    ComRetryAction.Action.Execute(() =>
                    {
                        rowCount = ((dynamic)excelApp).WorksheetFunction.CountA(objRange.EntireRow);
                    });

                    var hasErrorPrefix = false;
                    if (string.IsNullOrEmpty(errorPrefix))
                    {
                        // With no prefix given, the interior colour must equal objColorFormat
                        // exactly; the default of 0 matches cells whose colour reads as 0.
                        hasErrorPrefix = (colorValue == objColorFormat || string.IsNullOrEmpty(cellContent));
                    }
                    else
                    {
                        // The prefix test ignores case and uses invariant culture, so "ERR" and
                        // "err" both match a prefix of "Err".
                        hasErrorPrefix = (string.IsNullOrEmpty(cellContent) || cellContent.StartsWith(errorPrefix, StringComparison.InvariantCultureIgnoreCase));
                    }

                    // A row counts only if CountA finds any non-empty cell in it; an empty target
                    // cell in an otherwise filled row also matches, so a blank cell is treated as
                    // the error row.
                    if (hasErrorPrefix && rowCount != 0)
                    {
                        //Caption row for error found now return row number.
                        result = objRange.Row;
                        break;
                    }
                    else if (rowCount == 0)
                    {
                        // Empty rows only add up while they run in a row; any non-empty row that
                        // does not match resets the count at 94.
                        emptyRowCount++;
                    }
                    else
                    {
                        emptyRowCount = 0;
                    }
                }

            }
            finally
            {
                // Only the last range reference is dropped here; result is still -1 when no row
                // matched or endRow is below startRow.
                objRange = null;
            }

            return result;
        }

    }
}
