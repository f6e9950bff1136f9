/*
 * Runs a query script as a SAP table read. ReadFields turns the script XML into fields. RunRecord
 * reads the table with equality criteria taken from one input record and returns one Row element
 * per result row. RunSheet calls RunRecord with no criteria and writes the rows into the sheet.
 * RunRecord and RunSheet both work on Fields, and the table comes from its first entry.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using ERPConnect;
using ERPConnect.Utils;
using Talberen.Core.ClientData;
using Talberen.Core.Datasource.Spreadsheet;
using Talberen.Core.ServerInfrastructure.Helpers;
using Talberen.Core.ServerInfrastructure.Interfaces;

namespace Talberen.Core.ServerInfrastructure.Processors
{
    /// <summary>
    /// Reads the rows of the SAP table a query script names (download).
    /// </summary>
    [Export(typeof(IServerProcessor)), ExportMetadata("MetaData", "Query")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class QueryProcessor : ScriptProcessor
    {
        public QueryProcessor()
        {
            // A downloader reads from SAP into the sheet.
            Mode = EngineType.Downloader;
        }

        protected override string Product => "Query";

        /// <summary>
        /// This error code is used when the script is not a query script.
        /// </summary>
        protected override int WrongScriptCode => ErrorCodes.InvalidScriptType_Qs;

        protected override int MissingInputCode => ErrorCodes.EmptyRequiredCriteria;

        /// <summary>
        /// FieldList/FieldDetail elements (TableDisplayName, FieldName, IsRequired, MappedToColumn) of
        /// one table; each field, named table_field as ReferenceDataModelBuilder names it, is a
        /// criterion (optional unless IsRequired) and an output column.
        /// </summary>
        protected override List<ScriptField> ReadFields(XElement script)
        {
            // A script without FieldList yields null, not an empty list.
            if (script.Element("FieldList") == null)
            {
                return null;
            }

            // A field gets its name from the table and the field name. For example,
            // TableDisplayName MARA and FieldName MATNR give MARA_MATNR.
            return script.Element("FieldList").Elements("FieldDetail").Select(f => new ScriptField
            {
                Table = f.GetValueOfElement<string>("TableDisplayName"),
                Name = f.GetValueOfElement<string>("TableDisplayName") + "_" + f.GetValueOfElement<string>("FieldName"),
                Required = f.GetValueOfElement<bool>("IsRequired"),
                Input = true,
                Output = true,
                Column = f.GetValueOfElement<string>("MappedToColumn")
            }).ToList();
        }

        private static string SapName(ScriptField field)
        {
            // Removes the table prefix and underscore, so MARA_MATNR with Table MARA gives MATNR.
            // This relies on Name starting with Table, as ReadFields builds it.
            return field.Name.Substring(field.Table.Length + 1);
        }

        protected override IEnumerable<XElement> RunRecord(R3Connection sap, XElement input, XNamespace ns)
        {
            // The read needs at least one field. It takes the table from the first field and adds
            // every field to that one read.
            var table = new ReadTable(sap) { TableName = Fields[0].Table };
            Fields.ForEach(f => table.AddField(SapName(f)));
            // Only fields whose input has a value become conditions, and single quotes are
            // doubled. For example, MATNR A1 with an empty WERKS gives MATNR = 'A1'.
            table.WhereClause = string.Join(" AND ", Fields.Where(f => !string.IsNullOrEmpty(input.GetValueOfElement<string>(ns + f.Name)))
                .Select(f => SapName(f) + " = '" + input.GetValueOfElement<string>(ns + f.Name).Replace("'", "''") + "'"));
            table.Run();
            // Children take the full field names, in Fields order, and RunSheet reads them back by
            // those names.
            return table.Result.Rows.Cast<DataRow>().Select(r => new XElement(ns + "Row", Fields.Select(f => new XElement(ns + f.Name, r[SapName(f)])))).ToList();
        }

        /// <summary>
        /// Writes every row read, without criteria, from startRow into the fields' columns.
        /// </summary>
        protected override void RunSheet(R3Connection sap, Excel sheet, int startRow)
        {
            // The empty Criteria element gives no field a value, so the read has no conditions.
            var rows = RunRecord(sap, new XElement("Criteria"), XNamespace.None).ToList();
            // StopRequested is checked before each row, and rows already written stay in the
            // sheet.
            for (int i = 0; i < rows.Count && !StopRequested; i++)
            {
                // Fields without a mapped column are read but not written.
                foreach (ScriptField field in Fields.Where(f => !string.IsNullOrEmpty(f.Column)))
                {
                    // Row i lands in row startRow + i. With startRow 5 and column C, the third row
                    // goes to C7.
                    sheet.Write(field.Column + (startRow + i), rows[i].Element(field.Name).Value);
                }
            }

            ReportProgress(rows.Count, 0);
        }
    }
}
