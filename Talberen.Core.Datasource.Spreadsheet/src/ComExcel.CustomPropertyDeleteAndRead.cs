/*
 * Deletes a named custom document property from the open workbook, reads a cell through ReadCell,
 * and checks whether a cell's interior colour equals a given value. All workbook access goes
 * through the shared mobjWorkbook field. The colour check also uses the RowSourceName sheet. Both
 * the delete and the colour check catch every exception, so callers never see COM failures.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.InteropServices.ComTypes;
using Talberen.Common.Logging;
using Talberen.Core.ClientUtility.ComRetry;
using ComTypes = System.Runtime.InteropServices.ComTypes;
using Talberen.Core.ClientUtility;

namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// COMExcel Wrapper to open a workbook with COM and control memory disposition.
    /// </summary>
    public partial class ComExcel : Excel, IDisposable
    {
        public override void DeleteWorkBookCustomProperty(string propertyName)
        {
            try
            {
                TalberenLogger.Instance.LogDebug("DeleteWorkBookCustomProperty");
                // Each property's name and value are logged before comparison, so the debug log
                // lists every property up to the match.
                foreach (var item in mobjWorkbook.CustomDocumentProperties)
                {
                    if (item != null)
                    {
                        string name = item.Name;
                        string value = Convert.ToString((object)item.Value);

                        TalberenLogger.Instance.LogDebug($"property: {name}");
                        TalberenLogger.Instance.LogDebug($"Property Value :{value}");
                        // The match ignores case, so "Status" matches "STATUS".
                        if (propertyName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            item.Delete();
                            // Only the first matching property is deleted, and the loop stops
                            // right after the collection has changed.
                            break;
                        }
                    }
                }
                TalberenLogger.Instance.LogDebug("DeleteWorkBookCustomProperty : Completed");
            }
            catch (Exception ex)
            {
                // Failures are only logged as a warning and the caller gets no signal.
                TalberenLogger.Instance.LogWarning("Exception in deleteing custom property of sheet", ex);
            }
        }

        public override string Read(string pstrCellAddress, bool readcache = false, string fieldtypes = "String")
        {
            TalberenLogger.Instance.LogDebug($"Reading cell address:{pstrCellAddress}");
            // The cell is read by ReadCell after the address is logged.
            return ReadCell(pstrCellAddress);
        }

        public override bool IsColorExist(string pstrCellAddress, double color)
        {
            dynamic objRange = null;
            double colorValue = 0;
            bool flag = false;
            try
            {
                // The range lookup and colour read run inside the COM retry policy.
                ComRetryAction.Action.Execute(() =>
                {
                    objRange = mobjWorkbook.Worksheets[RowSourceName].Range[pstrCellAddress];
                    colorValue = Convert.ToDouble(objRange.Interior.Color);
                });
                // This is exact double equality: 255 matches only 255.
                if (colorValue == color)
                {
                    flag = true;
                }
            }
            catch (Exception)
            {

            }
            // If the sheet, range or colour read fails, the result stays false.
            return flag;
        }
    }
}
