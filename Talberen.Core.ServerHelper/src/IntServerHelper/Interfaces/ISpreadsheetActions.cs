using Talberen.Core.ClientData.DataSource;
using Talberen.Core.IntServerHelper.Entities;
using System.Collections.Generic;

namespace Talberen.Core.IntServerHelper.Interfaces
{
    /// <summary>
    /// Spreadsheet operations used to read published templates, their sheets and their column
    /// layout.
    /// </summary>
    public interface ISpreadsheetActions
    {
        /// <summary>
        /// Get the published template based on publish details
        /// </summary>
        /// <param name="publishDetails">publish details of published template file</param>
        /// <returns>template in bytes</returns>
        byte[] GetPublishedTemplate(PublishDetails publishDetails);

        /// <summary>
        /// Get sheets of excel
        /// </summary>
        /// <param name="spreadsheetDetails">spreadsheetDetails</param>
        /// <returns>sheet names</returns>
        List<string> GetSheets(SpreadsheetDetails spreadsheetDetails);

        /// <summary>
        /// get template schema and spreadsheet columns
        /// </summary>
        /// <param name="spreadsheetDetails">spreadsheetDetails</param>
        /// <returns>TemplateDetails of given file</returns>
        TemplateDetails GetTemplateSchemaDetails(SpreadsheetDetails spreadsheetDetails);

        /// <summary>
        /// Checks the formula in the given model against its field list and reports whether it is
        /// accepted.
        /// </summary>
        bool validateExcelFormula(FormulaEvaluationModel formulaEvaluationModel);


    }
}
