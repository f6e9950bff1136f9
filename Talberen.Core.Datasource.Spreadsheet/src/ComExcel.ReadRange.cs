/*
 * Reads cell values from the worksheet named by RowSourceName, from a given range or else the used
 * range, and returns them as a two-dimensional object array.
 */
using System;
using Talberen.Core.ClientData.Resources;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        #region Reading
        public override object[,] ReadRange(string range)
        {
            object scriptResult = null;

            // A missing sheet raises DataSourceException with the localized message, formatted
            // with the sheet name.
            if (mobjWorkbook.Worksheets[RowSourceName] == null)
            {
                throw new DataSourceException(string.Format(Talberen.Core.ClientData.Resources.CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), RowSourceName));
            }

            // A null, empty or whitespace range falls back to the sheet's used range.
            if (!string.IsNullOrWhiteSpace(range))
                scriptResult = mobjWorkbook.Worksheets[RowSourceName].Range[range].Value;
            else
                scriptResult = mobjWorkbook.Worksheets[RowSourceName].UsedRange.Value;

            object[,] RowData = scriptResult as object[,];
            // A single cell's Value is a scalar, so it is wrapped in a 1x1 array; a null value
            // stays null.
            if (RowData == null && scriptResult != null) { RowData = new object[,] { { scriptResult } }; }
            return RowData;
        }
        #endregion

    }
}
