/*
 * Rebuilds an XML document stored across a row of cells on a hidden sheet, and reads single cell
 * values through Excel COM calls wrapped in a retry. GetPublishedXMLDocument joins the text of
 * consecutive cells, decrypts it and parses it. The two GetRangeValue overloads read from
 * mobjWorkbook, one from a named sheet and the other from RowSourceName.
 */
namespace Talberen.Core.Datasource.Spreadsheet
{

    using System;


    using Talberen.Core.ClientUtility.ComRetry;
    

    using System.Xml.Linq;

    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// Extracts the published XML file. 
        /// </summary>
        /// <param name="startCell">The start cell.</param>
        /// <param name="splitLength">Length of the split.</param>
        /// <returns>XML Document.</returns>
        public XDocument GetPublishedXMLDocument(string startCell, string splitLength)
        {
            XDocument xmlDoc = null;

            try
            {
                var xmlString = new System.Text.StringBuilder();
                int length = 1;
                // A failed parse sets length to 0, so only one cell is read.
                int.TryParse(splitLength, out length);

                int cell = 7;
                int row;

                // If startCell does not parse, row stays 0.
                int.TryParse(startCell, out row);
                // The bound is inclusive: a length of 3 reads columns 7 through 10, which is four
                // cells.
                for (int y = 0; y <= length; y++)
                {
                    string data = this.GetRangeValue(row, cell + y, hiddenSheetName);

                    // Empty cells are skipped, so gaps in the row do not add text.
                    if (!string.IsNullOrEmpty(data))
                    {
                        xmlString.Append(data);
                    }
                }

                // Any failure in reading, decrypting or parsing is swallowed, and the method
                // returns null.
                xmlDoc = XDocument.Parse(Talberen.Core.ClientUtility.EncryptionHandler.DecryptString(xmlString.ToString()));
            }
            catch
            {
                // Ignore
            }
            return xmlDoc;
        }

        public string GetRangeValue(int row, int cell, string sheetName)
        {
            string colValue = System.String.Empty;
            // The lambda writes to the captured colValue, so an empty or missing cell yields an
            // empty string.
            ComRetryAction.Action.Execute(() =>
            {

                dynamic xlApp = mobjWorkbook;  // Dynamic object             
                var r = xlApp.Worksheets[sheetName].Cells[row, cell];
                if (r != null && r.Value2 != null)
                {
                    colValue = r.Value2.ToString();
                }
            });
            return colValue;
        }
        /// <summary>
        /// Same read as the sheet-named overload, but it always targets RowSourceName.
        /// </summary>
        public override string GetRangeValue(int row, int cell)
        {
            string colValue = System.String.Empty;
            ComRetryAction.Action.Execute(() =>
            {

                dynamic xlApp = mobjWorkbook;  // Dynamic object             
                var r = xlApp.Worksheets[RowSourceName].Cells[row, cell];
                if (r != null && r.Value2 != null)
                {
                    colValue = r.Value2.ToString();
                }
            });
            return colValue;

        }
    }

}
