/*
 * Looks up a row number in one column of the RowSourceName worksheet between two row bounds by
 * running Excel's Range.Find inside a COM retry wrapper, returning -1 when Find yields no cell.
 */
namespace Talberen.Core.Datasource.Spreadsheet
{
    using System;
    using Microsoft.Win32;
    using Talberen.Core.ClientData;
    using Talberen.Core.ClientUtility;
    using Microsoft.Extensions.Logging;
    using Talberen.Common.Logging;
    using ComRetry = Talberen.Core.ClientUtility.ComRetry;

    public partial class ComExcel : Excel, IDisposable
    {
        public override int FindRowNumberEmpty(string pstrColumn, int startRow, int endrow)
        {
            TalberenLogger.Instance.LogDebug("Find Column:" + pstrColumn);

            // -1 remains the result when Find returns null, so callers must treat -1 as no row
            // found.
            int intRowNumber = -1;

            dynamic objRange = null;

            try
            {
                // The lambda captures objRange and intRowNumber, so each retried attempt
                // overwrites values from earlier attempts.
                ComRetry.ComRetryAction.Action.Execute(() =>
                {
                    // Concatenation builds the address, e.g. column "B" with rows 2 and 50 gives
                    // "B2:B50", both bounds included.
                    objRange = mobjWorkbook.Worksheets[RowSourceName].Range[pstrColumn + startRow + ":" + pstrColumn + endrow];
                    objRange = objRange.Find(null, Type.Missing, -4163, 1, 2, 1, false, false, Type.Missing);

                    if (objRange != null)
                    { intRowNumber = objRange.Row; }
                });


                TalberenLogger.Instance.LogDebug("Find value in Row number:" + intRowNumber);
            }
            finally
            {
                // Clears the local COM range reference even when the retried action throws.
                objRange = null;
            }

            return intRowNumber;
        }
    }
}
