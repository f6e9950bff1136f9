using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using Talberen.Core.ClientData.Resources;
using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// Writes one value through the range write, so the protection, merge and log-column
        /// handling are the same as for a block.
        /// </summary>
        public override void Write(string cell, string value)
        {
            Write(cell, new[,] { { value } });
        }

        /// <summary>
        /// Saves the open workbook in place through Excel.
        /// </summary>
        public override void Save()
        {
            if (mobjWorkbook == null)
            {
                throw new DataSourceException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_OpenDataFile"));
            }
            ComRetryAction.Action.Execute(() => { mobjWorkbook.Save(); });
        }

        /// <summary>
        /// Returns an empty table whose columns are the header cells (first used row) of the sheet.
        /// </summary>
        public override DataTable GetTableSchema(string strTableName)
        {
            object header = null;
            ComRetryAction.Action.Execute(() => { header = mobjWorkbook.Worksheets[strTableName].UsedRange.Rows[1].Value; });
            DataTable schema = new DataTable(strTableName);
            foreach (object name in header as object[,] ?? new[,] { { header } })
            {
                schema.Columns.Add(Convert.ToString(name), typeof(string));
            }
            return schema;
        }

        /// <summary>
        /// Maps the number format of the cell at the zero-based offset from A1 to a column type
        /// name, as the SpreadsheetGear data source does.
        /// </summary>
        public override string GetRangeFormattingInfo(int rowOffset, int colOffset)
        {
            if (mobjWorkbook == null || mobjWorkbook.Worksheets[RowSourceName] == null)
            {
                throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_SheetNotExist"), RowSourceName));
            }
            string numberFormat = string.Empty;
            object value = null;
            ComRetryAction.Action.Execute(() =>
            {
                dynamic cell = mobjWorkbook.Worksheets[RowSourceName].Range["A1"].Offset[rowOffset, colOffset];
                numberFormat = Convert.ToString(cell.NumberFormat).ToLowerInvariant();
                value = cell.Value;
            });
            if (numberFormat == "general" || numberFormat == "@")
            {
                return "String(max)";
            }
            bool isDate = numberFormat.IndexOfAny(new[] { 'd', 'y' }) >= 0;
            if (isDate)
            {
                return numberFormat.IndexOfAny(new[] { 'h', 's' }) >= 0 ? "DateTime" : "Date";
            }
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture).Contains(".") ? "Decimal" : "int";
        }

        /// <summary>
        /// Names each field's column (row 1 of the current sheet) in the workbook, then evaluates
        /// the formula with those names. Excel returns an error value as an Int32 code.
        /// </summary>
        public override bool EvaluateFormulaByCustomNames(string formula, Dictionary<string, string> fields)
        {
            foreach (KeyValuePair<string, string> fieldPair in fields)
            {
                try
                {
                    string uniqueCellName = "='" + RowSourceName.Replace("'", "''") + "'!$" + fieldPair.Value + "$1";
                    ComRetryAction.Action.Execute(() => { mobjWorkbook.Names.Add(fieldPair.Key, uniqueCellName); });
                }
                catch (COMException)
                {
                    // A name that is already defined is kept as it is.
                }
            }

            try
            {
                object formulaValue = null;
                ComRetryAction.Action.Execute(() => { formulaValue = mobjWorkbook.Worksheets[RowSourceName].Evaluate(formula); });
                return formulaValue != null && !(formulaValue is int);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
