using System;
using Talberen.Core.ClientInterfaces;
using Microsoft.Extensions.Logging;
using Talberen.Core.ClientData;
using Microsoft.Win32;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        private dynamic excelWindow;

        /// <summary>
        /// Both scroll amounts are absolute row and column numbers, not visible counts, so a sheet
        /// already scrolled far moves by more than one screen.
        /// </summary>
        public override void ResetExcelScrollPositions(bool resetVerticalScrollBar, bool resetHorizontalScrollBar)
        {
            try
            {
                // On slower system, the excelWindow item
                // will sometimes return null. This code
                // ensures we have a value before processing further.
                if (excelWindow == null)
                {
                    return;
                }

                // Get the number of visible columns and then
                // offset the visible range by that count less one
                // to find the last column visible on screen.
                int colVisibleLastCell = (int)excelWindow.VisibleRange.Columns.Count;
                // Both counts are read before any offset is taken, so each offset uses the size of
                // the same visible range.
                int rowVisibleLastCell = (int)excelWindow.VisibleRange.Rows.Count;
                // Type.Missing leaves the row offset unchanged. For columns 5 to 16 visible, the
                // count is 12, the offset is 11, and Column gives 16.
                colVisibleLastCell = (int)excelWindow.VisibleRange.Offset[Type.Missing, colVisibleLastCell - 1].Column;

                // Get the number of visible rows and then
                // offset the visible range by that count less one
                // to find the last row visible on screen.
                rowVisibleLastCell = (int)excelWindow.VisibleRange.Offset[rowVisibleLastCell - 1, Type.Missing].Row;

				// Determine if scroll bars should be moved and then move the selected 
				// bar by the amount calculated above.
				if (resetVerticalScrollBar | resetHorizontalScrollBar)
				{
					if (resetVerticalScrollBar)
					{
						// Bars are moved independently, so either or both can be requested.
						excelWindow.SmallScroll(Type.Missing, rowVisibleLastCell, Type.Missing, Type.Missing);
					}
					if (resetHorizontalScrollBar)
					{
						excelWindow.SmallScroll(Type.Missing, Type.Missing, Type.Missing, colVisibleLastCell);
					}
				}
            }
            catch
            {
                // No need to bubble this error up to the caller.
            }
        }
    }
}
