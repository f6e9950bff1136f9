/*
 * Loads the string stored in the SharePoint farm property ralneDorConnectionString once, decrypts
 * it through EncryptEngine, and caches it in a static field for the life of the application
 * domain. GetEncryptedString produces the form that GetConnFarmProperty later reads back, and
 * RemoveEscSeqs rewrites control characters as visible backslash sequences.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;

using System.Data.Odbc;

namespace Talberen.ralneDor.SQL
{
    public class DBConnection
    {
        /// <summary>
        /// Filled by the static initializer on first use of the class; an absent property leaves it
        /// empty, while a stored value that fails to decrypt surfaces as a
        /// TypeInitializationException.
        /// </summary>
        private static string _strSQLDBConnection = DBConnection.GetConnFarmProperty();

        private DBConnection() { }

        public static string SQLDBConnection
        {
            get { return _strSQLDBConnection; }
            // Replaces the cached value for every caller in the application domain.
            set { _strSQLDBConnection = value; }
        }


        public static string GetConnFarmProperty()
        {
            string strConn = string.Empty;
            // The lambda writes into the captured strConn, which is how the result leaves the
            // elevated block.
            SPSecurity.RunWithElevatedPrivileges(() =>
            {
                if (SPFarm.Local.Properties.Contains("ralneDorConnectionString"))
                    strConn = EncryptEngine.Decrypt(SPFarm.Local.Properties["ralneDorConnectionString"].ToString(), true);
            });

            return strConn;
        }

        /// <summary>
        /// A literal backslash is left as is, so a tab becomes backslash plus t and cannot be told
        /// apart from those two characters typed in the input.
        /// </summary>
        public static string RemoveEscSeqs(string pstrValue)
        {
            pstrValue = pstrValue.Replace("\a", "\\a");
            pstrValue = pstrValue.Replace("\b", "\\b");
            pstrValue = pstrValue.Replace("\f", "\\f");
            pstrValue = pstrValue.Replace("\n", "\\n");
            pstrValue = pstrValue.Replace("\r", "\\r");
            pstrValue = pstrValue.Replace("\t", "\\t");
            pstrValue = pstrValue.Replace("\v", "\\v");
            return pstrValue;
        }

        public static string GetEncryptedString(string pstrConnString)
        {
            return EncryptEngine.Encrypt(pstrConnString, true);
        }

    }
}
