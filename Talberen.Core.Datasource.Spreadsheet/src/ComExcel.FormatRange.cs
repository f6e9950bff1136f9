/*
 * Applies a FormatInfo to one cell range of the workbook, on the worksheet named by RowSourceName,
 * writing one property at a time. Each write is gated by a check that treats default values (null,
 * blank, zero, false, Alignment.NotSet or a clear flag bit) as "leave unchanged", so only the
 * attributes the caller requests are touched. Every write goes through ComRetry's retry action,
 * and most are also wrapped in SwallowFormattingException with a label. The order of the blocks
 * matters: several blocks write the same range property, and the later write replaces the earlier
 * one.
 */
using Microsoft.Win32;

using System;
using System.Reflection;
using System.Runtime.CompilerServices;


using Microsoft.Extensions.Logging;

namespace Talberen.Core.Datasource.Spreadsheet
{
    using Talberen.Core.ClientData.DataSource;
    using ComRetry = Talberen.Core.ClientUtility.ComRetry;
    using Talberen.Common.Logging;

    public partial class ComExcel : Excel, IDisposable
    {
        /// <summary>
        /// strRange is passed as the range address to the worksheet's Range indexer. objFomratInfo
        /// must not be null. A null value throws NullReferenceException at the first property
        /// check, after the range has already been looked up.
        /// </summary>
        public override void FormatRange(string strRange, FormatInfo objFomratInfo)
        {
            // The variable is dynamic, so every member access below is resolved at run time
            // against the object the worksheet returns. It starts as null because it is assigned
            // inside a lambda, and the compiler cannot see that assignment when checking that the
            // variable is definitely assigned.
            dynamic objRange = null;
            // A blank or whitespace address returns before the workbook is touched, so nothing is
            // formatted and no exception is raised.
            if (string.IsNullOrWhiteSpace(strRange))
            {
                return;
            }

            // The range lookup is retried but not wrapped in SwallowFormattingException. If it
            // still fails, the exception leaves FormatRange before any formatting is written.
            ComRetry.ComRetryAction.Action.Execute(() =>
            {
                objRange= mobjWorkbook.Worksheets[RowSourceName].Range[strRange];
            });

            // Each block from here follows the same pattern. The property assignment runs inside
            // the retry action, which is passed to SwallowFormattingException together with a name
            // that identifies the property.
            if (!string.IsNullOrWhiteSpace(objFomratInfo.FontName))
            {
                TalberenLogger.Instance.LogDebug($"Fomratting - Set Font name: {objFomratInfo.FontName}");
                SwallowFormattingException(()=> ComRetry.ComRetryAction.Action.Execute(()=> { objRange.Font.Name = objFomratInfo.FontName; }), nameof(objFomratInfo.FontName));
            }

            // Zero and negative sizes are both skipped. For example, FontSize 0 leaves the
            // existing font size in place.
            if (objFomratInfo.FontSize > 0)
            {
                TalberenLogger.Instance.LogDebug($"Fomratting - Set Font size: {objFomratInfo.FontSize}");
                SwallowFormattingException(()=> ComRetry.ComRetryAction.Action.Execute(()=> { objRange.Font.Size = objFomratInfo.FontSize; }), nameof(objFomratInfo.FontSize));
            }

            // Interior.Color may be written up to four times in this method: here, again below,
            // through ColorIndex when ClearBackgroundColor is set, and through BackgroundColorObj.
            // The last enabled block wins. For example, if ClearBackgroundColor and
            // BackgroundColorObj are both set, the range ends up with the BackgroundColorObj
            // colour.
            if (objFomratInfo.BackgroundColor.HasValue)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.Interior.Color = objFomratInfo.BackgroundColor; }), nameof(objFomratInfo.BackgroundColor));
            }

            // Wrap is only ever switched on. A false value skips the block, so it never clears
            // wrapping that the range already has.
            if (objFomratInfo.WrapText)
            {
                SwallowFormattingException(()=>  ComRetry.ComRetryAction.Action.Execute(()=> { objRange.WrapText = objFomratInfo.WrapText; }), nameof(objFomratInfo.WrapText));
            }

            if (objFomratInfo.BackgroundColor.HasValue)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.Interior.Color = objFomratInfo.BackgroundColor; }), nameof(objFomratInfo.BackgroundColor));
            }

            // Clearing works by writing the fixed value -4142 to Interior.ColorIndex, not to
            // Color.
            if (objFomratInfo.ClearBackgroundColor)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.Interior.ColorIndex = -4142; }), nameof(objFomratInfo.BackgroundColor));
            }

            // The *Obj values are passed to the range as they are, with no conversion. Whatever
            // object FormatInfo holds must be acceptable to the underlying range property.
            if (objFomratInfo.ForgroundColorObj != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.Font.Color = objFomratInfo.ForgroundColorObj; }), nameof(objFomratInfo.ForgroundColor));
            }

            if (objFomratInfo.BackgroundColorObj != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.Interior.Color = objFomratInfo.BackgroundColorObj; }), nameof(objFomratInfo.BackgroundColor));
            }

            // Only exactly zero is skipped, so a negative Height or Width is still written. Any
            // AutoFit requested later can replace these sizes.
            if (objFomratInfo.Height != 0)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.RowHeight = objFomratInfo.Height; }), nameof(objFomratInfo.Height));
            }

            if (objFomratInfo.Width != 0)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.ColumnWidth = objFomratInfo.Width; }), nameof(objFomratInfo.Width));
            }

            // Each style flag is tested on its own bit, so combined flags apply together. For
            // example, Bold | Italic sets both Font.Bold and Font.Italic. These blocks only assign
            // true or a style, never false, so a clear bit leaves the existing style unchanged.
            if ((objFomratInfo.CellFontStyle & FontStyle.Bold) == FontStyle.Bold)
            {
                TalberenLogger.Instance.LogDebug("Fomratting - Set Font style Bold.");
                SwallowFormattingException(()=> ComRetry.ComRetryAction.Action.Execute(()=> { objRange.Font.Bold = true; }), nameof(FontStyle.Bold));
            }

            // The Alignment value is assigned to the range directly.
            if (objFomratInfo.VerticalAlignment != Alignment.NotSet)
            {
                TalberenLogger.Instance.LogDebug("Fomratting - Set Font vertical alignment");
                SwallowFormattingException(()=> ComRetry.ComRetryAction.Action.Execute(()=> { objRange.VerticalAlignment = objFomratInfo.VerticalAlignment; }), nameof(objFomratInfo.VerticalAlignment));
            }

            if (objFomratInfo.HorizontalAlignment != Alignment.NotSet)
            {
                TalberenLogger.Instance.LogDebug("Fomratting - Set Font horizontal alignment.");
                SwallowFormattingException(()=> ComRetry.ComRetryAction.Action.Execute(()=> { objRange.HorizontalAlignment = objFomratInfo.HorizontalAlignment; }), nameof(objFomratInfo.HorizontalAlignment));
            }

            // Because this block runs after the Alignment-based block above, an object value here
            // replaces the enum value whenever both are supplied. The vertical pair below works
            // the same way.
            if (objFomratInfo.HorizontalAlignmentObjectvalue != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.HorizontalAlignment = objFomratInfo.HorizontalAlignmentObjectvalue; }), nameof(objFomratInfo.HorizontalAlignment));
            }

            if (objFomratInfo.VerticalAlignmentObjectvalue != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.VerticalAlignment = objFomratInfo.VerticalAlignmentObjectvalue; }), nameof(objFomratInfo.VerticalAlignment));
            }

            if (objFomratInfo.IndentLevel != null)
            {
                TalberenLogger.Instance.LogDebug("Fomratting - Set Font horizontal alignment.");
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.IndentLevel = objFomratInfo.IndentLevel; }), nameof(objFomratInfo.IndentLevel));
            }

            if ((objFomratInfo.CellFontStyle & FontStyle.Italic) == FontStyle.Italic)
            {
                TalberenLogger.Instance.LogDebug("Fomratting - Set Font style Italic.");
                SwallowFormattingException(()=> ComRetry.ComRetryAction.Action.Execute(()=> { objRange.Font.Italic = true; }), nameof(FontStyle.Italic));
            }

            if ((objFomratInfo.CellFontStyle & FontStyle.Underline) == FontStyle.Underline)
            {
                TalberenLogger.Instance.LogDebug("Fomratting - Set Font style Underline.");
                SwallowFormattingException(()=> ComRetry.ComRetryAction.Action.Execute(()=> { objRange.Font.Underline = SpreadsheetGear.UnderlineStyle.Single; }), nameof(FontStyle.Underline));
            }

            if ((objFomratInfo.CellFontStyle & FontStyle.StrikeThrough) == FontStyle.StrikeThrough)
            {
                TalberenLogger.Instance.LogDebug("Fomratting - Set Font style Strikethrough.");
                SwallowFormattingException(()=> ComRetry.ComRetryAction.Action.Execute(()=> { objRange.Font.Strikethrough = true; }), nameof(FontStyle.StrikeThrough));
            }

            if ((objFomratInfo.CellFontStyle & FontStyle.SubScript) == FontStyle.SubScript)
            {
                TalberenLogger.Instance.LogDebug("Fomratting - Set Font style Strikethrough.");
                SwallowFormattingException(()=> ComRetry.ComRetryAction.Action.Execute(()=> { objRange.Font.Subscript = true; }), nameof(FontStyle.SubScript));
            }

            if ((objFomratInfo.CellFontStyle & FontStyle.SuperScript) == FontStyle.SuperScript)
            {
                TalberenLogger.Instance.LogDebug("Fomratting - Set Font style Strikethrough.");
                SwallowFormattingException(()=> ComRetry.ComRetryAction.Action.Execute(()=> { objRange.Font.SuperScript = true; }), nameof(FontStyle.SuperScript));
            }

            if ((objFomratInfo.CellFontStyle & FontStyle.TintAndShade) == FontStyle.TintAndShade)
            {
                TalberenLogger.Instance.LogDebug("Fomratting - Set Font style Strikethrough.");
                SwallowFormattingException(()=> ComRetry.ComRetryAction.Action.Execute(()=> { objRange.Font.TintAndShade = true; }), nameof(FontStyle.TintAndShade));
            }

            if ((objFomratInfo.CellFontStyle & FontStyle.ThemeFont) == FontStyle.ThemeFont)
            {
                TalberenLogger.Instance.LogDebug("Fomratting - Set Font style Strikethrough.");
                SwallowFormattingException(()=> ComRetry.ComRetryAction.Action.Execute(()=> { objRange.Font.ThemeFont = true; }), nameof(FontStyle.ThemeFont));
            }

            // Reading order, orientation and merge state are applied only when their values are
            // non-null. Each value is forwarded unchanged.
            if (objFomratInfo.ReadingOrder != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.ReadingOrder = objFomratInfo.ReadingOrder; }), nameof(objFomratInfo.ReadingOrder));
            }

            if (objFomratInfo.Orientation != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.Orientation = objFomratInfo.Orientation; }), nameof(objFomratInfo.Orientation));
            }

            if (objFomratInfo.MergeCells != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.MergeCells = objFomratInfo.MergeCells; }), nameof(objFomratInfo.MergeCells));
            }

            // These four blocks set colour, tint, weight and line style on the range's whole
            // Borders collection. The per-edge BorderProps loop below runs afterwards, so its
            // values override these on the edges it touches.
            if (objFomratInfo.BordersColor != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.Borders.Color = objFomratInfo.BordersColor; }), nameof(objFomratInfo.BordersColor));
            }

            if (objFomratInfo.BordersTintAndShade != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.Borders.TintAndShade = objFomratInfo.BordersTintAndShade; }), nameof(FontStyle.TintAndShade));
            }

            if (objFomratInfo.BordersWeight != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.Borders.Weight = objFomratInfo.BordersWeight; }), nameof(objFomratInfo.BordersWeight));
            }

            if (objFomratInfo.BordersLineStyle != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.Borders.LineStyle = objFomratInfo.BordersLineStyle; }), nameof(objFomratInfo.BordersLineStyle));
            }

            // A null BorderProps list skips the loop. An empty list runs it zero times.
            if (objFomratInfo.BorderProps != null)
            {
                foreach (BorderProps props in objFomratInfo.BorderProps)
                {
                    // Entries whose BordersLineStyle equals the fixed value -4142 are skipped
                    // entirely, so that edge keeps its current border.
                    if (props.BordersLineStyle != -4142)
                    {
                        // The four assignments for one edge share a single retry action and one
                        // label. An exception on one assignment stops the remaining ones for that
                        // edge in that attempt.
                        SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() =>
                        {
                            objRange.Borders[props.BorderIndex].Color = props.BordersColor;
                            objRange.Borders[props.BorderIndex].TintAndShade = props.BordersTintAndShade;
                            objRange.Borders[props.BorderIndex].Weight = props.BordersWeight;
                            objRange.Borders[props.BorderIndex].LineStyle = props.BordersLineStyle;
                        }), "BorderIndexChanges");
                    }
                }
            }

            // The interior pattern, pattern colour and pattern tint are applied independently,
            // each only when it is non-null.
            if (objFomratInfo.InteriorPattern != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.Interior.Pattern = objFomratInfo.InteriorPattern; }), nameof(objFomratInfo.InteriorPattern));
            }

            if (objFomratInfo.InteriorPatternColor != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.Interior.PatternColor = objFomratInfo.InteriorPatternColor; }), nameof(objFomratInfo.InteriorPatternColor));
            }

            if (objFomratInfo.InteriorPatternTintAndShade != null)
            {
                SwallowFormattingException(() => ComRetry.ComRetryAction.Action.Execute(() => { objRange.Interior.PatternTintAndShade = objFomratInfo.InteriorPatternTintAndShade; }), nameof(objFomratInfo.InteriorPatternTintAndShade));
            }

            // Number formatting uses two ways of writing the property, both inside one
            // SwallowFormattingException call.
            if (!string.IsNullOrWhiteSpace(objFomratInfo.NumberFormat))
            {
                TalberenLogger.Instance.LogDebug("Number Fomratting");
                SwallowFormattingException(()=>
                {
                    try
                    {
                        // SetPropertyValue is tried first, with the format string passed as a
                        // single-element argument array.
                        SetPropertyValue(objRange, "NumberFormat", new object[] { objFomratInfo.NumberFormat });
                    }
                    catch
                    {
                        // If that throws, the code falls back to a plain dynamic assignment
                        // through the retry action. The empty catch after it discards any failure
                        // from that second attempt as well.
                        try
                        {
                            ComRetry.ComRetryAction.Action.Execute(()=> { objRange.NumberFormat = objFomratInfo.NumberFormat; });
                        }
                        catch
                        {
                        }
                    }
                }, nameof(objFomratInfo.NumberFormat));
            }

            // AutoFit runs after the font, wrap and number-format changes, so the sizing is based
            // on the final formatting. It also follows the Height and Width blocks and can change
            // the sizes they set. Failures are discarded by an empty catch, not passed to
            // SwallowFormattingException.
            if (objFomratInfo.AutoFit)
            {
                try
                {
                    ComRetry.ComRetryAction.Action.Execute(()=>
                    {
                        objRange.Rows.AutoFit();
                        objRange.Columns.AutoFit();
                    });
                }
                catch
                {
                }
            }
            // Like AutoFit, the outline is applied near the end. Any failure is dropped by an
            // empty catch.
            if (objFomratInfo.BorderAround)
            {
                try
                {
                    // BorderAround receives the fixed arguments 1, 2 and -4105. Type.Missing
                    // leaves the fourth, optional argument unspecified.
                    ComRetry.ComRetryAction.Action.Execute(()=> { objRange.BorderAround(1, 2, -4105, Type.Missing); });
                }
                catch
                {
                }
            }
        }

    }

}
