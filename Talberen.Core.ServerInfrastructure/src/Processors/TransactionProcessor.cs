/*
 * Handles transaction scripts: a script is accepted only if it names a function module. Each
 * record then runs by setting the input fields as that module's exports and reading the output
 * fields back from its imports. In an autorun, RunSheet turns each data-file row into a record,
 * writes the outputs and an outcome message back into mapped columns, and reports progress after
 * every row. ScriptDoc and Fields must be loaded by OpenScriptFromServer before RunRecord or
 * RunSheet runs. The composition creates a new instance per import, so this per-script state is
 * not shared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Xml.Linq;
using ERPConnect;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.Enums;
using Talberen.Core.Datasource.Spreadsheet;
using Talberen.Core.ServerInfrastructure.Helpers;
using Talberen.Core.ServerInfrastructure.Interfaces;

namespace Talberen.Core.ServerInfrastructure.Processors
{
    /// <summary>
    /// Posts records to SAP through the function module a transaction script names (upload).
    /// </summary>
    [Export(typeof(IServerProcessor)), ExportMetadata("MetaData", "Transaction")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TransactionProcessor : ScriptProcessor
    {
        public TransactionProcessor()
        {
            // Connect passes Mode to the SAP connection helper as the engine type.
            Mode = EngineType.Uploader;
        }

        protected override string Product => ServerKeys.Transaction;

        protected override int WrongScriptCode => ErrorCodes.InvalidScriptType_Tx;

        protected override int MissingInputCode => ErrorCodes.PreRunValidationUnsuccessful;

        /// <summary>
        /// A ScriptInfo root with the BapiName to call and one Field per value: Name, IsRequired,
        /// Read (true for a value read back from SAP) and the MappedValue column of a data file;
        /// LogCol is the data file's column for each record's outcome.
        /// </summary>
        protected override List<ScriptField> ReadFields(XElement script)
        {
            // Null makes OpenScriptFromServer throw the wrong-script error. This happens when the
            // root is not a ScriptInfo element or no BapiName is given.
            if (script.Name.LocalName != TxCommandTags.ScriptInfo || string.IsNullOrEmpty(script.GetValueOfElement<string>(TxCommandTags.BapiName)))
            {
                return null;
            }

            // Read alone decides direction, so a field is either an input or an output, never
            // both. Fields keep the document order of the Field elements.
            return script.Elements(TxCommandTags.Field).Select(f => new ScriptField
            {
                Name = f.GetValueOfElement<string>(TxCommandTags.Name),
                Required = f.GetValueOfElement<bool>(TxCommandTags.IsRequired),
                Input = !f.GetValueOfElement<bool>("Read"),
                Output = f.GetValueOfElement<bool>("Read"),
                Column = f.GetValueOfElement<string>(TxCommandTags.MappedValue)
            }).ToList();
        }

        protected override IEnumerable<XElement> RunRecord(R3Connection sap, XElement input, XNamespace ns)
        {
            // A new function object is created for every record, so exports set for one record
            // never carry into the next.
            var function = sap.CreateFunction(ScriptDoc.Root.GetValueOfElement<string>(TxCommandTags.BapiName));
            foreach (ScriptField field in Fields.Where(f => f.Input))
            {
                // Each value is taken as a string from the input element named after the field, in
                // namespace ns, and set on the export of the same name.
                function.Exports[field.Name].ParamValue = input.GetValueOfElement<string>(ns + field.Name);
            }

            function.Execute();
            // Built only after Execute, from the imports named after the output fields.
            return Fields.Where(f => f.Output).Select(f => new XElement(ns + f.Name, function.Imports[f.Name].ParamValue)).ToList();
        }

        /// <summary>
        /// Each row from startRow up to the first one without input values is one record.
        /// </summary>
        protected override void RunSheet(R3Connection sap, Excel sheet, int startRow)
        {
            // With no LogCol, outcomes are counted but not written to the sheet.
            string logCol = ScriptDoc.Root.GetValueOfElement<string>(TxCommandTags.LogCol);
            int success = 0, errored = 0;
            // The stop flag is checked before each row. Cell addresses join column and row: column
            // "B" on row 5 reads "B5".
            for (int row = startRow; !StopRequested; row++)
            {
                // Only input fields with a mapped column are read. A required input without a
                // column is never filled, so its rows fail the required check.
                var input = new XElement("Input", Fields.Where(f => f.Input && !string.IsNullOrEmpty(f.Column)).Select(f => new XElement(f.Name, sheet.Read(f.Column + row))));
                // A row whose mapped inputs are all empty ends the run. If no input field has a
                // column, the element has no children, All is true, and no row runs at all.
                if (input.Elements().All(e => e.Value.Length == 0))
                {
                    break;
                }

                string log;
                try
                {
                    // Sheet records are built without a namespace, hence XNamespace.None.
                    if (MissingRequired(input, XNamespace.None))
                    {
                        throw Error(MissingInputCode);
                    }

                    foreach (XElement output in RunRecord(sap, input, XNamespace.None))
                    {
                        // Outputs are matched back to their field by name and written only where
                        // the field has a column.
                        string column = Fields.First(f => f.Name == output.Name.LocalName).Column;
                        if (!string.IsNullOrEmpty(column))
                        {
                            sheet.Write(column + row, output.Value);
                        }
                    }

                    log = StatusMessage(RunStages.RunCompleted);
                    success++;
                }
                catch (Exception ex)
                {
                    // Any failure, including a missing required value, marks only this row as
                    // errored, and the loop goes on to the next row.
                    log = GetInnerMostException(ex);
                    errored++;
                }

                if (!string.IsNullOrEmpty(logCol))
                {
                    sheet.Write(logCol + row, log);
                }

                // The counts are cumulative, so each report gives the totals so far.
                ReportProgress(success, errored);
            }
        }
    }
}
