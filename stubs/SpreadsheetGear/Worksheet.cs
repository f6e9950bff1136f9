// Stand-in for SpreadsheetGear: not that product; only the members this code base calls.
using System;
using System.Collections.Generic;
using System.Linq;
using SpreadsheetGear.Advanced.Cells;

namespace SpreadsheetGear
{
    public enum SheetVisibility { Visible, Hidden, VeryHidden }

    /// <summary>One cell's content and formatting. Rows and columns are zero-based.</summary>
    internal class Cell
    {
        public object Value;
        public string Formula;
        public string NumberFormat = "General";
        public readonly Dictionary<string, object> Format = new Dictionary<string, object>();
        public bool IsEmpty => Value == null && Formula == null;
    }

    public class ISheet
    {
        internal ISheet(IWorkbook workbook, string name) { Workbook = workbook; Name = name; }
        public IWorkbook Workbook { get; }
        public string Name { get; set; }
        public SheetVisibility Visible { get; set; }

        public void Delete() => Workbook.Worksheets.Remove((IWorksheet)this);

        /// <summary>Evaluates a formula (without its leading "=") against this sheet.</summary>
        public object EvaluateValue(string formula) => new Calc((IWorksheet)this).Evaluate(formula);
    }

    public class IWorksheet : ISheet, IValues
    {
        internal const int MaxRows = 1048576, MaxColumns = 16384;
        internal readonly SortedDictionary<long, Cell> CellMap = new SortedDictionary<long, Cell>();

        internal IWorksheet(IWorkbook workbook, string name) : base(workbook, name)
        {
            Names = new INames(workbook);
            WindowInfo = new IWorksheetWindowInfo(this);
            AutoFilter = new IAutoFilter();
        }

        public IRange Cells => new IRange(this, 0, 0, MaxRows - 1, MaxColumns - 1);
        public IRange Range => Cells;
        public INames Names { get; }
        public IWorksheetWindowInfo WindowInfo { get; }
        public IAutoFilter AutoFilter { get; }
        /// <summary>True for a sheet read from a file with sheet protection on.</summary>
        public bool ProtectContents { get; internal set; }

        /// <summary>The smallest block holding every non-empty cell; A1 on an empty sheet.</summary>
        public IRange UsedRange
        {
            get
            {
                var used = CellMap.Where(c => !c.Value.IsEmpty).Select(c => c.Key).ToList();
                if (used.Count == 0) return new IRange(this, 0, 0, 0, 0);
                return new IRange(this, (int)(used.Min() / MaxColumns), (int)used.Min(k => k % MaxColumns),
                                  (int)(used.Max() / MaxColumns), (int)used.Max(k => k % MaxColumns));
            }
        }

        internal Cell GetCell(int row, int col, bool create)
        {
            long key = (long)row * MaxColumns + col;
            if (!CellMap.TryGetValue(key, out var cell) && create)
                CellMap[key] = cell = new Cell();
            return cell;
        }

        /// <summary>The cell's value; a formula cell is evaluated when read.</summary>
        internal object GetValue(int row, int col)
        {
            var cell = GetCell(row, col, false);
            if (cell == null) return null;
            return cell.Formula != null ? new Calc(this).Evaluate(cell.Formula.Substring(1)) : cell.Value;
        }

        IValue IValues.this[int row, int col]
        {
            get { var v = GetValue(row, col); return v == null ? null : new IValue(v); }
        }
    }

    public class IWorksheetWindowInfo
    {
        private readonly IWorksheet sheet;
        internal IWorksheetWindowInfo(IWorksheet sheet) { this.sheet = sheet; }
        public IRange ActiveCell => new IRange(sheet, 0, 0, 0, 0);
    }

    public class IAutoFilter
    {
        /// <summary>Rows are not hidden in memory, so applying a filter changes no cell.</summary>
        public void ApplyFilter() { }
    }
}

namespace SpreadsheetGear.Advanced.Cells
{
    public interface IValues
    {
        /// <summary>The value at a zero-based row and column; null for an empty cell.</summary>
        IValue this[int row, int col] { get; }
    }

    public class IValue
    {
        internal IValue(object value) { Value = value; }
        public object Value { get; }
        public override string ToString() => Convert.ToString(Value);
    }
}
