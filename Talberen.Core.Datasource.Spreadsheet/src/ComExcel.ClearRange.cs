/*
 * Clears cell contents on the worksheet named by RowSourceName, either for a given range address
 * or for one column between two row numbers. ClearContent resolves the range, leaves protected
 * ranges untouched, rejects ranges that contain merged cells, and checks AllowEdit before
 * clearing. ClearRange builds the address itself and assigns an empty string if ClearContents
 * throws. Every COM access runs through ComRetryAction.
 */
using System;

using Microsoft.Win32;
using Microsoft.Extensions.Logging;
using Talberen.Common.Logging;

using Talberen.Core.ClientUtility.ComRetry;


using Talberen.Core.ClientData.Resources;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        #region Public Methods

        public override void ClearContent(string strRange)
        {
            dynamic objRange = null;
            ComRetryAction.Action.Execute(() => objRange = mobjWorkbook.Worksheets[RowSourceName].Range[strRange]);

            // A protected range is skipped without any exception, so the caller is not told that
            // nothing was cleared.
            if (!(CheckRangeProtected(objRange) == true))
            {
                if (MergeCellExist(strRange))
                {
                    throw new DataSourceException(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_UnableToWriteData"));
                }
                TalberenLogger.Instance.LogDebug("Clearing Content in cell Range:" + strRange);
                ComRetryAction.Action.Execute(() =>
                {
                    // The read-only check runs on each attempt, just before clearing.
                    if (objRange.AllowEdit == false)
                    {
                        throw new DataSourceException(string.Format(CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ReadOnlyFile"), mobjWorkbook.Name));
                    }

                    objRange.ClearContents();
                });
            }
        }

        public override void ClearRange(string strColumn, string strStart, string strEnd)
        {
            ValidateObjects();
            ComRetryAction.Action.Execute(() =>
            {
                try
                {
                    // For example, column "B" with start "2" and end "10" gives the address
                    // "B2:B10".
                    mobjWorkbook.Worksheets[RowSourceName].Range[strColumn + strStart + ":" + strColumn + strEnd].ClearContents();
                }
                catch (Exception) // If the row doesn't exist we end up with "S2IF!A100000" which MS thinks is a constant #NAME error and it blows
                {
                    mobjWorkbook.Worksheets[RowSourceName].Range[strColumn + strStart + ":" + strColumn + strEnd].Value = String.Empty;
                }
            });
        }

        #endregion
    }
}
