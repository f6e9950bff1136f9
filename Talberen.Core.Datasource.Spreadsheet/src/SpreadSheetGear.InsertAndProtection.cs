/*
 * Inserts cells into the worksheet named by RowSourceName, finds the first blank row of its used
 * range, converts formula separators to the workbook culture, and protects or unprotects the
 * workbook structure. Every method that reads or changes the workbook holds a lock for the
 * duration and releases it in a finally block. Insert and GetUsedRows use the GetWorkbookLock and
 * ReleaseWorkbookLock helpers. The protection methods lock the WorkbookSet directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;
using Talberen.Core.ClientData.DataSource;
using Excel = Talberen.Core.Datasource.Spreadsheet.Excel;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class SpreadSheetGear : Excel
    {
        /// <summary>
        /// This function will insert row into work sheet
        /// </summary>
        /// <param name="lstSelectedCells">Selected cell values from work sheet</param>
        public override void Insert(List<string> lstSelectedCells)
        {
            try
            {
                // Taken inside the try so the finally block releases the lock even if an insert
                // throws.
                GetWorkbookLock();
                var cells = mobjWorkbook.Worksheets[this.RowSourceName].Cells;
                // Addresses are handled in batches of 30, and the loop below runs count + 1 times.
                // With 65 addresses, count is 2, giving batches 0–29, 30–59 and 60–64. With
                // exactly 60, the third batch is empty.
                var count = lstSelectedCells.Count / 30;

                for (var i = 0; i <= count; i++)
                {
                    // Distinct removes duplicates only within one batch of 30, so an address
                    // repeated in two batches is inserted twice.
                    var rows = lstSelectedCells.Skip(i * 30).Take(30).Distinct().ToList();
                    for (var j = 0; j < rows.Count; j++)
                    {
                        // Each insert shifts the cells below it down, so later addresses in the
                        // list act on the already shifted sheet.
                        cells[rows[j]].Insert(SpreadsheetGear.InsertShiftDirection.Down);
                    }
                }
            }
            finally
            {
                ReleaseWorkbookLock();
            }
        }
        /// <summary>
        /// Function returns used worksheet rows count
        /// </summary>
        /// <param name="strMappedValue">All Mapped values</param>
        /// <returns>Used rows count</returns>
        public override int GetUsedRows(List<string> strMappedValue, int startRow)
        {
            var rowCount = -1;
            var lastRow = -1;
            // Sorts the caller's list in place.
            strMappedValue.Sort();
            var firstColumn = strMappedValue.First();
            var lastColumn = strMappedValue.Last();
            try
            {
                GetWorkbookLock();
                var worksheet = mobjWorkbook.Worksheets[this.RowSourceName];
                var usedRange = worksheet.UsedRange;
                // The IValues view reads raw cell values by row and column index without building
                // range objects.
                var wsValue = (SpreadsheetGear.Advanced.Cells.IValues)worksheet;
                var i = usedRange.Row;   // start from first used row
                var size = usedRange.Row + (usedRange.RowCount - 1);
                var j = usedRange.Column; 
                var size1 = usedRange.Column + (usedRange.ColumnCount - 1);
                var rStart = i;
                // The scan starts at the first used row and stops before index size, the last used
                // row.
                for (i = rStart; i < size; i++) // check cells in all rows
                {
                    // A row is checked further only when its value at column index 1 is null or
                    // prints as empty text.
                    if (wsValue[i, 1] == null || string.IsNullOrEmpty(wsValue[i, 1].ToString()))
                    {
                        //last row
                        var isRowEmpty = false;
                        for (var k = j; k < size1; k++)
                        {
                            //Cell value check
                            if (wsValue[i, k] != null)
                            {
                                if (!string.IsNullOrEmpty(wsValue[i, k].ToString()))
                                {
                                    // Despite its name, isRowEmpty becomes true as soon as any
                                    // cell in the used columns has text, meaning the row has data.
                                    isRowEmpty = true;
                                    break;
                                }
                            }
                        }
                        if (!isRowEmpty)
                        {
                            // Records the first row whose checked cells are all blank and ends the
                            // scan.
                            rowCount = i;
                            break;
                        }
                    }
                }
                TalberenLogger.Instance.LogDebug("Find value in Row number:" + rowCount.ToString());
            }
            finally
            {
                ReleaseWorkbookLock();
            }
            if (rowCount != -1)
            {
                // The index is offset by startRow. A blank row at index 5 with startRow 2 returns
                // 6.
                rowCount = rowCount + startRow - 1;
            }
            else
            {
                // When no blank row is found, the method returns -1.
                rowCount = lastRow;
            }
            return rowCount;
        }

        private string GetSSGFormula(string formula)
        {
            var culture = mobjWorkbook.WorkbookSet.Culture;
            if (!String.IsNullOrEmpty(mobjWorkbook.WorkbookSet.Culture.Name))
            {
                // Commas are replaced before periods so that decimal commas added next are not
                // turned into list separators. With list separator ";" and decimal separator ",",
                // "SUM(1.5,2)" becomes "SUM(1,5;2)".
                formula = formula.Replace(",", culture.TextInfo.ListSeparator);
                formula = formula.Replace(".", culture.NumberFormat.NumberDecimalSeparator);
            }

            return formula;
        }

        /// <summary>
        /// Unprotects sheet structure.
        /// </summary>
        /// <param name="password">Password to unprotect structure.</param>
        public override void UnprotectWBStructure(string password)
        {
            mobjWorkbook.WorkbookSet.GetLock();
            try
            {
                mobjWorkbook.Unprotect(password);
            }
            finally
            {
                mobjWorkbook.WorkbookSet.ReleaseLock();
            }
        }

        /// <summary>
        /// Protect sheet structure.
        /// </summary>
        /// <param name="password">Password to protect structure.</param>
        public override void ProtectWBStructure(string password)
        {
            mobjWorkbook.WorkbookSet.GetLock();
            try
            {
                // The arguments protect the workbook structure but not its windows.
                mobjWorkbook.Protect(password, true, false);
            }
            finally
            {
                mobjWorkbook.WorkbookSet.ReleaseLock();
            }
        }

        public override bool EmbeddedSheetExists()
        {
            // The result comes entirely from ifStudioSheetExists.
            return ifStudioSheetExists();
        }
    }
}
