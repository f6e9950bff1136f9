// Stand-in for SpreadsheetGear: not that product; only the members this code base calls.
// A small formula evaluator: numbers, text, TRUE/FALSE, cell and range references (also Sheet!A1
// and defined names), + - * / & and comparisons, and the functions SUM, COUNTA, COUNTBLANK
// and IF. Any other function gives #NAME?.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SpreadsheetGear
{
    internal class Calc
    {
        private static readonly Regex Reference = new Regex(@"^(?:('[^']+'|[A-Za-z_][\w.]*)!)?(\$?[A-Za-z]{1,3}\$?\d+(?::\$?[A-Za-z]{1,3}\$?\d+)?|\$?\d+:\$?\d+|\$?[A-Za-z]{1,3}:\$?[A-Za-z]{1,3})(?![\w(])");
        private static readonly Regex RelativeRef = new Regex(@"(?<![\w$!:'])(\$?)([A-Za-z]{1,3})(\$?)(\d+)(?![\w(])|""[^""]*""");
        private readonly IWorksheet sheet;
        private string text;
        private int pos;

        public Calc(IWorksheet sheet) { this.sheet = sheet; }

        /// <summary>The formula's value (double, string, bool or ValueError); null when it cannot be parsed.</summary>
        public object Evaluate(string formula)
        {
            try
            {
                text = formula; pos = 0;
                object value = Scalar(Compare());
                Skip();
                return pos == text.Length ? value : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        internal static string ErrorText(ValueError e) =>
            new[] { "#NULL!", "#DIV/0!", "#VALUE!", "#REF!", "#NAME?", "#NUM!", "#N/A" }[(int)e];

        /// <summary>Moves the relative (no "$") parts of A1 references by the given rows and columns.</summary>
        internal static string ShiftReferences(string formula, int rows, int cols) =>
            RelativeRef.Replace(formula, m => m.Value.StartsWith("\"") ? m.Value :
                m.Groups[1].Value + (m.Groups[1].Value == "$" ? m.Groups[2].Value : IRange.ColumnName(IRange.ColumnIndex(m.Groups[2].Value) + cols))
                + m.Groups[3].Value + (m.Groups[3].Value == "$" ? m.Groups[4].Value : (int.Parse(m.Groups[4].Value) + rows).ToString()));

        private void Skip() { while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++; }

        private bool Accept(string token)
        {
            Skip();
            if (string.Compare(text, pos, token, 0, token.Length, StringComparison.Ordinal) != 0) return false;
            pos += token.Length;
            return true;
        }

        private object Compare()
        {
            object left = Concat();
            // Only one comparison is read; a second one, as in 1=1=TRUE, leaves text unread and
            // Evaluate returns null, where SpreadsheetGear evaluates the operators left to right.
            foreach (var op in new[] { "<>", "<=", ">=", "=", "<", ">" })
            {
                if (!Accept(op)) continue;
                object a = Scalar(left), b = Scalar(Concat());
                if (a is ValueError) return a;
                if (b is ValueError) return b;
                // Mixed number and text operands are compared as text, and an empty cell first
                // becomes 0, so it does not equal ""; SpreadsheetGear ranks numbers below text and
                // treats an empty cell as equal to "".
                int c = a is double x && b is double y ? x.CompareTo(y) : string.Compare(Text(a), Text(b), StringComparison.OrdinalIgnoreCase);
                return op == "=" ? c == 0 : op == "<>" ? c != 0 : op == "<" ? c < 0 : op == ">" ? c > 0 : op == "<=" ? c <= 0 : c >= 0;
            }
            return left;
        }

        private object Concat()
        {
            object left = Sum();
            while (Accept("&"))
            {
                object a = Scalar(left), b = Scalar(Sum());
                left = a is ValueError ? a : b is ValueError ? b : Text(a) + Text(b);
            }
            return left;
        }

        private object Sum()
        {
            object left = Product();
            while (true)
            {
                if (Accept("+")) left = Arith(left, Product(), (a, b) => a + b);
                else if (Accept("-")) left = Arith(left, Product(), (a, b) => a - b);
                else return left;
            }
        }

        private object Product()
        {
            object left = Unary();
            while (true)
            {
                if (Accept("*")) left = Arith(left, Unary(), (a, b) => a * b);
                else if (Accept("/")) left = Arith(left, Unary(), (a, b) => b == 0 ? double.NaN : a / b);
                else return left;
            }
        }

        private object Unary() => Accept("-") ? Arith(0.0, Unary(), (a, b) => a - b) : Accept("+") ? Unary() : Primary();

        private static object Arith(object left, object right, Func<double, double, double> op)
        {
            object a = Number(Scalar(left)), b = Number(Scalar(right));
            if (a is ValueError) return a;
            if (b is ValueError) return b;
            double r = op((double)a, (double)b);
            return double.IsNaN(r) ? ValueError.Div0 : (object)r;
        }

        private object Primary()
        {
            Skip();
            if (pos >= text.Length) throw new FormatException();
            if (Accept("("))
            {
                object v = Compare();
                if (!Accept(")")) throw new FormatException();
                return v;
            }
            if (text[pos] == '"')
            {
                // A doubled quote ends the string here instead of standing for one quote
                // character, so "a""b" leaves text unread and Evaluate returns null.
                int end = text.IndexOf('"', pos + 1);
                if (end < 0) throw new FormatException();
                string s = text.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
                return s;
            }
            // A number must start with a digit, so .5 matches nothing and Evaluate returns null,
            // where SpreadsheetGear reads it as a number.
            var number = Regex.Match(text.Substring(pos), @"^\d+(\.\d+)?([eE][+-]?\d+)?");
            if (number.Success && !Reference.IsMatch(text.Substring(pos)))
            {
                pos += number.Length;
                return double.Parse(number.Value, CultureInfo.InvariantCulture);
            }
            var reference = Reference.Match(text.Substring(pos));
            if (reference.Success)
            {
                pos += reference.Length;
                var target = reference.Groups[1].Success ? sheet.Workbook.Worksheets[reference.Groups[1].Value.Trim('\'')] : sheet;
                return target == null ? (object)ValueError.Ref : target.Range[reference.Groups[2].Value];
            }
            var name = Regex.Match(text.Substring(pos), @"^[A-Za-z_][\w.]*");
            if (!name.Success) throw new FormatException();
            pos += name.Length;
            if (Accept("(")) return Function(name.Value.ToUpperInvariant(), Arguments());
            if (name.Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
            if (name.Value.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false;
            var defined = sheet.Names[name.Value] ?? sheet.Workbook.Names[name.Value];
            return (object)defined?.RefersToRange ?? ValueError.Name;
        }

        private List<object> Arguments()
        {
            var args = new List<object>();
            if (Accept(")")) return args;
            do args.Add(Compare()); while (Accept(",") || Accept(";"));
            if (!Accept(")")) throw new FormatException();
            return args;
        }

        private static object Function(string name, List<object> args)
        {
            switch (name)
            {
                case "SUM":
                    var numbers = args.SelectMany(Values).ToList();
                    var error = numbers.OfType<ValueError>().Cast<object>().FirstOrDefault();
                    // Only doubles are summed, so text and TRUE/FALSE given directly as arguments
                    // add nothing here, while SpreadsheetGear converts such direct arguments to
                    // numbers.
                    return error ?? numbers.OfType<double>().Sum();
                case "COUNTA":
                    return (double)args.SelectMany(Values).Count(v => v != null);
                case "COUNTBLANK":
                    if (args.Count != 1 || !(args[0] is IRange blanks)) return ValueError.Value;
                    return (double)(blanks.CellCount - Values(blanks).Count(v => v != null && v as string != string.Empty));
                case "IF":
                    if (args.Count < 2) return ValueError.Value;
                    object test = Number(Scalar(args[0]));
                    if (test is ValueError) return test;
                    return (double)test != 0 ? Scalar(args[1]) : args.Count > 2 ? Scalar(args[2]) : false;
                default:
                    return ValueError.Name;
            }
        }

        /// <summary>A range's values within the sheet's used block (cells outside it are blank); any other argument as itself.</summary>
        private static IEnumerable<object> Values(object arg)
        {
            if (!(arg is IRange range)) return new[] { arg };
            var used = range.Sheet.UsedRange;
            var list = new List<object>();
            for (int r = Math.Max(range.Row, used.Row); r < Math.Min(range.Row + range.RowCount, used.Row + used.RowCount); r++)
                for (int c = Math.Max(range.Column, used.Column); c < Math.Min(range.Column + range.ColumnCount, used.Column + used.ColumnCount); c++)
                    list.Add(range.Sheet.GetValue(r, c));
            return list;
        }

        /// <summary>A range used as a single value gives its top-left cell; an empty cell counts as 0 / "".</summary>
        private static object Scalar(object v) => v is IRange r ? r.Sheet.GetValue(r.Row, r.Column) ?? 0.0 : v;

        private static object Number(object v)
        {
            if (v is double || v is ValueError) return v;
            if (v is bool b) return b ? 1.0 : 0.0;
            if (v == null || v as string == string.Empty) return 0.0;
            return double.TryParse(Text(v), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : (object)ValueError.Value;
        }

        private static string Text(object v) =>
            v is bool b ? (b ? "TRUE" : "FALSE") : v is ValueError e ? ErrorText(e) : Convert.ToString(v, CultureInfo.InvariantCulture);
    }
}
