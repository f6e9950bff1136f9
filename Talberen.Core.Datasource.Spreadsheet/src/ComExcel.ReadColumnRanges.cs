using System;
using Talberen.Common.Logging;
using System.Collections.Generic;
using Talberen.Core.ClientData.Resources;

using Talberen.Core.FinxServiceProxy.Data.Models;
using Talberen.Core.ClientData;
using Talberen.Core.ClientUtility;
using DataSource = Talberen.Core.ClientData.DataSource;
using ComRetry = Talberen.Core.ClientUtility.ComRetry;
using Microsoft.Extensions.Logging;

namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// Excel implementation with excel para
    /// </summary>
    public partial class ComExcel : Excel
    {
        /// <summary>
        /// Read Range
        /// </summary>
        /// <param name="listRange"></param>
        /// <param name="readPattern"></param>
        /// <returns></returns>
        public override List<CustomColumnProperties> ReadRange(List<CustomColumnProperties> listRange, DataSource.ReadPattern readPattern)
        {
            TalberenLogger.Instance.LogDebug("Entering", string.Empty);

            // The sheet is checked once before the loop so that a missing sheet is raised as an
            // error instead of ending up in each column's fallback value.
            if (this.mobjWorkbook.Worksheets[RowSourceName] == null)
            {
                throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), RowSourceName));
            }

            foreach (CustomColumnProperties columnProperty in listRange)
            {
                try
                {
                    dynamic namedRange = null;
                    try
                    {
                        // Names are looked up on the sheet first, so a sheet-level name wins over
                        // a workbook-level name with the same text; the workbook lookup runs only
                        // when the sheet lookup throws.
                        namedRange = this.mobjWorkbook.Worksheets[RowSourceName].Names.Item[columnProperty.Name].RefersToRange;
                    }
                    catch
                    {
                        namedRange = this.mobjWorkbook.Names.Item[columnProperty.Name].RefersToRange;
                    }

                    // Numeric columns always take Value, so they keep the raw number rather than
                    // the formatted text, whatever the read mode.
                    if (readPattern == DataSource.ReadPattern.ReadValue || columnProperty.DataType == ColumnDataType.Integer || columnProperty.DataType == ColumnDataType.Decimal)                       
                    {
                        // Cell.Value return string if Cell is Text format or not in original format like date (but cell value in system date format)
                        columnProperty.Value = namedRange.Value;
                    }
                    else
                    {
                        // Cell.Text display value and not in date system format                       
                        columnProperty.Value = namedRange.Text;
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one column does not stop the loop; that column gets the value
                    // from ProcessCustomProperties and the rest are still read.
                    columnProperty.Value = ProcessCustomProperties(columnProperty);
                    TalberenLogger.Instance.LogDebug(ex, string.Empty);
                }
            }
            TalberenLogger.Instance.LogDebug("Exiting", string.Empty);
            // The same list comes back, with the Value of each entry filled in.
            return listRange;
        }

        /// <summary>
        /// ReadRangeV1
        /// </summary>
        /// <param name="pstrRange"></param>
        /// <returns></returns>
        public override object[,] ReadRangeV1(string pstrRange)
        {
            object[,] objReadValues = null;
            ComRetry.ComRetryAction.Action.Execute(new Action(() =>
            {
                // A multi-cell range comes back as a two-dimensional array; a single cell is
                // wrapped as a 1x1 grid.
                object objValue = mobjWorkbook.Worksheets[RowSourceName].Range[pstrRange].Value;
                objReadValues = objValue as object[,];
                if (objReadValues == null)
                {
                    objReadValues = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
                    objReadValues[1, 1] = objValue;
                }
            }));
            return objReadValues;
        }
    }
}
