/*
 * Copies one cell range to another on the same worksheet of the open workbook through late-bound
 * COM calls, then selects cell A1 and clears Excel's cut/copy mode.
 */
using Microsoft.CSharp.RuntimeBinder;
using SpreadsheetGear;
using System;
using System.Data;
using System.Linq;
using Talberen.Core.ClientData;
using Talberen.Core.ClientInterfaces;
using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// Both addresses are resolved on the sheet named by RowSourceName, so each must be a valid
        /// range address on that sheet.
        /// </summary>
        public override void CopyRangeSourceDestination(string sourceRange, string destinationRange)
        {
            // The copy, paste, reselect and copy-mode reset are passed to the retry helper as one
            // action; copy mode is cleared only after the paste, since the paste relies on the
            // copied range.
            ComRetryAction.Action.Execute(() =>
            {
                ((dynamic)mobjWorkbook).Worksheets[RowSourceName].Range[sourceRange].Copy();
                ((dynamic)mobjWorkbook).Worksheets[RowSourceName].Range[destinationRange].PasteSpecial(
                    12,
                    -4142,
                    false,
                    false);
                ((dynamic)mobjWorkbook).Worksheets[RowSourceName].Select();
                ((dynamic)mobjWorkbook).Worksheets[RowSourceName].Range["A1"].Select();
                ((dynamic)excelApp).CutCopyMode = false;
            });
        }
    }
}
