// Stand-in for SpreadsheetGear: not that product; only the members this code base calls.
// Reads and writes cell values, formulas, sheet visibility and defined names of .xlsx/.xlsm
// packages; cell formatting is not written.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace SpreadsheetGear
{
    internal static class OpenXmlFile
    {
        public static byte[] Save(IWorkbook workbook, bool macroEnabled)
        {
            using (var stream = new MemoryStream())
            {
                using (var document = SpreadsheetDocument.Create(stream, macroEnabled ? SpreadsheetDocumentType.MacroEnabledWorkbook : SpreadsheetDocumentType.Workbook))
                {
                    var workbookPart = document.AddWorkbookPart();
                    workbookPart.Workbook = new X.Workbook(new X.Sheets());
                    uint sheetId = 1;
                    foreach (var sheet in workbook.Worksheets)
                    {
                        var sheetData = new X.SheetData();
                        foreach (var row in sheet.CellMap.Where(p => !p.Value.IsEmpty).GroupBy(p => p.Key / IWorksheet.MaxColumns))
                        {
                            var xrow = new X.Row { RowIndex = (uint)row.Key + 1 };
                            foreach (var p in row)
                                xrow.Append(ToXml(sheet, (int)row.Key, (int)(p.Key % IWorksheet.MaxColumns), p.Value));
                            sheetData.Append(xrow);
                        }
                        var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                        worksheetPart.Worksheet = new X.Worksheet(sheetData);
                        if (sheet.ProtectContents)
                            worksheetPart.Worksheet.Append(new X.SheetProtection { Sheet = true });
                        var xsheet = new X.Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = sheetId++, Name = sheet.Name };
                        if (sheet.Visible != SheetVisibility.Visible)
                            xsheet.State = sheet.Visible == SheetVisibility.Hidden ? X.SheetStateValues.Hidden : X.SheetStateValues.VeryHidden;
                        workbookPart.Workbook.Sheets.Append(xsheet);
                    }
                    var names = workbook.Names.All.Select(n => new X.DefinedName(n.RefersTo.TrimStart('=')) { Name = n.Name }).ToList();
                    if (names.Count > 0)
                        workbookPart.Workbook.Append(new X.DefinedNames(names));
                    workbookPart.Workbook.Save();
                }
                return stream.ToArray();
            }
        }

        private static X.Cell ToXml(IWorksheet sheet, int row, int col, Cell cell)
        {
            var xcell = new X.Cell { CellReference = IRange.ColumnName(col) + (row + 1) };
            object value = cell.Value;
            if (cell.Formula != null)
            {
                xcell.CellFormula = new X.CellFormula(cell.Formula.Substring(1));
                value = sheet.GetValue(row, col);
            }
            switch (value)
            {
                case null:
                    break;
                case bool b:
                    xcell.DataType = X.CellValues.Boolean;
                    xcell.CellValue = new X.CellValue(b ? "1" : "0");
                    break;
                case DateTime d:
                    xcell.CellValue = new X.CellValue(d.ToOADate().ToString("R", CultureInfo.InvariantCulture));
                    break;
                case double n:
                    xcell.CellValue = new X.CellValue(n.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case ValueError e:
                    xcell.DataType = X.CellValues.Error;
                    xcell.CellValue = new X.CellValue(Calc.ErrorText(e));
                    break;
                default:
                    if (cell.Formula != null)
                    {
                        xcell.DataType = X.CellValues.String;
                        xcell.CellValue = new X.CellValue(value.ToString());
                    }
                    else
                    {
                        xcell.DataType = X.CellValues.InlineString;
                        xcell.InlineString = new X.InlineString(new X.Text(value.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                    }
                    break;
            }
            return xcell;
        }

        public static void Load(IWorkbook workbook, Stream stream)
        {
            using (var document = SpreadsheetDocument.Open(stream, false))
            {
                var workbookPart = document.WorkbookPart;
                var shared = workbookPart.SharedStringTablePart?.SharedStringTable.Elements<X.SharedStringItem>().Select(s => s.InnerText).ToList();
                foreach (var xsheet in workbookPart.Workbook.Sheets.Elements<X.Sheet>())
                {
                    var sheet = workbook.Worksheets.Add(xsheet.Name);
                    if (xsheet.State != null)
                        sheet.Visible = xsheet.State.Value == X.SheetStateValues.Hidden ? SheetVisibility.Hidden : SheetVisibility.VeryHidden;
                    var worksheetPart = (WorksheetPart)workbookPart.GetPartById(xsheet.Id);
                    sheet.ProtectContents = worksheetPart.Worksheet.GetFirstChild<X.SheetProtection>()?.Sheet?.Value == true;
                    // Cell styles are not read, so after loading NumberFormat gives "General" and
                    // fonts, fills and borders give their defaults, unlike SpreadsheetGear, which
                    // loads them with the file.
                    foreach (var xcell in worksheetPart.Worksheet.Descendants<X.Cell>())
                    {
                        var target = sheet.Range[xcell.CellReference.Value];
                        var cell = sheet.GetCell(target.Row, target.Column, true);
                        if (xcell.CellFormula != null && !string.IsNullOrEmpty(xcell.CellFormula.Text))
                        {
                            cell.Formula = "=" + xcell.CellFormula.Text;
                            continue;
                        }
                        string raw = xcell.CellValue?.Text;
                        var type = xcell.DataType?.Value;
                        if (type == X.CellValues.InlineString) cell.Value = xcell.InlineString?.InnerText;
                        else if (raw == null) continue;
                        else if (type == X.CellValues.SharedString) cell.Value = shared[int.Parse(raw, CultureInfo.InvariantCulture)];
                        else if (type == X.CellValues.Boolean) cell.Value = raw == "1";
                        else if (type == X.CellValues.String || type == X.CellValues.Error) cell.Value = raw;
                        else cell.Value = double.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture);
                    }
                }
                // The sheet scope of a defined name is not read, so sheet-level names become
                // workbook names, and two sheets defining the same name make Add throw, unlike
                // SpreadsheetGear, which keeps names per sheet.
                foreach (var name in workbookPart.Workbook.DefinedNames?.Elements<X.DefinedName>() ?? Enumerable.Empty<X.DefinedName>())
                    workbook.Names.Add(name.Name, "=" + name.Text);
            }
        }
    }
}
