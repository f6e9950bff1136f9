/*
 * Writes a formula into a range of the worksheet named by RowSourceName and reads a range's
 * formula back, each running its COM calls through ComRetryAction on the dynamic workbook object.
 */
using System;


using Talberen.Core.ClientData;
using Talberen.Core.Datasource;
using Microsoft.Extensions.Logging;
using Talberen.Core.ClientUtility.ComRetry;
using Talberen.Core.ClientData.Resources;
using Talberen.Common.Logging;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        #region Public Methods
        #region WriteFormulad

        public override void WriteFormula(string formulaLocal, string formulaStored, string strRange, string cellFormat)
        {
            try
            {
                ComRetryAction.Action.Execute(() =>
                {
                    var range = ((dynamic)mobjWorkbook).Worksheets[RowSourceName].Range[strRange];

                    // Clearing first removes the range's earlier values and formats before the new
                    // formula goes in.
                    range.Clear();

                    // A non-empty stored formula wins; only when it is null or empty is the
                    // local-language text written, parsed under the culture built from
                    // excelLanguageID.
                    if (string.IsNullOrEmpty(formulaStored))
                    {
                        SetPropertyValue(range, "FormulaLocal", new object[] { formulaLocal }, new System.Globalization.CultureInfo(excelLanguageID));
                    }
                    else
                    {
                        SetPropertyValue(range, "Formula", new System.Object[] { formulaStored });
                    }
                });
            }
            catch (Exception ex)
            {
                // Reached once the retry wrapper gives up; the logged exception is kept, but the
                // thrown one carries only the localized message.
                var OperationFailedMessage = CoreResourceLocator.Current.GetValue(ResourceManagerName.CoreResourceManager, "IDC_TransformFormulaError");
                TalberenLogger.Instance.LogError(OperationFailedMessage, ex);
                throw new Exception(OperationFailedMessage);
            }
        }
        #endregion
        #region GetNextRowFormula
        public override string GetNextRowFormula(string strRange)
        {
            string formula = string.Empty; ;

            try
            {
                ComRetryAction.Action.Execute(() =>
                {
                    var range = ((dynamic)mobjWorkbook).Worksheets[RowSourceName].Range[strRange];
                    // Assigned inside the lambda so the captured variable carries the value out;
                    // any failure is swallowed, leaving the empty string.
                    formula = range.Formula;
                });
            }
            catch { }
            return formula;
        }
        #endregion        

        #endregion
    }
}
