using System;
using System.Runtime.InteropServices;

namespace Talberen.Core.Datasource.Spreadsheet
{
    /// <summary>
    /// Callback for user32 EnumChildWindows: receives each child window handle; returning false
    /// stops the enumeration.
    /// </summary>
    internal delegate bool EnumChildCallback(int hwnd, ref int lParam);

    /// <summary>
    /// mpr WNetGetUniversalName result for UNIVERSAL_NAME_INFO_LEVEL.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct UNIVERSAL_NAME_INFO
    {
        [MarshalAs(UnmanagedType.LPTStr)]
        public string LpUniversalName;
    }

    /// <summary>
    /// Object identifiers for oleacc AccessibleObjectFromWindow.
    /// </summary>
    internal enum OBJID : uint
    {
        OBJID_NATIVEOM = 0xFFFFFFF0
    }

    /// <summary>
    /// Excel's Window object as returned by AccessibleObjectFromWindow, reached late-bound.
    /// </summary>
    [ComImport, Guid("00020893-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface ExcelWindow
    {
    }
}

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Excel object-model constants passed to the late-bound Excel application.
    /// </summary>
    internal enum XlWindowState
    {
        xlMaximized = -4137,
        xlMinimized = -4140
    }

    internal enum MsoAppLanguageID
    {
        msoLanguageIDUI = 2
    }
}
