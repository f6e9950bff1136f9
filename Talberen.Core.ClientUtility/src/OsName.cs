namespace Talberen.Core.ClientUtility
{
    /// <summary>
    /// Enum OsName
    /// </summary>
    public enum OsName
    {
        /// <summary>
        /// The windows95
        /// </summary>
        Windows95 = 0,

        /// <summary>
        /// The windows98 second edition
        /// </summary>
        Windows98SecondEdition = 1,

        /// <summary>
        /// The windows98
        /// </summary>
        Windows98 = 2,

        /// <summary>
        /// The windows me
        /// </summary>
        WindowsMe = 3,

        /// <summary>
        /// The windows NT3
        /// </summary>
        WindowsNT3 = 4,

        /// <summary>
        /// The windows NT4
        /// </summary>
        WindowsNT4 = 5,

        /// <summary>
        /// The windows2000
        /// </summary>
        Windows2000 = 6,

        /// <summary>
        /// The windows xp
        /// </summary>
        WindowsXP = 7,

        /// <summary>
        /// The windows server2003
        /// </summary>
        WindowsServer2003 = 8,

        /// <summary>
        /// The windows vista
        /// </summary>
        WindowsVista = 9,

        /// <summary>
        /// The windows7
        /// </summary>
        Windows7 = 10,

        /// <summary>
        /// The windows8
        /// </summary>
        Windows8 = 11,

        /// <summary>
        /// The windows10
        /// </summary>
        Windows10 = 12,
    }
}
