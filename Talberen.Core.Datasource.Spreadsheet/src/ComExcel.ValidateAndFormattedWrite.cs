/*
 * Checks formulas and writes formatted values through late-bound COM calls on an Excel workbook.
 * ValidateFormula opens the workbook, evaluates the formula on the RowSourceName sheet inside a
 * retry action, closes it, and maps the result text to a boolean. The formatted Write overloads
 * apply formatting and then delegate to the plain Write overloads; the single-cell one first skips
 * blank or protected cells.
 */
using System;
using System.Runtime.InteropServices;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.ClientInterfaces;
using Talberen.Core.ClientUtility;
using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        public override void Validate()
        {
            ValidateObjects();
        }

        public override bool ValidateFormula(string formulaLocal, string formulaStored, string strRange)
        {
            bool retFormulaValidationResult = false;

            // With no Excel application or no open workbooks, nothing is evaluated and the method
            // returns false.
            if ((excelApp as dynamic) != null && ((excelApp as dynamic).Workbooks as dynamic).Count != 0)
            {
                string strResult = String.Empty;
                Open();
                ComRetryAction.Action.Execute(() =>
                {
                    // A non-empty stored formula takes precedence over the local one.
                    strResult = ((mobjWorkbook as dynamic).Sheets(this.RowSourceName).Evaluate(String.IsNullOrEmpty(formulaStored) ? formulaLocal : formulaStored)).ToString();
                });
                Close();
                // Only these three result strings mark the formula invalid; any other result, such
                // as "42", yields true.
                switch (strResult)
                {
                    case "-2146826288":
                    case "-2146826259":
                    case "-2146826273":
                        retFormulaValidationResult = false;
                        break;
                    default:
                        retFormulaValidationResult = true;
                        break;
                }
            }
            return retFormulaValidationResult;
        }

        public override void Write<T>(string strRange, T[,] strValues, FormatInfo objFomratInfo)
        {
            // Unlike the single-cell overload, this one does not check objFomratInfo for null or
            // CanChangeFormat before formatting.
            FormatRange(strRange, objFomratInfo);
            Write<T>(strRange, strValues);
        }

        public override void Write(string cell, string value, FormatInfo objFomratInfo)
        {
            if (string.IsNullOrWhiteSpace(cell))
                return;
            if (CheckRangeProtected(cell))
                return;

            if (objFomratInfo != null && CanChangeFormat)
            {
                FormatRange(cell, objFomratInfo);
            }

            Write(cell, value);

            // For log columns the same formatting is applied a second time, after the value has
            // been written.
            if (IsLogColumn && objFomratInfo != null && CanChangeFormat) //Back color given while WS-Out record
            {
                FormatRange(cell, objFomratInfo);
            }
        }
    }
}
