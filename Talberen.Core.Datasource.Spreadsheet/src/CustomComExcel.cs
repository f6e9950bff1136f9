/*
 * Keeps blocks of worksheet cell values in memory so that reads can be served from arrays instead
 * of one call per cell to the base reader. StoreMappings or StoreMappingsForRFQ records the
 * rightmost mapped column for each sheet, and ReadEntireDataSet then loads each of those sheets
 * from row 1. Read with readcache set looks up the block for RowSourceName; when the row lies
 * outside that block, it reloads a block starting at that row and tries again. The number of rows
 * per block comes from a table keyed by column number and is halved after an OutOfMemoryException.
 * ClearCacheData and Close drop the cached state, and runstopped controls whether a cell change
 * reloads the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Talberen.Core.ClientData;
using Talberen.Core.ClientData.Transaction;
using Talberen.Common.Logging;
using static Talberen.Core.ClientUtility.UtilityFunctions;
using DataSource = Talberen.Core.ClientData.DataSource;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public class CustomComExcel : ComExcel
    {
        /// <summary>
        /// Maps an upper bound on column number to the number of rows read per block.
        /// CalculateChunkValue takes the first entry, as enumerated, whose key is at least the
        /// rightmost column number, so the keys are added in ascending order.
        /// </summary>
        private readonly Dictionary<long, long> colChunkCal = new Dictionary<long, long>();
        /// <summary>
        /// Holds one cached block per sheet name: the values array, flags for cells already
        /// checked, and the inclusive row span the block covers.
        /// </summary>
        private Dictionary<string, DataStored> storeddatarange = new Dictionary<string, DataStored>();
        /// <summary>
        /// Pairs each sheet to load with its rightmost mapped column, which sets the width of every
        /// range read for that sheet.
        /// </summary>
        private List<SheetColumnMapping> sheetcol = new List<SheetColumnMapping>();
        /// <summary>
        /// Caches the format check result for each sheet, column and row span. Lookups scan the
        /// keys' fields rather than using dictionary key equality.
        /// </summary>
        private Dictionary<ColumnData, bool> columnFormats = new Dictionary<ColumnData, bool>();
        /// <summary>
        /// Uppercase column name to column number, filled on the first cached read of each column
        /// and reused afterwards.
        /// </summary>
        private Dictionary<string, int> columnnamenomapping = new Dictionary<string, int>();
        public CustomComExcel(DataSource.DataSourceConfig pobjDataSourceConfig, object excelComponents) : base(pobjDataSourceConfig, excelComponents)
        {
            colChunkCal = new Dictionary<long, long>(); //upper limit, count of rows to read at one go
            // Example: a rightmost column of AD (30) fails keys 8 and 26 and matches 256, so 9000
            // rows are read per block.
            colChunkCal.Add(8, 10000);
            colChunkCal.Add(26, 10000);
            colChunkCal.Add(256, 9000);
            colChunkCal.Add(416, 9000);
            colChunkCal.Add(702, 10000);
            colChunkCal.Add(2054, 5000);
            colChunkCal.Add(2730, 3000);
            colChunkCal.Add(16384, 500);
        }
        public override void Open()
        {
            base.Open();
            // Only the blocks are discarded here; sheet mappings and cached format results survive
            // a reopen.
            storeddatarange = new Dictionary<string, DataStored>();
        }
        public override string Read(string mappedvalue, bool readcache = false, string fieldtype = "String")
        {
            string result;
            // Without the cache flag, the base reader is called directly and fieldtype is not
            // passed on.
            if (!readcache)
            {
                result = base.Read(mappedvalue);
            }
            else
            {
                if (storeddatarange != null)
                {
                    bool done = false;
                    // After a reload the block starts at the requested row, so the next pass finds
                    // it in range. A null cached value leaves the loop with done still true and
                    // yields an empty string.
                    while (!done)
                    {
                        done = true;
                        string colname = ExcelUtility.GetColumnNamefromCell(mappedvalue);
                        long rowno = ExcelUtility.GetRowNumberFromCell(mappedvalue);
                        int colno = GetColumnNumber(colname);
                        if (columnnamenomapping.ContainsKey(colname.ToUpperInvariant()))
                        {
                            colno = columnnamenomapping[colname.ToUpperInvariant()];
                        }
                        else
                        {
                            columnnamenomapping.Add(colname.ToUpperInvariant(), colno);
                        }
                        // The block is chosen by the current RowSourceName, so reads go to
                        // whichever sheet is active at the time of the call.
                        DataStored datastored = storeddatarange.Where(x => x.Key.Equals(RowSourceName)).Select(x => x.Value).FirstOrDefault();
                        if (datastored != null && rowno <= datastored.endrow && rowno >= datastored.startrow)
                        {
                            // The values array is indexed from 1 and the flags array from 0.
                            // Example: a block starting at row 101, read at row 105, gives
                            // rowindex 5, so the value is at [5, colno] and the flag at [4, colno
                            // - 1].
                            long rowindex = rowno - datastored.startrow + 1;
                            try
                            {
                                // An index outside the array throws here and is turned into an
                                // empty result by the outer catch.
                                var val = datastored.Datastored[rowindex, colno];
                                if (val != null)
                                {
                                    if (ObjDataSourceConfig.ObjReadPattern == DataSource.ReadPattern.Cellbased)
                                    {
                                        bool check = CheckFormatTobeReadFromRange(colname, rowno, datastored);
                                        bool visited = false;
                                        try
                                        {
                                            // An index outside the flags array is treated as not
                                            // visited.
                                            visited = datastored.Datavisited[rowindex - 1, colno - 1];
                                        }
                                        catch { }
                                        // A first read of a cell whose text equals one of these
                                        // listed numeric codes skips the format shortcut, so the
                                        // cell is read again through the base reader.
                                        if (!visited && (val.ToString().Equals("-2146826281") || val.ToString().Equals("-2146826288") || val.ToString().Equals("-2146826252") || val.ToString().Equals("-2146826281") || val.ToString().Equals("-2146826265") || val.ToString().Equals("-2146826273") || val.ToString().Equals("-2146826259") || val.ToString().Equals("-2146826246") || val.ToString().Equals("-2146826252")))
                                        {
                                            check = false;
                                        }
                                        // The cached value is used when the cell was already
                                        // resolved once or its column has a plain format; both
                                        // cases mark the cell so that later reads skip the check.
                                        if (visited || check)
                                        {
                                            try
                                            {
                                                datastored.Datavisited[rowindex - 1, colno - 1] = true;
                                            }
                                            catch { }
                                            result = val.ToString();
                                        }
                                        else
                                        {
                                            // The text from the base reader replaces the cached
                                            // value, so later reads of this cell return it
                                            // straight from the block.
                                            string valOle = base.Read(mappedvalue, false, "String");
                                            datastored.Datastored[rowindex, colno] = valOle;
                                            try
                                            {
                                                datastored.Datavisited[rowindex - 1, colno - 1] = true;
                                            }
                                            catch { };
                                            result = valOle;
                                        }
                                        return result;
                                    }
                                    else
                                    {
                                        // Read patterns other than cell-based return the cached
                                        // value as text with no format check.
                                        result = val.ToString();
                                        return result;
                                    }
                                }
                            }
                            catch
                            {
                                result = string.Empty;
                                return result;
                            }
                        }
                        else
                        {
                            // Either no block exists for the sheet or the row lies outside it. A
                            // block starting at this row is loaded, and the loop runs again.
                            RefreshStoredRange(RowSourceName, rowno);
                            done = false;
                        }
                    }
                    result = string.Empty;
                }
                else
                {
                    result = base.Read(mappedvalue, false, "String");
                }
            }
            return result;
        }
        /// <summary>
        /// Returns true when the column's number format over the requested row and the next 10000
        /// rows is General, Standard or "@", and caches that answer for the span. For example,
        /// column C at row 5 reads the format of C5:C10005; a later read of row 9000 reuses the
        /// cached answer, while row 10006 triggers a new read. The key scan does not stop at the
        /// first match, so the last matching entry wins. An empty or other format gives false.
        /// </summary>
        private bool CheckFormatTobeReadFromRange(string colname, long rowno, DataStored data)
        {
            ColumnData objCol = new ColumnData();
            objCol.SheetName = RowSourceName;
            objCol.ColumnName = colname;
            objCol.StartRow = rowno;
            objCol.EndRow = rowno + 10000;
            var found = false;
            var result = false;
            foreach (ColumnData key in columnFormats.Keys)
            {
                if (key.SheetName.Equals(RowSourceName))
                {
                    if (key.ColumnName.Equals(colname, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (key.StartRow <= rowno && key.EndRow >= rowno)
                        {
                            found = true;
                            result = columnFormats[key];
                        }
                    }
                }
            }
            if (!found)
            {
                var colFormat = ReadRangeFormat(colname + rowno.ToString() + ":" + colname + (objCol.EndRow).ToString());
                if (!string.IsNullOrEmpty(colFormat) && (colFormat.Equals("General", StringComparison.InvariantCultureIgnoreCase) || colFormat.Equals("Standard", StringComparison.InvariantCultureIgnoreCase) || colFormat.Equals("@", StringComparison.InvariantCultureIgnoreCase)))
                {
                    result = true;
                }
                columnFormats.Add(objCol, result);
            }
            return result;
        }
        /// <summary>
        /// Loads rows 1 to chunk + 1 of a sheet, from column A to endcol, into the cache, replacing
        /// any block that sheet already has. RowSourceName is switched to the sheet for the read
        /// and restored in finally, even when the read fails. Example: endcol AD gives a chunk of
        /// 9000, the range "A1:AD9001" and a block covering rows 1 to 9001. On
        /// OutOfMemoryException, memory is collected and the chunk is halved (9000, 4500, 2250, and
        /// so on) before trying again; other exceptions propagate.
        /// </summary>
        private void StoreRange(string sheet, string endcol)
        {
            bool breakOutOfDo = false;
            long chunk = CalculateChunkValue(endcol);
            do
            {
                var temprange = RowSourceName;
                string range = "A1:" + endcol + (chunk + 1);
                try
                {
                    RowSourceName = sheet;
                    object[,] Dataset = ReadRangeV2(range);
                    // Sized by the upper bounds of the 1-based values array, so flag [i - 1, j -
                    // 1] belongs to value [i, j].
                    bool[,] isvisited = new bool[Dataset.GetUpperBound(0), Dataset.GetUpperBound(1)];
                    // Any block the sheet already has is replaced by the new one.
                    storeddatarange[sheet] = new DataStored() { Datastored = Dataset, Datavisited = isvisited, startrow = 1, endrow = chunk + 1 };
                    breakOutOfDo = true;
                }
                catch (System.OutOfMemoryException out_ex)
                {
                    TalberenLogger.Instance.LogDebug(out_ex.Message);

                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();

                    chunk = (long)(chunk / (double)2); // reduce the no of rows read at same time.

                    breakOutOfDo = false;
                }
                finally
                {
                    RowSourceName = temprange;
                }
            } while (!breakOutOfDo);
        }
        /// <summary>
        /// Returns 0 when no table key reaches the column number, which makes the block a single
        /// row.
        /// </summary>
        private long CalculateChunkValue(string endcol)
        {
            long endcolno = GetColumnNumber(endcol);
            return colChunkCal.Where(x => x.Key >= endcolno).Select(x => x.Value).FirstOrDefault();
        }
        /// <summary>
        /// Works like StoreRange but starts at startrow and takes endcol from the sheet mapping.
        /// The old block is removed before each attempt, so a failed load leaves no block for the
        /// sheet. Example: startrow 9002 with a chunk of 9000 reads "A9002:AD18002" and covers rows
        /// 9002 to 18002 inclusive.
        /// </summary>
        private void RefreshStoredRange(string sheet, long startrow )
        {
            bool breakOutOfDo = false;
            var endcol = sheetcol.Where(x => x.sheetname.Equals(sheet)).Select(x => x.endcol).FirstOrDefault();
            long chunk = CalculateChunkValue(endcol);
            do
            {
                string tempsheet = RowSourceName;
                storeddatarange.Remove(sheet);
                try
                {
                    RowSourceName = sheet;
                    string range = "A" +  startrow + ":" + endcol + (startrow + chunk);
                    object[,] Dataset = ReadRangeV2(range);
                    bool[,] isvisited = new bool[Dataset.GetUpperBound(0), Dataset.GetUpperBound(1)];
                    storeddatarange.Add(sheet, new DataStored() { Datastored = Dataset, Datavisited = isvisited, startrow = startrow, endrow = startrow + chunk });
                    breakOutOfDo = true;
                }
                catch (System.OutOfMemoryException out_ex)
                {
                    TalberenLogger.Instance.LogDebug(out_ex.Message);
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    chunk = (long)(chunk / (double)2); // reduce the no of rows read at same time.
                    breakOutOfDo = false;
                }
                finally
                {
                    RowSourceName = tempsheet;
                }
            } while (!breakOutOfDo);
        }
        /// <summary>
        /// Setting runstopped stops EventDel_CellsChange from reloading until ReadEntireDataSet
        /// runs again. The column-number mapping is kept.
        /// </summary>
        private void ClearCacheData()
        {
            runstopped = true;
            sheetcol = new List<SheetColumnMapping>();
            columnFormats = new Dictionary<ColumnData, bool>();
            storeddatarange = new Dictionary<string, DataStored>();
        }
        /// <summary>
        /// Clears runstopped, then loads every mapped sheet from row 1 in the order the sheets were
        /// added.
        /// </summary>
        private void ReadEntireDataSet()
        {
            if (sheetcol != null)
            {
                runstopped = false;
                foreach (var info in sheetcol)
                {
                    StoreRange(info.sheetname, info.endcol);
                }
            }
        }
        /// <summary>
        /// For each loop, collects the field columns plus each nested loop's id column. It widens
        /// the endcol of the loop's line-item sheet when one of these lies further right, or adds
        /// the sheet when it is not yet mapped, and then recurses into the nested loops.
        /// </summary>
        private void GetLoopMappingsMultisheet(List<LoopData> loops)
        {

            foreach (LoopData loop in loops)
            {
                List<string> columns = ColumnTraverser.GetColumns(loop.Fields, false);

                foreach (LoopData nestedloop in loop.Loops)
                {
                    columns.Add(nestedloop.IdColumn);
                }

                bool sheetalreadypresent = false;
                foreach (SheetColumnMapping sheet in sheetcol)
                {
                    if (sheet.sheetname.Equals(loop.LineItemSheet))
                    {
                        sheetalreadypresent = true;
                        // The rightmost column by number is compared here, as when adding a new
                        // sheet.
                        if (GetColumnNumber(sheet.endcol) < GetColumnNumber(columns.OrderBy(x => GetColumnNumber(x)).LastOrDefault()))
                        {
                            sheet.endcol = columns.OrderBy(x => GetColumnNumber(x)).LastOrDefault();
                            break;
                        }
                    }
                }

                // A loop with no columns adds no sheet mapping.
                if (!sheetalreadypresent && columns.Any() )
                {
                    sheetcol.Add(new SheetColumnMapping() { sheetname = loop.LineItemSheet, endcol = columns.OrderBy(x => GetColumnNumber(x)).ToList().LastOrDefault() });
                }

                if (loop.Loops != null && loop.Loops.Any())
                {
                    GetLoopMappingsMultisheet(loop.Loops);
                }
            }
        }
        /// <summary>
        /// Maps only the current sheet, up to the rightmost column the RFQ data uses.
        /// </summary>
        private void StoreMappingsForRFQ(RFQAdapterData objRFQData)
        {
            ClearCacheData();

            List<string> columns = RFQColumnTraverser.GetColumns(objRFQData);
            columns = columns.OrderBy(x => GetColumnNumber(x)).ToList();

            sheetcol.Add(new SheetColumnMapping() { sheetname = RowSourceName, endcol = columns.LastOrDefault() });
        }
        /// <summary>
        /// For a single sheet type, only the current sheet is mapped. For "Multiple", the current
        /// sheet is also given each top-level loop's id column, and then each loop's line-item
        /// sheet is mapped.
        /// </summary>
        private void StoreMappings(TxAdapterData objTxData, DataAdapterConfig mobjConfig)
        {
            ClearCacheData();

            if (!mobjConfig.SheetType.Equals("Multiple"))
            {
                List<string> columns = ColumnTraverser.GetColumns(objTxData, false, mobjConfig.MappingPattern != null && mobjConfig.MappingPattern.Equals("CellBased"));
                columns = columns.OrderBy(x => GetColumnNumber(x)).ToList();

                sheetcol.Add(new SheetColumnMapping() { sheetname = RowSourceName, endcol = columns.LastOrDefault() });
            }
            else
            {
                List<string> columns = ColumnTraverser.GetColumns(objTxData, true, false);
                List<LoopData> loops = objTxData.LoopsInfo;
                foreach (var loop in loops)
                {
                    columns.Add(loop.IdColumn);
                }
                columns = columns.OrderBy(x => GetColumnNumber(x)).ToList();

                sheetcol.Add(new SheetColumnMapping() { sheetname = RowSourceName, endcol = columns.LastOrDefault() });

                GetLoopMappingsMultisheet(loops);
            }
        }
        /// <summary>
        /// Mappings must be built before loading, because ReadEntireDataSet reads only the sheets
        /// recorded in sheetcol.
        /// </summary>
        public void ReadDataAtOneGo(TxAdapterData objTxData, DataAdapterConfig mobjConfig)
        {
            StoreMappings(objTxData, mobjConfig);
            ReadEntireDataSet();
        }
        public void Read2DArray(RFQAdapterData objRFQData)
        {
            StoreMappingsForRFQ(objRFQData);
            ReadEntireDataSet();
        }
        /// <summary>
        /// Writes the formula over the range that GetUsedRange returns for the column, starting at
        /// startRow.
        /// </summary>
        public void WriteFormula(string formula, string columnName, int startRow)
        {
            string range = GetUsedRange(startRow, columnName);

            base.WriteFormula(formula, string.Empty, range, string.Empty);
        }
        /// <summary>
        /// Reloads every mapped sheet after a cell change unless runstopped is set. Failures are
        /// logged and not rethrown.
        /// </summary>
        public override void EventDel_CellsChange(object Target)
        {
            try
            {
                if (!runstopped)
                    ReadEntireDataSet();
            }
            catch (Exception ex)
            {
                TalberenLogger.Instance.LogDebug(ex.Message);
            }
            finally
            {
            }
        }
        /// <summary>
        /// Cached state is cleared before the base close, and runstopped is left true.
        /// </summary>
        public override void Close()
        {
            ClearCacheData();
            base.Close();
        }
        /// <summary>
        /// Set true by ClearCacheData and false by ReadEntireDataSet.
        /// </summary>
        public bool runstopped { get; set; }
    }
}
