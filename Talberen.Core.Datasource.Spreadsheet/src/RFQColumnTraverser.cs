/*
 * Turns each reference data field's output mapped value into an upper-cased column name, in list
 * order. Unlike ColumnTraverser, there is no Read filter, no cell conversion and no loop
 * recursion.
 */
using System;
using System.Collections.Generic;
using Talberen.Core.ClientData.ReferenceData;
using Talberen.Core.ClientData.Transaction;

namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// RFQTransactionColumnTraverser - abstraction of datasource traversal
    /// </summary>
    public static class RFQColumnTraverser
    {
        public static List<string> GetColumns(RFQAdapterData adapterdata)
        {
            List<string> Columns = GetColumns(adapterdata.Fields);

            return Columns;
        }

        public static List<string> GetColumns(List<ReferenceDataField> fields)
        {
            List<string> Columns = new List<string>();
            foreach (ReferenceDataField fi in fields)
            {

                // Each field must have output details and a mapped value, or this line throws.
                Columns.Add(fi.OutputFieldDetails.MappedValue.ToUpperInvariant());

            }
            return Columns;
        }
    }
}
