using Talberen.Core.FinxServiceProxy.Data.ReferenceData;
using System.Collections.Generic;


namespace Talberen.Core.IntServerHelper.Entities
{
    /// <summary>
    /// Template model format
    /// </summary>
    public class TemplateDetails
    {
        /// <summary>
        /// List of Template schema
        /// </summary>
        public List<ReferenceDataModel> TemplateSchema { get; set; }
        /// <summary>
        /// List of columns in first row of spreadsheet
        /// </summary>
        public List<string> SpreadsheetColumns { get; set; }
    }
}
