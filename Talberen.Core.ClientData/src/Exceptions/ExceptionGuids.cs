namespace Talberen.Core.ClientData.Exceptions
{
    using System;

    /// <summary>
    /// Provides Exception Guids.
    /// </summary>
    public static class ExceptionGuids
    {
        /// <summary>
        /// The exception no data selected
        /// </summary>
        public const string EXT_NO_DATA_SELECTED = "271DEBA8-DCBA-460E-B618-7F4B355250C7";
    }
}
