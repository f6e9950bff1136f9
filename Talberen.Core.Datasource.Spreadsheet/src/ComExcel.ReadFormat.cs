/*
 * Reads the formatting of one cell or range on the worksheet named by RowSourceName in
 * mobjWorkbook and packs it into a FormatInfo. Every property is fetched through late-bound
 * dynamic calls on one shared range object. Most reads run inside
 * ComRetry.ComRetryAction.Action.Execute, while the font name, number format, overall border
 * values, per-edge borders, font flags and interior pattern are read directly. All steps sit in
 * one try block with an empty catch, so a failure at any step ends the reading and the caller gets
 * the object with only the fields set before that step.
 */
using System;
using System.Linq;
using Talberen.Core.ClientInterfaces;
using Talberen.Core.ClientData.DataSource;
using Talberen.Core.ClientData;
using System.Collections.Generic;
using Talberen.Core.ClientUtility;
using ComRetry = Talberen.Core.ClientUtility.ComRetry;

namespace Talberen.Core.Datasource.Spreadsheet
{
    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// pstrCellAddress is passed unchanged to the worksheet's Range indexer, so it must be an
        /// address that indexer accepts; the returned object is never null.
        /// </summary>
        private FormatInfo ReadFormat(string pstrCellAddress)
        {
            FormatInfo objFormat = new FormatInfo();
            // Declared outside the lambdas so the range fetched in the first Execute call is
            // shared by every later read.
            dynamic objRange = null;

            try
            {
                ComRetry.ComRetryAction.Action.Execute(() =>
                {
                    objRange = mobjWorkbook.Worksheets[RowSourceName].Range[pstrCellAddress];
                });
                objFormat.FontName = (string)objRange.Font.Name;
                // The number format is converted with ToString, so the stored value is always text
                // whatever type the range returns.
                objFormat.NumberFormat = (String)objRange.NumberFormat.ToString();

                ComRetry.ComRetryAction.Action.Execute(() =>
                {
                    // Alignment is copied only when it is neither 0 nor null, so a range that
                    // reports 0 or null leaves the FormatInfo field at its default value.
                    if (objRange.HorizontalAlignment != 0 && objRange.HorizontalAlignment != null)
                    {
                        objFormat.HorizontalAlignmentObjectvalue = objRange.HorizontalAlignment;
                    }
                });

                ComRetry.ComRetryAction.Action.Execute(() =>
                {
                    // For vertical alignment
                    if (objRange.VerticalAlignment != 0 && objRange.VerticalAlignment != null)
                    {
                        objFormat.VerticalAlignmentObjectvalue = objRange.VerticalAlignment;
                    }
                });
                // Each property gets its own Execute call, so these reads run one at a time and in
                // this order.
                ComRetry.ComRetryAction.Action.Execute(() => { objFormat.WrapText = (bool) objRange.WrapText; });
                ComRetry.ComRetryAction.Action.Execute(() => { objFormat.IndentLevel = objRange.IndentLevel; });
                ComRetry.ComRetryAction.Action.Execute(() => { objFormat.MergeCells = objRange.MergeCells; });
                ComRetry.ComRetryAction.Action.Execute(() => { objFormat.ReadingOrder = objRange.ReadingOrder; });
                ComRetry.ComRetryAction.Action.Execute(() => { objFormat.Orientation = objRange.Orientation; });
                ComRetry.ComRetryAction.Action.Execute(() => { objFormat.Width = (double) objRange.Cells.ColumnWidth; });
                ComRetry.ComRetryAction.Action.Execute(() => { objFormat.Height = (double) objRange.Cells.RowHeight; });
                ComRetry.ComRetryAction.Action.Execute(() => { objFormat.FormulaString = objRange.Formula; });
                ComRetry.ComRetryAction.Action.Execute(() => { objFormat.BordersColor = objRange.Borders.Color; });
                ComRetry.ComRetryAction.Action.Execute(() => { objFormat.ForgroundColorObj = objRange.Font.Color; });
                ComRetry.ComRetryAction.Action.Execute(() => { objFormat.BackgroundColorObj = objRange.Interior.Color; });
                // These overall border values come from the whole Borders collection; the loop
                // below records each edge separately.
                objFormat.BordersTintAndShade = objRange.Borders.TintAndShade;
                objFormat.BordersWeight = objRange.Borders.Weight;
                objFormat.BordersLineStyle = objRange.Borders.LineStyle;

                // Every value of BordersIndexExcel is used directly as an index into
                // objRange.Borders, so adding an enum member adds one BorderProps entry and one
                // more set of reads.
                List<BordersIndexExcel> lstBorders =
                    Enum.GetValues(typeof(BordersIndexExcel)).Cast<BordersIndexExcel>().ToList();

                // A fresh list is assigned before the loop, so it holds one entry per enum value,
                // in enum order, unless a read throws partway.
                objFormat.BorderProps = new List<BorderProps>();
                foreach (var item in lstBorders)
                {
                    BorderProps objBorder = new BorderProps();
                    objBorder.BorderIndex = item;
                    objBorder.BordersColor = objRange.Borders[item].Color;
                    objBorder.BordersLineStyle = (int) objRange.Borders[item].LineStyle;
                    objBorder.BordersTintAndShade = objRange.Borders[item].TintAndShade;
                    objBorder.BordersWeight = objRange.Borders[item].Weight;

                    objFormat.BorderProps.Add(objBorder);
                }

                // CellFontStyle is built by OR-ing flags onto its starting value: a property equal
                // to true adds its flag, otherwise 0 is OR-ed and nothing changes. A bold italic
                // cell, for example, gains Bold | Italic here.
                objFormat.CellFontStyle = (objFormat.CellFontStyle) |
                                          (objRange.Font.Strikethrough.Equals(true)
                                              ? FontStyle.StrikeThrough
                                              : 0);
                objFormat.CellFontStyle = (objFormat.CellFontStyle) |
                                          (objRange.Font.Bold.Equals(true) ? FontStyle.Bold
                                              : 0);
                objFormat.CellFontStyle = (objFormat.CellFontStyle) | (objRange.Font.Italic.Equals(true) ? FontStyle.Italic
                                              : 0);
                objFormat.FontSize = (double) objRange.Font.Size;

                objFormat.CellFontStyle = (objFormat.CellFontStyle) |
                                          (objRange.Font.Strikethrough.Equals(true) ? 
                                              FontStyle.StrikeThrough : 0);
                objFormat.CellFontStyle = (objFormat.CellFontStyle) |
                                          (objRange.Font.SubScript.Equals(true) ? FontStyle.SubScript : 0);
                objFormat.CellFontStyle = (objFormat.CellFontStyle) | (objRange.Font.Superscript.Equals(true) 
                    ? FontStyle.SuperScript : 0);
                objFormat.CellFontStyle = (objFormat.CellFontStyle) | (objRange.Font.ThemeFont.Equals(true) ? FontStyle.ThemeFont : 0);
                objFormat.CellFontStyle = (objFormat.CellFontStyle) | (objRange.Font.TintAndShade.Equals(true) ? FontStyle.TintAndShade : 0);
                // Any underline style whose numeric value differs from
                // SpreadsheetGear.UnderlineStyle.None sets the Underline flag.
                objFormat.CellFontStyle = (objFormat.CellFontStyle) |
                                          (!objRange.Font.Underline.Equals((int)SpreadsheetGear.UnderlineStyle.None)
                                              ? FontStyle.Underline : 0);

                objFormat.InteriorPattern = objRange.Interior.Pattern;
                objFormat.InteriorPatternColor = objRange.Interior.PatternColor;
                objFormat.InteriorPatternTintAndShade =
                    objRange.Interior.PatternTintAndShade;  
            }
            catch
            {
            }

            // Reached after a full read or after any exception; after an exception, fields set
            // before the failure keep their values and the rest keep their defaults.
            return objFormat;
        }
    }
}
