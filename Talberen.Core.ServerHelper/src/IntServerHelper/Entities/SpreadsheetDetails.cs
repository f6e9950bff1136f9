using System.Collections.Generic;

namespace Talberen.Core.IntServerHelper.Entities
{
    /// <summary>
    /// Location of the data range inside a template file; the cell bounds and start row are read
    /// together.
    /// </summary>
    public class SpreadsheetDetails
    {
        /// <summary>
        /// Merged template bytes
        /// </summary>
        public byte[] TemplateFile { get; set; }

        public string FileName { get; set; }

        public string SheetName { get; set; }

        public string StartCell { get; set; }

        public string EndCell { get; set; }

        public int StartRow { get; set; }
    }

    /// <summary>
    /// Input for checking a formula against the report fields it may reference.
    /// </summary>
    public class FormulaEvaluationModel
    {
        /// <summary>
        /// A collection of Fields for the report, each in the format: table {L+ or CONST} {tablename}{fieldsymbol}{fieldname}, where:
        /// L+ represents the entered value
        /// L represents the row which was processed
        /// tablename is the name of the table
        /// fieldsymbol is the . or :: symbol indicating a header and detail field respectively
        /// fieldname is the name of the field
        /// and additional fields are separed by a pipe (|)
        /// </summary>
        public List<string> Fields { get; set; }
        /// <summary>
        /// The formula to be evaluated
        /// </summary>
        public string Formula { get; set; }
    }
}
