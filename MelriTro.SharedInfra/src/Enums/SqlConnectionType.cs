namespace MelriTro.SharedInfra.Enums
{
    /// <summary>
    /// Byte values from 1 for ADO.NET, ODBC, OLEDB, then Other.
    /// </summary>
    public enum SqlConnectionType : byte
    {
        /// <summary>
        /// SQL ADO.NET
        /// </summary>
        SQL = 1,
        /// <summary>
        /// ODBC
        /// </summary>
        ODBC,
        /// <summary>
        /// OLEDB
        /// </summary>
        OLEDB,
        /// <summary>
        /// Connection Text
        /// </summary>
        Other
    }
}
