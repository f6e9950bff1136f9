/*
 * Writes a formula into the start evaluation cell of the row-source worksheet inside a retried COM
 * action, then reads it back, evaluates it and copies the cell.
 */
using System;
using System.Globalization;
using Talberen.Core.ClientData;
using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
	public partial class ComExcel : Excel, IDisposable
	{
		private void SetFormulaOnStartCell(string evaluateColumn, int startRow, string formulaLocal, string formulaStored)
		{
			object value = null;
			// Joins column and row into an address, so "C" and 2 give "C2".
			string startEvaluateCell = evaluateColumn + startRow.ToString();
			ComRetryAction.Action.Execute(delegate
			{
				// Null or empty stored text writes the localized formula under the Excel language
				// culture; otherwise the stored formula is written.
				if (string.IsNullOrEmpty(formulaStored))
				{
					SetPropertyValue(((dynamic)mobjWorkbook).Worksheets[RowSourceName].Range[startEvaluateCell], "FormulaLocal", new object[1] { formulaLocal }, new CultureInfo(excelLanguageID));
				}
				else
				{
					SetPropertyValue(((dynamic)mobjWorkbook).Worksheets[RowSourceName].Range[startEvaluateCell], "Formula", new object[1] { formulaStored });
				}
				formulaLocal = (string)((dynamic)mobjWorkbook).Worksheets[RowSourceName].Range[startEvaluateCell].FormulaLocal;
				value = ((dynamic)mobjWorkbook).Worksheets[RowSourceName].Evaluate(formulaLocal);
				((dynamic)mobjWorkbook).Worksheets[RowSourceName].Range[startEvaluateCell].Copy();
			});
		}
	}
}
