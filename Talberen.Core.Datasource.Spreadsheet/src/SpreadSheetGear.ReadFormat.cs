/*
 * Reads the formatting of one cell into a FormatInfo, taking the worksheet named by RowSourceName
 * from mobjWorkbook. It covers font, alignment, size, formula, overall borders, one entry per
 * border edge, combined font-style flags and the interior pattern. Any exception during the reads
 * is swallowed, so callers get whatever fields were filled before the failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.XPath;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.ClientUtility;
using Talberen.Core.FinxServiceProxy.Data;
using SpreadsheetGear;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OpenXmlSheets = DocumentFormat.OpenXml.Spreadsheet.Sheets;
using OpenXmlSheet = DocumentFormat.OpenXml.Spreadsheet.Sheet;
using FontStyle = Talberen.Core.ClientData.DataSource.FontStyle;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class SpreadSheetGear : Excel
    {

        /// <summary>
        /// Every property is copied straight from the range at pstrCellAddress, so a multi-cell
        /// address yields whatever the range object reports for the whole range.
        /// </summary>
        private FormatInfo ReadFormat(string pstrCellAddress)
        {
            var sformat = new FormatInfo();
            // Declared dynamic so member names are bound at run time; a missing member throws, and
            // the catch below absorbs it.
            dynamic rng = null;

            try
            {
                // An unknown sheet name or bad address throws here, which leaves sformat entirely
                // at its defaults.
                rng = mobjWorkbook.Worksheets[RowSourceName].Range[pstrCellAddress];
                sformat.FontName = rng.Font.Name;
                sformat.NumberFormat = rng.NumberFormat.ToString();
                // Alignment is copied only when it is neither zero nor null; otherwise the
                // FormatInfo default is kept.
                if ((rng.HorizontalAlignment != 0) && (rng.HorizontalAlignment != null))
                {
                    sformat.HorizontalAlignmentObjectvalue = rng.HorizontalAlignment;
                }
                if ((rng.VerticalAlignment != 0) && (rng.VerticalAlignment != null))
                {
                    sformat.VerticalAlignmentObjectvalue = rng.VerticalAlignment;
                }
                sformat.WrapText = rng.WrapText;
                sformat.IndentLevel = rng.IndentLevel;
                sformat.MergeCells = rng.MergeCells;
                sformat.ReadingOrder = rng.ReadingOrder;
                sformat.Orientation = rng.Orientation;
                // Width and height come from the range's Cells, giving column width and row height
                // rather than point sizes of the cell content.
                sformat.Width = rng.Cells.ColumnWidth;
                sformat.Height = rng.Cells.RowHeight;
                sformat.FormulaString = rng.Formula;
                sformat.BordersColor = rng.Borders.Color;
                sformat.ForgroundColorObj = rng.Font.Color;
                sformat.BackgroundColorObj = rng.Interior.Color;
                sformat.BordersTintAndShade = rng.Borders.TintAndShade;
                sformat.BordersWeight = rng.Borders.Weight;
                sformat.BordersLineStyle = rng.Borders.LineStyle;
                // One BorderProps is built for every BordersIndexExcel value, in enum order, so
                // BorderProps always holds one entry per value unless an exception stops the loop.
                IEnumerable<BordersIndexExcel> TypeValues = Enum.GetValues(typeof(BordersIndexExcel)).Cast<BordersIndexExcel>();  
                sformat.BorderProps = new List<BorderProps>();
                foreach(var type in TypeValues)
                {
                    BorderProps borderProps = new BorderProps();
                    borderProps.BorderIndex = type;
                    // The borders collection is indexed by each enum value, giving that edge's
                    // color, line style, tint and weight.
                    borderProps.BordersColor = rng.Borders[type].Color;
                    borderProps.BordersLineStyle = rng.Borders[type].LineStyle;
                    borderProps.BordersTintAndShade = rng.Borders[type].TintAndShade;
                    borderProps.BordersWeight = rng.Borders[type].Weight;
                    sformat.BorderProps.Add(borderProps);
                }
                // Flags are OR-ed onto the current value, so a bold italic font ends as Bold |
                // Italic; a false property adds zero and changes nothing.
                sformat.CellFontStyle = sformat.CellFontStyle | (rng.Font.Strikethrough.Equals(true) ? FontStyle.StrikeThrough : 0);
                sformat.CellFontStyle = sformat.CellFontStyle | (rng.Font.Bold.Equals(true) ? FontStyle.Bold : 0);
                sformat.CellFontStyle = sformat.CellFontStyle | (rng.Font.Italic.Equals(true) ? FontStyle.Italic : 0);
                sformat.FontSize = rng.Font.Size;
                sformat.CellFontStyle = sformat.CellFontStyle | (rng.Font.Strikethrough.Equals(true) ? FontStyle.StrikeThrough : 0);
                sformat.CellFontStyle = sformat.CellFontStyle | (rng.Font.SubScript.Equals(true) ? FontStyle.SubScript : 0);
                sformat.CellFontStyle = sformat.CellFontStyle | (rng.Font.Superscript.Equals(true) ? FontStyle.SuperScript : 0);
                sformat.CellFontStyle = sformat.CellFontStyle | (rng.Font.ThemeFont.Equals(true) ? FontStyle.ThemeFont : 0);
                sformat.CellFontStyle = sformat.CellFontStyle | (rng.Font.TintAndShade.Equals(true) ? FontStyle.TintAndShade : 0);
                // Any underline style other than None sets the single Underline flag.
                sformat.CellFontStyle = sformat.CellFontStyle | (rng.Font.Underline != SpreadsheetGear.UnderlineStyle.None ? FontStyle.Underline : 0);
                //Cell Interior
                sformat.InteriorPattern = rng.Interior.Pattern;
                sformat.InteriorPatternColor = rng.Interior.PatternColor;
                sformat.InteriorPatternTintAndShade = rng.Interior.PatternTintAndShade;
            }
            catch(Exception)
            {

            }
            // Returned even after an exception, so the caller cannot tell a full read from a
            // partial one.
            return sformat;
        }
    }
}
