/*
 * Lists the open workbook's row sources, reports the sheet, column and row of the cell active in
 * Excel, and shows the Excel window for a given file. The two queries need a workbook to be open
 * (mobjWorkbook set) and throw DataSourceException with a localized message otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Excel = Talberen.Core.Datasource.Spreadsheet.Excel;
using Resources = Talberen.Core.ClientData.Resources;
using Talberen.Core.ClientUtility.ComRetry;
using Talberen.Core.ClientData.Resources;

namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// Class representing Excel using com object model object
    /// </summary>
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// Method to get the rowsources
        /// </summary>
        public override List<string> GetRowsources()
        {
            // Without an open workbook there is nothing to list, so the caller gets the localized
            // open-data-file message instead of an empty list.
            if (mobjWorkbook == null)
            {
                throw new DataSourceException(Resources.CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_OpenDataFile"));
            }
            return MlstRowSources;
        }

        /// <summary>
        /// Method to get selected cell attributes
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, string> GetSelectedCellAttributes()
        {
            Dictionary<string, string> objCellAttribute = new Dictionary<string, string>();
            // The check uses the sheet named RowSourceName, but the values below come from
            // whatever sheet and cell are active in Excel.
            if (mobjWorkbook == null || mobjWorkbook.Worksheets[RowSourceName] == null)
            {
                throw new DataSourceException(string.Format(Resources.CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), RowSourceName));
            }
            // The three COM reads run as one action through ComRetryAction.
            ComRetryAction.Action.Execute(() => {
                objCellAttribute["SHEET"] = this.mobjWorkbook.ActiveSheet.Name;
                // The numeric column index is turned into column-name form by
                // ConvertNumberToColumnName, while the row is stored as its number in text.
                objCellAttribute["COLUMN"] = Excel.ConvertNumberToColumnName((int)this.excelApp.ActiveCell.Column);
                objCellAttribute["ROW"] = this.excelApp.ActiveCell.Row.ToString();
            });
            return objCellAttribute;
        }

        /// <summary>
        /// Method to launch excel applicatoin
        /// </summary>
        /// <param name="filename"></param>
        public override void LaunchApplication(string filename)
        {
            // Only records the file name and makes Excel visible; no file is opened here.
            DataSourceName = filename;
            excelApp.Application.Visible = true;
        }
    }
}
