namespace Talberen.Core.ClientData.DataSource
{
    using System;

    /// <summary>
    /// Defines the Alignment
    /// </summary>
    public enum Alignment
    {
        /// <summary>
        /// Defines the XLLeft
        /// </summary>
        XLLeft = -4131,

        /// <summary>
        /// Defines the XLTop
        /// </summary>
        XLTop = -4160,

        /// <summary>
        /// Defines the XLCenter
        /// </summary>
        XLCenter = -4108,

        /// <summary>
        /// Defines the XLBottom
        /// </summary>
        XLBottom = -4107,

        /// <summary>
        /// Defines the XLRight
        /// </summary>
        XLRight = -4152,

        /// <summary>
        /// Alignment not set
        /// </summary>
        NotSet = 0,
    }

    /// <summary>
    /// Defines the BordersIndexExcel
    /// </summary>
    public enum BordersIndexExcel
    {
        /// <summary>
        /// Defines the xlDiagonalDown
        /// </summary>
        xlDiagonalDown = 5,

        /// <summary>
        /// Defines the xlDiagonalUp
        /// </summary>
        xlDiagonalUp = 6,

        /// <summary>
        /// Defines the xlEdgeLeft
        /// </summary>
        xlEdgeLeft = 7,

        /// <summary>
        /// Defines the xlEdgeTop
        /// </summary>
        xlEdgeTop = 8,

        /// <summary>
        /// Defines the xlEdgeBottom
        /// </summary>
        xlEdgeBottom = 9,

        /// <summary>
        /// Defines the xlEdgeRight
        /// </summary>
        xlEdgeRight = 10,

        /// <summary>
        /// Defines the xlInsideVertical
        /// </summary>
        xlInsideVertical = 11,

        /// <summary>
        /// Defines the xlInsideHorizontal
        /// </summary>
        xlInsideHorizontal = 12
    }

    /// <summary>
    /// Enum FileType
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// Txr
        /// </summary>
        Txr,

        /// <summary>
        /// Qsq
        /// </summary>
        Qsq,

        /// <summary>
        /// Rfq
        /// </summary>
        Rfq,
    }

    /// <summary>
    /// Defines the FontStyle
    /// </summary>
    public enum FontStyle
    {
        /// <summary>
        /// Defines the None
        /// </summary>
        None = 0,

        /// <summary>
        /// Defines the Bold
        /// </summary>
        Bold = 1,

        /// <summary>
        /// Defines the Italic
        /// </summary>
        Italic = 2,

        /// <summary>
        /// Defines the Underline
        /// </summary>
        Underline = 4,

        /// <summary>
        /// Defines the StrikeThrough
        /// </summary>
        StrikeThrough = 8,

        /// <summary>
        /// Defines the SubScript
        /// </summary>
        SubScript = 16,

        /// <summary>
        /// Defines the SuperScript
        /// </summary>
        SuperScript = 32,

        /// <summary>
        /// Defines the TintAndShade
        /// </summary>
        TintAndShade = 64,

        /// <summary>
        /// Defines the ThemeFont
        /// </summary>
        ThemeFont = 128
    }

    /// <summary>
    /// Defines the ReadPattern
    /// </summary>
    public enum ReadPattern
    {
        /// <summary>
        /// Defines the AsDisplayed
        /// </summary>
        AsDisplayed = 0,

        /// <summary>
        /// Defines the AsStored
        /// </summary>
        AsStored = 1,

        ReadValue,
        Text,
        Cellbased,
        TextPattern,
        SaveCell,
        WYSIWYG,
        DataTemplate
    }

    /// <summary>
    /// Explicit values keep the numbers stable. NONE, which is 0, is the default.
    /// </summary>
    public enum SqlServerTypeEnum
    {
        NONE = 0,
        ONPREMISE = 1,
        AZURE = 2
    }
}
