// Stand-in for SpreadsheetGear: not that product; only the members this code base calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SpreadsheetGear
{
    public enum UnderlineStyle { None = -4142, Single = 2, Double = -4119 }
    public enum VAlign { Top, Center, Bottom, Justify, Distributed }
    public enum HAlign { General, Left, Center, Right, Fill, Justify }
    public enum NumberFormatType { None, General, Number, Date, DateTime, Time, Text, Percent, Currency, Scientific, Fraction }
    public enum ValueType { Empty, Number, Text, Logical, Error }
    public enum ValueError { Null, Div0, Value, Ref, Name, Num, NA }
    public enum LookAt { Whole, Part }
    public enum SearchOrder { ByRows, ByColumns }
    public enum SearchDirection { Next, Previous }
    public enum FindLookIn { Formulas, Values }
    public enum PasteType { All, Formulas, Values, Formats }
    public enum PasteOperation { None, Add, Subtract, Multiply, Divide }
    public enum InsertShiftDirection { Down, Right }
    public enum AutoFilterOperator { And, Or }

    public struct Color
    {
        private readonly int argb;
        private Color(int argb) { this.argb = argb; }
        public static Color FromArgb(int red, int green, int blue) => new Color(unchecked((int)0xFF000000) | (red << 16) | (green << 8) | blue);
        public int ToArgb() => argb;
    }

    /// <summary>A rectangular block of cells on one sheet; rows and columns are zero-based.</summary>
    public class IRange
    {
        private static readonly Regex CellRef = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d+)$");
        private static readonly Regex RowRef = new Regex(@"^\$?(\d+)$");
        private static readonly Regex ColRef = new Regex(@"^\$?([A-Za-z]{1,3})$");
        private readonly IWorksheet sheet;
        private readonly int r1, c1, r2, c2;

        internal IRange(IWorksheet sheet, int row1, int col1, int row2, int col2)
        {
            this.sheet = sheet; r1 = row1; c1 = col1; r2 = row2; c2 = col2;
        }

        /// <summary>An A1 reference ("B2", "A1:C3", "5:5", "C:C") on this range's sheet.</summary>
        public IRange this[string address]
        {
            get
            {
                var parts = address.Split(':');
                int[] a = Parse(parts[0], true), b = Parse(parts.Length > 1 ? parts[1] : parts[0], false);
                return new IRange(sheet, Math.Min(a[0], b[0]), Math.Min(a[1], b[1]), Math.Max(a[0], b[0]), Math.Max(a[1], b[1]));
            }
        }

        public IRange this[int row, int col] => new IRange(sheet, r1 + row, c1 + col, r1 + row, c1 + col);

        private static int[] Parse(string part, bool start)
        {
            part = part.Trim();
            Match m;
            if ((m = CellRef.Match(part)).Success) return new[] { int.Parse(m.Groups[2].Value) - 1, ColumnIndex(m.Groups[1].Value) };
            if ((m = RowRef.Match(part)).Success) return new[] { int.Parse(m.Groups[1].Value) - 1, start ? 0 : IWorksheet.MaxColumns - 1 };
            if ((m = ColRef.Match(part)).Success) return new[] { start ? 0 : IWorksheet.MaxRows - 1, ColumnIndex(m.Groups[1].Value) };
            throw new ArgumentException("Invalid range reference: " + part);
        }

        internal static int ColumnIndex(string letters) => letters.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1) - 1;

        internal static string ColumnName(int col)
        {
            string name = string.Empty;
            for (col++; col > 0; col = (col - 1) / 26) name = (char)('A' + (col - 1) % 26) + name;
            return name;
        }

        internal IWorksheet Sheet => sheet;
        public int Row => r1;
        public int Column => c1;
        public int RowCount => r2 - r1 + 1;
        public int ColumnCount => c2 - c1 + 1;
        public long CellCount => (long)RowCount * ColumnCount;
        public IRange Cells => this;
        public IRange Rows => this;
        public IRange Columns => this;
        public IRange EntireRow => new IRange(sheet, r1, 0, r2, IWorksheet.MaxColumns - 1);

        public string Address
        {
            get
            {
                string first = "$" + ColumnName(c1) + "$" + (r1 + 1);
                return r1 == r2 && c1 == c2 ? first : first + ":$" + ColumnName(c2) + "$" + (r2 + 1);
            }
        }

        /// <summary>Existing cells of this range, in row order.</summary>
        private IEnumerable<KeyValuePair<long, Cell>> Existing =>
            sheet.CellMap.Where(p => p.Key / IWorksheet.MaxColumns >= r1 && p.Key / IWorksheet.MaxColumns <= r2
                                     && p.Key % IWorksheet.MaxColumns >= c1 && p.Key % IWorksheet.MaxColumns <= c2).ToList();

        private IEnumerable<Cell> CreateAll()
        {
            for (int r = r1; r <= r2; r++)
                for (int c = c1; c <= c2; c++)
                    yield return sheet.GetCell(r, c, true);
        }

        /// <summary>A single cell's value, or object[,] for a block. Setting a 2-D array fills the block from its corner.</summary>
        public object Value
        {
            get
            {
                if (r1 == r2 && c1 == c2) return sheet.GetValue(r1, c1);
                var values = new object[RowCount, ColumnCount];
                for (int r = 0; r < RowCount; r++)
                    for (int c = 0; c < ColumnCount; c++)
                        values[r, c] = sheet.GetValue(r1 + r, c1 + c);
                return values;
            }
            set
            {
                if (value is Array array && array.Rank == 2)
                {
                    for (int r = 0; r < array.GetLength(0) && r1 + r <= r2; r++)
                        for (int c = 0; c < array.GetLength(1) && c1 + c <= c2; c++)
                            SetCell(sheet.GetCell(r1 + r, c1 + c, true), array.GetValue(r + array.GetLowerBound(0), c + array.GetLowerBound(1)));
                }
                else
                    foreach (var cell in CreateAll()) SetCell(cell, value);
            }
        }

        /// <summary>Text starting with "=" becomes a formula; numeric and boolean text is stored as a number or boolean.</summary>
        private static void SetCell(Cell cell, object value)
        {
            cell.Formula = null;
            if (value is string s)
            {
                if (s.Length > 1 && s[0] == '=') { cell.Formula = s; cell.Value = null; return; }
                if (s.Length > 0 && s[0] == '\'') { cell.Value = s.Substring(1); return; }
                if (s.Length == 0) value = null;
                else if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out var d)) value = d;
                else if (bool.TryParse(s, out var b)) value = b;
            }
            else if (value != null && !(value is bool) && !(value is DateTime) && value.GetType().IsPrimitive || value is decimal)
                value = Convert.ToDouble(value);
            cell.Value = value;
        }

        /// <summary>
        /// The value is formatted with the set's culture and NumberFormat is ignored, so 0.5 in a
        /// "0%" cell gives "0.5" here, where SpreadsheetGear gives the displayed "50%".
        /// </summary>
        public string Text
        {
            get
            {
                var v = sheet.GetValue(r1, c1);
                return v is bool b ? (b ? "TRUE" : "FALSE") : v is ValueError e ? Calc.ErrorText(e) : Convert.ToString(v, sheet.Workbook.WorkbookSet.Culture);
            }
        }

        public string Formula
        {
            // A constant goes through Convert.ToString with the invariant culture, so true gives
            // "True" and an error value gives its enum name such as "Div0", where SpreadsheetGear
            // gives "TRUE" and "#DIV/0!".
            get
            {
                var cell = sheet.GetCell(r1, c1, false);
                return cell?.Formula ?? Convert.ToString(cell?.Value, CultureInfo.InvariantCulture) ?? string.Empty;
            }
            set { foreach (var cell in CreateAll()) SetCell(cell, value); }
        }

        public ValueType ValueType
        {
            get
            {
                var v = sheet.GetValue(r1, c1);
                return v == null ? ValueType.Empty : v is ValueError ? ValueType.Error : v is bool ? ValueType.Logical
                     : v is string ? ValueType.Text : ValueType.Number;
            }
        }

        public string NumberFormat
        {
            get => sheet.GetCell(r1, c1, false)?.NumberFormat ?? "General";
            set { foreach (var cell in CreateAll()) cell.NumberFormat = value; }
        }

        public NumberFormatType NumberFormatType
        {
            // Only General, Text, Date, Time, DateTime, Percent and Number come out, so "0.00E+00"
            // or "$#,##0.00" gives Number here, while SpreadsheetGear reports Scientific or
            // Currency.
            get
            {
                string f = Regex.Replace(NumberFormat, "\"[^\"]*\"|\\[[^\\]]*\\]", string.Empty).ToLowerInvariant();
                if (f == "general") return NumberFormatType.General;
                if (f == "@") return NumberFormatType.Text;
                bool date = f.IndexOfAny(new[] { 'd', 'y' }) >= 0, time = f.IndexOfAny(new[] { 'h', 's' }) >= 0;
                return date && time ? NumberFormatType.DateTime : date ? NumberFormatType.Date : time ? NumberFormatType.Time
                     : f.Contains("%") ? NumberFormatType.Percent : NumberFormatType.Number;
            }
        }

        internal T GetFormat<T>(string key, T otherwise) =>
            sheet.GetCell(r1, c1, false) is Cell cell && cell.Format.TryGetValue(key, out var v) && v is T t ? t : otherwise;

        internal void SetFormat(string key, object value) { foreach (var cell in CreateAll()) cell.Format[key] = value; }

        public IFont Font => new IFont(this);
        public IInterior Interior => new IInterior(this);
        public IBorders Borders => new IBorders(this);
        public IHyperlinks Hyperlinks => new IHyperlinks();
        /// <summary>
        /// Row heights and column widths are kept on each cell of the range, so another cell in the
        /// same row or column still reads 15 or 8.43, unlike SpreadsheetGear, where they belong to
        /// whole rows and columns.
        /// </summary>
        public double RowHeight { get => GetFormat("RowHeight", 15.0); set => SetFormat("RowHeight", value); }
        public double ColumnWidth { get => GetFormat("ColumnWidth", 8.43); set => SetFormat("ColumnWidth", value); }
        public VAlign VerticalAlignment { get => GetFormat("VAlign", VAlign.Bottom); set => SetFormat("VAlign", value); }
        public HAlign HorizontalAlignment { get => GetFormat("HAlign", HAlign.General); set => SetFormat("HAlign", value); }
        public bool Locked { get => GetFormat("Locked", true); set => SetFormat("Locked", value); }
        public bool WrapText { get => GetFormat("WrapText", false); set => SetFormat("WrapText", value); }
        public bool MergeCells { get => GetFormat("Merged", false); set => SetFormat("Merged", value); }

        /// <summary>Cells of a protected sheet can be edited only where they are unlocked.</summary>
        public bool AllowEdit => !sheet.ProtectContents || (r1 == r2 && c1 == c2 && !Locked);

        /// <summary>Column widths and row heights are not measured in memory.</summary>
        public void AutoFit() { }

        public void Clear() { foreach (var p in Existing) sheet.CellMap.Remove(p.Key); }

        public void ClearContents() { foreach (var p in Existing) { p.Value.Value = null; p.Value.Formula = null; } }

        public void ClearFormats() { foreach (var p in Existing) { p.Value.Format.Clear(); p.Value.NumberFormat = "General"; } }

        public void Replace(string what, string replacement, LookAt lookAt, SearchOrder order, bool matchCase)
        {
            var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            foreach (var p in Existing)
            {
                string text = p.Value.Formula ?? p.Value.Value as string;
                if (text == null || text.IndexOf(what, comparison) < 0) continue;
                string result = lookAt == LookAt.Whole
                    ? (string.Equals(text, what, comparison) ? replacement : text)
                    : Regex.Replace(text, Regex.Escape(what), replacement.Replace("$", "$$"), matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
                SetCell(p.Value, result);
            }
        }

        public void Copy(IRange destination) => Copy(destination, PasteType.All, PasteOperation.None, false, false);

        /// <summary>Copies this block to the destination's corner; relative references in formulas move with it.</summary>
        public void Copy(IRange destination, PasteType pasteType, PasteOperation operation, bool skipBlanks, bool transpose)
        {
            // The operation and transpose arguments are not read, so the block is pasted as it
            // stands, with no arithmetic and no transposing, unlike SpreadsheetGear, which applies
            // both.
            int dr = destination.r1 - r1, dc = destination.c1 - c1;
            foreach (var p in Existing)
            {
                if (skipBlanks && p.Value.IsEmpty) continue;
                var target = destination.sheet.GetCell((int)(p.Key / IWorksheet.MaxColumns) + dr, (int)(p.Key % IWorksheet.MaxColumns) + dc, true);
                if (pasteType == PasteType.All || pasteType == PasteType.Formats)
                {
                    target.NumberFormat = p.Value.NumberFormat;
                    foreach (var f in p.Value.Format) target.Format[f.Key] = f.Value;
                }
                if (pasteType == PasteType.Values)
                    SetCell(target, sheet.GetValue((int)(p.Key / IWorksheet.MaxColumns), (int)(p.Key % IWorksheet.MaxColumns)));
                else if (pasteType != PasteType.Formats)
                {
                    target.Value = p.Value.Value;
                    target.Formula = p.Value.Formula == null ? null : Calc.ShiftReferences(p.Value.Formula, dr, dc);
                }
            }
        }

        /// <summary>Moves the cells at and below this block's rows down by its row count (whole rows).</summary>
        public void Insert(InsertShiftDirection direction)
        {
            // The direction argument is not read, so Right also pushes whole rows down, and
            // formulas that point at moved cells keep their old addresses, unlike SpreadsheetGear,
            // which shifts cells right and adjusts references.
            var moved = sheet.CellMap.Where(p => p.Key / IWorksheet.MaxColumns >= r1).OrderByDescending(p => p.Key).ToList();
            foreach (var p in moved)
            {
                sheet.CellMap.Remove(p.Key);
                sheet.CellMap[p.Key + (long)RowCount * IWorksheet.MaxColumns] = p.Value;
            }
        }

        /// <summary>The first cell after <paramref name="after"/> (wrapping) whose text matches; "*" and "?" are wildcards.</summary>
        public IRange Find(string what, IRange after, FindLookIn lookIn, LookAt lookAt, SearchOrder order, SearchDirection direction, bool matchCase)
        {
            // The order and direction arguments are not read, so hits are taken in row order going
            // forward only, unlike SpreadsheetGear, which honours ByColumns and Previous.
            string pattern = Regex.Escape(what).Replace("\\*", ".*").Replace("\\?", ".");
            var regex = new Regex(lookAt == LookAt.Whole ? "^" + pattern + "$" : pattern, matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            long start = after == null ? -1 : (long)after.r1 * IWorksheet.MaxColumns + after.c1;
            var hits = Existing.Where(p => !p.Value.IsEmpty).Select(p => p.Key).Where(key =>
            {
                var r = new IRange(sheet, (int)(key / IWorksheet.MaxColumns), (int)(key % IWorksheet.MaxColumns), 0, 0);
                return regex.IsMatch(lookIn == FindLookIn.Formulas ? r.Formula : r.Text);
            }).ToList();
            if (hits.Count == 0) return null;
            long found = hits.Where(k => k > start).DefaultIfEmpty(hits[0]).First();
            int row = (int)(found / IWorksheet.MaxColumns), col = (int)(found % IWorksheet.MaxColumns);
            return new IRange(sheet, row, col, row, col);
        }

        /// <summary>Rows are not hidden in memory; the criteria are not applied.</summary>
        public void AutoFilter(int field, object criteria1, AutoFilterOperator op, object criteria2, bool visibleDropDown) { }
    }

    public class IFont
    {
        private readonly IRange range;
        internal IFont(IRange range) { this.range = range; }
        public string Name { get => range.GetFormat("Font.Name", "Calibri"); set => range.SetFormat("Font.Name", value); }
        public double Size { get => range.GetFormat("Font.Size", 11.0); set => range.SetFormat("Font.Size", value); }
        public bool Bold { get => range.GetFormat("Font.Bold", false); set => range.SetFormat("Font.Bold", value); }
        public bool Italic { get => range.GetFormat("Font.Italic", false); set => range.SetFormat("Font.Italic", value); }
        public bool Strikethrough { get => range.GetFormat("Font.Strikethrough", false); set => range.SetFormat("Font.Strikethrough", value); }
        public UnderlineStyle Underline { get => range.GetFormat("Font.Underline", UnderlineStyle.None); set => range.SetFormat("Font.Underline", value); }
        public Color Color { get => range.GetFormat("Font.Color", Color.FromArgb(0, 0, 0)); set => range.SetFormat("Font.Color", value); }
    }

    /// <summary>
    /// ColorIndex ignores every value except -2, unlike SpreadsheetGear, where it sets the fill
    /// from the palette.
    /// </summary>
    public class IInterior
    {
        private readonly IRange range;
        internal IInterior(IRange range) { this.range = range; }
        public Color Color { get => range.GetFormat("Interior.Color", Color.FromArgb(255, 255, 255)); set => range.SetFormat("Interior.Color", value); }
        /// <summary>-2 (no fill) removes the fill colour.</summary>
        public int ColorIndex { set { if (value == -2) range.SetFormat("Interior.Color", null); } }
    }

    public class IBorders
    {
        private readonly IRange range;
        internal IBorders(IRange range) { this.range = range; }
        public Color Color { get => range.GetFormat("Borders.Color", Color.FromArgb(0, 0, 0)); set => range.SetFormat("Borders.Color", value); }
    }

    public class IHyperlinks
    {
        /// <summary>Writes the display text into the anchor cell; the link target is not kept.</summary>
        public void Add(IRange anchor, string address, string subAddress, string screenTip, string textToDisplay) => anchor.Value = textToDisplay ?? address;
    }
}
