/*
 * Scrolls the attached Excel window so a target cell, and optionally a log column, come into view.
 * The target's column and row are read from the worksheet named by RowSourceName and compared with
 * the last column and row of the window's visible range. SmallScroll is called only when the
 * target reaches or nears those edges. Any exception is swallowed and not reported to the caller.
 */
using System;

using System.Diagnostics;

namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// Excel COM Wrapper.
    /// </summary>
    public partial class ComExcel : Excel, IDisposable
    {
        #region Scroll Excel

        /// <summary>
        /// Scrolls Excel
        /// </summary>
        /// <param name="cellDetails"></param>
        /// <param name="logColumnDetails"></param>
        public override void ScrollExcel(string cellDetails, string logColumnDetails)
        {

            try
            {
                if (excelWindow == null) //Process is not running
                { return; }

                int LastColumn = 0;
                int TopRow = 0;
                int ColumnsInVisibleWindow, RowsInVisibleWindow;
                int LastVisibleColumn, LastVisibleRow;

                if (!String.IsNullOrEmpty(logColumnDetails))
                {
                    bool blnIsRangeCell = IsCell(logColumnDetails);
                    // A value that is not a cell reference gets row 1 appended, so it can be
                    // resolved through Range.
                    if (blnIsRangeCell == false) { logColumnDetails = logColumnDetails + "1"; }
                }


                // When a log column is given it sets the horizontal target; otherwise the target
                // cell's own column is used.
                LastColumn = (int)(string.IsNullOrEmpty(logColumnDetails) == false ? mobjWorkbook.Worksheets[RowSourceName]
                                                                                   .Range[logColumnDetails].Column :
                                                                                   mobjWorkbook.Worksheets[RowSourceName]
                                                                                   .Range[cellDetails].Column);

                TopRow = (int)(mobjWorkbook.Worksheets[RowSourceName].Range[cellDetails].Row);

                ColumnsInVisibleWindow = (int)(excelWindow.VisibleRange.Columns.Count);
                RowsInVisibleWindow = (int)(excelWindow.VisibleRange.Rows.Count);
                // Offsetting the visible range by its column count minus one gives its right edge:
                // 10 visible columns starting at column 5 give 14.
                LastVisibleColumn = (int)(excelWindow.VisibleRange.Offset[Type.Missing, ColumnsInVisibleWindow - 1].Column);
                LastVisibleRow = (int)(excelWindow.VisibleRange.Offset[RowsInVisibleWindow - 1, Type.Missing].Row);

                if (LastColumn >= LastVisibleColumn)
                {
                    // SmallScroll moves right by the third count and left by the fourth, so the
                    // net move is LastColumn + 2 − LastVisibleColumn: 14 against 14 moves two
                    // columns.
                    excelWindow.SmallScroll(Type.Missing, Type.Missing, LastColumn + 2, LastVisibleColumn);
                }

                if (TopRow >= LastVisibleRow - 2)
                {
                    if (TopRow == LastVisibleRow - 2)
                    {
                        // When the target sits exactly two rows above the bottom edge, a further
                        // page is added: 20 visible rows ending at 40 turn target 38 into 56, a
                        // net scroll of 16 rows down.
                        TopRow = TopRow + (RowsInVisibleWindow - 2);
                    }

                    excelWindow.SmallScroll(TopRow, LastVisibleRow, Type.Missing, Type.Missing);
                }

            }
            catch
            {

            }

        }

        #endregion
    }
}
