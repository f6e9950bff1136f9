/*
 * Writes text into a worksheet cell's comment through Excel COM calls, each wrapped in the shared
 * retry action, and exposes the workbook's custom document properties. The workbook and sheet come
 * from the partial class's shared state, mobjWorkbook and RowSourceName.
 */
namespace Talberen.Core.Datasource.Spreadsheet
{
    using System;
    using System.Globalization;
    using Microsoft.Extensions.Logging;
    using Talberen.Core.ClientData.Resources;
    using ComRetry = Talberen.Core.ClientUtility.ComRetry;

    /// <summary>Provides COM interfaces to interact with Excel spreadsheets.</summary>
    public partial class ComExcel : Excel, IDisposable
    {
        #region Public Methods

        /// <inheritdoc />
        public override void WriteValueasComment(string cell, string pstrComment)
        {
            dynamic objRangeCmnt;
            dynamic objRange = null;
            // Looks up the cell range on the sheet named by RowSourceName inside the retry
            // wrapper, as every COM call here does.
            ComRetry.ComRetryAction.Action.Execute(() => { objRange = mobjWorkbook.Worksheets[RowSourceName].Range[cell]; });

            // A protected range is skipped without error or write.
            if (CheckRangeProtected(objRange) != true)
            {
                // An uneditable range raises DataSourceException with the localized read-only
                // message naming the workbook.
                ComRetry.ComRetryAction.Action.Execute(() => { if (objRange.AllowEdit == false) { throw new DataSourceException(string.Format(CultureInfo.CurrentCulture, CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDM_ReadOnlyFile"), mobjWorkbook.Name)); } });
                objRangeCmnt = null;
                ComRetry.ComRetryAction.Action.Execute(() => { objRangeCmnt = objRange.Comment; });

                if (objRangeCmnt == null)
                {
                    try
                    {
                        ComRetry.ComRetryAction.Action.Execute(() => { objRange.DeleteComment(); });
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is only logged, so the comment is still added.
                        Common.Logging.TalberenLogger.Instance.LogError(ex.Message);
                    }

                    ComRetry.ComRetryAction.Action.Execute(() => { objRange.AddComment(pstrComment); });
                }
                else
                {
                    // An existing comment has its text replaced instead of a new one being added.
                    ComRetry.ComRetryAction.Action.Execute(() => { objRangeCmnt.Text(pstrComment); });
                }
            }
        }

        /// <summary>
        /// Get the custom document properties of the Excel file using COM interop.
        /// </summary>
        /// <returns>The custom document properties object of the workbook.</returns>
        public object GetDocumentProperties() => this.mobjWorkbook.CustomDocumentProperties;
        #endregion
    }
}
