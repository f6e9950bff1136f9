using System;
using System.Globalization;
using Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet {
    /// <summary>
    /// Excel implementation using Interop/COM
    /// </summary>
    public partial class ComExcel : Excel, IDisposable {
        /// <summary>
        /// Reads the excel cell formula as-is
        /// </summary>
        /// <param name="formula">formula value to be injected and stored</param>
        /// <returns>Stored excel formula value/string encoding.</returns>
        public override string GetExcelStoredFormula(string formula) {
            // Stays empty when every retry fails, because the catch below swallows the error, so
            // callers must treat an empty result as failure.
            string storedFormula = string.Empty;
            string formulaCell = "A1";
            try {
                ComRetryAction.Action.Execute(() => {
                    // add temporary formula and read it back as string encoding.
                    SetPropertyValue(mobjWorkbook.Worksheets[RowSourceName].Range[formulaCell], "FormulaLocal", new object[] { formula }, new CultureInfo(excelLanguageID));
                    // Formula returns the stored form of what FormulaLocal accepted in the user's
                    // language, so the value is converted by writing it into a cell and reading it
                    // back.
                    storedFormula = (string)mobjWorkbook.Worksheets[RowSourceName].Range[formulaCell].Formula;
                } );
            }
            catch {
            }

            return storedFormula;
        }

        public override void UnprotectWBStructure(string password) {
            ComRetryAction.Action.Execute(() => mobjWorkbook.Unprotect(password));
        }
        public override void ProtectWBStructure(string password) {
            // Passes true for structure and false for windows, so only the workbook structure is
            // locked.
            ComRetryAction.Action.Execute(() => mobjWorkbook.Protect(password, true, false));
        }

        public override bool EmbeddedSheetExists() {
            return ifStudioSheetExists();
        }

        void DisableInteraction() {
            excelApp.Interactive = false;
        }

        void ReadLanguageID() {
            // The UI language ID from LanguageSettings is used as the culture for FormulaLocal
            // above.
            excelLanguageID = excelApp.LanguageSettings.LanguageID[Microsoft.Office.Interop.Excel.MsoAppLanguageID.msoLanguageIDUI];
        }

        void ShowMinimized() {
            // The window is made visible before the state is set, so the application ends up shown
            // as minimized.
            excelApp.Visible = true;
            excelApp.WindowState = Microsoft.Office.Interop.Excel.XlWindowState.xlMinimized;
        }

        void StartInvisible() {
            excelApp.Visible = false;
        }

        void AddNewWorkbook() {
            mobjWorkbook = excelApp.Workbooks.Add();
        }
    }
}
