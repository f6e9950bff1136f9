using System.Security.Cryptography.X509Certificates;

namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// Maps a sheet to the last column read, which applies to every row.
    /// </summary>
    public class SheetColumnMapping
    {
        /// <summary>
        /// Name of the sheet in which the column is present
        /// </summary>
        public string sheetname { get; set; }

        /// <summary>
        /// End column in the sheet for all rows
        /// </summary>
        public string endcol { get; set; }
    }
}
