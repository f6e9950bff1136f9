// Stand-in for SpreadsheetGear: not that product; only the members this code base calls.
// Workbooks live in memory; .xlsx/.xlsm files are read and written through DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace SpreadsheetGear
{
    public enum FileFormat { Excel8, OpenXMLWorkbook, OpenXMLWorkbookMacroEnabled }

    public static class Factory
    {
        public static IWorkbookSet GetWorkbookSet() => new IWorkbookSet(CultureInfo.CurrentCulture);
        public static IWorkbookSet GetWorkbookSet(CultureInfo culture) => new IWorkbookSet(culture ?? CultureInfo.CurrentCulture);
        public static IWorkbook GetWorkbook(CultureInfo culture) => GetWorkbookSet(culture).Workbooks.Add();
    }

    public class IWorkbookSet
    {
        private readonly object gate = new object();
        internal IWorkbookSet(CultureInfo culture) { Culture = culture; Workbooks = new IWorkbooks(this); }
        public CultureInfo Culture { get; }
        public IWorkbooks Workbooks { get; }
        public void GetLock() => Monitor.Enter(gate);
        public void ReleaseLock() => Monitor.Exit(gate);
        /// <summary>Formulas are evaluated when read, so there is nothing to recalculate.</summary>
        public void Calculate() { }
    }

    public class IWorkbooks
    {
        private readonly IWorkbookSet set;
        private int count;
        internal IWorkbooks(IWorkbookSet set) { this.set = set; }

        public IWorkbook Add()
        {
            var wb = new IWorkbook(set, "Book" + (++count));
            wb.Worksheets.Add();
            return wb;
        }

        /// <summary>A password-protected (encrypted) file cannot be read: the password is not used.</summary>
        public IWorkbook Open(string fileName, string password)
        {
            var wb = new IWorkbook(set, Path.GetFileName(fileName)) { FullName = fileName };
            // Only Open XML packages are read, so an Excel 97-2003 .xls file cannot be opened
            // here, unlike SpreadsheetGear, which reads that format too.
            using (var stream = File.OpenRead(fileName))
                OpenXmlFile.Load(wb, stream);
            return wb;
        }

        public IWorkbook OpenFromMemory(byte[] data)
        {
            var wb = new IWorkbook(set, "Book" + (++count));
            using (var stream = new MemoryStream(data))
                OpenXmlFile.Load(wb, stream);
            return wb;
        }
    }

    public class IWorkbook
    {
        private string fullName;
        internal IWorkbook(IWorkbookSet set, string name)
        {
            WorkbookSet = set;
            fullName = name;
            Worksheets = new IWorksheets(this);
            Names = new INames(this);
            WindowInfo = new IWorkbookWindowInfo();
        }

        public IWorkbookSet WorkbookSet { get; }
        public IWorksheets Worksheets { get; }
        public IWorksheets Sheets => Worksheets;
        public INames Names { get; }
        public IWorkbookWindowInfo WindowInfo { get; }
        public string FullName { get => fullName; set => fullName = value; }
        public string Name => Path.GetFileName(fullName);
        public bool ReadOnlyRecommended { get; set; }
        public bool ProtectStructure { get; private set; }
        private string password;

        public ISheet ActiveSheet => WindowInfo.ActiveSheet ?? (Worksheets.Count > 0 ? Worksheets[0] : null);
        public IWorksheet ActiveWorksheet => ActiveSheet as IWorksheet;

        public void Protect(string pwd, bool structure, bool windows) { password = pwd; ProtectStructure = structure; }

        public void Unprotect(string pwd)
        {
            if (ProtectStructure && (password ?? string.Empty) != (pwd ?? string.Empty))
                throw new InvalidOperationException("The password is not correct.");
            ProtectStructure = false;
        }

        public void Save() => SaveAs(FullName, Path.GetExtension(FullName).Equals(".xlsm", StringComparison.OrdinalIgnoreCase) ? FileFormat.OpenXMLWorkbookMacroEnabled : FileFormat.OpenXMLWorkbook);

        public void SaveAs(string fileName, FileFormat format)
        {
            File.WriteAllBytes(fileName, SaveToMemory(format));
            FullName = fileName;
        }

        public byte[] SaveToMemory(FileFormat format)
        {
            if (format == FileFormat.Excel8)
                throw new NotSupportedException("The Excel 97-2003 (.xls) format is not supported.");
            // ProtectStructure, its password and ReadOnlyRecommended are not written into the
            // file, unlike SpreadsheetGear, which saves them.
            return OpenXmlFile.Save(this, format == FileFormat.OpenXMLWorkbookMacroEnabled);
        }

        /// <summary>
        /// This does nothing, and the set keeps no list of its workbooks here, unlike
        /// SpreadsheetGear, where Close removes the workbook from its set.
        /// </summary>
        public void Close() { }
    }

    public class IWorkbookWindowInfo
    {
        public ISheet ActiveSheet { get; set; }
    }

    public class IWorksheets : IEnumerable<IWorksheet>
    {
        private readonly IWorkbook workbook;
        private readonly List<IWorksheet> sheets = new List<IWorksheet>();
        internal IWorksheets(IWorkbook workbook) { this.workbook = workbook; }

        public int Count => sheets.Count;
        public IWorksheet this[int index] => sheets[index];
        /// <summary>Null when no sheet has that name (compared without case, as Excel does).</summary>
        public IWorksheet this[string name] => sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

        public IWorksheet Add()
        {
            int n = sheets.Count + 1;
            while (this["Sheet" + n] != null) n++;
            return Add("Sheet" + n);
        }

        internal IWorksheet Add(string name)
        {
            var sheet = new IWorksheet(workbook, name);
            sheets.Add(sheet);
            return sheet;
        }

        internal void Remove(IWorksheet sheet) => sheets.Remove(sheet);
        public IEnumerator<IWorksheet> GetEnumerator() => sheets.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => sheets.GetEnumerator();
    }

    public class IName
    {
        private readonly IWorkbook workbook;
        internal IName(IWorkbook workbook, string name, string refersTo) { this.workbook = workbook; Name = name; RefersTo = refersTo; }
        public string Name { get; }
        public string RefersTo { get; }

        /// <summary>The range of a reference such as "=Sheet1!$C$1"; null when it names no cells.</summary>
        public IRange RefersToRange
        {
            get
            {
                string text = RefersTo.TrimStart('=');
                int bang = text.LastIndexOf('!');
                var sheet = bang < 0 ? workbook.ActiveWorksheet : workbook.Worksheets[text.Substring(0, bang).Trim('\'')];
                return sheet?.Range[bang < 0 ? text : text.Substring(bang + 1)];
            }
        }
    }

    public class INames
    {
        private readonly IWorkbook workbook;
        private readonly Dictionary<string, IName> names = new Dictionary<string, IName>(StringComparer.OrdinalIgnoreCase);
        internal INames(IWorkbook workbook) { this.workbook = workbook; }

        internal IEnumerable<IName> All => names.Values;
        public IName this[string name] => names.TryGetValue(name ?? string.Empty, out var n) ? n : null;

        /// <summary>Adding a name that exists fails with an ArgumentException (HResult E_INVALIDARG).</summary>
        public IName Add(string name, string refersTo)
        {
            if (names.ContainsKey(name))
                throw new ArgumentException("The name already exists: " + name);
            return names[name] = new IName(workbook, name, refersTo);
        }
    }
}
