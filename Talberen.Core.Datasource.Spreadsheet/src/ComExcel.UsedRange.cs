/*
 * Reads the values of the used range on the worksheet named by RowSourceName and returns them,
 * with its column count, in a UsedRangeInfo. Any exception, including a missing sheet, is
 * swallowed, so callers then get a UsedRangeInfo with default fields.
 */
using System;
using System.Collections.Concurrent;
using System.Data;

using Talberen.Core.ClientData;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.ClientData.Resources;
using Talberen.Core.ClientUtility;
namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        public override UsedRangeInfo GetUsedRange()
        {
            var usedRangeInfo = new UsedRangeInfo();
            try
            {
                dynamic rgn = null;

                // The exception thrown here is caught below, so a missing sheet yields default
                // info.
                if(mobjWorkbook.Worksheets[RowSourceName] == null)
                {
                    throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), RowSourceName));
                }
                int cols = 0;
                rgn = mobjWorkbook.Worksheets[RowSourceName].UsedRange.Value;
                cols = mobjWorkbook.Worksheets[RowSourceName].UsedRange.Columns.Count;

                // A null rgn leaves range null, and ColumnCount is still set.
                var range = rgn as object[,];

                if (range == null && rgn != null)
                {
                    //If the used range is a single value then we wont get range value as 2D array
                    range = new object[,] { { rgn } };
                }

                usedRangeInfo.ColumnCount = cols;
                usedRangeInfo.UsedRangeValues = range;
            }
            catch (Exception)
            {
                // ignored
            }
            // Both fields are assigned only after every COM call succeeds.
            return usedRangeInfo;
        }
    }

}
