using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
#if !CROSSPLATFORM
    public partial class ComExcel : Excel,IDisposable
    {
        public override string EvaluateFormula(int currentRow, int startRow, string evaluateColumn, string formulaLocal, string formulaStored, bool isCellBased)
        {
            string evaluateValue = string.Empty;
            object convertObject = null;
            try
            {
                if (currentRow == startRow | isCellBased)
                {
                    string evaluateCell = evaluateColumn + startRow;
                    if (isCellBased)
                    {
                        // Update the cell which is being evaluated
                        evaluateCell = evaluateColumn;
                    }
                    ComRetryAction.Action.Execute(() =>
                      {
                    if (string.IsNullOrEmpty(formulaStored))
                    {
                        this.SetPropertyValue(this.mobjWorkbook.Worksheets[RowSourceName].Range[evaluateCell], "FormulaLocal", new object[] { formulaLocal }, new CultureInfo(this.excelLanguageID));
                    }
                    else
                    {
                        this.SetPropertyValue(this.mobjWorkbook.Worksheets[RowSourceName].Range[evaluateCell], "Formula", new object[] { formulaStored });
                    }

                    formulaLocal = this.mobjWorkbook.Worksheets[RowSourceName].Range[evaluateCell].FormulaLocal;
                    convertObject = this.mobjWorkbook.Worksheets[RowSourceName].Evaluate(formulaLocal);
                    try
                    {
                        dynamic convertObject1 = convertObject;

                        convertObject = convertObject1.Text;
                    }
                    catch { }
                    this.mobjWorkbook.Worksheets[RowSourceName].Range[evaluateCell].Copy();
                      });
                }
                else if (currentRow > startRow)
                {
                    // For the remaining rows, copy the first transformation cell and paste it there	
                    SetFormulaOnStartCell(evaluateColumn, startRow, formulaLocal, formulaStored);
                    string evaluateCell = evaluateColumn + currentRow;
                    ComRetryAction.Action.Execute(() =>
                    {
                    this.mobjWorkbook.Worksheets[RowSourceName].Range[evaluateCell].PasteSpecial();
                    formulaLocal = this.mobjWorkbook.Worksheets[RowSourceName].Range[evaluateCell].FormulaLocal;

                    convertObject = this.mobjWorkbook.Worksheets(RowSourceName).Evaluate(formulaLocal);
                    try
                    {                        
                        dynamic convertObject1 = convertObject;

                        convertObject = convertObject1.Text;

                    }
                    catch { }
                });
                }
            }
            catch (Exception ex)
            {
                string cvtErrorMessage = ClientData.Resources.CoreResourceLocator.Current.GetValue(ClientData.Resources.ResourceManagerName.CoreResourceManager, "IDC_TransformFormulaError");
                Common.Logging.TalberenLogger.Instance.LogError(cvtErrorMessage, ex);
                throw new Exception(cvtErrorMessage);
            }
            if (convertObject == null)
            {
                evaluateValue = string.Empty;
            }
            else
            {
                evaluateValue = convertObject.ToString();
            }
            return evaluateValue;
        }

    }

#endif
}
