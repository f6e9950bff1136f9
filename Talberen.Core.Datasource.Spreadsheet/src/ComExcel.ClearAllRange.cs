/*
 * Clears every cell of the worksheet named by RowSourceName, fetching and clearing the cells
 * through COM retry wrappers, with a protection check first when the sheet protects its contents.
 */
namespace Talberen.Core.Datasource.Spreadsheet
{
    using Talberen.Core.ClientUtility.ComRetry;
    using System;

    /// <summary>
    /// Excel implemented using COM server.
    /// </summary>
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// Clears all rows and columns
        /// </summary>
        public override void ClearAllRange()
        {
            ValidateObjects();

            dynamic objRange = null;

            ComRetryAction.Action.Execute(() =>
            {
                objRange = mobjWorkbook.Worksheets[RowSourceName].Cells;
            });

            // If the retried fetch left the range null, nothing is cleared.
            if (objRange != null)
            {

                // CheckRangeProtected runs only for content-protected sheets, and always before
                // Clear.
                if (mobjWorkbook.Worksheets[RowSourceName].ProtectContents)
                {
                    CheckRangeProtected(objRange);
                }

                ComRetryAction.Action.Execute(() =>
                {
                    objRange.Clear();
                });
            }

        }

    }

}
