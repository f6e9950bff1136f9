/*
 * Declares a COM interface for reading and writing a MIME type and its file extension, both
 * marshalled as BSTR strings.
 */
using System.Runtime.InteropServices;

namespace IISOle
{
    /// <summary>
    /// ComImport with this Guid binds to an interface defined in COM, so the Guid must match it
    /// exactly.
    /// </summary>
    [ComImport]
    [Guid("9036B027-A780-11D0-9B3D-0080C710EF95")]
    public interface IISMimeType
    {
        [DispId(4)]
        string MimeType
        {
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(4)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(5)]
        string Extension
        {
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(5)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
