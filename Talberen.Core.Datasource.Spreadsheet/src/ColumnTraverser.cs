/*
 * Builds a flat list of upper-cased column names from an adapter's read fields. Unless multisheet
 * is set, it also walks the adapter's loops, descending through loops nested inside loops. Results
 * keep the order they were visited in, and repeats are not removed.
 */
using System;
using System.Collections.Generic;
using Talberen.Core.ClientData.Transaction;

namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// TransactionColumnTraverser - abstraction of datasource traversal
    /// </summary>
    public static class ColumnTraverser
    {
        public static List<string> GetColumns(TxAdapterData adapterdata, bool multisheet=false, bool cellbased = false)
        {
            List<string> Columns = GetColumns(adapterdata.Fields, cellbased);

            // With multisheet true, the loops are skipped entirely, so only the adapter's
            // top-level fields are returned.
            if (!multisheet)
                Columns.AddRange(GetColumns(adapterdata.LoopsInfo, cellbased));

            return Columns;
        }

        public static List<string> GetColumns(List<LoopData> loopdata, bool cellbased)
        {
            List<string> Columns = new List<string>();
            foreach (LoopData ld in loopdata)
            {
                Columns.AddRange(GetColumns(ld.Fields, cellbased));
                Columns.AddRange(GetColumns(ld.Loops, cellbased));
                // A table loop also adds its id column. It comes after the loop's own fields and
                // the columns from its nested loops.
                if(ld.TypeOfLoop == LoopType.Table)
                {
                    Columns.Add(ld.IdColumn.ToUpperInvariant());
                }
               
            }
            return Columns;
        }

        public static List<string> GetColumns(List<RowSourceField> fields, bool cellbased)
        {
            List<string> Columns = new List<string>();
            foreach (RowSourceField fi in fields)
            {
                // Fields whose Read flag is false add nothing.
                if (fi.Read) {
                    if (cellbased)
                    {
                        // In cell-based mode the mapped value is a cell reference. It is
                        // upper-cased and then reduced to its column name by ExcelUtility.
                        Columns.Add(ExcelUtility.GetColumnNamefromCell(fi.MappedValue.ToUpperInvariant()));
                    }
                    else
                    {
                        Columns.Add(fi.MappedValue.ToUpperInvariant());
                    }
                }
             
            }
            return Columns;
        }
        
    }
}
