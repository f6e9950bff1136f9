/*
 * Describes cell formatting as a bag of optional values, from colors, fonts and sizes to alignment
 * and borders, with a list of BorderProps holding per-edge border settings. Each FormatInfo
 * property declares a DefaultValueAttribute, and the constructor copies those values in by
 * reflection, so a new instance starts from the declared defaults.
 */
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;

namespace Talberen.Core.ClientData.DataSource
{
    /// <summary>
    /// Class FormatInfo
    /// </summary>
    public class FormatInfo
    {
        /// <summary>
        /// Enumerates this instance's properties through TypeDescriptor and writes each declared
        /// default through the property's own setter; a property added later without the attribute
        /// keeps its CLR default instead.
        /// </summary>
        public FormatInfo()
        {
            foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(this))
            {
                // The indexer yields null when the property carries no DefaultValueAttribute, and
                // such properties are skipped.
                DefaultValueAttribute a = p.Attributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;
                if (a != null)
                {
                    // This runs for each property on every construction, so the cost grows with
                    // the number of properties.
                    p.SetValue(this, a.Value);
                }
            }
        }



        #region region CellsproductFormatting Nodes

        /// <summary>
        /// Gets or sets the background color.
        /// </summary>
        /// <value>The background color.</value>
        [DefaultValue(null)]
        public Color? BackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the clear background color.
        /// </summary>
        /// <value>The clear background color.</value>
        [DefaultValue(false)]
        public bool ClearBackgroundColor { get; set; }


        /// <summary>
        /// Gets or sets the forground color.
        /// </summary>
        /// <value>The forground color.</value>
        [DefaultValue(null)]
        public Color? ForgroundColor { get; set; }


        /// <summary>
        /// Gets or Sets the Cell Font Style.
        /// </summary>
        [DefaultValue(FontStyle.None)]
        public FontStyle CellFontStyle { get; set; }

        /// <summary>
        /// Gets or Sets the Font size.
        /// </summary>
        [DefaultValue(0)]
        public double FontSize { get; set; }

        [DefaultValue(0)]
        public double Width { get; set; }

        [DefaultValue(0)]
        public double Height { get; set; }

        [DefaultValue(null)]
        public string FontName { get; set; }

        [DefaultValue(null)]
        public string NumberFormat { get; set; }

        [DefaultValue(null)]
        public string DateFormat { get; set; }

        [DefaultValue(null)]
        public bool WrapText { get; set; }

        /// <summary>
        /// An Alignment left unassigned reads as NotSet, the enum's zero member.
        /// </summary>
        [DefaultValue(null)]
        public Alignment VerticalAlignment { get; set; }

        [DefaultValue(null)]
        public Alignment HorizontalAlignment { get; set; }

        [DefaultValue(false)]
        public bool AutoFit { get; set; }

        [DefaultValue(false)]
        public bool BorderAround { get; set; }

        /// <summary>
        /// Object-typed alignment values are held separately from the typed Alignment properties;
        /// nothing here keeps the two in step.
        /// </summary>
        [DefaultValue(null)]
        public object VerticalAlignmentObjectvalue { get; set; }

        [DefaultValue(null)]
        public object HorizontalAlignmentObjectvalue { get; set; }

        [DefaultValue(null)]
        public object FormulaString { get; set; }

        [DefaultValue(null)]
        public object ReadingOrder { get; set; }

        [DefaultValue(null)]
        public object Orientation { get; set; }

        [DefaultValue(null)]
        public object MergeCells { get; set; }

        [DefaultValue(null)]
        public object BordersColor { get; set; }

        [DefaultValue(null)]
        public object BordersTintAndShade { get; set; }

        [DefaultValue(null)]
        public object BordersWeight { get; set; }

        [DefaultValue(null)]
        public object BordersLineStyle { get; set; }

        [DefaultValue(null)]
        public object InteriorPattern { get; set; }

        [DefaultValue(null)]
        public object IndentLevel { get; set; }

        [DefaultValue(null)]
        public object InteriorPatternColor { get; set; }

        [DefaultValue(null)]
        public object InteriorPatternTintAndShade { get; set; }

        /// <summary>
        /// Starts null, so code reading the per-edge borders must check for null before iterating.
        /// </summary>
        [DefaultValue(null)]
        public List<BorderProps> BorderProps { get; set; }

        /// <summary>
        /// Untyped color value held alongside the nullable ForgroundColor; the two are set and read
        /// independently.
        /// </summary>
        [DefaultValue(null)]
        public object ForgroundColorObj { get; set; }

        [DefaultValue(null)]
        public object BackgroundColorObj { get; set; }

        #endregion
    }

    /// <summary>
    /// Settings for one border edge, chosen by BorderIndex and stored as elements of
    /// FormatInfo.BorderProps; unlike FormatInfo's own BordersLineStyle, the line style here is an
    /// int.
    /// </summary>
    public class BorderProps
    {
        public object BordersColor { get; set; }

        public object BordersTintAndShade { get; set; }

        public object BordersWeight { get; set; }

        public int BordersLineStyle { get; set; }

        /// <summary>
        /// BordersIndexExcel defines only 5 through 12, so a new instance's default of 0 matches no
        /// member until this is set.
        /// </summary>
        public BordersIndexExcel BorderIndex { get; set; }
    }
}
