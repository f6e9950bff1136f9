/*
 * Gives the COM-backed Excel datasource its worksheet operations: deleting or activating a named
 * sheet, testing whether a range on the current row-source sheet is blank, and checking the
 * datasource file name's extension. The first three go through the open workbook in mobjWorkbook
 * and run inside ComRetryAction.Action.Execute.
 */
using Microsoft.Extensions.Logging;

using System;

using Talberen.Common.Logging;
using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        public void RemoveSheet(string rowSource)
        {
            ComRetryAction.Action.Execute(() =>
            {
                if (this.mobjWorkbook.Worksheets != null)
                {
                    //Removing sheet
                    this.mobjWorkbook.Worksheets[rowSource].Delete();
                }

            });
        }
        public override void ChangeActiveRowsource(string pstrRowSource)
        {
            ComRetryAction.Action.Execute(() =>
            {
                dynamic rowSource = this.mobjWorkbook.Worksheets[pstrRowSource];
                rowSource.Activate();
            });
        }

        public override bool CheckEmptyRange(string range)
        {
            bool israngeEmpty = true;
            // If any COM call throws, the exception is swallowed and the initial true is kept, so
            // a failure reads as an empty range.
            try
            {
                ComRetryAction.Action.Execute(() =>
                {
                    object range1 = this.mobjWorkbook.Worksheets[RowSourceName].Range[range];
                    long x = this.mobjWorkbook.Worksheets[RowSourceName].Range[range].Count;
                    double y = this.excelApp.WorksheetFunction.CountBlank(range1);
                    // The range is empty when its cell count equals its blank count; for A1:B2,
                    // Count is 4, so CountBlank 4 gives true and 3 gives false.
                    if (x == y)
                    {
                        israngeEmpty = true;
                    }
                    else
                    {
                        israngeEmpty = false;
                    }
                });
            }
            catch
            {
                //ignore
            }
            return israngeEmpty;
        }

        public override bool CheckExtension()
        {
            bool isvalidfile = false;
            // Upper-casing the trimmed name lets the suffix tests work on a stable,
            // whitespace-free string.
            string fileExtension = DataSourceName.Trim().ToUpperInvariant();
            // A backslash before the dot means there is no file name before the extension, and
            // Length > 4 requires at least one character before ".XLS"; for example, "a.xls"
            // (length 5) passes.
            if (fileExtension.EndsWith(".XLS", StringComparison.OrdinalIgnoreCase) &&
                !fileExtension.EndsWith("\\.XLS", StringComparison.OrdinalIgnoreCase) && fileExtension.Length > 4)
            {
                isvalidfile = true;
            }
            else if (ObjMSOfficeStructure.Version > XLVersion.XL2003)
            {
                if (fileExtension.Length > 5)
                {
                    if (fileExtension.EndsWith(".XLSX", StringComparison.OrdinalIgnoreCase) &&
                        !fileExtension.EndsWith("\\.XLSX", StringComparison.OrdinalIgnoreCase))
                    {
                        isvalidfile = true;
                    }
                    else if (fileExtension.EndsWith(".XLSM", StringComparison.OrdinalIgnoreCase) &&
                             !fileExtension.EndsWith("\\.XLSM", StringComparison.OrdinalIgnoreCase))
                    {
                        isvalidfile = true;
                    }
                    else if (fileExtension.EndsWith(".XLSB", StringComparison.OrdinalIgnoreCase) &&
                             !fileExtension.EndsWith("\\.XLSB", StringComparison.OrdinalIgnoreCase))
                    {
                        isvalidfile = true;
                    }
                }
            }

            TalberenLogger.Instance.LogDebug("Excel datasource file extension is valid: " + isvalidfile.ToString());
            return isvalidfile;
        }
    }
}
